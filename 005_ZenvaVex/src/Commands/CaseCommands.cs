/*
 * Static commands for cases, used from the user interface: starting the new-case wizard, opening
 * the edit form, building a context menu of letter recipients, opening the documents folder, and
 * changing the phase of a batch of cases. SetCasePhases drives the phase change. When archiving,
 * it asks once whether open items should be cancelled. Then, for each case, it gathers
 * confirmation messages from the archive checks, lets ShowMessages decide whether to go on,
 * assigns an archive number, moves the documents folder with a retry dialog, and sets the phase
 * last. Most entry points catch UriosException and show its UserMessage, so those failures do not
 * escape to the caller.
 */
using Norlania.GUI;
using ZenvaVex.Forms.CaseGui;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ZenvaVex.Tabs;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.BusinessLogic;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Norlania.Library;
using Activity = UriosCommon.BusinessLayer.Entities.Activity;
using Ookii.Dialogs.WinForms;
using Configuration = UriosCommon.BusinessLayer.Configuration;

namespace ZenvaVex.Commands {
    /// <summary>
    /// All members are static; the two private fields only back the public properties
    /// CaseGuidAndIsBilled and ClientId, so a value stored there is shared by every caller.
    /// </summary>
    static class CaseCommands
    {
        private static CaseGuidAndIsBilled _caseGuidAndIsBilled;
        private static Guid _clientId;

        public static void AddCase() {
            try {
                // Only UriosException is caught and shown to the user; any other exception from
                // the wizard reaches the caller.
                new NewCaseWizard().StartWizard();
            }
            catch (UriosException urEx) {
                MessageBox.Show(urEx.UserMessage);
            }
        }

        public static void EditCase(Guid id) {
            try {
                // Guid.Empty is treated as "no case selected": the user is told and no form is
                // opened.
                if (id.Equals(Guid.Empty)) {
                    MessageBox.Show("U heeft geen dossier geselecteerd.");
                    return;
                }
                var editCase = new EditCase(id);
                // Show is modeless, so EditCase returns while the form is still open.
                editCase.Show();
            }
            catch (UriosException urEx) {
                MessageBox.Show(urEx.UserMessage);
            }
        }

        /// <summary>
        /// Archiving needs an archive number first; SetCasePhases settles it before the folder
        /// moves.
        /// </summary>
        private static void ChangePhaseCase(Case c, int phase) {
            try {
                // A UriosException from SetPhase is shown and swallowed, so SetCasePhases goes on
                // with the next case.
                c.SetPhase(phase);
            }
            catch (UriosException urEx) {
                MessageBox.Show(urEx.UserMessage);
            }
        }

        /// <summary>
        /// Returns true when the case may go on to be archived. The configured number method
        /// decides the number: the "no" method clears it, byUser asks for it, and byCode generates
        /// it. An existing number is kept unless the ArchiveNumberRenumber setting is on.
        /// </summary>
        private static bool SetArchiveNumber(Case c) {
            var archiveNumber = string.Empty;
            if (Configuration.Instance.ArchiveNumberMethod == Configuration.NumberMethod.no) {
                c.ArchiveNumber = string.Empty;
                return true;
            }
            // A case that already has a number keeps it without a new claim, unless renumbering is
            // switched on.
            if (c.ArchiveNumber.Length > 0 && !Configuration.Instance.GetSettingAsBoolean("ArchiveNumberRenumber", false)) {
                return true;
            }
            if (Configuration.Instance.ArchiveNumberMethod == Configuration.NumberMethod.byUser) {
                var questionForm = new InputBox { Question = "Geef het archiefnummer op voor dossier " + c.Name + "." };
                // Cancelling the input box returns false, and SetCasePhases then leaves the
                // folder and phase unchanged.
                if (questionForm.ShowDialog() != DialogResult.OK) {
                    return false;
                }
                // With "as string", a Value that is not a string gives null as the archive number.
                archiveNumber = questionForm.Value as string;
            }

            if (Configuration.Instance.ArchiveNumberMethod == Configuration.NumberMethod.byCode) {
                // The generated number depends on today's date and the case employee; the third
                // argument is passed as Guid.Empty.
                archiveNumber = NumberGenerator.Instance.GenerateNewArchiveNumber(DateTime.Today, c.EmployeeId, Guid.Empty);
            }

            // A failed claim only blocks the case when ArchiveNumberAllowNonUnique is off. With
            // that setting on, the number is assigned even though the claim failed.
            if (!NumberGenerator.Instance.ClaimArchiveNumber(archiveNumber, c.Id) && !Configuration.Instance.GetSettingAsBoolean("ArchiveNumberAllowNonUnique", false)) {
                MessageBox.Show($@"Het archiefnummer '{archiveNumber}' is reeds in gebruik, wijzig het nummer en probeer het opnieuw.");
                return false;
            }

            // Only set on the in-memory case; this method does not save it.
            c.ArchiveNumber = archiveNumber;
            return true;
        }

        /// <summary>
        /// Adds Yes-type confirmation messages to result. The flag is passed to the non-billed
        /// checks and decides whether they also cancel the items they count.
        /// </summary>
        private static void CheckArchiveConditions(Case c, DataValidation result, bool isCancelOpenActivitiesOrDisbursement) {
            try {
                var isProDeo = true;

                // A case counts as pro deo only when every party relationship has IsProDeo ==
                // Trivalent.True. A single False or unknown value clears it, and a case with no
                // relationships stays pro deo.
                foreach (Case.ClientRelationship clientRelationship in c.GetAllPartyRelationships()) {
                    if (clientRelationship.Relationship.IsProDeo != Trivalent.True) {
                        isProDeo = false;
                        break;
                    }
                }
                // The escrow check runs for every case type.
                CheckEscrowAccountNotZero(c, result);
                // Judicial procedures only check that salary was requested for all activities.
                // Other pro deo cases check disbursements only, and all remaining cases check both
                // activities and disbursements.
                if (isProDeo && c.CaseType != CaseType.JudicialProcedure) {
                    CheckNonBilledDisbursements(c, result, isCancelOpenActivitiesOrDisbursement);
                }
                if (!isProDeo && c.CaseType != CaseType.JudicialProcedure) {
                    CheckNonBilledActivities(c, result, isCancelOpenActivitiesOrDisbursement);
                    CheckNonBilledDisbursements(c, result, isCancelOpenActivitiesOrDisbursement);
                }
                if (c.CaseType == CaseType.JudicialProcedure) {
                    CheckAllActivitiesOnRequest(c, result);
                }
                //Check of er nog invoices open staan
                var listOfInvoices = InvoiceLogic.GetListOfNonPaidInvoicesByCase(c.Id);
                // The question text is built up front but added to result only if at least one
                // unpaid invoice was listed. Each line holds the invoice date, number and total
                // amount.
                var question = @"Onderstaande declaraties zijn nog niet (geheel) voldaan." + System.Environment.NewLine;
                var hasNonPayedInvoices = false;
                // The list is an enumerator read with MoveNext, so it is walked only once.
                while (listOfInvoices.MoveNext()) {
                    hasNonPayedInvoices = true;
                    var invoice = listOfInvoices.Current;
                    question += "- " + NorlaniaToStringConverter.DateToString(invoice.Date) + ", " + invoice.Number + ", " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(invoice.TotalAmount) + System.Environment.NewLine;
                }
                question += @"Weet u zeker dat u dit dossier wilt archiveren?";
                if (hasNonPayedInvoices) {
                    result.AddMessage(question, DataValidationEnumeration.Yes);
                }
            }
            catch (UriosException urEx) {
                // Messages added before a UriosException stay in result and are still shown by the
                // caller.
                MessageBox.Show(urEx.UserMessage);
            }
        }


        public static CaseGuidAndIsBilled CaseGuidAndIsBilled { get => _caseGuidAndIsBilled; set => _caseGuidAndIsBilled = value; }

        public static Guid ClientId { get => _clientId; set => _clientId = value; }

        /// <summary>
        /// Builds one item per non-deleted party relationship, ordered by role number and labelled
        /// "role: name and address". The office court and one appellate court can follow. Each item
        /// carries its Client in Tag, so the shared eventHandler can read the recipient from the
        /// clicked item.
        /// </summary>
        public static ContextMenu PrepareMenuCreateLetter(Case c, EventHandler eventHandler, bool addOfficeCourt = true) {
            var contextMenu = new ContextMenu();
            foreach (IClientRelationship partyRelationship in c.GetAllPartyRelationships().Where(rel => rel.Status != DataStatus.Deleted).OrderBy(rel => rel.Relationship.Role.Number)) {
                var menuItem = CreateMenuItem(partyRelationship.Relationship.Role.Name + ": " + partyRelationship.Client.CompanyNamePersonNameAndAddress, partyRelationship.Client, eventHandler);
                contextMenu.MenuItems.Add(menuItem);
            }
            var officeCourt = Configuration.Instance.GetSettingAsString("OfficeCourt");
            // The court items are skipped when addOfficeCourt is false or the OfficeCourt setting
            // is null or empty.
            if (addOfficeCourt && !string.IsNullOrEmpty(officeCourt)) {
                Client courtClient;
                if (GlobalConstants.CourtsClientsDictionary.TryGetValue(officeCourt, out courtClient)) {
                    contextMenu.MenuItems.Add(CreateMenuItem(courtClient.CompanyName, courtClient, eventHandler));
                }
                // The appellate court is matched on a dictionary key that contains the office
                // court text. The break keeps at most one such item, namely the first match in
                // dictionary order.
                foreach (var appellateCourt in GlobalConstants.AppellateCourtsClientsDictionary.Where(appellateCourt => appellateCourt.Key.Contains(officeCourt))) {
                    courtClient = appellateCourt.Value;
                    contextMenu.MenuItems.Add(CreateMenuItem(courtClient.CompanyName, courtClient, eventHandler));
                    break;
                }
            }
            return contextMenu;
        }

        /// <summary>
        /// The client goes in Tag so that a single handler can serve every item.
        /// </summary>
        private static MenuItem CreateMenuItem(string itemName, Client client, EventHandler eventHandler) {
            var menuItem = new MenuItem(itemName) { Tag = client };
            menuItem.Click += eventHandler;
            return menuItem;
        }


        /// <summary>
        /// Reports how many activities are not yet billed. With the flag set, it cancels each of
        /// them as well.
        /// </summary>
        private static void CheckNonBilledActivities(Case c, DataValidation result, bool isCancelOpenActivitiesOrDisbursement) {
            var nonBilledActivities = ActivityLogic.GetListOfNonBilledActivitiesByCase(c.Id);
            if (nonBilledActivities.Count > 0) {
                result.AddMessage($"In dossier {c.Name} zijn {nonBilledActivities.Count} tijdregels nog niet gedeclareerd.", DataValidationEnumeration.Yes);
                // SetCasePhases passes true only once the case is being archived.
                if (isCancelOpenActivitiesOrDisbursement) {
                    CancelNonBilledItems<Activity>(nonBilledActivities);
                }
            }
        }

        private static void CheckEscrowAccountNotZero(Case c, DataValidation result) {
            // The escrow balance can be null; both null and exactly zero count as settled. A
            // balance of 150.00, for example, adds a confirmation message that shows that amount.
            var balance = c.CalculateTotalEscrowAmount();

            if (balance != null && balance.Value != decimal.Zero) {
                result.AddMessage("Het derdengeld voor dit dossier is nog niet geheel verrekend." + System.Environment.NewLine + "Het saldo is op dit moment:  " + GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(balance.Value) + System.Environment.NewLine + "Weet u zeker dat u dit dossier wilt archiveren ?", DataValidationEnumeration.Yes);
            }
        }

        /// <summary>
        /// Same pattern as CheckNonBilledActivities, applied to disbursements.
        /// </summary>
        private static void CheckNonBilledDisbursements(Case c, DataValidation result, bool isCancelOpenActivitiesOrDisbursement) {
            var nonBilledDisbursements = DisbursementLogic.GetListOfNonBilledDisbursementsByCase(c.Id);
            if (nonBilledDisbursements.Count > 0) {
                result.AddMessage($"In dossier {c.Name} zijn {nonBilledDisbursements.Count} verschotten niet gedeclareerd.", DataValidationEnumeration.Yes);

                if (isCancelOpenActivitiesOrDisbursement) {
                    CancelNonBilledItems<Disbursement>(nonBilledDisbursements);
                }
            }
        }

        /// <summary>
        /// Reads all activities of the case with a filter on its id.
        /// </summary>
        private static void CheckAllActivitiesOnRequest(Case c, DataValidation result) {
            var activityFilter = new ActivityFilter { CaseId = c.Id };
            var actList = new ActivityList();
            actList.ReadList(activityFilter);
            foreach (var activity in actList) {
                // This comparison relies on the enum order of InsolvencyStatus. The first activity
                // below Requested adds one message and stops, so there is never more than one
                // message; an empty list adds none.
                if (activity.InsolvencyStatus < InsolvencyStatus.Requested) {
                    result.AddMessage($@"In dossier {c.Name} is nog niet voor alle uren salaris verzocht.", DataValidationEnumeration.Yes);
                    return;
                }
            }
        }

        /// <summary>
        /// Each id is opened into a fresh TItem, flagged as cancelled and saved on its own. If a
        /// save fails partway, the items saved before it stay cancelled.
        /// </summary>
        private static void CancelNonBilledItems<TItem>(ICollection<Guid> nonBilledItems) where TItem : IActivityOrDisbursement, IBusinessObject, new() {
            foreach (var itemId in nonBilledItems) {
                var item = new TItem();
                item.Open(itemId);
                item.IsCanceled = true;
                item.Save();
            }
        }

        public static void SetCasePhases(ICollection<Guid> caseIds, CasePhase phase) {
            // Convenience overload that forwards the enum value as an int.
            SetCasePhases(caseIds, (int)phase);
        }

        public static void SetCasePhases(ICollection<Guid> caseIds, int phase) {

            var cancelOpenActivitiesOrDisbursement = false;
            // Asked once for the whole batch, before any checks run. The answer applies to every
            // selected case; its open items are cancelled once that case is archived.
            if (phase == (int)CasePhase.Archive) {
                var phaseConfirm = MessageBox.Show("Wilt u de niet gedeclareerde tijdregels en/of verschotten annuleren?", "Waarschuwing", MessageBoxButtons.YesNo, MessageBoxIcon.Warning);
                if (phaseConfirm == DialogResult.Yes) {
                    cancelOpenActivitiesOrDisbursement = true;
                }
            }

            var caseList = new CaseList();
            var filter = new CaseFilter { CaseIds = caseIds };
            // Loads all requested cases with a single filtered read; ids that match no case are
            // simply absent from the loop.
            caseList.ReadList(filter);

            foreach (Case c in caseList) {
                // A fresh result per case keeps the messages of one case out of the next. For
                // phases other than archive no checks run, so result stays empty.
                DataValidation result = new DataValidation();
                if (phase == (int)CasePhase.Archive) {
                    // The first pass passes false, so it only reports and cancels nothing before
                    // the user has confirmed.
                    CheckArchiveConditions(c, result, false);
                }
                if (result.ShowMessages()) {
                    // Without an archive number the case keeps its folder and phase.
                    if (phase == (int)CasePhase.Archive && !SetArchiveNumber(c)) {
                        continue;
                    }
                    // This is a return, not a continue: choosing not to move the folder ends the
                    // whole batch. Cases handled earlier keep their new phase, and the rest are
                    // left untouched.
                    if (!MoveCaseFolderToArchiveFolder(c, phase)) {
                        return;
                    }
                    // The checks run once more, now cancelling the open items they find.
                    if (cancelOpenActivitiesOrDisbursement) {
                        // The second pass uses a throwaway DataValidation, so its messages are
                        // never shown.
                        CheckArchiveConditions(c, new DataValidation(), true);
                    }

                    // The phase is set last, after the archive number and the folder move have
                    // succeeded.
                    ChangePhaseCase(c, phase);
                }
            }
        }

        /// <summary>
        /// Serves both archiving and reviving; any phase other than archive is worded as reviving
        /// ("herleven"). Returns false only when the user chooses not to act. A missing or
        /// unchanged folder, a successful move, or choosing to proceed after a failure all return
        /// true.
        /// </summary>
        private static bool MoveCaseFolderToArchiveFolder(Case c, int newPhase) {
            if (string.IsNullOrEmpty(c.DocumentsFolder)) {
                return true; // nothing to do
            }

            bool newPhaseIsArchive = newPhase == (int)CasePhase.Archive;

            string actionText = newPhaseIsArchive ? "archiveren" : "herleven";
            string newFolder = CaseLogic.GenerateCaseFolderName(c, newPhase);
            string oldFolder = c.DocumentsFolder;
            // When the generated name equals the current folder, there is nothing to move.
            if (newFolder == oldFolder) {
                return true;
            }

            var nogmaalsProberenButton = new TaskDialogButton("Nogmaals proberen");
            var tochActionButton = new TaskDialogButton("Toch " + actionText);
            var nietActionButton = new TaskDialogButton(ButtonType.Cancel) { Text = "Niet " + actionText };

            // Starting with the proceed button makes the loop end after one successful attempt.
            var defaultActionButton = tochActionButton;
            var progressForm = new OnTopProgressMessage();
            bool moveSuccess = false;
            // The loop repeats only while the user picks retry in the error dialog.
            do {
                try {
                    progressForm.Show();
                    progressForm.Text = "Bezig met verplaatsen van dossiermap naar " + newFolder;
                    progressForm.Refresh();
                    PathTools.MoveTo(oldFolder, newFolder);
                    moveSuccess = true;

                    defaultActionButton = tochActionButton;
                    progressForm.Close();
                }
                catch (Exception ex) {
                    // Hiding rather than closing keeps the progress form available to be shown
                    // again on retry.
                    progressForm.Hide();

                    using (var dialog = new TaskDialog()) {
                        string map1During = newPhaseIsArchive ? "dossiermap" : "archiefmap";
                        string map2During = newPhaseIsArchive ? "archiefmap" : "dossiermap";

                        string msg = "Kan " + map1During + " niet verplaatsen naar de " + map2During + "." + System.Environment.NewLine;

                        msg += System.Environment.NewLine;
                        msg += StringTools.CapitalizeFirstLetter(map1During) + ": " + oldFolder + System.Environment.NewLine;
                        msg += StringTools.CapitalizeFirstLetter(map2During) + ": " + newFolder + System.Environment.NewLine;
                        msg += System.Environment.NewLine;

                        msg += "De volgende foutmelding is opgetreden:" + System.Environment.NewLine;
                        msg += ex.Message;

                        dialog.Buttons.Add(nogmaalsProberenButton);
                        dialog.Buttons.Add(tochActionButton);
                        dialog.Buttons.Add(nietActionButton);
                        dialog.WindowTitle = "Dossier " + actionText;
                        dialog.Content = msg;
                        // ShowDialog returns the button the user clicked, which drives both the
                        // early return and the loop condition.
                        defaultActionButton = dialog.ShowDialog();

                        // Returns at once; the progress form is hidden here but not closed.
                        if (defaultActionButton == nietActionButton) {
                            return false;
                        }
                    }
                }
            } while (defaultActionButton == nogmaalsProberenButton);

            // The folder path is updated and saved only after a real move. After choosing to
            // proceed despite an error, the old path stays recorded while the phase still changes.
            if (moveSuccess) {
                c.DocumentsFolder = newFolder;
                c.Save();
            }
            return true;
        }

        /// <summary>
        /// Checks for a blank folder setting first, then for a folder that does not exist on disk,
        /// each with its own message. Otherwise it starts the folder path with a trailing backslash
        /// added.
        /// </summary>
        public static void OpenCaseFolderInExplorer(Case c) {
            var documentsFolder = c.DocumentsFolder;
            if (string.IsNullOrWhiteSpace(documentsFolder)) {
                MessageBox.Show("Dit dossier '" + c.NameAndNumber + "' heeft geen dossiermap. Deze kunt u instellen bij Dossier bewerken op het tabje Documenten.", "Geen dossiermap");
                return;
            }
            if (!Directory.Exists(documentsFolder)) {
                MessageBox.Show("De dossiermap '" + documentsFolder + "' is niet gevonden.", "Dossiermap bestaat niet");
                return;
            }
            Process.Start(PathTools.AddFinalBackslash(documentsFolder));
        }



    }
}
