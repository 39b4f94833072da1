using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataStructure;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.ReminderGui.Edit
{
    /// <summary>
    /// This class implements the page containing the ordinary invoices.
    /// </summary>
    internal class InvoicesPanel : WizardPanel
    {
        /// <summary>
        /// The grid control.
        /// </summary>
        private InvoiceGrid _gridInvoices;

        /// <summary>
        /// The reminder to handle.
        /// </summary>
        private Reminder _reminder;

        /// <summary>
        /// Initialize the panel.
        /// </summary>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Label label = GuiMethods.CreateLabel("Vink hieronder aan welke declaraties op de herinnering moeten worden genoemd.", 0, 0);
            Controls.Add(label);

            _gridInvoices = new InvoiceGrid();
            _gridInvoices.Name = "InvoiceGrid";
            _gridInvoices.Top = _lineHeight;
            _gridInvoices.Width = Width;
            _gridInvoices.Height = Height - _lineHeight;
            _gridInvoices.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            Controls.Add(_gridInvoices);

            // ReadProperties can run before the grid exists; it then only stores the reminder, and
            // the grid is filled here once it has been created.
            if (_reminder != null)
            {
                ReadProperties(_reminder);
            }
        }

        /// <summary>
        /// Read the properties into the GUI.
        /// </summary>
        /// <param name="obj">The object to read from.</param>
        public override void ReadProperties(IBusinessObject obj)
        {
            _reminder = obj as Reminder;
            if (_reminder == null)
            {
                throw new ArgumentNullException("The object to edit is null or not a Reminder.", "obj");
            }

            if (_gridInvoices == null)
            {
                return;
            }
            var logic = new ReminderLogic(_reminder.Sender, _reminder.Date);
            _gridInvoices.Refresh(logic.GetInvoicesForClient(_reminder.ClientId));
            // All checks are cleared first, so only the reminder's own invoices end up checked
            // after a refresh.
            _gridInvoices.CheckNone();
            _gridInvoices.CheckRows(_reminder.InvoiceIds);
        }

        /// <summary>
        /// Write the properties into the object.
        /// </summary>
        /// <param name="obj">The object to write h.</param>
        public override void WriteProperties(IBusinessObject obj)
        {
            if (_reminder == null)
            {
                return;
            }
            if (_gridInvoices == null)
            {
                return;
            }
            if (obj != _reminder)
            {
                throw new ArgumentException("The object to write to is not the same object we read from.", "obj");
            }
            // Only the differences are applied, so invoices that stay checked are not removed and
            // added again.
            ICollection<Guid> old = _reminder.InvoiceIds;
            ICollection<Guid> updated = _gridInvoices.GetCheckedRowIds();

            // Remove the invoices that are no longer checked,
            // add the invoices that are newly checked.
            foreach (Guid guid in old)
            {
                if (!updated.Contains(guid))
                {
                    _reminder.RemoveInvoice(guid);
                }
            }
            foreach (Guid guid in updated)
            {
                if (!old.Contains(guid))
                {
                    _reminder.AddInvoice(guid);
                }
            }

            // Recalculate the legal interest.
            ReminderGenerator.CalculateLegalInterest(_reminder);

            // Recalculate the administrative costs.
            ReminderGenerator.CalculateAdministrationCosts(_reminder);
        }

        /// <summary>
        /// Check all user input.
        /// </summary>
        /// <returns>The validation object.</returns>
        public override DataValidation ValidateUserInput()
        {
            var v = new DataValidation();

            if (_gridInvoices == null)
            {
                return v;
            }
            // Check if the user has checked at least one row.
            if (_gridInvoices.GetCheckedRowIds().Count == 0)
            {
                // No invoices only warns; the user may still continue.
                v.AddMessage("U heeft geen declaraties aangevinkt.", DataValidationEnumeration.WarningAll);
            }
            return v;
        }

        /// <summary>
        /// Return the invoices checked by the user. If the user browses the screen,
        /// this may be different from the invoices the reminder allready has.
        /// This mechanism is necessary, so we can provide an address panel, that
        /// can apply all addresses from all invoices.
        /// </summary>
        public ICollection<Guid> InvoicesCheckedByUser
        {
            get
            {
                // Before the tab has been opened there is no grid, so the reminder's stored
                // invoices count as the checked ones.
                if (_gridInvoices == null)
                {
                    return _reminder.InvoiceIds;
                }
                else
                {
                    return _gridInvoices.GetCheckedRowIds();
                }
            }
        }
    }
}
