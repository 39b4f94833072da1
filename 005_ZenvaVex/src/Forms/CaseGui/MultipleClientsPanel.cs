/*
 * Shows each party relationship of a case as a button in a scrolling top-down list, lets the user
 * open, add and edit relationships, and checks the cost split across parties before saving.
 * ReadProperties builds the buttons and takes a snapshot of each relationship's client and
 * percentage. OnFirstPaint then places the buttons on the panel, with an add button and a link
 * below them. ValidateUserInput rejects duplicate clients and splits that do not total 100%; if
 * the split differs from the snapshot, it asks whether to apply it to open activities and
 * disbursements, and WriteProperties acts on that answer. The link applies the split at once and
 * refreshes the snapshot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

using Norlania.BusinessLogic;
using Norlania.Library.Converters;

using Ookii.Dialogs.WinForms;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Forms.CaseGui {

    class MultipleClientsPanel : CaseWizardPanel {

        /// <summary>
        /// Snapshot entry kept per relationship Id. It lets PercentagesChanged detect both a
        /// changed percentage and a relationship that now points to another client.
        /// </summary>
        struct ClientIdAndPercentage {
            public Guid ClientId;
            public decimal Percentage;
        }

        Case _case;
        /// <summary>
        /// Null until the first ReadProperties. After that, only CopyCurrentPercentagesToBackup
        /// rebuilds it, so a later ReadProperties keeps the earlier snapshot.
        /// </summary>
        private Dictionary<Guid, ClientIdAndPercentage> _oldPercentages;
        /// <summary>
        /// Each button's Tag holds the Guid RelationshipId it represents. Every lookup in this
        /// class casts Tag back to Guid.
        /// </summary>
        List<Button> _listRelationButtons;
        private Button _buttonAddRelation;
        private LinkLabel _linkSaveRatioToActivitiesAndDisbursements;
        private FlowLayoutPanel _scrollablePanel;

        /// <summary>
        /// Set only by ValidateUserInput, which resets it to false on every run, and read by
        /// WriteProperties. WriteProperties therefore acts on whatever the last validation left.
        /// </summary>
        private bool _writeNewPercentagesToActivitesAndDisbursements;

        public MultipleClientsPanel() {
            _listRelationButtons = new List<Button>();
            _scrollablePanel = new FlowLayoutPanel() {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                FlowDirection = FlowDirection.TopDown,
            };
        }

        /// <summary>
        /// The relation buttons are created by ReadProperties, so they appear here only if
        /// ReadProperties ran before the first paint.
        /// </summary>
        public override void OnFirstPaint(PaintEventArgs e) {
            AddRelationButtons();
            this.Controls.Add(_scrollablePanel);
            _initialized = true;
        }

        private void AddRelationButtons() {
            foreach (Button button in _listRelationButtons) {
                _scrollablePanel.Controls.Add(button);
            }

            // The add button and the link are created once and reused while not disposed, so their
            // Click handlers are attached only once. They are added after the relation buttons,
            // which puts them at the bottom of the flow.
            if (_buttonAddRelation == null || _buttonAddRelation.IsDisposed) {
                _buttonAddRelation = new Button() {
                    FlatStyle = FlatStyle.Flat,
                    Height = DpiAwareY(60),
                    TextAlign = ContentAlignment.MiddleLeft,
                    Text = "Koppel een bestaande relatie aan dit dossier",
                    BackColor = Global.ClientColor,
                    Width = _x400,
                };

                _buttonAddRelation.Click += OnAddRelationClick;
            }
            _scrollablePanel.Controls.Add(_buttonAddRelation);

            if (_linkSaveRatioToActivitiesAndDisbursements == null || _linkSaveRatioToActivitiesAndDisbursements.IsDisposed) {
                _linkSaveRatioToActivitiesAndDisbursements = new LinkLabel {
                    Text = "percentages doorvoeren bij openstaande tijdregels en verschotten",
                    Height = DpiAwareY(60),
                    Width = _x400,
                };
                _linkSaveRatioToActivitiesAndDisbursements.Click += OnLinkSaveRatioToActivitiesAndDisbursementsClick;
                _linkSaveRatioToActivitiesAndDisbursements.Anchor = AnchorStyles.Top | AnchorStyles.Left;
            }
            _scrollablePanel.Controls.Add(_linkSaveRatioToActivitiesAndDisbursements);

            foreach (Control control in _scrollablePanel.Controls) {
                // The &= keeps an already disabled control disabled, and disables every control
                // while the main form is in read-only mode. It never enables a control.
                control.Enabled &= !MainForm.Instance.ReadOnlyMode;
            }
        }

        private void OnAddRelationClick(object sender, EventArgs e) {

            var caseClientRelationshipGui = new CaseClientRelationshipGui.AddCaseClientRelationship(_case);
            caseClientRelationshipGui.Show();

            // Select is deferred, so each Contains call below re-reads _listRelationButtons,
            // including buttons added earlier in this same loop.
            var currentVisibleParties = _listRelationButtons.Select(button => (Guid)button.Tag);

            // Only non-deleted relationships that have no button yet get one. Running this after
            // the dialog's Show returns picks up any relationship that has appeared in the case
            // since the buttons were built.
            foreach (IClientRelationship rel in _case.GetAllPartyRelationships().Where(party => !currentVisibleParties.Contains(party.Relationship.RelationshipId) && party.Status != DataStatus.Deleted)) {
                Button button = CreateClientButton(rel);
                _listRelationButtons.Add(button);

                // The add button's index is looked up fresh on each pass. Inserting the new button
                // at that index pushes the add button and the link down, so they stay last.
                var buttonIndex = _scrollablePanel.Controls.IndexOf(_buttonAddRelation);
                _scrollablePanel.Controls.Add(button);
                _scrollablePanel.Controls.SetChildIndex(button, buttonIndex);
            }
        }

        private void OnLinkSaveRatioToActivitiesAndDisbursementsClick(object sender, EventArgs e) {
            ApplyRatioToActivitiesAndDisbursements();
            // After applying, the snapshot is refreshed so that PercentagesChanged compares
            // against the split just applied.
            CopyCurrentPercentagesToBackup();
        }

        public override void ReadProperties(Case c) {
            _case = c;

            // The snapshot is taken only on the first read, so it describes the relationships as
            // they were when the case was first loaded.
            if (_oldPercentages == null) {
                CopyCurrentPercentagesToBackup();
            }

            // Buttons are ordered by Role. They are only created here; AddRelationButtons is what
            // places them on the panel.
            var sortedRelations = c.GetAllPartyRelationships().OrderBy(rel => rel.Relationship.Role);

            _listRelationButtons.Clear();
            foreach (IClientRelationship party in sortedRelations) {
                Button button = CreateClientButton(party);
                _listRelationButtons.Add(button);
            }
        }

        private Button CreateClientButton(IClientRelationship party) {
            Button button = new Button() {
                FlatStyle = FlatStyle.Flat,
                Height = DpiAwareY(60),
                TextAlign = ContentAlignment.MiddleLeft
            };
            button.Click += OnClientButtonClick;
            button.Tag = party.Relationship.RelationshipId;
            button.BackColor = Global.ClientColor;

            button.Text = GetClientButtonText(party);
            button.Width = _x400;

            return button;
        }

        private string GetClientButtonText(IClientRelationship party) {

            string naam;
            // A company whose contact has a last name gives "CompanyFullName, FullName". A
            // RechtspersoonMetContactpersoon appends the relationship's ContactPerson name
            // instead. Any other type shows only FullName.
            if (party.Client.Type == UriosCommon.DatabaseLayer.Enumerations.ClientType.Company) {
                naam = party.Client.CompanyFullName;
                if (party.Client.LastName.Length > 0) {
                    naam += ", " + party.Client.FullName;
                }
            } else if (party.Client.Type == UriosCommon.DatabaseLayer.Enumerations.ClientType.RechtspersoonMetContactpersoon) {
                naam = party.Client.CompanyFullName;
                if (party.Relationship.ContactPerson != null) {
                    naam += ", ";
                    naam += party.Relationship.ContactPerson.FullName;
                }
            } else {
                naam = party.Client.FullName;
            }
            string rolEnToeArrangement = party.Relationship.Role.ToString();
            // The second line always starts with the Role. Payment details are appended only for a
            // percentage above 0, giving "Role, betaalt percentage", with the pro-deo text between
            // the two when the ProDeo module is on.
            if (party.Relationship.Percentage > 0) {
                if (Configuration.Instance.ModuleProDeo) {
                    rolEnToeArrangement += ", ";
                    // True and False each map to their own text. Every other Trivalent value maps
                    // to "toevoeging onbekend".
                    switch (party.Relationship.IsProDeo) {
                        case Norlania.Library.DataTypes.Trivalent.True:
                            rolEnToeArrangement += "toevoeging";
                            break;
                        case Norlania.Library.DataTypes.Trivalent.False:
                            rolEnToeArrangement += "betalend";
                            break;
                        default:
                            rolEnToeArrangement += "toevoeging onbekend";
                            break;
                    }
                }
                rolEnToeArrangement += string.Format(", betaalt {0}", party.Relationship.Percentage.PercentageToPrintableString());
            }
            naam += Environment.NewLine + rolEnToeArrangement;

            return naam;
        }

        private void UpdateClientButton(Guid relationshipId) {

            // First throws if no button has this Tag, so relationshipId must come from an existing
            // button.
            Button button = _listRelationButtons.First(listButton => (Guid)listButton.Tag == relationshipId);
            var party = _case.GetClientRelationshipByRelationshipId(relationshipId);

            // A relationship that is null or marked deleted loses its button from both the list
            // and the panel. Otherwise only the button text is refreshed.
            if (party == null || party.Status == DataStatus.Deleted) {
                _listRelationButtons.Remove(button);
                _scrollablePanel.Controls.Remove(button);
            } else {
                button.Text = GetClientButtonText(party);
            }
        }

        private void OnClientButtonClick(object sender, EventArgs e) {
            if (sender == null) return;

            var relationshipId = (Guid)((Control)sender).Tag;
            var relationship = _case.GetClientRelationshipByRelationshipId(relationshipId).Relationship;
            var caseClientRelationshipGui = new CaseClientRelationshipGui.EditCaseClientRelationship(_case, relationship);
            caseClientRelationshipGui.Show();

            // This runs after the edit dialog's Show returns, so the button reflects the
            // relationship's state at that moment.
            UpdateClientButton(relationshipId);
        }

        public override void WriteProperties(Case c) {
            if (_writeNewPercentagesToActivitesAndDisbursements) {
                ApplyRatioToActivitiesAndDisbursements();
            }
        }

        public override DataValidation ValidateUserInput() {

            DataValidation val = new DataValidation();
            // Cleared first so that an earlier "apply" answer does not carry over into a
            // validation that never asks the question.
            _writeNewPercentagesToActivitesAndDisbursements = false;

            // A duplicate only adds an error, and checking continues. A wrong total returns at
            // once, so the apply question is never asked while the total is out of range.
            if (DuplicateClientIdsFoundInRelationships()) {
                val.AddMessage(
                    "U heeft een relatie meerdere malen gekoppeld aan dit dossier. " +
                    "Ontkoppel de dubbel vermelde relatie, door deze aan te klikken en vervolgens de klikken op de knop 'Ontkoppel relatie'."
                , DataValidationEnumeration.Error);
            }

            decimal percentage = _case.CaseForClientPercentageSum;

            // Second-line cases skip the total check. The 0.001 tolerance absorbs rounding: 0.333
            // + 0.333 + 0.334 = 1.000 passes, while 0.5 + 0.4 = 0.9 fails with an error.
            if (_case.CaseType != UriosCommon.DatabaseLayer.Enumerations.CaseType.SecondLine) {
                if (percentage < 0.999M || percentage > 1.001M) {
                    val.AddMessage(
                        string.Format(
                            "De kostenverdeling telt niet op tot 100%. De som is {0}." + Environment.NewLine + 
                            "Wijzig het percentage bij één of meer van de relaties."
                        , percentage.PercentageToPrintableString()),
                        DataValidationEnumeration.Error
                    );
                    return val;
                }
            }

            if (PercentagesChanged()) {
                using (var dlg = new TaskDialog()) {
                    var applyToOldActivitiesButton = new TaskDialogButton("Verdeling doorvoeren bij openstaande tijdregels en verschotten");
                    var applyOnlyForNewActivitiesButton = new TaskDialogButton("Verdeling alleen gebruiken voor nieuwe tijdregels en verschotten");

                    dlg.ButtonStyle = TaskDialogButtonStyle.CommandLinks;
                    dlg.Buttons.Add(applyToOldActivitiesButton);
                    dlg.Buttons.Add(applyOnlyForNewActivitiesButton);
                    dlg.WindowTitle = "Urios";
                    dlg.MainInstruction = "Verdeling doorvoeren";
                    dlg.Content = "U heeft wijzigingen aangebracht in de percentage die de partijen moeten betalen. Deze percentage gelden voor nieuw in te voeren tijdregels en verschotten. Wilt u de nieuwe percentages ook gebruiken voor de huidige openstaande niet gedeclareerde tijdregels en/of verschotten?";

                    // Only the first command link sets the flag. Choosing the second or closing
                    // the dialog leaves it false, so WriteProperties then leaves existing
                    // activities and disbursements untouched.
                    if (dlg.ShowDialog() == applyToOldActivitiesButton) {
                        _writeNewPercentagesToActivitesAndDisbursements = true;
                    }
                }
            }

            return val;
        }

        private bool DuplicateClientIdsFoundInRelationships() {
            var clientIds = new List<Guid>();
            // Relationships that are deleted or have an empty ClientId are skipped. So two
            // relationships with no client, or one deleted and one live relationship to the same
            // client, do not count as duplicates.
            foreach (var relationship in _case.GetAllPartyRelationships().Where(rel => rel.Status != DataStatus.Deleted && rel.Relationship.ClientId != Guid.Empty).Select(rel => rel.Relationship.ClientId)) {
                if (clientIds.Contains(relationship)) {
                    return true;
                }
                clientIds.Add(relationship);
            }
            return false;
        }

        private bool PercentagesChanged() {

            // Only current relationships are iterated, so one that exists only in the snapshot is
            // not a change. A relationship missing from the snapshot counts only if it has a
            // client and a percentage above 0.
            foreach (var relation in _case.GetAllPartyRelationships().Select(rel => rel.Relationship)) {
                var caseClientRelationship = (CaseClient)relation;
                ClientIdAndPercentage oldValues;
                if (_oldPercentages.TryGetValue(caseClientRelationship.Id, out oldValues)) {
                    if (caseClientRelationship.Percentage != oldValues.Percentage) {
                        return true;
                    }
                    if (caseClientRelationship.ClientId != oldValues.ClientId) {
                        return true;
                    }
                } else {
                    // nieuwe relatie, met nieuw percentage > 0
                    if (caseClientRelationship.ClientId != Guid.Empty && caseClientRelationship.Percentage > 0) {
                        return true;
                    }
                }
            }
            return false;
        }

        private void ApplyRatioToActivitiesAndDisbursements() {

            // Uses the same filter as DuplicateClientIdsFoundInRelationships. ToDictionary needs
            // each remaining ClientId to be unique.
            var percentages = _case.GetAllPartyRelationships()
                                    .Where(rel => rel.Status != DataStatus.Deleted && rel.Relationship.ClientId != Guid.Empty)
                                    .ToDictionary(rel => rel.Relationship.ClientId, rel => rel.Relationship.Percentage);

            // The activities and the disbursements of this case both receive the same
            // ClientId-to-percentage map.
            ActivityLogic.ApplyClientRatio(_case.Id, percentages);
            DisbursementLogic.ApplyClientRatio(_case.Id, percentages);
        }

        private void CopyCurrentPercentagesToBackup() {
            // The dictionary is reused after the first call and cleared, so relationships no
            // longer in the case drop out. Entries are keyed by the CaseClient Id, matching the
            // lookup in PercentagesChanged.
            if (_oldPercentages == null) {
                _oldPercentages = new Dictionary<Guid, ClientIdAndPercentage>();
            } else {
                _oldPercentages.Clear();
            }

            foreach (var relation in _case.GetAllPartyRelationships().Select(rel => rel.Relationship)) {
                var caseClientRelationship = (CaseClient)relation;
                _oldPercentages.Add(caseClientRelationship.Id, new ClientIdAndPercentage() {
                    ClientId = caseClientRelationship.ClientId,
                    Percentage = caseClientRelationship.Percentage
                });
            }
        }

    }
}
