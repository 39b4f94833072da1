/*
 * Drives the invoicing screens end to end on the shared database. Concept invoices are made final
 * from the new-invoice wizard's concept list or from its preview, either on paper or by e-mail to
 * a local fake SMTP server. Final invoices and relations are exported to files. The constructor
 * saves a lawyer with all rights as the main form's employee, plus one client. SavedConcept builds
 * an hour-fee case with one hour of work for that client and saves the concept generated from it.
 * Answering clicks through each modal dialog an action opens and returns what those dialogs said,
 * so tests can assert on exactly which ones appeared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;
using Xunit;
using ZenvaVex.Forms;
using ZenvaVex.Forms.InvoiceGui;
using ZenvaVex.Forms.PrintPreviewGui;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>Concept invoices made final from the wizard's concept list, final invoices and relations exported, as a user runs them.</summary>
    [Collection("Database")]
    public class InvoiceFinalAndExportTests
    {
        /// <summary>
        /// Saved in each test's constructor. It is the lawyer of every case and activity that
        /// SavedConcept makes.
        /// </summary>
        private readonly Employee _lawyer;
        /// <summary>
        /// The client of every case that SavedConcept makes. The e-mail test sets its billing
        /// address and PDF flag.
        /// </summary>
        private readonly Client _client;

        public InvoiceFinalAndExportTests(DatabaseFixture db)
        {
            Screens.UseContainer();
            _lawyer = new Employee { FullName = "Eva Dekker", ShortName = "ED", UserRights = LawyerPermission.AllRights };
            _lawyer.Save();
            MainForm.Instance.Employee = _lawyer;
            _client = new Client { Surname = "Visser" };
            _client.Save();
        }

        /// <summary>A concept invoice of an hour-fee case, saved as the concept list shows it.</summary>
        private ConceptInvoice SavedConcept(DateTime invoiceDate)
        {
            // Each call makes a new policy and case. The case number is cut from a new Guid, so
            // every call's case has its own number.
            var policy = new FeePolicy { Name = "Uurtarief", Type = FeePolicyType.OneHourFee, DefaultAmount = 200M };
            policy.Save();
            var c = new Case { Name = "Visser huur", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _lawyer.Id, FeePolicyId = policy.Id };
            c.Save();
            // The client takes the whole case, with a share of 1M.
            new CaseClient { CaseId = c.Id, ClientId = _client.Id, Percentage = 1M }.Save();
            // One 60-minute activity at factor 1, dated three days before the invoice date so that
            // it falls before it.
            new Activity { CaseId = c.Id, EmployeeId = _lawyer.Id, Duration = 60, Factor = 1M, Date = invoiceDate.AddDays(-3), Description = "Advies" }.Save();

            // The session comes from InvoicingScreensTests.HourFeeSession. Single checks that the
            // generator makes exactly one concept from it.
            ConceptInvoice concept = new InvoiceGenerator(InvoicingScreensTests.HourFeeSession(_client, new Case(c.Id), invoiceDate)).CreateInvoices().Single();
            concept.Save();
            return concept;
        }

        /// <summary>
        /// Exposes the report wizard's _wizardForm, so a test can reach its current panel and its
        /// buttons.
        /// </summary>
        private class OpenReportWizard : Forms.ReportGui.ReportWizard
        {
            public PathWizardForm Form => _wizardForm;
        }

        private static void Choose(PathWizardForm form, uint code)
        {
            // Path steps are buttons tagged with their choice code. The one whose uint tag equals
            // code is clicked, then messages run so the next panel shows.
            form.CurrentPanel.Controls.OfType<Button>().Single(b => b.Tag is uint tag && tag == code).PerformClick();
            Application.DoEvents();
        }

        /// <summary>
        /// Unlike FindButton in the case-entry tests, First throws when no button matches, so a
        /// missing button fails the test at this point.
        /// </summary>
        private static Button FindButton(Control parent, string text) => All(parent).OfType<Button>().First(b => b.Text.Trim() == text);

        /// <summary>
        /// Runs the action while a timer answers the modal dialogs as a user would: OK on the making-final form, the
        /// file name typed into a save dialog, No (or OK) on message boxes; gives their captions and messages.
        /// </summary>
        private static List<string> Answering(Action action, string saveAs = null, Action<Form> makingFinal = null)
        {
            var dialogs = new List<string>();
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (sender, e) =>
                {
                    foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                    {
                        // A form that has a non-public msgbox_text field is treated as a message
                        // box and recorded by that text. Every other form is recorded by its
                        // caption.
                        string message = open.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic)?.GetValue(open) as string;
                        dialogs.Add(message ?? open.Text);
                        // The making-final form first gets the caller's changes, then OK.
                        if (open is MakingFinalForm)
                        {
                            makingFinal?.Invoke(open);
                            FindButton(open, "OK").PerformClick();
                        }
                        else if (message == null && saveAs != null)
                        {
                            // A form without message text is treated as a save dialog when saveAs
                            // is given. The file name goes into its editable plain ComboBox, then
                            // Save is clicked.
                            All(open).OfType<ComboBox>().Single(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = saveAs;
                            FindButton(open, "Save").PerformClick();
                        }
                        else
                        {
                            // Everything else, every message box included, gets No as its result
                            // and is closed.
                            open.DialogResult = DialogResult.No;
                            open.Close();
                        }
                    }
                };
                timer.Start();
                action();
            }
            return dialogs;
        }

        /// <summary>
        /// "Concept declaraties beheren": the concept ticked, OK, then "Definitief maken" in the preview: the invoice is made
        /// final and printed on paper (the default printer; CUPS's PDF printer here), and the preview closes.
        /// </summary>
        [Fact]
        public void MadeFinalFromTheConceptListThePreviewCloses()
        {
            ConceptInvoice concept = SavedConcept(DateTime.Today);
            // AllConcept, cast to uint and passed with no case, opens the wizard on the list of
            // concept invoices.
            new NewInvoiceWizard((uint)InvoiceWizardSession.Choice1.AllConcept, Guid.Empty).StartWizard();
            Application.DoEvents();
            Form wizardForm = Application.OpenForms.OfType<Form>().Last(f => f.Text == "Nieuwe declaratie(s) maken");
            var grid = All(wizardForm).OfType<GridControls.ConceptInvoiceGrid>().Single();
            // Only the concept saved here is ticked, so only it is made final.
            grid.CheckRows(new[] { concept.Id });
            FindButton(wizardForm, "OK").PerformClick();
            Application.DoEvents();
            PrintPreviewForm preview = Application.OpenForms.OfType<PrintPreviewForm>().Last();

            // The making-final form must be the only dialog. Any message box, for example about
            // the printer, would appear in the list and fail the comparison.
            List<string> dialogs = Answering(() => FindButton(preview, "Definitief maken").PerformClick());
            Application.DoEvents();

            // Loaded as a FinalInvoice with the concept's id: making it final keeps the id and
            // clears IsConcept.
            Assert.False(new FinalInvoice(concept.Id).IsConcept);
            Assert.Equal(new[] { "Definitief maken" }, dialogs);
            Assert.True(preview.IsDisposed);
        }

        /// <summary>"1 dossier", "Honorarium declareren", Volgende; in the preview "Opslaan als concept", then "Definitief maken": the saved concept is made final.</summary>
        [Fact]
        public void SavedAsConceptInTheNewInvoicePreviewItIsThenMadeFinal()
        {
            // The concept is made and then deleted only to leave a case with unbilled work. The
            // wizard then builds a new invoice for that case.
            ConceptInvoice made = SavedConcept(DateTime.Today);
            Guid caseId = made.GetAllCaseIds().Single();
            made.Delete();
            new NewInvoiceWizard(InvoiceType.Normal, caseId).StartWizard();
            Application.DoEvents();
            Form wizardForm = Application.OpenForms.OfType<Form>().Last(f => f.Text == "Nieuwe declaratie(s) maken");
            FindButton(wizardForm, "Honorarium declareren").PerformClick();
            Application.DoEvents();
            FindButton(wizardForm, "Volgende").PerformClick();
            Application.DoEvents();
            PrintPreviewForm preview = Application.OpenForms.OfType<PrintPreviewForm>().Last();
            // The id of the invoice shown in the preview. It is checked once the invoice has been
            // saved as concept and then made final.
            Guid id = preview.CurrentSourceId;

            // Any dialog from saving as concept is answered with No and not checked; only the
            // making-final dialogs are compared.
            Answering(() => FindButton(preview, "Opslaan als concept").PerformClick());
            List<string> dialogs = Answering(() => FindButton(preview, "Definitief maken").PerformClick());

            Assert.Equal(new[] { "Definitief maken" }, dialogs);
            Assert.False(new FinalInvoice(id).IsConcept);
        }
    
        /// <summary>
        /// Documentenbeheer > Declaraties en herinneringen saved as it opens (no PDF folder), then "Definitief maken" by
        /// e-mail with "Kopie opslaan als pdf in" a folder: the invoice is mailed, its copy lands in that folder and the
        /// preview closes.
        /// </summary>
        [Fact]
        public void MadeFinalByEmailWithoutAPdfFolderSettingItsCopyIsSaved()
        {
            // The settings page is saved unchanged, as when a user opens it and saves.
            var settings = new Forms.SettingsGui.Documents.InvoiceAndReminderSettings();
            using (Host(settings)) settings.Save();
            // Electronic billing is turned on and the client is given a billing e-mail with PDF
            // invoices, so the making-final form can offer the e-mail path.
            Configuration.Instance.SetOfficeSetting("ModuleElectronicBilling", true);
            _client.BillingEmailAddress = "visser@example.nl";
            _client.SendPdfInvoice = true;
            _client.Save();
            ConceptInvoice concept = SavedConcept(DateTime.Today);
            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "copy" + Guid.NewGuid().ToString("N"))).FullName;
            // A fake SMTP server on the local machine. The office mail settings point at its port
            // for this test.
            using (var smtp = new UriosCommon.Tests.FakeSmtpServer())
            {
                Configuration.Instance.SetOfficeSetting("EmailSmtpServer", "127.0.0.1");
                Configuration.Instance.SetOfficeSetting("EmailSmtpPort", smtp.Port);
                Configuration.Instance.SetOfficeSetting("EmailSmtpUseSsl", false);
                Configuration.Instance.SetOfficeSetting("EmailSenderAddress", "kantoor@example.nl");
                new NewInvoiceWizard((uint)InvoiceWizardSession.Choice1.AllConcept, Guid.Empty).StartWizard();
                Application.DoEvents();
                Form wizardForm = Application.OpenForms.OfType<Form>().Last(f => f.Text == "Nieuwe declaratie(s) maken");
                All(wizardForm).OfType<GridControls.ConceptInvoiceGrid>().Single().CheckRows(new[] { concept.Id });
                FindButton(wizardForm, "OK").PerformClick();
                Application.DoEvents();
                PrintPreviewForm preview = Application.OpenForms.OfType<PrintPreviewForm>().Last();

                List<string> dialogs = Answering(() => FindButton(preview, "Definitief maken").PerformClick(), makingFinal: form =>
                {
                    // In the making-final form the test chooses electronic invoicing, a PDF copy,
                    // and the temporary folder as the copy's destination.
                    All(form).OfType<RadioButton>().Single(r => r.Text == "Elektronisch factureren").Checked = true;
                    All(form).OfType<CheckBox>().Single(c => c.Text == "Kopie opslaan als pdf in").Checked = true;
                    Field<TextBox>(((MakingFinalForm)form).MakingFinalPanel, "_textOutputFolder").Text = folder;
                });
                // Reset before the asserts, so a failing assertion does not leave mail and
                // e-billing on for later tests in the collection.
                Configuration.Instance.SetOfficeSetting("EmailSmtpServer", string.Empty);
                Configuration.Instance.SetOfficeSetting("ModuleElectronicBilling", false);

                Assert.Equal(new[] { "Definitief maken" }, dialogs);
                // Exactly one mail must reach the fake server and exactly one PDF must land in the
                // folder.
                Assert.Single(smtp.Messages);
                Assert.Single(Directory.GetFiles(folder, "*.pdf"));
                Assert.True(preview.IsDisposed);
            }
            Directory.Delete(folder, true);
        }

        /// <summary>Extra > Rapportages > Exporteren > AccountView: the period's final invoices are listed ticked, and Exporteren writes the ticked ones.</summary>
        [Fact]
        public void TheTickedInvoicesOfThePeriodAreExported()
        {
            // The first day of last month. With today in month 5, lastMonth is day 1 of month 4
            // and the invoice below is dated day 10 of month 4, inside the export period.
            DateTime lastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            ConceptInvoice concept = SavedConcept(lastMonth.AddDays(9));
            // Made final in code, so only the export runs through screens. The number is read back
            // from the stored final invoice.
            FinalInvoice final = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
            Assert.True(Commands.InvoiceCommands.Finalize(final, null));
            string number = new FinalInvoice(final.Id).Number;

            Configuration.Instance.SetOfficeSetting("ModuleExportSnelStart", true);
            var wizard = new OpenReportWizard();
            wizard.StartWizard();
            PathWizardForm form = wizard.Form;
            string file = Path.Combine(Path.GetTempPath(), "accountview" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                Application.DoEvents();
                // First Export, then AccountView invoices. The second choice shows the grid of the
                // period's invoices with their rows ticked.
                Choose(form, Forms.ReportGui.ReportWizardSession.CHOICE1_REPORT_EXPORT);
                Choose(form, Forms.ReportGui.ReportWizardSession.CHOICE2_EXPORT_ACCOUNT_VIEW_DECLARATIES);
                var grid = All(form).OfType<GridControls.ExportInvoiceGrid>().Single();
                Assert.Contains(final.Id, grid.GetCheckedRowIds());

                // The save dialog gets the temporary file name. The message box after it must
                // report the export and name that path.
                List<string> dialogs = Answering(() => FindButton(form, "Exporteren").PerformClick(), file);

                Assert.Contains(dialogs, d => d.Contains("declaratie(s) geëxporteerd naar " + file));
                // The file must hold the invoice's number in an INV_NR element.
                Assert.Contains("<INV_NR>" + number + "</INV_NR>", File.ReadAllText(file));
            }
            finally
            {
                // finally closes the wizard and deletes the file even when an assertion fails.
                form.Close();
                File.Delete(file);
            }
        }

        /// <summary>The export's list of last month's invoices, left open while invoices of today are made final (one saved as concept first, one not): neither is added to it, so neither is ticked for export.</summary>
        [Fact]
        public void InvoicesMadeFinalOutsideTheExportPeriodAreNotAddedToItsList()
        {
            DateTime lastMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-1);
            // A grid from the first to the last day of last month. With lastMonth on day 1 of
            // month 4, adding a month and taking away a day gives the last day of month 4.
            var grid = new GridControls.ExportInvoiceGrid(lastMonth, lastMonth.AddMonths(1).AddDays(-1), Guid.Empty);
            // The grid stays shown while both invoices, dated today, are made final. Neither may
            // turn up among its ticked rows.
            using (Host(grid))
            {
                var saved = new DebetConceptInvoice { ClientId = _client.Id, Date = DateTime.Today, PayWithinDays = 14 };
                saved.AddFixedAmount(Guid.Empty, TurnoverType.FixedAmount, "Vast bedrag", 100M, 0.21M, 0M);
                saved.Save();
                // Never saved: it is made final straight from memory, the second of the two paths
                // covered here.
                var unsaved = new DebetConceptInvoice { ClientId = _client.Id, Date = DateTime.Today, PayWithinDays = 14 };
                unsaved.AddFixedAmount(Guid.Empty, TurnoverType.FixedAmount, "Vast bedrag", 200M, 0.21M, 0M);

                Assert.True(Commands.InvoiceCommands.Finalize(Invoice.CreateFinalInvoice(new ConceptInvoice(saved.Id)), null));
                Assert.True(Commands.InvoiceCommands.Finalize(Invoice.CreateFinalInvoice(unsaved), null));
                Application.DoEvents();

                Assert.False(new FinalInvoice(saved.Id).IsConcept);
                Assert.False(new FinalInvoice(unsaved.Id).IsConcept);
                // Neither id may be among the ticked rows, though both invoices are now final.
                Assert.DoesNotContain(grid.GetCheckedRowIds(), id => id == saved.Id || id == unsaved.Id);
            }
        }

        /// <summary>
        /// Relaties: "Exporteer als vCard" of a person and of an organisation's contact person (N: surname with its prefix;
        /// given name; initials as additional names), and "Exporteer naar Excel" for a mailing, which gives a line for each
        /// contact person of an organisation.
        /// </summary>
        [Fact]
        public void RelationsAreExportedWithTheirFullSurnamesAndContactPersons()
        {
            var person = new Client { Type = ClientType.PrivatePerson, Initials = "K.", FirstName = "Karel", LastNamePrefix = "van der", Surname = "Berg", Sex = Gender.Male.DbValue };
            person.Save();
            // A unique company name, so the test can pick this organisation's rows out of a
            // mailing of every relation in the shared database.
            string company = "Mailing " + Guid.NewGuid().ToString("N").Substring(0, 6) + " BV";
            var organisation = new Client { Type = ClientType.ManyContactPersons, CompanyName = company, StreetName = "Kade", StreetNumber = "5", PostalCode = "2345 BC", City = "Delft" };
            organisation.ContactPersons.Add(new ContactPerson { Initials = "A.", FirstName = "Anna", SurnamePrefix = "de", Surname = "Wit", Sex = Gender.Female.DbValue });
            organisation.ContactPersons.Add(new ContactPerson { Initials = "P.", FirstName = "Piet", Surname = "Kok", Sex = Gender.Male.DbValue });
            organisation.Save();
            string folder = Path.Combine(Path.GetTempPath(), "relations" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                // The save dialog gets the .vcf path. The null second argument exports the person
                // itself, while the next call passes a contact person.
                Answering(() => Commands.ClientCommands.ExportClientToVCard(new Client(person.Id), null), Path.Combine(folder, "person.vcf"));
                Assert.Contains("N:van der Berg;Karel;K.;;\r\n", File.ReadAllText(Path.Combine(folder, "person.vcf")));
                var saved = new Client(organisation.Id);
                Answering(() => Commands.ClientCommands.ExportClientToVCard(saved, saved.ContactPersons.Single(p => p.Surname == "Wit")), Path.Combine(folder, "contact.vcf"));
                Assert.Contains("N:de Wit;Anna;A.;;\r\n", File.ReadAllText(Path.Combine(folder, "contact.vcf")));

                // The clients tab is put into a sized form and shown, so its list is loaded before
                // the export runs.
                var tab = new Tabs.ClientsTab { Dock = DockStyle.Fill };
                using (var form = new Form { Width = 1200, Height = 800 })
                {
                    form.Controls.Add(tab);
                    form.Show();
                    tab.Refresh();
                    Application.DoEvents();
                    // The mailing export is non-public, so it is called by reflection with false
                    // as its one argument.
                    MethodInfo mailing = typeof(Tabs.ClientsTab).GetMethod("ExportToXlsxForMailMerge", BindingFlags.Instance | BindingFlags.NonPublic);
                    Answering(() => mailing.Invoke(tab, new object[] { false }), Path.Combine(folder, "mailing.xlsx"));
                }
                using (var workbook = new ClosedXML.Excel.XLWorkbook(Path.Combine(folder, "mailing.xlsx")))
                {
                    // The first four columns of every used row; row 0 is the header.
                    var rows = workbook.Worksheet(1).RowsUsed().Select(row => Enumerable.Range(1, 4).Select(i => row.Cell(i).GetString()).ToArray()).ToList();
                    Assert.Equal(new[] { "Bedrijfsnaam", "Aanhef", "MwDhr", "Naam" }, rows[0]);
                    // This organisation's rows, sorted by the Naam column so the two contact lines
                    // come in a fixed order. Two lines check that each contact person gets its own
                    // line.
                    var lines = rows.Where(row => row[0] == company).OrderBy(row => row[3]).ToList();
                    Assert.Equal(2, lines.Count);
                    // The salutation capitalises the surname prefix, while Naam keeps it in lower
                    // case after the initials.
                    Assert.Equal(new[] { company, "Geachte mevrouw De Wit", "Mw.", "A. de Wit" }, lines[0]);
                    Assert.Equal("P. Kok", lines[1][3]);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
