/*
 * Drives the invoice commands of the desktop client: starting the creation wizard, finalizing
 * invoices with a claimed number, rendering invoices and specifications from XML templates,
 * previewing, printing or sending them, and caching delivery statuses from the external document
 * service. Template paths come from a personalized file in the file store or else from
 * configuration, and are cached in static fields. ShowInvoices builds a preview from freshly
 * loaded invoices and records them in _finalInvoices; the preview's print button then reaches
 * PrintInvoices, which reuses that list and the preview's specification choice. The batch
 * PrintInvoices overload can finalize each invoice through Finalize before handing it to a sending
 * method, copy printing and PDF output. Every field is static and shared across calls.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using Norlania.Library;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using EConnectApi.Definitions;
using ZenvaVex.Commands.LetterSendingMethods;
using ZenvaVex.Forms;
using ZenvaVex.Forms.InvoiceGui;
using ZenvaVex.Forms.PaymentGui;
using ZenvaVex.Forms.PrintPreviewGui;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.Modules;
using UriosCommon.Printing;
using System.Threading.Tasks;
using Ixmemex.DataModels.FileModels;
using Ixmemex.DataControllers.FileControllers;
using Autofac;

namespace ZenvaVex.Commands
{
    internal static class InvoiceCommands
    {
        /// <summary>
        /// Preview form most recently opened by ShowInvoices. PrintInvoices reads its specification
        /// checkbox, and the batch printer closes it after a successful final print. Nothing in
        /// this class resets it, so later prints still read it after the form has closed.
        /// </summary>
        private static PrintPreviewForm _previewForm;
        /// <summary>
        /// Invoices behind the last set of printable documents built by CreatePrintableInvoices.
        /// Each call replaces the list, and PrintInvoices uses it when it is given no ids.
        /// </summary>
        private static IList<FinalInvoice> _finalInvoices;

        /// <summary>
        /// Time of the last status-cache reset. GetInvoiceStatus drops the cache once more than an
        /// hour has passed since this moment.
        /// </summary>
        private static DateTime _timeChangedStatuses = DateTime.Now;
        /// <summary>
        /// Status text per invoice id, filled by GetInvoiceStatus. Null means the cache must be
        /// rebuilt on the next call.
        /// </summary>
        private static Dictionary<Guid, string> _dictionaryStatuses = null;
        /// <summary>
        /// Serializes additions to _dictionaryStatuses made from the parallel status lookups.
        /// </summary>
        private static readonly object _statusesLock = new object();

        /// <summary>
        /// Resolved from the Autofac container when the class is first used, so the container must
        /// be built before any member here is touched.
        /// </summary>
        private static FileController _fileController = GlobalMethods.AutofacContainer.Resolve<FileController>();
        private static LocalConfig _localConfig = GlobalMethods.AutofacContainer.Resolve<LocalConfig>();

        /// <summary>
        /// Cached template paths, filled lazily by the properties below. Assigning null through a
        /// setter makes the next read resolve the path again.
        /// </summary>
        private static string _invoiceTemplateFile;
        private static string _specificationTemplateFile;

        /// <summary>
        /// Starts the new-invoice wizard with no preselection. A UriosException is shown to the
        /// user through its user message instead of propagating.
        /// </summary>
        public static void CreateInvoices()
        {
            try
            {
                new NewInvoiceWizard().StartWizard();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <summary>
        /// Same as CreateInvoices, but passes the button id and object id to the wizard so it
        /// starts from that context.
        /// </summary>
        public static void CreateInvoice(uint buttonId, Guid objectId)
        {
            try
            {
                new NewInvoiceWizard(buttonId, objectId).StartWizard();
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <summary>
        /// The invoice getter resolves the path again whenever the cached value is null or empty.
        /// </summary>
        public static string InvoiceTemplateFile
        {
            get
            {
                if (string.IsNullOrEmpty(_invoiceTemplateFile))
                {
                    _invoiceTemplateFile = GetTemplateFile("InvoiceTemplateFile", "Arial 01.xml", "Invoices", "InvoiceTemplate");
                }
                return _invoiceTemplateFile;
            }
            set
            {
                _invoiceTemplateFile = value;
            }
        }

        /// <summary>
        /// Here only null triggers resolution. GetTemplateFile returns null when nothing is
        /// configured, so an unconfigured specification template is looked up again on every read.
        /// </summary>
        public static string SpecificationTemplateFile
        {
            get
            {
                if (_specificationTemplateFile == null)
                {
                    _specificationTemplateFile = GetTemplateFile("InvoiceSpecificationTemplateFile", "Arial 01.xml", "Specifications", "SpecificationTemplate");
                }
                return _specificationTemplateFile;
            }
            set
            {
                _specificationTemplateFile = value;
            }
        }

        /// <summary>
        /// Resolves a template path. A personalized template stored under personalizedFileKey takes
        /// precedence over configuration: its XML is written to the database-specific folder as the
        /// key plus ".xml", along with every stored image whose key starts with the key plus
        /// "Image_", and the written path is returned. Otherwise the configuration setting is read,
        /// falling back to defaultTemplate.
        /// </summary>
        internal static string GetTemplateFile(string configurationKey, string defaultTemplate, string templateSubFolder, string personalizedFileKey)
        {
            FileDataModel dataModel = _fileController.GetModel(personalizedFileKey);
            if (dataModel != null)
            {
                string fileName = Path.Combine(_localConfig.DatabaseSpecificFolder, personalizedFileKey + ".xml");
                // File.WriteAllBytes overwrites any earlier copy, so the file on disk follows the
                // stored content each time the path is resolved.
                File.WriteAllBytes(fileName, dataModel.FileContent);

                string imagePrefix = personalizedFileKey + "Image_";
                foreach (FileDataModel image in _fileController.GetModels(imagePrefix))
                {
                    // Each image is written beside the template, under the name RemoveStart
                    // produces from its stored key and the prefix.
                    string imageName = image.Key.RemoveStart(imagePrefix);
                    File.WriteAllBytes(Path.Combine(_localConfig.DatabaseSpecificFolder, imageName), image.FileContent);
                }

                return fileName;
            }
            else
            {
                string templateFile = Configuration.Instance.GetSettingAsString(configurationKey, defaultTemplate);

                // An empty setting means no template is configured; callers treat the null result
                // by showing a message.
                if (string.IsNullOrEmpty(templateFile))
                {
                    return null;
                }

                // Relative names resolve under the application's Templates folder. For example,
                // the default "Arial 01.xml" with subfolder "Invoices" is combined with AppPath,
                // "Templates" and "Invoices". Rooted paths are returned unchanged.
                if (!Path.IsPathRooted(templateFile))
                {
                    templateFile = PathTools.Combine(Program.AppPath, "Templates", templateSubFolder, templateFile);
                }
                return templateFile;
            }
        }

        /// <summary>
        /// Turns an invoice final: it claims a number, clears IsConcept, fills in the sentence
        /// fields and saves. Returns false without saving when the user cancels number entry or no
        /// number could be claimed.
        /// </summary>
        public static bool Finalize(FinalInvoice invoice, string manualInvoiceNumber)
        {
            try
            {
                string newNumber = null;
                Configuration.NumberMethod numberMethod = Configuration.Instance.InvoiceNumberMethod;

                // A number passed in by the caller takes precedence over the configured method. It
                // is still claimed, and the user is asked for another one if the claim fails.
                if (!string.IsNullOrEmpty(manualInvoiceNumber))
                {
                    if (!ClaimInvoiceNumber(invoice.Id, manualInvoiceNumber, out newNumber))
                        return false;
                }
                else if (numberMethod == Configuration.NumberMethod.Manual)
                {
                    // Manual method: passing null makes ClaimInvoiceNumber prompt the user before
                    // the first claim.
                    if (!ClaimInvoiceNumber(invoice.Id, null, out newNumber))
                        return false;
                }
                else if (numberMethod == Configuration.NumberMethod.Semiautomatic)
                {
                    // Semiautomatic method: generated numbers are tried up to ten times.
                    if (!GenerateAndClaimInvoiceNumber(invoice, out newNumber))
                        return false;
                }

                // For any other number method, newNumber is still null at this point, and the
                // invoice is saved with that Number.
                invoice.Number = newNumber;
                // Number and concept flag are set before the substitutions below, so
                // SubstituteVariables works on the finalized invoice.
                invoice.IsConcept = false;
                invoice.SetDefaultClosingSentenceIfApplicable();
                invoice.ClosingSentence = InvoiceLogic.SubstituteVariables(invoice, invoice.ClosingSentence);
                invoice.IntroducingSentence = InvoiceLogic.SubstituteVariables(invoice, invoice.IntroducingSentence);
                invoice.Concerning = InvoiceLogic.SubstituteVariables(invoice, invoice.Concerning);
                // The payment term is read from the closing sentence after substitution, together
                // with the client id.
                invoice.PayWithinDays = InvoiceLogic.GetDaysFromClosingSentence(invoice.ClosingSentence, invoice.ClientId);
                invoice.Save();

                return true;
            }
            catch (Exception ex)
            {
                // Any exception releases the number claimed for this invoice id, shows the message
                // with its stack trace and reports failure.
                InvoiceLogic.RemoveClaimedNumber(invoice.Id);
                MessageBox.Show(ex.Message + Environment.NewLine + ex.StackTrace);
                return false;
            }
        }

        private static bool InvoiceWasNotSaved(FinalInvoice invoice)
        {
            using (var selectCommand = Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.
                                       GetSelectDataCommand())
            {
                selectCommand.TableName = "Invoices";
                selectCommand.AddField("InvoicesDate");
                selectCommand.Where.AddWhere("InvoicesGUID", invoice.Id);
                selectCommand.Where.AddWhere("InvoicesNumber", invoice.Number);
                selectCommand.Execute();

                if (selectCommand.Read())
                {
                    if (selectCommand.GetDateTime(0).Ticks == 0)
                    {
                        var deleteCommand = Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.
                                            GetDeleteDataCommand();
                        deleteCommand.TableName = "Invoices";
                        deleteCommand.Where.AddWhere("InvoicesGUID", invoice.Id);
                        deleteCommand.Where.AddWhere("InvoicesNumber", invoice.Number);
                        deleteCommand.Execute();
                        return true;
                    }
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// Claims invoiceNumber for invoiceId, prompting first when it is null or empty. Each
        /// failed claim reopens the same input box with the rejected number prefilled. The loop
        /// runs until a claim succeeds or the user cancels; on cancel the method returns false with
        /// result left null.
        /// </summary>
        private static bool ClaimInvoiceNumber(Guid invoiceId, string invoiceNumber, out string result)
        {
            InputBox inputBox = new InputBox();
            bool success = false;
            result = null;

            if (string.IsNullOrEmpty(invoiceNumber))
            {
                inputBox.Question = "Geef het declaratienummer op:";
                if (inputBox.ShowDialog() == DialogResult.Cancel)

                    return false;
                invoiceNumber = (string)inputBox.Value;
            }
            while (!success)
            {
                // Try to claim the number
                success = NumberGenerator.Instance.ClaimInvoiceNumber(invoiceNumber, invoiceId);
                if (!success)
                {
                    inputBox.Question = "Het door u opgegeven declaratienummer " + invoiceNumber + " kon niet worden geregistreerd. Mogelijk is het nummer al in gebruik. Probeer het opnieuw met een ander nummer.";
                    inputBox.Value = invoiceNumber;
                    if (inputBox.ShowDialog() == DialogResult.Cancel)
                        return false;
                    invoiceNumber = (string)inputBox.Value;
                }
            }
            result = invoiceNumber;

            return true;
        }

        /// <summary>
        /// Generates a number from the invoice date, employee and company and tries to claim it, at
        /// most ten times. Example: if the first three claims fail and the fourth succeeds,
        /// attempts ends at 6 and the fourth number is returned. After ten failures result stays
        /// null and false is returned.
        /// </summary>
        private static bool GenerateAndClaimInvoiceNumber(Invoice invoice, out string result)
        {
            int attempts = 10;
            string newInvoiceNumber = null;
            bool success = false;
            result = null;

            // try to claim numbers a limited number of times
            while (attempts > 0 && !success)
            {
                newInvoiceNumber = NumberGenerator.Instance.GenerateNewInvoiceNumber(invoice.Date, invoice.EmployeeId, invoice.CompanyId);
                attempts--;

                // Try to claim the number
                success = NumberGenerator.Instance.ClaimInvoiceNumber(newInvoiceNumber, invoice.Id);
            }
            if (!success)
                return false;

            result = newInvoiceNumber;

            return true;
        }

        public static PrintableDocument GeneratePrintableSpecification(FinalInvoice invoice)
        {
            // Uses the cached specification template path with a fresh specification body.
            return GeneratePrintableDocument(SpecificationTemplateFile, SpecificationBody.GetBody(), invoice);
        }

        public static PrintableDocument GeneratePrintableInvoice(FinalInvoice invoice)
        {
            // Uses the cached invoice template path with a fresh invoice body.
            return GeneratePrintableDocument(InvoiceTemplateFile, InvoiceBody.GetBody(), invoice);
        }

        /// <summary>
        /// Loads the template and renders one document on the sender's PDF background. I/O and XML
        /// errors while loading the template are shown to the user and yield an empty
        /// PrintableDocument, so callers get a document back instead of an exception.
        /// </summary>
        public static PrintableDocument GeneratePrintableDocument(string templateFile, InvoiceBody invoiceBody, FinalInvoice invoice)
        {
            DocumentGenerator documentGenerator = new DocumentGenerator();
            try
            {
                documentGenerator.Template = new DocumentTemplate(templateFile);
                documentGenerator.TemplateBody = invoiceBody;
            }
            catch (System.IO.IOException exception)
            {
                MessageBox.Show("Fout tijdens laden van het sjabloon. Controleer of '" + templateFile + "' beschikbaar is en correct gespeld is." + Environment.NewLine + exception.Message, "Geen sjabloon");
                return new PrintableDocument();
            }
            catch (System.Xml.XmlException exception)
            {
                // The message points to the file, line and position reported by the XmlException.
                MessageBox.Show("Fout tijdens laden van het sjabloon. Controleer in het XML bestand " + exception.SourceUri + " de syntax op regel " + exception.LineNumber + " positie " + exception.LinePosition + "." + Environment.NewLine + exception.Message, "Fout in sjabloon");
                return new PrintableDocument();
            }
            // The body object is the one assigned as TemplateBody above, so setting its Invoice
            // here is what the generator renders.
            invoiceBody.Invoice = invoice;
            return documentGenerator.GenerateDocument(_fileController.GetPdfBackground(invoice.Sender));
        }

        /// <summary>
        /// Renders invoices in bulk. Each template is loaded once, and one generator and body per
        /// template are reused by swapping the body's Invoice for every invoice. A missing or
        /// broken template stops everything before rendering and returns an empty list. With
        /// specification true, a specification follows an invoice only when that invoice has
        /// activities or disbursements.
        /// </summary>
        public static IList<PrintableDocument> GeneratePrintableInvoices(IEnumerable<FinalInvoice> invoices, bool specification)
        {
            string templateFile = InvoiceTemplateFile;
            if (string.IsNullOrEmpty(templateFile))
            {
                MessageBox.Show("Er is geen DECLARATIEsjabloon ingesteld. Ga naar het Instellingenscherm en selecteer bij Documentopmaak een declaratiesjabloon.", "Geen sjabloon");
                return new List<PrintableDocument>(0);
            }
            InvoiceBody invoiceBody = InvoiceBody.GetBody();
            DocumentGenerator documentGenerator = new DocumentGenerator();
            try
            {
                documentGenerator.Template = new DocumentTemplate(templateFile);
                documentGenerator.TemplateBody = invoiceBody;
            }
            catch (System.IO.IOException exception)
            {
                MessageBox.Show("Fout tijdens laden van het DECLARATIEsjabloon. Controleer of '" + templateFile + "' beschikbaar is en correct gespeld is." + Environment.NewLine + exception.Message, "Geen sjabloon");
                return new List<PrintableDocument>(0);
            }
            catch (System.Xml.XmlException exception)
            {
                MessageBox.Show("Fout tijdens laden van het DECLARATIEsjabloon. Controleer in het XML bestand " + exception.SourceUri + " de syntax op regel " + exception.LineNumber + " positie " + exception.LinePosition + "." + Environment.NewLine + exception.Message, "Fout in sjabloon");
                return new List<PrintableDocument>(0);
            }

            DocumentGenerator specificationGenerator = null;
            SpecificationBody specificationBody = null;

            // The specification template is checked only when specifications are requested, so a
            // missing specification template does not block plain invoice rendering.
            if (specification)
            {
                string specificationFile = SpecificationTemplateFile;
                if (string.IsNullOrEmpty(specificationFile))
                {
                    MessageBox.Show("Er is geen SPECIFICATIEsjabloon ingesteld. Ga naar het Instellingenscherm en selecteer bij Documentopmaak een specificatiesjabloon.", "Geen sjabloon");
                    return new List<PrintableDocument>(0);
                }
                try
                {
                    specificationBody = SpecificationBody.GetBody();
                    specificationGenerator = new DocumentGenerator();
                    specificationGenerator.Template = new DocumentTemplate(specificationFile);
                    specificationGenerator.TemplateBody = specificationBody;
                }
                catch (System.IO.IOException exception)
                {
                    MessageBox.Show("Fout tijdens laden van het SPECIFICATIEsjabloon. Controleer of '" + specificationFile + "' beschikbaar is en correct gespeld is." + Environment.NewLine + exception.Message, "Geen sjabloon");
                    return new List<PrintableDocument>(0);
                }
                catch (System.Xml.XmlException exception)
                {
                    MessageBox.Show("Fout tijdens laden van het SPECIFICATIEsjabloon. Controleer in het XML bestand " + exception.SourceUri + " de syntax op regel " + exception.LineNumber + " positie " + exception.LinePosition + "." + Environment.NewLine + exception.Message, "Fout in sjabloon");
                    return new List<PrintableDocument>(0);
                }
            }

            IList<PrintableDocument> printableDocuments = new List<PrintableDocument>();

            // Progress window updated with a running count per invoice and closed in the finally
            // block, whatever happens in the loop.
            OnTopProgressMessage onTopProgressMessage = new OnTopProgressMessage();

            try
            {
                onTopProgressMessage.Show();

                int invoiceCounter = 0;
                foreach (FinalInvoice invoice in invoices)
                {
                    invoiceCounter++;
                    onTopProgressMessage.Text = "Bezig met genereren van declaraties." + Environment.NewLine + "Declaratie " + invoiceCounter + ".";
                    onTopProgressMessage.Refresh();

                    invoiceBody.Invoice = invoice;
                    printableDocuments.Add(documentGenerator.GenerateDocument(_fileController.GetPdfBackground(invoice.Sender)));

                    // If a specification with Turnovers or Disbursements is requested,
                    // render it as well
                    if (specification)
                    {
                        if ((invoice.ActivityIds.Count > 0) || (invoice.DisbursementIds.Count > 0))
                        {
                            specificationBody.Invoice = invoice;
                            printableDocuments.Add(specificationGenerator.GenerateDocument(_fileController.GetPdfBackground(invoice.Sender)));
                        }
                    }
                }
            }
            catch (UriosException ex)
            {
                // A UriosException ends the loop; documents produced before it are still returned.
                MessageBox.Show(ex.UserMessage);
            }
            finally
            {
                onTopProgressMessage.Close();
            }

            return printableDocuments;
        }

        public static void ShowInvoice(Guid id)
        {
            // ShowInvoices runs this check again; a failed check returns before any invoice is
            // loaded.
            if (!CheckTemplateFiles())
                return;

            ShowInvoices(new List<Guid>(1) { id });
        }

        public static void ShowInvoiceMemo(Guid id)
        {
            // Opens the memo editor for the invoice without blocking the caller.
            EditMemo editMemo = new EditMemo(id);

            // Show form
            editMemo.Show();
        }

        /// <summary>
        /// Builds a preview of the given invoices with specifications included, replacing both
        /// _previewForm and _finalInvoices. The preview shows the do-not-remind checkbox and hides
        /// the invoice number.
        /// </summary>
        public static void ShowInvoices(ICollection<Guid> invoiceIds)
        {
            if (!CheckTemplateFiles())
                return;
            try
            {
                // Show form
                _previewForm = new PrintPreviewForm(CreatePrintableInvoices(invoiceIds, true));
                // Setup form
                _previewForm.PreviewOnly = true;
                _previewForm.IsInvoiceNumberVisible = false;
                _previewForm.IsDoNotRemindCheckVisible = true;
                _previewForm.IsSpecificationChecked = true;
                // Toggling the specification box rebuilds the documents through
                // CreatePrintableInvoices, which also replaces _finalInvoices, then refreshes the
                // preview.
                _previewForm.SpecificationCheckedChanged += delegate
                {
                    _previewForm.SetPrintableDocuments(CreatePrintableInvoices(invoiceIds, _previewForm.IsSpecificationChecked));
                    _previewForm.RefreshPreview();
                };
                // The print button leads to PrintInvoices with no ids, so the invoices from the
                // most recent CreatePrintableInvoices call are printed.
                _previewForm.PrintClicked += OnPrintClicked;
                // On each page change, the memo of the invoice whose page is shown and its
                // client's memo are loaded again from the database. Pages whose source id is
                // Guid.Empty are skipped.
                _previewForm.PageChanged += delegate
                {
                    if (!_previewForm.CurrentSourceId.Equals(Guid.Empty))
                    {
                        var invoice = new FinalInvoice(_previewForm.CurrentSourceId);
                        _previewForm.SetMemoText(invoice?.Client?.Memo, invoice?.Memo);
                    }
                };

                GuiMethods.ShowForm(_previewForm);
            }
            catch (UriosException ex)
            {
                MessageBox.Show(ex.UserMessage);
            }
        }

        /// <summary>
        /// Print invoices from model.
        /// </summary>
        public static void PrintInvoices(ICollection<Guid> invoiceIds)
        {
            // Asks for print options and prints concept versions. The specification default comes
            // from the open preview when one exists, otherwise from the
            // "PrintingPrintSpecification" setting, which is false when unset.
            using (MakingFinalForm makingFinalForm = new MakingFinalForm(true, false, "Afdrukken", true))
            {
                if (_previewForm != null)
                {
                    makingFinalForm.IsSpecificationChecked = _previewForm.IsSpecificationChecked;
                }
                else
                {
                    makingFinalForm.IsSpecificationChecked =
                        Configuration.Instance.GetSettingAsBoolean("PrintingPrintSpecification", false);
                }

                if (DialogResult.Cancel != makingFinalForm.ShowDialog())
                {
                    // Generate PrintableDocuments if not demanded in the above actions.
                    if (invoiceIds != null)
                    {
                        // The documents built here are discarded; the call matters because it
                        // refreshes _finalInvoices with the chosen specification setting.
                        CreatePrintableInvoices(invoiceIds, makingFinalForm.IsSpecificationChecked);
                    }

                    // Is there anything to print?
                    if (_finalInvoices != null)
                    {
                        // Passing false prints concepts, so Finalize is not called and no numbers
                        // are claimed.
                        PrintInvoices(false, makingFinalForm, null, null, _finalInvoices, _previewForm);
                    }
                }
            }
        }

        /// <summary>
        /// Print the current batch of invoices
        /// </summary>
        public static void PrintInvoices()
        {
            // Prints the invoices left in _finalInvoices, as used by the preview's print button.
            PrintInvoices(null);
        }

        /// <summary>
        /// Loads each invoice by id and renders its invoice. When requested and the invoice has
        /// activities or disbursements, it also renders the specification. The loaded invoices are
        /// stored in _finalInvoices. Capacity covers the largest case: 3 ids with specification
        /// gives 6.
        /// </summary>
        private static List<PrintableDocument> CreatePrintableInvoices(ICollection<Guid> invoiceIds, bool specification)
        {
            var printableDocuments = new List<PrintableDocument>((specification ? 2 : 1) * invoiceIds.Count);

            _finalInvoices = new List<FinalInvoice>();
            foreach (Guid id in invoiceIds)
            {
                FinalInvoice invoice = new FinalInvoice(id);
                printableDocuments.Add(GeneratePrintableInvoice(invoice));
                _finalInvoices.Add(invoice);

                // If a specification with Turnovers or Disbursements is requested,
                // render it as well
                if (specification)
                {
                    if ((invoice.ActivityIds.Count > 0) || (invoice.DisbursementIds.Count > 0))
                    {
                        printableDocuments.Add(GeneratePrintableSpecification(invoice));
                    }
                }
            }
            return printableDocuments;
        }

        public static void AddPayment(Guid invoiceId)
        {
            var form = new EnterPayments();
            // With Guid.Empty the payment form opens without a preselected invoice.
            if (invoiceId != Guid.Empty)
                form.SetInvoice(invoiceId);
            form.Show();
        }

        /// <summary>
        /// Both templates must be configured and present on disk. The first problem found is shown
        /// and false is returned. Reading the properties can write personalized templates to disk
        /// through GetTemplateFile.
        /// </summary>
        public static bool CheckTemplateFiles()
        {
            string invoiceTemplateFile = InvoiceTemplateFile;
            if (string.IsNullOrEmpty(invoiceTemplateFile))
            {
                MessageBox.Show("Er is geen DECLARATIEsjabloon ingesteld. Ga naar het Instellingenscherm en selecteer bij Documentopmaak een declaratiesjabloon.", "Geen sjabloon");
                return false;
            }
            if (!File.Exists(invoiceTemplateFile))
            {
                MessageBox.Show("Kan het opgegeven DECLARATIEsjabloon '" + invoiceTemplateFile + "' niet vinden. Controleer de spelling en/of de eventuele netwerklocaties beschikbaar zijn.", "Geen sjabloon");
                return false;
            }

            string specificationFile = SpecificationTemplateFile;
            if (string.IsNullOrEmpty(specificationFile))
            {
                MessageBox.Show("Er is geen SPECIFICATIEsjabloon ingesteld. Ga naar het Instellingenscherm en selecteer bij Documentopmaak een specificatiesjabloon.", "Geen sjabloon");
                return false;
            }

            if (!File.Exists(specificationFile))
            {
                MessageBox.Show("Kan het opgegeven SPECIFICATIEsjabloon '" + specificationFile + "' niet vinden. Controleer de spelling en/of de eventuele netwerklocaties beschikbaar zijn.", "Geen sjabloon");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true for an empty array, or when every element equals the first under string
        /// Equals. For example, {"A","A","B"} returns false when index 2 is compared.
        /// </summary>
        public static bool AreAllElementsInTheArrayEqual(string[] array)
        {
            int count = array.Length;

            if (count > 0)
            {
                string first = array[0];

                for (int i = 1; i < count; i++)
                {
                    if (!array[i].Equals(first))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static void OnPrintClicked(object sender, EventArgs e)
        {
            // Handler for the preview's print button.
            PrintInvoices();
        }

        /// <summary>
        /// Actual printing of printable documents
        /// </summary>
        public static void PrintInvoices(bool isPrintFinalVersion, MakingFinalForm makingFinalForm, string firstNumber, ICollection<ConceptInvoice> conceptInvoices, IList<FinalInvoice> finalInvoices, PrintPreviewForm previewForm)
        {
            bool success = false;
            bool saveAsConcept = false;
            bool firstInvoice = true;
            MakingFinalPanel makingFinalPanel = makingFinalForm.MakingFinalPanel;

            PrinterSettings invoicePrinterSettings = null;
            PrinterSettings invoiceExtraPrinterSettings = null;
            PrinterSettings specificationPrinterSettings = null;
            PrinterSettings copyInvoicePrinterSettings = null;
            PrinterSettings copySpecificationPrinterSettings = null;
            PrinterTools.SetPrinterSettings(isPrintFinalVersion ? "PrintingFinalInvoice" : "PrintingConceptInvoice", out invoicePrinterSettings, makingFinalPanel.PrintInvoiceSettings);
            PrinterTools.SetPrinterSettings("PrintingFinalInvoiceExtraPages", out invoiceExtraPrinterSettings, makingFinalPanel.PrintInvoiceExtraSettings);
            if (makingFinalPanel.IsSpecificationChecked)
            {
                PrinterTools.SetPrinterSettings(isPrintFinalVersion ? "PrintingFinalSpecification" : "PrintingConceptSpecification", out specificationPrinterSettings, makingFinalPanel.PrintSpecificationSettings);
            }
            if (makingFinalPanel.IsCopyInvoiceChecked)
            {
                PrinterTools.SetPrinterSettings("PrintingCopyInvoice", out copyInvoicePrinterSettings, makingFinalPanel.PrintCopyOfInvoiceSettings);
            }
            if (makingFinalPanel.IsCopySpecificationChecked)
            {
                PrinterTools.SetPrinterSettings("PrintingCopySpecification", out copySpecificationPrinterSettings, makingFinalPanel.PrintCopyOfSpecificationSettings);
            }

            MainForm.Instance.SetHourglass();

            try
            {
                foreach (FinalInvoice printableDocument in finalInvoices)
                {
                    if (isPrintFinalVersion)
                    {
                        // Only the first invoice receives firstNumber. Later ones pass null and
                        // are numbered by the configured method.
                        success = Finalize(printableDocument, firstInvoice ? firstNumber : null);

                        if (success)
                        {
                            // The two external uploads run only after finalization has succeeded.
                            YukiService.UploadInvoiceIntoYuki(printableDocument);
                            ExactOnlineService.UploadInvoiceToExactOnline(printableDocument);
                        }
                    }
                    else
                        success = true;

                    // Cleared after the first pass whether or not it succeeded, so a retry number
                    // is never reused for the next invoice.
                    firstInvoice = false;

                    if (!success)
                    {
                        // The user's answer decides whether SaveAsConcept saves the concepts after
                        // the loop. Invoices finalized earlier in the loop stay final.
                        saveAsConcept = MessageBox.Show("Het definitief maken van de declaratie(s) is mislukt. Wilt u de declaratie(s) als concept opslaan?", "Definitief maken van declaraties is mislukt.", MessageBoxButtons.YesNo) == DialogResult.Yes;
                        break;
                    }

                    EmailSettingsLegalEntity emailSettingsLegalEntity = new EmailSettingsLegalEntity();
                    emailSettingsLegalEntity.LoadEmailSettingsForInvoice(printableDocument);

                    SendingMethod sendingMethod;
                    // The email route is used only when the panel asks for email and the legal
                    // entity has email settings; otherwise the invoice is printed on paper. The
                    // chosen method's DbValue is recorded on the invoice object.
                    if (makingFinalPanel.IsSendByEmailChecked && !emailSettingsLegalEntity.IsEmpty)
                    {
                        sendingMethod = SendingMethod.GetInvoiceSendingMethod(printableDocument);
                        printableDocument.SendingMethod = sendingMethod.DbValue;
                    }
                    else
                    {
                        sendingMethod = new PrintOnPaper
                        {
                            Document = printableDocument
                        };
                    }

                    if (sendingMethod is PrintOnPaper sendingMethodPrintOnPaper)
                    {
                        // The paper route gets the batch printers. A null specification printer
                        // reflects an unchecked specification box.
                        sendingMethodPrintOnPaper.PrinterForMainDocument = invoicePrinterSettings;
                        sendingMethodPrintOnPaper.PrinterForMainDocumentExtraPages = invoiceExtraPrinterSettings;
                        sendingMethodPrintOnPaper.PrinterForSpecification = specificationPrinterSettings;
                    }
                    sendingMethod.SaveSendOrPrintSpecification = makingFinalPanel.IsPrintSpecificationChecked;
                    sendingMethod.Send();

                    // Copies are a separate paper run. A copy printer is set only for the copy
                    // kinds that are checked.
                    if (makingFinalPanel.IsCopyInvoiceChecked || makingFinalPanel.IsCopySpecificationChecked)
                    {
                        PrintOnPaper printOnPaper = new PrintOnPaper
                        {
                            Document = printableDocument,
                            PrinterForMainDocument = makingFinalPanel.IsCopyInvoiceChecked ? copyInvoicePrinterSettings : null,
                            PrinterForSpecification = makingFinalPanel.IsCopySpecificationChecked ? copySpecificationPrinterSettings : null,
                            SaveSendOrPrintSpecification = makingFinalPanel.IsCopySpecificationChecked
                        };
                        printOnPaper.Send();
                    }

                    // The PDF copy is skipped when CommandsHelper reports that the sending method
                    // already produced one in the output folder.
                    if (makingFinalPanel.IsSaveCopyAsPdf && !CommandsHelper.IsPdfAlreadyCreated(sendingMethod, makingFinalPanel.PdfOutputFolder))
                    {
                        SaveAsPdf saveAsPdf = new SaveAsPdf
                        {
                            Document = printableDocument,
                            OutputFolder = makingFinalPanel.PdfOutputFolder,
                            SaveSendOrPrintSpecification = makingFinalPanel.IsPrintSpecificationChecked
                        };
                        saveAsPdf.Send();
                    }

                    CommandsHelper.SavePdfInCaseFolder(makingFinalPanel, printableDocument.GetAllCaseIds(), printableDocument);
                }
                // Runs after the loop, including after a break on failure.
                SaveAsConcept(saveAsConcept, conceptInvoices);
                // The preview closes only when final versions were printed and the last processed
                // invoice succeeded. An empty list leaves success false and the preview open.
                if (success & isPrintFinalVersion && previewForm != null)
                {
                    previewForm.Close();
                }
            }
            finally
            {
                // The finally block restores the cursor even when sending throws.
                MainForm.Instance.ReleaseHourglass();
            }
        }

        /// <summary>
        /// Saves only when the user agreed and a list was supplied. Items that are no longer
        /// concepts are skipped.
        /// </summary>
        private static void SaveAsConcept(bool saveAsConcept, ICollection<ConceptInvoice> conceptInvoices)
        {
            if (saveAsConcept && conceptInvoices != null)
            {
                foreach (var printableInvoice in conceptInvoices)
                {
                    // Only save invoices that are still a concept.
                    if (printableInvoice.IsConcept)
                    {
                        printableInvoice.Save();
                    }
                }
            }
        }

        /// <summary>
        /// Returns the delivery status text for an invoice that was sent to the external document
        /// service, or string.Empty. Statuses for every such invoice are fetched in one pass and
        /// kept for up to an hour.
        /// </summary>
        public static string GetInvoiceStatus(Invoice invoice)
        {
            // Example: a reset made 61 minutes ago gives TotalHours of about 1.02, so the cache is
            // dropped and the clock restarts. At 59 minutes the cache is kept.
            if ((DateTime.Now - _timeChangedStatuses).TotalHours > 1d)
            {
                _dictionaryStatuses = null;
                _timeChangedStatuses = DateTime.Now;
            }

            if (_dictionaryStatuses == null)
            {
                _dictionaryStatuses = new Dictionary<Guid, string>();
                var finalInvoiceList = new FinalInvoiceList();
                // Only invoices flagged as sent to the service are queried.
                finalInvoiceList.ReadList(new InvoiceFilter() { IsSentToEConnect = true });

                if (finalInvoiceList.Count > 0)
                {
                    var eConnectClient = Global.EConnectClient;

                    // Lookups run in parallel. A failing lookup stores its exception message as
                    // that invoice's status, so it does not stop the others.
                    Parallel.ForEach(finalInvoiceList, finalInvoice =>
                    {
                        string status;
                        try
                        {
                            var getDocumentStatusResponse = eConnectClient.GetOutboxDocumentStatus(new GetOutboxDocumentStatus
                            {
                                ExternalId = finalInvoice.EConnectExternalId,
                                ConsignmentId = finalInvoice.EConnectConsignmentId
                            });

                            // MultiReplace maps the four English status words shown to Dutch
                            // display text.
                            status = getDocumentStatusResponse.Status.MultiReplace(
                                new Tuple<string, string>("Delivered", "Afgeleverd"),
                                new Tuple<string, string>("Read", "Gelezen"),
                                new Tuple<string, string>("Processing", "Verwerken"),
                                new Tuple<string, string>("Validated", "Goedgekeurd")
                                );
                        }
                        catch (Exception ex)
                        {
                            status = ex.Message;
                        }

                        // Dictionary is not safe for concurrent writes, so each add from the
                        // parallel loop takes the lock.
                        lock (_statusesLock)
                        {
                            _dictionaryStatuses.Add(finalInvoice.Id, status);
                        }
                    });
                }
            }

            // A null invoice, or an id that is not cached, yields string.Empty.
            return invoice != null && _dictionaryStatuses != null && _dictionaryStatuses.ContainsKey(invoice.Id) ? _dictionaryStatuses[invoice.Id] : string.Empty;
        }

        /// <summary>
        /// Opens the distribution editor only for invoices with at least one fixed-price turnover.
        /// Otherwise the user is told that turnover is distributed automatically from the invoiced
        /// time lines.
        /// </summary>
        public static void ShowDistribution(Guid invoiceId)
        {
            var invoice = new FinalInvoice(invoiceId);
            if (invoice.GetAllFixedTurnovers().Count > 0)
            {
                var editDistribution = new EditDistribution
                {
                    Invoice = invoice
                };

                // Show form
                editDistribution.Show();
            }
            else
            {
                MessageBox.Show("Deze declaratie heeft geen vaste-prijs-componenten. Omzet wordt automatisch verdeelt op basis van de gedeclarareerde tijdregels.");
            }
        }
    }
}
