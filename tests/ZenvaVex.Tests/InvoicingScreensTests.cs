/*
 * Drives the invoicing classes end to end on the shared test database: concept invoices are
 * generated from an hour-fee wizard session or built directly, made final, numbered, saved as PDF,
 * e-mailed, paid, settled against escrow and reminded. ConceptForCaseActivities builds a case with
 * billed and unbilled activities and runs InvoiceGenerator on HourFeeSession's route. MakeFinal
 * turns any concept into a stored final invoice, and FinalInvoicesDated makes fixed-amount
 * invoices for chosen dates. Screen tests host panels or tabs and reach private controls by
 * reflection through Screens.Field. Office settings changed by a test are reset to empty or false
 * at its end.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;
using UriosCommon.Tests;
using Xunit;
using ZenvaVex.Commands;
using ZenvaVex.Commands.LetterSendingMethods;
using ZenvaVex.Forms.InvoiceGui;
using ZenvaVex.Forms.PaymentGui;
using ZenvaVex.Forms.ReminderGui;
using static ZenvaVex.Tests.Screens;

namespace ZenvaVex.Tests
{
    /// <summary>Invoices made, made final, saved, e-mailed, paid and reminded through the program's own invoicing classes.</summary>
    [Collection("Database")]
    public class InvoicingScreensTests
    {
        /// <summary>
        /// A fixed invoice date keeps the activity dates and the number pattern's year the same on
        /// every run, whatever today is.
        /// </summary>
        private static readonly DateTime InvoiceDate = new DateTime(2026, 3, 31);
        private readonly Employee _lawyer;
        private readonly Client _client;

        /// <summary>
        /// A new lawyer and a new client are saved for each test. The client has a billing e-mail
        /// address and SendPdfInvoice set, which the e-mail test relies on.
        /// </summary>
        public InvoicingScreensTests(DatabaseFixture db)
        {
            Screens.UseContainer();
            _lawyer = new Employee { FullName = "Iris Smit", ShortName = "IS", UserRights = LawyerPermission.AllRights };
            _lawyer.Save();
            MainForm.Instance.Employee = _lawyer;
            _client = new Client { Surname = "Jansen", Language = Language.Dutch, BillingEmailAddress = "jansen@example.nl", SendPdfInvoice = true };
            _client.Save();
        }

        /// <summary>The route of "1 dossier", "Honorarium declareren" and the hour-fee step, as the wizard's panels add it.</summary>
        internal static InvoiceWizardSession HourFeeSession(Client client, Case c, DateTime invoiceDate)
        {
            // Each AddToRoute step adds a page id, and the user inputs are stored under the page
            // that asked for them. PeriodEnd equal to the invoice date is what limits which
            // activities get billed.
            var session = new InvoiceWizardSession();
            session.AddToRoute(InvoiceType.Normal);
            const uint hourFee = (uint)InvoiceWizardSession.Choice3.HourFee, hourFeePanel = (uint)InvoiceWizardSession.Choice4.HourFee;
            session.AddToRoute(hourFee);
            session.AddUserInput(hourFee, InvoiceWizardSession.SessionKeys.ClientWithCase, new ClientBillingInformation(new Client(client.Id), c, c.EmployeeId, Guid.Empty));
            session.AddUserInput(hourFee, InvoiceWizardSession.SessionKeys.InvoiceDate, invoiceDate);
            session.AddToRoute(hourFeePanel);
            session.AddUserInput(hourFeePanel, InvoiceWizardSession.SessionKeys.PeriodEnd, invoiceDate);
            session.AddUserInput(hourFeePanel, InvoiceWizardSession.SessionKeys.Disbursements, false);
            session.AddUserInput(hourFeePanel, InvoiceWizardSession.SessionKeys.ApplyRetainer, RetainerSettlement.None);
            return session;
        }

        private ConceptInvoice ConceptForCaseActivities()
        {
            var policy = new FeePolicy { Name = "Uurtarief", Type = FeePolicyType.OneHourFee, DefaultAmount = 200M };
            policy.Save();
            // A random eight-character case number keeps cases from different tests apart, because
            // they share the database.
            var c = new Case { Name = "Jansen huur", Number = Guid.NewGuid().ToString("N").Substring(0, 8), EmployeeId = _lawyer.Id, FeePolicyId = policy.Id };
            c.Save();
            // Percentage 1M puts the whole case on this one client.
            new CaseClient { CaseId = c.Id, ClientId = _client.Id, Percentage = 1M }.Save();
            // Only the 90-minute activity, ten days before the invoice date, falls within the
            // period; the 60-minute one, five days after, is left out. At the 200 hourly default
            // that is 1.5 × 200 = 300.
            new Activity { CaseId = c.Id, EmployeeId = _lawyer.Id, Duration = 90, Factor = 1M, Date = InvoiceDate.AddDays(-10), Description = "Dagvaarding" }.Save();
            new Activity { CaseId = c.Id, EmployeeId = _lawyer.Id, Duration = 60, Factor = 1M, Date = InvoiceDate.AddDays(5), Description = "Later" }.Save();

            InvoiceWizardSession session = HourFeeSession(_client, new Case(c.Id), InvoiceDate);
            // Checks that the hand-built route landed on the case and hour-fee choices before the
            // generator runs, since the generator's result depends on them.
            Assert.Equal((uint)InvoiceWizardSession.Choice1.Case, session.Level1);
            Assert.Equal((uint)InvoiceWizardSession.Choice3.HourFee, session.Level3);
            return new InvoiceGenerator(session).CreateInvoices().Single();
        }

        /// <summary>Final invoices of 100 plus 21% VAT for the test's relation, dated the given numbers of days from today.</summary>
        private FinalInvoice[] FinalInvoicesDated(params int[] daysFromToday)
        {
            return daysFromToday.Select(days =>
            {
                // PayWithinDays 14 on a date 45 or 60 days back makes the invoice overdue today.
                var concept = new DebetConceptInvoice { ClientId = _client.Id, Date = DateTime.Today.AddDays(days), PayWithinDays = 14 };
                concept.AddFixedAmount(Guid.Empty, TurnoverType.FixedAmount, "Vast bedrag", 100M, 0.21M, 0M);
                return MakeFinal(concept);
            }).ToArray();
        }

        /// <summary>
        /// Saves the concept, builds the final invoice from a copy reloaded by id, finalizes it,
        /// and returns it read back by id so its number and totals come from the database.
        /// </summary>
        private FinalInvoice MakeFinal(ConceptInvoice concept)
        {
            concept.Save();
            FinalInvoice final = Invoice.CreateFinalInvoice(new ConceptInvoice(concept.Id));
            Assert.True(InvoiceCommands.Finalize(final, null));
            return new FinalInvoice(final.Id);
        }

        [Fact]
        public void HourFeeConceptOfACaseBillsItsActivitiesUpToThePeriodEnd()
        {
            ConceptInvoice concept = ConceptForCaseActivities();

            Assert.Equal(_client.Id, concept.ClientId);
            // Only the activity dated before the period end is on the concept.
            Assert.Single(concept.ActivityIds);
            FinalInvoice preview = Invoice.CreateFinalInvoice(concept);
            // 300 excluding VAT; with 21% VAT, 300 × 1.21 = 363.
            Assert.Equal(300M, preview.TotalExclVat);
            Assert.Equal(363M, preview.TotalAmount);
        }

        /// <summary>
        /// Searches the control tree depth first and returns the first Button whose trimmed text
        /// matches, or null if none does. Select is lazy, so the search stops at the first hit.
        /// </summary>
        private static Button FindButton(Control parent, string text) =>
            parent.Controls.OfType<Control>().Select(c => c is Button b && b.Text.Trim() == text ? b : FindButton(c, text)).FirstOrDefault(b => b != null);

        /// <summary>"1 dossier" from the cases tab: the case's client, "Honorarium declareren", the hour-fee step, then the preview of the concept.</summary>
        [Fact]
        public void WizardWalksFromTheCaseToThePreviewOfItsHourFeeInvoice()
        {
            ConceptInvoice made = ConceptForCaseActivities();
            Guid caseId = made.GetAllCaseIds().Single();
            new NewInvoiceWizard(InvoiceType.Normal, caseId).StartWizard();
            Application.DoEvents();
            // Last picks the wizard just opened, in case another window with the same title is
            // still open.
            Form wizardForm = Application.OpenForms.OfType<Form>().Last(f => f.Text == "Nieuwe declaratie(s) maken");
            FindButton(wizardForm, "Honorarium declareren").PerformClick();
            Application.DoEvents();
            FindButton(wizardForm, "Volgende").PerformClick();
            Application.DoEvents();

            var preview = Application.OpenForms.OfType<Forms.PrintPreviewGui.PrintPreviewForm>().Last();
            // After "Volgende" the wizard must be gone and a preview showing a generated document
            // must have taken its place.
            Assert.True(wizardForm.IsDisposed);
            Assert.NotEqual(Guid.Empty, preview.CurrentSourceId);
            preview.Close();
        }

        [Fact]
        public void TheInvoicesTabListsFinalInvoicesAndItsFiltersNarrowTheList()
        {
            FinalInvoice invoice = MakeFinal(ConceptForCaseActivities());
            var tab = new Tabs.InvoicesTab { Dock = DockStyle.Fill };
            using (var form = new Form { Width = 1200, Height = 800 })
            {
                form.Controls.Add(tab);
                form.Show();
                tab.Refresh();
                Application.DoEvents();
                var grid = All(tab).OfType<GridControls.InvoiceGrid>().Single();
                Func<Guid[]> shown = () => grid.GetVisibleLines<Ixmemex.DataModels.InvoiceModels.InvoiceGridLineDataModel>().Select(line => line.InvoiceId).ToArray();
                Assert.Contains(invoice.Id, shown());

                // Filter states are passed as the enum's integer written as a string. Paid-only
                // hides this unpaid invoice, unpaid-only shows it again, and debit False hides it
                // because it is a debit invoice.
                All(tab).OfType<Controls.Filter.IsPaidFilterLink>().Single().SetFilterState(((int)NoPartialYes.Yes).ToString());
                Assert.DoesNotContain(invoice.Id, shown());
                All(tab).OfType<Controls.Filter.IsPaidFilterLink>().Single().SetFilterState(((int)NoPartialYes.No).ToString());
                Assert.Contains(invoice.Id, shown());
                All(tab).OfType<Controls.Filter.IsDebetFilterLink>().Single().SetFilterState(((int)Trivalent.False).ToString());
                Assert.DoesNotContain(invoice.Id, shown());
            }
        }

        [Fact]
        public void MadeFinalItGetsTheNextNumberAndIsSavedAsPdf()
        {
            Configuration.Instance.SetOfficeSetting("InvoicesNumberPattern", "Z{YYYY}-{NNN}");
            try
            {
                FinalInvoice first = MakeFinal(ConceptForCaseActivities());
                FinalInvoice second = MakeFinal(ConceptForCaseActivities());
                Assert.False(first.IsConcept);
                Assert.Matches(@"^Z2026-\d{3}$", first.Number);
                // Substring(6) skips the prefix letter, four-digit year and dash, so consecutive
                // finals must give numbers n and n + 1.
                Assert.Equal(int.Parse(first.Number.Substring(6)) + 1, int.Parse(second.Number.Substring(6)));

                string folder = Path.Combine(Path.GetTempPath(), "pdf" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(folder);
                var pdf = new SaveAsPdf { Document = first, OutputFolder = folder, SaveSendOrPrintSpecification = false };
                pdf.Send();
                Assert.True(File.Exists(pdf.OutputFile));
                // Every PDF file starts with the four bytes %PDF.
                Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(File.ReadAllBytes(pdf.OutputFile), 0, 4));
                Assert.True(CommandsHelper.IsPdfAlreadyCreated(pdf, folder));
                Directory.Delete(folder, true);
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("InvoicesNumberPattern", string.Empty);
            }
        }

        /// <summary>
        /// The specification as the preview and the printer draw it (DocumentPrinter.DrawPage): a name too long for the
        /// narrow "Wie" column shows only its first line, which fits whole in its box, and leaves the rest of its column empty.
        /// </summary>
        [Fact]
        public void SpecificationTextStaysInItsBox()
        {
            _lawyer.FullName = "Iris van der Smit-Hoogendoorn";
            _lawyer.Save();
            PrintablePage page = InvoiceCommands.GeneratePrintableSpecification(MakeFinal(ConceptForCaseActivities())).Pages[0];
            TextElement name = page.Elements.OfType<TextElement>().Single(t => t.Text == _lawyer.FullName);
            // Blanking every other text element leaves only the name's ink on the page, so dark
            // pixels in its column can be counted as the name.
            foreach (TextElement other in page.Elements.OfType<TextElement>().Where(t => t != name)) other.Text = string.Empty;

            using (var bitmap = new System.Drawing.Bitmap(2100, 2970))
            {
                // At 254 dpi one millimetre is ten pixels, which is why the scan below multiplies
                // the element's position and size by 10.
                bitmap.SetResolution(254, 254);
                using (var graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.Clear(System.Drawing.Color.White);
                    DocumentPrinter.DrawPage(graphics, page);
                }
                int inside = 0, below = 0, lines = 0, before = 0;
                // Scans each row from the top of the name's box to the bottom of the bitmap,
                // counting dark pixels inside the box's width. Rows past the box's bottom add to
                // below; a dark row inside the box right after a blank row starts a new line.
                for (int y = (int)(name.Y * 10); y < 2970; y++)
                {
                    int dark = 0;
                    for (int x = (int)(name.X * 10); x < (name.X + name.Width) * 10; x++)
                        if (bitmap.GetPixel(x, y).GetBrightness() < 0.5f) dark++;
                    if (y > (name.Y + name.Height) * 10) below += dark;
                    else
                    {
                        inside += dark;
                        if (dark > 0 && before == 0) lines++;
                    }
                    before = dark;
                }
                Assert.True(inside > 100, inside + " dark pixels in the box");
                // Only the first line, which fits whole: nothing of the wrapped line that would end below the box.
                Assert.Equal(1, lines);
                Assert.Equal(0, below);
            }
        }

        [Fact]
        public void FinalInvoiceIsEmailedWithItsPdfThroughTheSmtpServerOfTheSettings()
        {
            using (var smtp = new FakeSmtpServer())
            {
                Configuration.Instance.SetOfficeSetting("EmailSmtpServer", "127.0.0.1");
                Configuration.Instance.SetOfficeSetting("EmailSmtpPort", smtp.Port);
                Configuration.Instance.SetOfficeSetting("EmailSmtpUseSsl", false);
                Configuration.Instance.SetOfficeSetting("EmailSenderAddress", "kantoor@example.nl");
                // An empty string from CheckMailSettings means the settings just written are
                // accepted.
                Assert.Equal(string.Empty, Global.CheckMailSettings());
                FinalInvoice invoice = MakeFinal(ConceptForCaseActivities());

                // For this client the invoice's sending method has to be e-mail; Send then
                // delivers one message to the local SMTP server, addressed to the client with a
                // .pdf attachment.
                SendingMethod method = SendingMethod.GetInvoiceSendingMethod(invoice);
                Assert.IsType<SendByEmail>(method);
                method.Send();

                string message = Assert.Single(smtp.Messages);
                Assert.Contains("jansen@example.nl", message);
                Assert.Contains(".pdf", message);
                Configuration.Instance.SetOfficeSetting("EmailSmtpServer", string.Empty);
            }
        }

        [Fact]
        public void PaymentEnteredOnThePaymentPanelLeavesTheRestOpen()
        {
            FinalInvoice invoice = MakeFinal(ConceptForCaseActivities());
            var panel = new PaymentPanel();
            using (var form = new Form { Width = 600, Height = 500 })
            {
                form.Controls.Add(panel);
                panel.SetInvoice(invoice);
                form.Show();
                Application.DoEvents();
                // Fetches the panel's private amount box directly through reflection, as
                // Screens.Field does elsewhere.
                var amount = (FlatTextBox)typeof(PaymentPanel).GetField("_textAmount", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(panel);
                amount.DecimalValue = 100M;
                Assert.True(panel.Save());
            }

            var paid = new FinalInvoice(invoice.Id);
            Assert.Equal(100M, paid.AmountPaid);
            // 363 less the 100 paid leaves 263 to pay, and the invoice is not settled.
            Assert.Equal(263M, paid.AmountToPay);
            Assert.NotEqual(Trivalent.True, paid.IsSettled);
        }

        /// <summary>
        /// "verrekening derdengeld" with the case chosen but the amount left empty: the payment is refused and the case's
        /// escrow account gets no line for it; with the amount filled in, one settlement line for that payment.
        /// </summary>
        [Fact]
        public void EscrowSettlementRefusedForAMissingAmountLeavesNoLineInTheEscrowAccount()
        {
            ConceptInvoice concept = ConceptForCaseActivities();
            Guid caseId = concept.GetAllCaseIds().Single();
            FinalInvoice invoice = MakeFinal(concept);
            // Puts 500 into the case's escrow account; the settlement below should add exactly one
            // line next to it.
            new ThirdPartyPayment { CaseId = caseId, Amount = 500M, Description = "Ontvangen" }.Save();
            Configuration.Instance.SetOfficeSetting("ModuleThirdPartyPaymentAdministration", true);
            try
            {
                var panel = new PaymentPanel();
                using (var form = new Form { Width = 600, Height = 500 })
                using (var timer = new Timer { Interval = 100 })
                {
                    // Answers the validation message as a user would.
                    timer.Tick += (sender, e) => Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList().ForEach(f => f.Close());
                    form.Controls.Add(panel);
                    panel.SetInvoice(invoice);
                    form.Show();
                    Application.DoEvents();
                    Field<RadioButton>(panel, "_radioThirdPartyAccount").Checked = true;
                    Field<RadioButtonList>(panel, "_listCases").CheckItem(caseId);
                    var amount = Field<FlatTextBox>(panel, "_textAmount");
                    amount.Text = string.Empty;
                    timer.Start();
                    // With the amount empty, Save returns false after a validation message, which
                    // the timer closes. Filling in 100 then lets the same panel save.
                    Assert.False(panel.Save());
                    amount.DecimalValue = 100M;
                    Assert.True(panel.Save());
                }
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting("ModuleThirdPartyPaymentAdministration", false);
            }

            var escrow = new ThirdPartyPaymentList();
            escrow.ReadList(new ThirdPartyPaymentFilter { CaseId = caseId });
            // The escrow account holds the 500 received and a -100 settlement line, and no line
            // from the refused attempt.
            Assert.Equal(new[] { -100M, 500M }, escrow.Select(line => line.Amount).OrderBy(a => a));
            // The negative line's payment id leads back to a payment of this invoice.
            Assert.Equal(invoice.Id, new Payment(escrow.Single(line => line.Amount < 0).InvoicePaymentId).InvoiceId);
        }

        /// <summary>
        /// The e-mail tab of a concept with its own message, while the standard message is an empty HTML text: the tab
        /// shows the concept's own text, and saving keeps it.
        /// </summary>
        [Fact]
        public void OwnEmailMessageOfAConceptIsShownAndKeptWhenTheStandardMessageIsEmpty()
        {
            string key = "EmailHTMLBody" + LanguageTools.Instance.GetRFC4646(Language.Dutch);
            // Sets the Dutch standard message to a paragraph holding only a non-breaking space,
            // empty as text but not as HTML; the key is reset in the finally block.
            Configuration.Instance.SetOfficeSetting(key, "<p>&nbsp;</p>");
            ConceptInvoice concept = ConceptForCaseActivities();
            concept.Save();
            new Email { InvoiceId = concept.Id, To = "jansen@example.nl", Subject = "Uw declaratie", Body = "Geachte heer Jansen," }.Save();
            try
            {
                var invoice = new ConceptInvoice(concept.Id);
                var panel = new Forms.InvoiceGui.Edit.EmailPanel();
                panel.ReadProperties(invoice);
                using (Host(panel))
                {
                    Assert.Equal("Geachte heer Jansen,", All(panel).Single(c => c.Name == "textBodyMessage").Text);
                    panel.WriteProperties(invoice);
                }
            }
            finally
            {
                Configuration.Instance.SetOfficeSetting(key, string.Empty);
            }

            // Read back from the database after WriteProperties, the concept still carries its own
            // body text.
            Assert.Equal("Geachte heer Jansen,", new ConceptInvoice(concept.Id).Email.Body);
        }

        /// <summary>The "Bedragen" tab of a new concept lists the client's final invoice that is still open, not the paid one.</summary>
        [Fact]
        public void AmountsTabOfAConceptListsTheOpenInvoicesOfItsClient()
        {
            var finals = FinalInvoicesDated(-60, -45);
            // Pays the first invoice in full with its AmountToPay, 121, so only the second one is
            // still open.
            new Payment { InvoiceId = finals[0].Id, Amount = finals[0].AmountToPay, Type = PaymentType.Received }.Save();
            var newConcept = new DebetConceptInvoice { ClientId = _client.Id, Date = DateTime.Today, PayWithinDays = 14 };
            newConcept.Save();

            var panel = new Forms.InvoiceGui.Edit.AmountsPanel();
            panel.ReadProperties(new DebetConceptInvoice(newConcept.Id));
            using (Host(panel))
            {
                var listed = Field<CheckBoxList>(panel, "_checkBoxListNonPaidInvoices").CheckBoxes.Select(box => ((FinalInvoice)box.Tag).Id);
                // Equal on the whole sequence also rules out the paid invoice, or any other, being
                // listed.
                Assert.Equal(new[] { finals[1].Id }, listed);
            }
        }

        /// <summary>"Bedrag crediteren", "Verrekenen: ja, met": the client's final debit invoice is offered to offset the credit against.</summary>
        [Fact]
        public void ACreditedAmountCanBeOffsetAgainstAFinalInvoiceOfTheClient()
        {
            FinalInvoice debit = FinalInvoicesDated(-30).Single();
            var panel = new CreditAmountPanel();
            using (Host(panel))
            {
                // The client is chosen by putting its id on the text box's Tag and calling the
                // private handler that runs when the search is left, as if the user had picked the
                // client.
                Field<FlatTextBox>(panel, "_textClient").Tag = _client.Id;
                typeof(CreditAmountPanel).GetMethod("OnClientSearchLeaveOrSelectionChanged", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(panel, new object[] { null, EventArgs.Empty });
                // Choosing the debit invoice by id must put that id on the invoice text box's Tag,
                // which is where the panel keeps the chosen invoice.
                Field<Forms.CoupleData>(panel, "_searchInvoice").SetId(debit.Id);
                Assert.Equal(debit.Id, Field<FlatTextBox>(panel, "_textInvoice").Tag);
            }
        }

        [Fact]
        public void RemindersAreGeneratedForTheOverdueInvoicesOfAClient()
        {
            var overdue = FinalInvoicesDated(-60, -45);

            var session = new ReminderWizardSession();
            const uint firstReminderPage = 0x20000000u;
            session.AddToRoute(firstReminderPage);
            session.AddUserInput(firstReminderPage, ReminderWizardSession.SessionKeys.ReminderType, ReminderType.FirstReminder);
            session.AddUserInput(firstReminderPage, ReminderWizardSession.SessionKeys.ReminderDate, DateTime.Today);
            // GetInvoicesToRemind looks at the whole database, not only this client, so invoices
            // of other tests get reminders too; the reminder for this client is picked out below.
            foreach (FinalInvoice invoice in new ReminderLogic(LetterSender.Office, DateTime.Today).GetInvoicesToRemind(ReminderType.FirstReminder))
                session.AddUserInput(firstReminderPage, ReminderWizardSession.SessionKeys.InvoiceId, invoice.Id);

            Reminder reminder = new ReminderGenerator(session).CreateReminders().Single(r => r.ClientId == _client.Id);
            Assert.Equal(ReminderType.FirstReminder, reminder.Type);
            Assert.Equal(overdue.Select(i => i.Id).OrderBy(id => id), reminder.InvoiceIds.OrderBy(id => id));
            // Two invoices of 100 plus 21% VAT each: 2 × 121 = 242.
            Assert.Equal(242M, reminder.InvoicesSum);
        }
    }
}
