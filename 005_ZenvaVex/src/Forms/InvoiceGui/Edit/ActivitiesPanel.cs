/*
 * Lets the user tick which time entries belong on a concept invoice. ReadProperties keeps the
 * invoice and fills the grid with candidate activity ids. The candidates depend on whether the
 * invoice is debit or credit and on the configured company structure, and the activities the
 * invoice already holds are ticked. WriteProperties compares the ticked rows with the invoice's
 * ActivityIds and adds or removes the differences. The grid exists only after OnCreateControl,
 * which replays an earlier read and reloads on DataChangedEventListener activity changes until the
 * panel is disposed.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.Library;
using Norlania.Library.Converters;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.DataFilters;
using ZenvaVex.GridControls;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;
using Norlania.Library.Iban;
using Norlania.GUI;

namespace ZenvaVex.Forms.InvoiceGui.Edit {
    internal class ActivitiesPanel : WizardPanel {
        private ActivityGrid _gridActivities;
        private ConceptInvoice _invoice;

        protected override void OnCreateControl() {
            base.OnCreateControl();

            Label lblInfo = GuiMethods.CreateLabel("Vink hieronder aan welke tijdregels op deze declaratie moeten worden meegenomen.", 0, 0);
            Controls.Add(lblInfo);

            _gridActivities = new ActivityGrid();
            _gridActivities.Name = "InvoiceEditActivitiesGrid";
            _gridActivities.Top = _lineHeight;
            _gridActivities.Width = ClientSize.Width;
            _gridActivities.Height = ClientSize.Height - _lineHeight;
            _gridActivities.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
            Controls.Add(_gridActivities);

            // ReadProperties may run before the control is created, when LoadActivities returns
            // early because there is no grid yet; replaying it here fills the new grid.
            if (_invoice != null) {
                ReadProperties(_invoice);
            }

            // Each notification reloads the grid and resets the ticks to the invoice's stored
            // ActivityIds, so ticks not yet written back are lost.
            Norlania.DataAccess.AbstractClasses.DataChangedEventHandler reload = delegate { LoadActivities(); };
            DataChangedEventListener.Instance.ActivityChanged += reload;
            // The listener is a singleton; a disposed panel must not stay subscribed to it.
            Disposed += (sender, e) => DataChangedEventListener.Instance.ActivityChanged -= reload;
        }
       
        public override void ReadProperties(Norlania.BusinessLogic.IBusinessObject obj) {
            // A null obj and an obj of another type both leave _invoice null and raise the same
            // ArgumentNullException.
            _invoice = obj as ConceptInvoice;
            if (_invoice == null) {
                throw new ArgumentNullException("The object to edit is null or not a Invoice.", "obj");
            }

            LoadActivities();
        }

        private void LoadActivities() {
            // Covers a call before ReadProperties or before OnCreateControl; nothing is loaded in
            // either case.
            if (_invoice == null || _gridActivities == null) {
                return;
            }

            ICollection<Guid> activities;
            CompanyStructure itemCompanyStructure = Configuration.Instance.GetCompanyStructure();

            // Debit invoices offer activities not yet billed, and credit invoices offer activities
            // already invoiced but not yet credited. In both, OnlyCompanies narrows by company,
            // CompaniesAndLawyers narrows by employee, and any other structure filters by client
            // only.
            if (_invoice.IsDebet) {
                if (itemCompanyStructure == CompanyStructure.OnlyCompanies) {
                    activities = InvoiceLogic.GetNonBilledActivityIdsForClientAndCompany(_invoice.ClientId, _invoice.CompanyId);
                }
                else if (itemCompanyStructure == CompanyStructure.CompaniesAndLawyers) {
                    activities = InvoiceLogic.GetNonBilledActivityIdsForClientAndLawyer(_invoice.ClientId, _invoice.EmployeeId);
                }
                else {
                    activities = InvoiceLogic.GetNonBilledActivityIdsForClient(_invoice.ClientId);
                }
            }
            else {
                if (itemCompanyStructure == CompanyStructure.OnlyCompanies) {
                    activities = InvoiceLogic.GetNonCreditedInvoicedActivityIdsForClientAndCompany(_invoice.ClientId, _invoice.CompanyId);
                }
                else if (itemCompanyStructure == CompanyStructure.CompaniesAndLawyers) {
                    activities = InvoiceLogic.GetNonCreditedInvoicedActivityIdsForClientAndLawyer(_invoice.ClientId, _invoice.EmployeeId);
                }
                else {
                    activities = InvoiceLogic.GetNonCreditedInvoicedActivityIdsForClient(_invoice.ClientId);
                }
            }
            
            // The grid has separate loaders for the two kinds of ids, so this call must match the
            // branch above that fetched them.
            if (_invoice.IsDebet) {
                _gridActivities.LoadActivities(activities);
            }
            else {
                _gridActivities.LoadInvoicedActivities(activities);
            }

            // Unticking everything first means the ticks afterwards come only from the invoice's
            // ActivityIds.
            _gridActivities.CheckNone();
            _gridActivities.CheckRows(_invoice.ActivityIds);
        }

        public override void WriteProperties(Norlania.BusinessLogic.IBusinessObject obj) {
            // Without a read invoice or a created grid there is nothing to compare, so the invoice
            // is left unchanged.
            if (_invoice == null) {
                return;
            }

            if (_gridActivities == null) {
                return;
            }

            // Reference comparison: only the very instance given to ReadProperties is accepted.
            if (obj != _invoice) {
                throw new ArgumentException("The object to write to is not the same object we read from.", "obj");
            }

            ICollection<Guid> currentActivities = _invoice.ActivityIds;
            ICollection<Guid> checkedActivities = _gridActivities.GetCheckedRowIds();

            //remove activities.
            foreach (Guid activityId in currentActivities) {
                if (!checkedActivities.Contains(activityId)) {
                    _invoice.RemoveActivity(activityId);
                }
            }

            //add new items
            foreach (Guid activityId in checkedActivities) {
                if (!currentActivities.Contains(activityId)) {
                    _invoice.AddActivity(activityId);
                }
            }
        }
    }
}
