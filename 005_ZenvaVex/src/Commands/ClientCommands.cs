/*
 * Handles the user's actions on a relation: adding, editing, merging and deleting it, showing its
 * address on a map or as a route, exporting it as a vCard, and making a Word letter from a
 * template. Most commands take a relation Guid and do nothing beyond a message when it is
 * Guid.Empty. Address parts pass through OneLine before they go into URLs, vCards or letter
 * fields. A letter is made in three steps: CreateLetter gets a template from ChooseTemplate,
 * chooses where the file goes, and RenderLetter fills the template with the fields from
 * LetterData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CaldeMex.Docx;
using Norlania.Library;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using ZenvaVex.Forms;
using ZenvaVex.Forms.ClientGui;

namespace ZenvaVex.Commands
{
    /// <summary>What the relations tab and the case screens do with a relation.</summary>
    static class ClientCommands
    {
        /// <summary>
        /// Only a UriosException is caught and shown by its user message; any other exception from
        /// the wizard propagates to the caller.
        /// </summary>
        public static void AddClient()
        {
            try
            {
                new NewClientWizard().StartWizard();
            }
            catch (UriosException urEx)
            {
                MessageBox.Show(urEx.UserMessage);
            }
        }

        public static void EditClient(Guid id)
        {
            // With no relation selected the user gets a message and no edit screen is opened.
            if (id == Guid.Empty)
            {
                MessageBox.Show("U heeft geen relatie geselecteerd.");
                return;
            }
            try
            {
                new EditClient(id).Show();
            }
            catch (UriosException urEx)
            {
                MessageBox.Show(urEx.UserMessage);
            }
        }

        /// <summary>Opens the merge screen for two or three relations.</summary>
        public static void MergeClients(IList<Guid> ids)
        {
            // Fewer than two or more than three ids, or no list at all, gives a message and no
            // merge screen.
            if (ids == null || ids.Count < 2 || ids.Count > 3)
            {
                MessageBox.Show("Selecteer twee of drie relaties om samen te voegen.");
                return;
            }
            var form = new MergeClientForm { Client1 = new Client(ids[0]), Client2 = new Client(ids[1]) };
            // The third slot of the merge screen is filled only when exactly three relations are
            // selected.
            if (ids.Count == 3) form.Client3 = new Client(ids[2]);
            GuiMethods.ShowForm(form);
        }

        /// <summary>Deletes a relation after confirmation; a relation that is party to a case stays. True when deleted.</summary>
        public static bool RemoveClient(Guid id)
        {
            if (id == Guid.Empty)
            {
                MessageBox.Show("U heeft geen relatie geselecteerd.");
                return false;
            }
            var client = new Client(id);
            // Relations that are party to any case are refused before the confirmation question,
            // so the user is never asked about a relation that cannot be deleted.
            int caseCount = client.GetAllCaseRelationships().Count;
            if (caseCount > 0)
            {
                MessageBox.Show(string.Format("{0} is gekoppeld aan {1} dossier(s) en kan daarom niet worden verwijderd.", client.FullName, caseCount));
                return false;
            }
            // Anything but Yes, including closing the box, keeps the relation and returns false.
            if (MessageBox.Show(string.Format("Weet u zeker dat u {0} wilt verwijderen?", client.FullName), "Relatie verwijderen", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes)
                return false;
            client.Delete();
            return true;
        }

        public static void CopyAddressToClipboard(Guid id)
        {
            // Nothing reaches the clipboard without a relation id or when the relation's full
            // address is empty.
            if (id == Guid.Empty) return;
            string address = new Client(id).FullAddress;
            if (address.Length > 0) Clipboard.SetText(address);
        }

        /// <summary>The relation's address on a map in the browser.</summary>
        public static void ShowMap(Guid id)
        {
            if (id == Guid.Empty) return;
            Process.Start(MapUrl(new Client(id)));
        }

        /// <summary>A route from the office to the relation in the browser.</summary>
        public static void ShowRoute(Guid id)
        {
            if (id == Guid.Empty) return;
            Process.Start(RouteUrl(new Client(id)));
        }

        /// <summary>
        /// Street, number, postal code, city and country are joined by OneLine and then escaped, so
        /// spaces become %20 in the query.
        /// </summary>
        internal static string MapUrl(Client client) =>
            "https://www.google.com/maps/search/?api=1&query=" + Uri.EscapeDataString(OneLine(client.StreetName, client.StreetNumber, client.PostalCode, client.City, client.Country));

        internal static string RouteUrl(Client client)
        {
            Configuration settings = Configuration.Instance;
            // The office address comes from the OfficeAddress, OfficePostcode and OfficeTown
            // settings; with all three empty the origin is an empty string.
            string office = OneLine(settings.GetSettingAsString("OfficeAddress"), settings.GetSettingAsString("OfficePostcode"), settings.GetSettingAsString("OfficeTown"));
            return "https://www.google.com/maps/dir/?api=1&origin=" + Uri.EscapeDataString(office) +
                   "&destination=" + Uri.EscapeDataString(OneLine(client.StreetName, client.StreetNumber, client.PostalCode, client.City, client.Country));
        }

        /// <summary>
        /// Blank or null parts are dropped and the rest are trimmed and joined by one space, so
        /// ("Dorpsstraat", " 12 ", "", null) gives "Dorpsstraat 12".
        /// </summary>
        private static string OneLine(params string[] parts) => string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p)).Select(p => p.Trim()));

        /// <summary>Saves the relation (or its contact person) as a vCard file the user names.</summary>
        public static void ExportClientToVCard(Client client, ContactPerson contactPerson)
        {
            // The contact person's name takes precedence for the file name; invalid file name
            // characters are replaced before ".vcf" is added.
            string name = contactPerson?.FullName ?? client.FullName;
            var dialog = new SaveFileDialog { Filter = "vCard (*.vcf)|*.vcf", FileName = PathTools.ReplaceInvalidFileNameChars(name) + ".vcf" };
            (bool chosen, string fileName) = Tools.GetFileNameFromFileDialog(MainForm.Instance, "vCard (*.vcf)|*.vcf", dialog);
            if (!chosen) return;
            // UTF8Encoding(false) writes the card without a byte order mark.
            File.WriteAllText(fileName, CreateVCard(client, contactPerson), new UTF8Encoding(false));
        }

        internal static string CreateVCard(Client client, ContactPerson contactPerson)
        {
            // Backslashes are escaped first, so the backslashes added for ";" and "," are not
            // doubled again; for example "A;B, C" becomes "A\;B\, C", and a null value becomes an
            // empty string.
            string Escape(string value) => (value ?? string.Empty).Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace(Environment.NewLine, "\\n");
            var card = new StringBuilder();
            // Every vCard line ends in CRLF, whatever the platform's newline is.
            card.Append("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            if (contactPerson != null)
            {
                // The N property is family name (prefix and surname joined), given name, then
                // initials in the additional-names component, with empty prefix and suffix.
                card.AppendFormat("N:{0};{1};{2};;\r\n", Escape(StringTools.JoinSkipEmpty(" ", contactPerson.SurnamePrefix, contactPerson.Surname)), Escape(contactPerson.FirstName), Escape(contactPerson.Initials));
                card.AppendFormat("FN:{0}\r\n", Escape(contactPerson.FullNameWithoutBusinessUnit));
            }
            else
            {
                card.AppendFormat("N:{0};{1};{2};;\r\n", Escape(StringTools.JoinSkipEmpty(" ", client.LastNamePrefix, client.LastName)), Escape(client.FirstName), Escape(client.Initials));
                // For a company the formatted name is the company name rather than the person's
                // name.
                card.AppendFormat("FN:{0}\r\n", Escape(client.IsCompany ? client.CompanyFullName : client.FullName));
            }
            if (client.IsCompany) card.AppendFormat("ORG:{0}\r\n", Escape(client.CompanyFullName));
            // ADR components are post-office box, extended address, street, locality, region,
            // postal code and country; the box, extended and region parts stay empty.
            card.AppendFormat("ADR;TYPE=WORK:;;{0};{1};;{2};{3}\r\n", Escape(OneLine(client.StreetName, client.StreetNumber)), Escape(client.City), Escape(client.PostalCode), Escape(client.Country));
            // A contact person's own contact details are used when given; otherwise the relation's
            // main contact information is used.
            IEnumerable<Client.Contact> contacts = contactPerson != null ? contactPerson.GetAllContact() : client.GetMainContactInfo();
            foreach (Client.Contact contact in contacts.Where(c => !string.IsNullOrWhiteSpace(c.Value)))
            {
                // Contact types other than e-mail, mobile, fax and telephone produce no line.
                switch (contact.Type)
                {
                    case ContactInformationTypeEnumeration.Email: card.AppendFormat("EMAIL;TYPE=INTERNET:{0}\r\n", Escape(contact.Value)); break;
                    case ContactInformationTypeEnumeration.Mobile: card.AppendFormat("TEL;TYPE=CELL:{0}\r\n", Escape(contact.Value)); break;
                    case ContactInformationTypeEnumeration.Fax: card.AppendFormat("TEL;TYPE=FAX:{0}\r\n", Escape(contact.Value)); break;
                    case ContactInformationTypeEnumeration.Telephone: card.AppendFormat("TEL;TYPE=WORK:{0}\r\n", Escape(contact.Value)); break;
                }
            }
            card.Append("END:VCARD\r\n");
            return card.ToString();
        }

        /// <summary>
        /// Makes a Word document for the relation (in the case) from the office's template and
        /// opens it: the template is the one set (LetterTemplateFile) or one the user picks from
        /// the template folder (LetterWordBaseFolder); the document goes into the case folder,
        /// named by LetterFilePattern.
        /// </summary>
        public static void CreateLetter(Client client, Case c)
        {
            try
            {
                // Null means the configured template was not found or the user cancelled the
                // choice; in both cases no document is made.
                string template = ChooseTemplate();
                if (template == null) return;
                string folder = c?.DocumentsFolder;
                // Without a case, or when the case has no documents folder, the user chooses the
                // target file and the file name pattern is not used.
                if (string.IsNullOrWhiteSpace(folder))
                {
                    var dialog = new SaveFileDialog { Filter = "Word-document (*.docx)|*.docx" };
                    (bool chosen, string target) = Tools.GetFileNameFromFileDialog(MainForm.Instance, "Word-document (*.docx)|*.docx", dialog);
                    if (!chosen) return;
                    RenderLetter(template, target, client, c);
                    Process.Start(target);
                    return;
                }
                string fileName = RenderLetterIntoCaseFolder(template, client, c, DateTime.Now);
                Process.Start(fileName);
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is UriosException)
            {
                // Only I/O, access and Urios errors are shown here; a UriosException shows its
                // user message, others show their exception message.
                MessageBox.Show("Het document kon niet worden gemaakt: " + (ex is UriosException urEx ? urEx.UserMessage : ex.Message));
            }
        }

        private static string ChooseTemplate()
        {
            Configuration settings = Configuration.Instance;
            // The setting defaults to true, which means a fixed template; false lets the user pick
            // a template file.
            if (settings.GetSettingAsBoolean("LetterTemplateMethod", true))
            {
                string template = settings.GetSettingAsString("LetterTemplateFile");
                if (string.IsNullOrEmpty(template)) template = "Arial.docx";
                // A relative name such as the default "Arial.docx" is looked up in
                // Global.LetterTemplatePath; a rooted path is used as it is.
                if (!Path.IsPathRooted(template)) template = Path.Combine(Global.LetterTemplatePath, template);
                if (File.Exists(template)) return template;
                MessageBox.Show("Het sjabloon '" + template + "' is niet gevonden.");
                return null;
            }
            var dialog = new OpenFileDialog { Filter = "Word-sjabloon (*.docx)|*.docx", InitialDirectory = settings.GetSettingAsString("LetterWordBaseFolder") };
            (bool chosen, string fileName) = Tools.GetFileNameFromFileDialog(MainForm.Instance, "Word-sjabloon (*.docx)|*.docx", dialog);
            return chosen ? fileName : null;
        }

        /// <summary>Renders the template into the case folder (made when missing) under the file name pattern; gives the new file.</summary>
        internal static string RenderLetterIntoCaseFolder(string template, Client client, Case c, DateTime timestamp)
        {
            // The default pattern is the template, relation and timestamp codes separated by
            // spaces.
            string pattern = Configuration.Instance.GetSettingAsString("LetterFilePattern",
                CaseLogic.PATTERN_TEMPLATE + " " + CaseLogic.PATTERN_RELATION + " " + CaseLogic.PATTERN_TIMESTAMP);
            string name = CaseLogic.ReplacePatternCodes(pattern, c, client, Path.GetFileNameWithoutExtension(template), timestamp);
            // When the pattern yields an empty name, the template's file name without extension is
            // used instead.
            if (name.Length == 0) name = Path.GetFileNameWithoutExtension(template);
            Directory.CreateDirectory(c.DocumentsFolder);
            string fileName = Path.Combine(c.DocumentsFolder, name + ".docx");
            // Existing files are never overwritten: when "Brief.docx" exists the name becomes
            // "Brief (2).docx", then "Brief (3).docx", and so on.
            for (int i = 2; File.Exists(fileName); i++)
                fileName = Path.Combine(c.DocumentsFolder, name + " (" + i + ").docx");
            RenderLetter(template, fileName, client, c);
            return fileName;
        }

        private static void RenderLetter(string template, string fileName, Client client, Case c)
        {
            // The output file is created only after ProcessDocument has returned the filled
            // document, which is then copied into it.
            using (FileStream templateStream = File.OpenRead(template))
            using (Stream document = DocumentRenderer.ProcessDocument(templateStream, LetterData(client, c)))
            using (FileStream output = File.Create(fileName))
                document.CopyTo(output);
        }

        /// <summary>The fields a letter template can use (%RELATIE%, %ADRES%, %DOSSIERNAAM%, ...).</summary>
        internal static DocumentDataSource LetterData(Client client, Case c)
        {
            var data = new DocumentDataSource();
            // The date is today's date as day, full Dutch month name and year.
            data["DATUM"] = DateTime.Today.ToString("d MMMM yyyy", new CultureInfo("nl-NL"));
            data["RELATIE"] = client.CompanyOrPersonFullName;
            data["ADRESKOP"] = client.AddressHead;
            data["ADRES"] = client.FormattedAddress;
            data["STRAAT"] = OneLine(client.StreetName, client.StreetNumber);
            data["POSTCODE"] = client.PostalCode;
            data["PLAATS"] = client.City;
            data["AANHEF"] = client.SalutationFemaleMale;
            data["DEBITEURNUMMER"] = client.Number;
            // Without a case, or without an employee on the case, the case fields become empty
            // strings so the template codes are still replaced.
            data["DOSSIERNAAM"] = c?.Name ?? string.Empty;
            data["DOSSIERNUMMER"] = c?.Number ?? string.Empty;
            data["ADVOCAAT"] = c?.Employee?.FullName ?? string.Empty;
            data["KANTOOR"] = Office.Instance.FullName;
            return data;
        }
    }
}
