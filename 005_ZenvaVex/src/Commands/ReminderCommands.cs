/*
 * Creates, shows, prints, sends and deletes reminders. Reminder documents are produced by loading
 * the configured reminder template into a DocumentGenerator, pointing a shared ReminderBody at
 * each reminder, and generating one document per reminder with a PDF background fetched for its
 * sender. Static state links the steps: ShowReminders stores its preview in _previewForm, and
 * GeneratePrintableReminders records the reminders it rendered in _reminders. The preview's print
 * handler reads both and passes those reminders to the final print routine, which picks a sending
 * method per reminder, optionally prints a copy and saves PDFs. UriosException is caught at most
 * entry points and shown as a message.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Autofac;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using ZenvaVex.Commands.LetterSendingMethods;
using ZenvaVex.Forms;
using ZenvaVex.Forms.PrintPreviewGui;
using ZenvaVex.Forms.ReminderGui;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.Printing;
using Ixmemex.DataControllers.FileControllers;
using static UriosCommon.GlobalMethods;

namespace ZenvaVex.Commands
{
    internal static class ReminderCommands
    {
        /// <summary>
        /// Resolved from the Autofac container when the class is first used. It supplies the PDF
        /// background passed to each GenerateDocument call.
        /// </summary>
        static FileController _fileController = AutofacContainer.Resolve<FileController>();

        /// <summary>
        /// Holds the form opened by the latest ShowReminders call. OnPrintClicked reads this field
        /// rather than its sender.
        /// </summary>
        private static PrintPreviewForm _previewForm;
        /// <summary>
        /// Replaced on every GeneratePrintableReminders call and filled in the same order as the
        /// generated documents, so it lines up with the pages of the preview built from that call.
        /// </summary>
        private static IList<Reminder> _reminders;
        /// <summary>
        /// Cache for ReminderTemplateFile; it stays null until it is first read or set.
        /// </summary>
        private static string _reminderTemplateFile = null;

        public static void CreateReminders()
        {
            try
            {
                var wizard = new NewReminderWizard();
                wizard.StartWizard();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }
        public static void CreateRemindersWithoutWizard(ReminderWizardSession session)
        {
            try
            {
                var wizard = new NewReminderWizard();
                // Only the session is assigned; unlike CreateReminders, StartWizard is not called
                // here.
                wizard.Session = session;
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }
        public static string ReminderTemplateFile
        {
            get
            {
                // A null or empty cache triggers a fresh lookup on each read, so an empty result
                // is not remembered. Once a non-empty path is found or set, it is reused until the
                // setter changes it.
                if (String.IsNullOrEmpty(_reminderTemplateFile))
                {
                    _reminderTemplateFile = InvoiceCommands.GetTemplateFile("ReminderTemplateFile", "Arial 01.xml", "Reminders", "ReminderTemplate");
                }
                return _reminderTemplateFile;
            }
            set { _reminderTemplateFile = value; }
        }
        public static void PrintReminders(ICollection<Guid> reminderIds)
        {
            // A null or empty selection shows a message instead of reading an empty list from the
            // data layer.
            if (reminderIds == null || reminderIds.Count == 0)
            {
                MessageBox.Show("Er zijn geen herinneringen geselecteerd.");
                return;
            }
            PrintReminders(ReminderListFromIds(reminderIds));
        }
        private static ReminderList ReminderListFromIds(ICollection<Guid> reminderIds)
        {
            // The filter restricts the read to the given ids, and ReadList fills the list from
            // that filter.
            var filter = new ReminderFilter();
            filter.ReminderIds = reminderIds;
            var reminders = new ReminderList();
            reminders.ReadList(filter);
            return reminders;
        }
        public static void PrintReminders(IEnumerable<Reminder> reminders)
        {
            try
            {
                PrinterSettings printerSettings;
                // The printer dialog runs before generation, so cancelling it costs no template
                // load or rendering.
                if (!GuiMethods.ShowPrinterDialog(out printerSettings)) return;
                IList<PrintableDocument> documents;
                string jobTitle;
                documents = GeneratePrintableReminders(reminders);
                // The sequence is enumerated again here by Count and First. For exactly one
                // reminder the client name is appended after a space. With no Client, the
                // null-conditional yields null, the string becomes "Herinneringen " and TrimEnd
                // strips the trailing space.
                jobTitle = reminders.Count() == 1 ? ("Herinneringen " + reminders.First().Client?.CompanyOrPersonFullName).TrimEnd()
                                : "Herinneringen";
                var documentPrinter = new DocumentPrinter() { JobTitle = jobTitle, Documents = documents };
                documentPrinter.Print(printerSettings);
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }
        public static void ShowReminder(Guid reminderId)
        {
            // A single id goes through the multi-id path, so the template and selection checks
            // stay in one place.
            ShowReminders(new List<Guid>(1) { reminderId });
        }
        public static void ShowReminders(ICollection<Guid> reminderIds)
        {
            // The template check runs before the selection check, so a missing template is
            // reported even when nothing is selected.
            if (!CheckTemplateFiles()) return;

            if (reminderIds == null || reminderIds.Count == 0)
            {
                MessageBox.Show("Er zijn geen herinneringen geselecteerd.");
                return;
            }
            try
            {
                // Generating the pages also refreshes _reminders, which the print handler later
                // uses.
                _previewForm = new PrintPreviewForm(GeneratePrintableReminders(ReminderListFromIds(reminderIds)));
                _previewForm.IsInvoiceNumberVisible = false;
                _previewForm.IsSpecificationCheckVisible = false;
                _previewForm.PreviewOnly = true;
                // Print clicks are routed to OnPrintClicked, which opens the print options dialog
                // before anything is printed.
                _previewForm.PrintClicked += OnPrintClicked;
                GuiMethods.ShowForm(_previewForm);
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }
        private static void OnPrintClicked(object sender, EventArgs e)
        {
            // The options dialog starts with the preview's specification choice. Cancelling it
            // prints nothing.
            var makingFinalForm = new MakingFinalForm(false, true, "Afdrukken", false);
            makingFinalForm.IsSpecificationChecked = _previewForm.IsSpecificationChecked;

            if (DialogResult.Cancel == makingFinalForm.ShowDialog())
                return;
            // Passing false keeps the reminders as concepts and leaves the preview open. The
            // reminders are those stored by the last GeneratePrintableReminders call.
            PrintReminders(false, makingFinalForm, _reminders, _previewForm);
        }
        public static void PrintReminders(bool isPrintFinalVersion,
                                           MakingFinalForm makingFinalForm, ICollection<Reminder> reminders,
                                           PrintPreviewForm previewForm)
        {
            MakingFinalPanel options = makingFinalForm.MakingFinalPanel;

            PrinterSettings settings1;
            PrinterSettings settings2;
            PrinterSettings settings3 = null;
            // settings1 is for the main document and settings2 for its extra pages. settings3 is
            // filled only when a copy is requested; otherwise it stays null and is only read under
            // that same check.
            UriosCommon.PrinterTools.SetPrinterSettings("PrintingFinalInvoice", out settings1, options.PrintInvoiceSettings);
            UriosCommon.PrinterTools.SetPrinterSettings("PrintingFinalInvoiceExtraPages", out settings2, options.PrintInvoiceExtraSettings);
            if (options.IsCopyInvoiceChecked)
                UriosCommon.PrinterTools.SetPrinterSettings("PrintingFinalInvoice", out settings3, options.PrintCopyOfInvoiceSettings);

            // The hourglass is released in the finally block, so it clears even if sending throws.
            MainForm.Instance.SetHourglass();
            try
            {
                foreach (Reminder reminder in reminders)
                {
                    // In a final run, each reminder is marked non-concept and saved before it is
                    // sent. A later failure therefore leaves the earlier reminders already final.
                    if (isPrintFinalVersion)
                    {
                        reminder.IsConcept = false;
                        reminder.Save();
                    }
                    LetterSendingMethods.SendingMethod sendingMethod;

                    // With email chosen, the reminder decides its own sending method, which may
                    // still be paper. Otherwise paper is forced.
                    if (options.IsSendByEmailChecked)
                        sendingMethod = LetterSendingMethods.SendingMethod.GetReminderSendingMethod(reminder);
                    else
                        sendingMethod = new LetterSendingMethods.PrintOnPaper { Document = reminder };

                    // Printer settings are given to any paper method, whether it was forced or
                    // picked by the reminder.
                    if (sendingMethod is LetterSendingMethods.PrintOnPaper)
                    {
                        ((LetterSendingMethods.PrintOnPaper)sendingMethod).PrinterForMainDocument = settings1;
                        ((LetterSendingMethods.PrintOnPaper)sendingMethod).PrinterForMainDocumentExtraPages = settings2;
                    }
                    sendingMethod.Send();

                    if (options.IsCopyInvoiceChecked)
                    {
                        new LetterSendingMethods.PrintOnPaper { Document = reminder, PrinterForMainDocument = settings3 }.Send();
                    }
                    // A PDF copy is saved only when requested and when the sending method has not
                    // already written one into the same output folder. The folder thus gets one
                    // PDF per reminder.
                    if (options.IsSaveCopyAsPdf && !(CommandsHelper.IsPdfAlreadyCreated(sendingMethod, options.PdfOutputFolder)))
                    {
                        new LetterSendingMethods.SaveAsPdf { Document = reminder, OutputFolder = options.PdfOutputFolder }.Send();
                    }
                    // Runs for every reminder; the options and the reminder's case ids decide what
                    // is stored.
                    CommandsHelper.SavePdfInCaseFolder(options, reminder.GetCaseIds(), reminder);
                }
                // Only a final run closes the preview; the concept run started from OnPrintClicked
                // keeps it open.
                if (isPrintFinalVersion) previewForm.Close();
            }
            finally
            {
                MainForm.Instance.ReleaseHourglass();
            }
        }
        public static void DeleteReminders(ICollection<Guid> ids)
        {
            try
            {
                // The three branches treat selections differently. None shows a message. One goes
                // through DeleteValidation and is deleted only if ShowMessages returns true.
                // Several ask one yes/no question and delete each id without per-reminder
                // validation. After every delete, ResetPaymentsAndReminders runs for that id.
                if (ids.Count == 0)
                {
                    MessageBox.Show("U heeft geen herinnering geselecteerd.");
                }
                else if (ids.Count == 1)
                {
                    // ICollection has no indexer, so the enumerator is advanced once to read the
                    // single id.
                    IEnumerator<Guid> enumerator = ids.GetEnumerator();
                    enumerator.MoveNext();
                    var reminder = new Reminder(enumerator.Current);
                    if (reminder.DeleteValidation().ShowMessages())
                    {
                        reminder.Delete();
                        Reminder.ResetPaymentsAndReminders(reminder.Id);
                    }
                }
                else
                {
                    if (MessageBox.Show("Weet u zeker dat u de " + ids.Count + " geselecteerde herinnering wilt verwijderen?", ids.Count + " herinnering verwijderen?", MessageBoxButtons.YesNo) != DialogResult.Yes)
                        return;
                    foreach (Guid id in ids)
                    {
                        Reminder.Delete(id);
                        Reminder.ResetPaymentsAndReminders(id);
                    }
                }
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }
        public static IList<PrintableDocument> GeneratePrintableReminders(IEnumerable<Reminder> reminders)
        {
            return GeneratePrintableReminders(reminders, ReminderTemplateFile);
        }
        public static IList<PrintableDocument> GeneratePrintableReminders(IEnumerable<Reminder> reminders, string reminderTemplateFile)
        {
            string templateFilename = reminderTemplateFile;
            // Only null is treated as no template configured; an empty string goes on to the load
            // step.
            if (templateFilename == null)
            {
                MessageBox.Show("Er is geen HERINNERINGsjabloon ingesteld. Ga naar het Instellingenscherm en " +
                                "selecteer bij Documentopmaak een herinneringsjabloon.", "Geen sjabloon");
                return new List<PrintableDocument>(0);
            }

            var generator = new DocumentGenerator();
            // One body is shared by every reminder. It becomes the generator's TemplateBody and is
            // re-pointed at each reminder in the loop below.
            var body = ReminderBody.GetBody();

            try
            {
                generator.Template = new DocumentTemplate(templateFilename);
                generator.TemplateBody = body;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Fout tijdens laden van het HERINNERINGsjabloon. Controleer of '" + templateFilename + "' beschikbaar is en correct gespeld is." +
                                Environment.NewLine + ex.Message, "Geen sjabloon");
                return new List<PrintableDocument>(0);
            }
            catch (XmlException ex)
            {
                MessageBox.Show("Fout tijdens laden van het HERINNERINGsjabloon. Controleer in het XML bestand " + ex.SourceUri + " de syntax op regel " +
                                ex.LineNumber + " positie " + ex.LinePosition + "." + Environment.NewLine + ex.Message, "Fout in sjabloon");
                return new List<PrintableDocument>(0);
            }

            var documents = new List<PrintableDocument>();

            var progress = new OnTopProgressMessage();
            // _reminders is reset before the progress window opens, so even an empty or failed run
            // replaces the previous list.
            _reminders = new List<Reminder>();

            try
            {
                progress.Show();
                int i = 0;
                var count = ".";
                // The total is shown only when the type exposes a count. A ReminderList or any
                // ICollection gives "Herinnering 3 van 10." for the third of ten, while a plain
                // sequence gives "Herinnering 3.".
                var list = reminders as ReminderList;
                if (list != null)
                {
                    count = " van " + list.Count + ".";
                }
                else
                {
                    var collection = reminders as ICollection<Reminder>;
                    if (collection != null) count = " van " + collection.Count + ".";
                }

                foreach (Reminder reminder in reminders)
                {
                    i++;
                    progress.Text = "Bezig met genereren van herinneringen." + Environment.NewLine +
                                    "Herinnering " + i + count;
                    // Refresh repaints the progress window while the loop keeps the thread busy.
                    progress.Refresh();

                    _reminders.Add(reminder);
                    body.Reminder = reminder;

                    // The same body instance now points at this reminder. The background passed in
                    // is fetched for the reminder's sender.
                    var document = generator.GenerateDocument(_fileController.GetPdfBackground(reminder.Sender));
                    documents.Add(document);
                }
            }
            catch(UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
            finally
            {
                // The progress window closes in every case, including when a different exception
                // propagates.
                progress.Close();
            }
            return documents;
        }
        public static PrintableDocument GeneratePrintableReminder(Reminder reminder)
        {
            return GeneratePrintableReminder(reminder, ReminderTemplateFile);
        }
        public static PrintableDocument GeneratePrintableReminder(Reminder reminder, string reminderTemplateFile)
        {
            string templateFilename = reminderTemplateFile;
            if (templateFilename == null)
            {
                MessageBox.Show("Er is geen HERINNERINGsjabloon ingesteld. Ga naar het Instellingenscherm en " +
                                "selecteer bij Documentopmaak een herinneringsjabloon.", "Geen sjabloon");
                // On failure an empty PrintableDocument is returned instead of null.
                return new PrintableDocument();
            }

            var generator = new DocumentGenerator();
            var body = ReminderBody.GetBody();

            try
            {
                generator.Template = new DocumentTemplate(templateFilename);
                generator.TemplateBody = body;
            }
            catch (IOException ex)
            {
                MessageBox.Show("Fout tijdens laden van het HERINNERINGsjabloon. Controleer of '" + templateFilename + "' beschikbaar is en correct gespeld is." +
                                Environment.NewLine + ex.Message, "Geen sjabloon");
                return new PrintableDocument();
            }
            catch (XmlException ex)
            {
                MessageBox.Show("Fout tijdens laden van het HERINNERINGsjabloon. Controleer in het XML bestand " + ex.SourceUri + " de syntax op regel " +
                                ex.LineNumber + " positie " + ex.LinePosition + "." + Environment.NewLine + ex.Message, "Fout in sjabloon");
                return new PrintableDocument();
            }

            var progress = new OnTopProgressMessage();
            // The document starts out empty, so a UriosException during generation returns that
            // empty document. This single-reminder path does not touch _reminders.
            var document = new PrintableDocument();
            try
            {
                progress.Show();
                progress.Text = "Bezig met genereren van herinneringen.";
                progress.Refresh();
                body.Reminder = reminder;

                document = generator.GenerateDocument(_fileController.GetPdfBackground(reminder.Sender));

            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
            finally
            {
                progress.Close();
            }
            return document;
        }
        public static bool CheckTemplateFiles()
        {
            // Reading through the lazy property may trigger the template lookup. Null stops with
            // one message. A path that File.Exists cannot find, including an empty one, stops with
            // a different message.
            string templateFilename = ReminderTemplateFile;
            if (templateFilename == null)
            {
                MessageBox.Show("Er is geen HERINNERINGsjabloon ingesteld. Ga naar het Instellingenscherm en " +
                            "selecteer bij Documentopmaak een herinneringsjabloon.", "Geen sjabloon");
                return false;
            }

            if (!File.Exists(templateFilename))
            {
                MessageBox.Show("Kan het opgegeven HERINNERINGsjabloon '" + templateFilename + "' niet vinden. " +
                                "Controleer de spelling en/of de eventuele netwerklocaties beschikbaar zijn.", "Geen sjabloon");
                return false;
            }
            return true;
        }
    }
}
