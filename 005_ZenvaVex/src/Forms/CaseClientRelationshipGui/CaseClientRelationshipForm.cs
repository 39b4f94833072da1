/*
 * Shows a modal dialog for one party of a case: the relation, its role, a share, legal aid and a
 * reference. The base class builds the fields and validates them. On OK it calls the subclass's
 * Apply, which changes the case object it was given, and then closes with OK. The add form calls
 * AddParty. The edit form fills the fields from an existing CaseClient and calls
 * UpdateClientRelationship. It also offers a confirmed removal, which closes with OK as well.
 */
using System;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Controls;
using ZenvaVex.Forms.ClientGui;

namespace ZenvaVex.Forms.CaseClientRelationshipGui
{
    /// <summary>
    /// A party of a case in a dialog: relation, role, share of the costs, legal aid and the
    /// relation's own reference. The change is made on the case in memory and saved with it.
    /// </summary>
    internal abstract class CaseClientRelationshipForm : UriosForm
    {
        protected readonly Case _case;
        protected readonly SearchClientPanel _searchClient;
        protected readonly CaseClientRoleChoice _roleChoice;
        protected readonly FlatTextBox _textPercentage, _textReference;
        protected readonly ComboBox _choiceProDeo;
        private static readonly Trivalent[] _proDeoValues = { Trivalent.False, Trivalent.True, Trivalent.Unset };

        protected CaseClientRelationshipForm(Case c, string caption)
        {
            _case = c;
            Text = caption;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            Width = DpiAwareX(520);
            Height = DpiAwareY(330);
            // All inputs start in one column at x = 110 (DPI-scaled), to the right of their
            // labels.
            int left = DpiAwareX(110), y = _y10;
            _searchClient = new SearchClientPanel { Left = _x10, Top = y, Width = DpiAwareX(480), Height = DpiAwareY(90) };
            Controls.Add(_searchClient);
            y = _searchClient.Bottom + _y5;
            Controls.Add(GuiMethods.CreateLabel("Rol", _x10, y));
            // Value 0 preselects role number 0 if that role is listed; otherwise nothing is chosen
            // and validation reports a missing role.
            _roleChoice = new CaseClientRoleChoice { Left = left, Top = y, Width = _x200, Value = 0 };
            Controls.Add(_roleChoice);
            y += _y25;
            Controls.Add(GuiMethods.CreateLabel("Aandeel", _x10, y));
            _textPercentage = GuiMethods.CreateTextBox(left, y, _x50);
            _textPercentage.Type = FlatTextBoxType.Percentage;
            Controls.Add(_textPercentage);
            y += _y25;
            Controls.Add(GuiMethods.CreateLabel("Toevoeging", _x10, y));
            _choiceProDeo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Left = left, Top = y, Width = _x200 };
            _choiceProDeo.Items.AddRange(new object[] { "nee", "ja", "nog onbekend" });
            _choiceProDeo.SelectedIndex = 0;
            Controls.Add(_choiceProDeo);
            y += _y25;
            Controls.Add(GuiMethods.CreateLabel("Referentie", _x10, y));
            _textReference = GuiMethods.CreateTextBox(left, y, _x200);
            Controls.Add(_textReference);
            y += _y25 + _y10;
            var buttonOk = GuiMethods.CreateButton("OK", left, y);
            buttonOk.Click += (sender, e) => OnOkClick();
            Controls.Add(buttonOk);
            AcceptButton = buttonOk;
            var buttonCancel = GuiMethods.CreateButton("Annuleren", buttonOk.Right + _x10, y);
            buttonCancel.DialogResult = DialogResult.Cancel;
            Controls.Add(buttonCancel);
            CancelButton = buttonCancel;
        }

        protected Trivalent ProDeo
        {
            // When nothing is selected, the index is -1, which is clamped to 0 and read as
            // Trivalent.False.
            get => _proDeoValues[Math.Max(0, _choiceProDeo.SelectedIndex)];
            // A value that is not in the array gives IndexOf -1, which selects index 0 ("nee").
            set => _choiceProDeo.SelectedIndex = Math.Max(0, Array.IndexOf(_proDeoValues, value));
        }

        /// <summary>The share as a fraction (1 is 100%); an empty share counts as the whole.</summary>
        protected decimal Percentage => _textPercentage.Text.Trim().Length == 0 ? 1m : _textPercentage.DecimalValue;

        protected DataValidation Validate()
        {
            var validation = new DataValidation();
            if (_searchClient.ClientId == Guid.Empty)
                validation.AddMessage("U heeft geen relatie geselecteerd.");
            if (_roleChoice.Value < 0)
                validation.AddMessage("U heeft geen rol gekozen.");
            // The share is a fraction. An empty box gives 1 and passes, 0.5 passes, and 1.5 or
            // -0.1 add a message.
            if (Percentage < 0 || Percentage > 1)
                validation.AddMessage("Het aandeel moet tussen 0% en 100% liggen.");
            return validation;
        }

        private void OnOkClick()
        {
            // If validation shows blocking messages, the dialog stays open with the user's input.
            if (!Validate().ShowMessages()) return;
            // Apply runs before OK is set, so a caller that sees OK finds the case already
            // changed. Saving the case is left to that caller.
            Apply();
            DialogResult = DialogResult.OK;
            Close();
        }

        /// <summary>Makes the change on the case.</summary>
        protected abstract void Apply();

        /// <summary>Shows the dialog over the main window and waits until it is closed.</summary>
        public new DialogResult Show() => ShowDialog(MainForm.Instance);
    }

    /// <summary>Adds a party to a case.</summary>
    internal class AddCaseClientRelationship : CaseClientRelationshipForm
    {
        public AddCaseClientRelationship(Case c) : base(c, "Relatie toevoegen aan " + c.Name) { }

        /// <summary>
        /// The reference is stored trimmed, and the role is the number chosen in the drop-down.
        /// </summary>
        protected override void Apply() =>
            _case.AddParty(_searchClient.ClientId, Percentage, ProDeo, _roleChoice.Value, _textReference.Text.Trim());
    }

    /// <summary>Changes (or removes) a party of a case.</summary>
    internal class EditCaseClientRelationship : CaseClientRelationshipForm
    {
        private readonly CaseClient _relationship;

        public EditCaseClientRelationship(Case c, CaseClient relationship) : base(c, "Relatie in " + c.Name)
        {
            _relationship = relationship;
            _searchClient.SetClientId(relationship.ClientId);
            _roleChoice.Value = relationship.RoleNumber;
            // The stored share goes straight into DecimalValue. The Percentage property later
            // reads DecimalValue back, so an unchanged box returns the same fraction.
            _textPercentage.DecimalValue = relationship.Percentage;
            ProDeo = relationship.IsProDeo;
            _textReference.Text = relationship.YourReference;
            // The removal link is placed one row (_y25) above the bottom of the client area, at
            // the left edge.
            var linkRemove = new LinkLabel { Text = "Verwijder uit dossier", AutoSize = true, Left = _x10, Top = ClientSize.Height - _y25 };
            linkRemove.Click += (sender, e) =>
            {
                if (MessageBox.Show("Weet u zeker dat u deze relatie uit het dossier wilt verwijderen?", "Relatie verwijderen", MessageBoxButtons.YesNo) != DialogResult.Yes) return;
                // The relationship is removed from the case in memory only, by its RelationshipId.
                _case.RemoveClientRelationship(_relationship.RelationshipId);
                // Removal also closes with OK, so the caller gets the same result as after an
                // edit.
                DialogResult = DialogResult.OK;
                Close();
            };
            Controls.Add(linkRemove);
        }

        /// <summary>
        /// ContactPersonId is passed on unchanged from the existing relationship, because this
        /// dialog has no field for it.
        /// </summary>
        protected override void Apply() =>
            _case.UpdateClientRelationship(_relationship.RelationshipId, _searchClient.ClientId, Percentage, ProDeo, _roleChoice.Value,
                                           _textReference.Text.Trim(), _relationship.ContactPersonId);
    }
}
