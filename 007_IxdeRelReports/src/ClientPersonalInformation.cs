/*
 * Builds a printable overview of everything stored about one chosen client: the person, the
 * company, addresses, contact details, extra fields and identification checks. ReadData loads the
 * client and its identification records using the id answered in the ClientId question, and
 * GenerateDocument then renders them. CreateTable places one two-column table in the document, and
 * every section method appends label/value rows to it through the AddData overloads. Each section
 * starts with an empty row, so the sections stay visually separated within that single table.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
    /// <summary>
    /// The report asks one question, the client, and keeps the loaded data in _client and
    /// _identifications for the rendering methods.
    /// </summary>
    public class ClientPersonalInformation : ManagementReportAbstract
    {
        private Client _client;
        private ClientIdentificationList _identifications;

        private Table _table;

        /// <summary>
        /// Registering this question in _questions in the constructor puts it on the report's list
        /// of questions, and its TypedAnswer is the id read in ReadData.
        /// </summary>
        public ReportQuestion<Guid> ClientId = new ReportQuestion<Guid> { Question = "Relatie", QuestionType = QuestionTypeEnum.Client}; 

        public ClientPersonalInformation()
        {
            _title = "Cliënten en relaties: Opgeslagen persoonsgegevens";
            _description = "Dit rapport toont alle opgeslagen persoonsgegevens van de gekozen cliënt of relatie. Onder andere handig voor het recht " +
                           "op inzage in persoonsgegevens (art. 15 AVG).";

            _questions = new List<ReportQuestion> { ClientId };
        }

        protected override void GenerateDocument()
        {
            // The title uses the client's full name, so _client must already be set by ReadData
            // before this runs.
            _document.Blocks.Add(ReportParagraphs.DocumentTitle("Persoonsgegevens " + _client.FullName));

            // The table has to exist before the section calls, because every AddData and
            // AddEmptyLine call appends a row to _table.
            CreateTable();

            // Sections appear in this fixed order, each opened by an empty row, all within the
            // same table.
            AddPersonInfo();
            AddCompanyInfo();
            AddAddresses();
            AddContactInfo();
            AddExtraInfo();
            AddIdentificationInfo();
        }

        
        /// <summary>
        /// A single row group and two fixed columns, 250 wide for labels and 500 for values; the
        /// table is placed in the document first and filled with rows afterwards.
        /// </summary>
        private void CreateTable()
        {
            _table = new Table();
            _table.CellSpacing = 0;

            _table.RowGroups.Add(new TableRowGroup());         
            
            _table.Columns.Add(new TableColumn { Width = new GridLength(250) });            
            _table.Columns.Add(new TableColumn { Width = new GridLength(500) });
            
            _document.Blocks.Add(_table);
        }

        private void AddPersonInfo()
        {
            AddEmptyLine();
            AddData("Achternaam", _client.LastNameCommaPrefix);
            AddData("Initialen", _client.Initials);
            AddData("Voornamen", _client.FirstName);
            AddData("Roepnaam", _client.CallName);
            AddData("Geboortedatum", _client.BirthDate);
            AddData("Geslacht", _client.Gender.ManVrouw);
            AddData("Burgerservicenummer (BSN)", _client.SocialSecurityNumber);
            AddData("Debiteurnummer", _client.Number);
        }

        private void AddCompanyInfo()
        {
            AddEmptyLine();
            AddData("Bedrijfsnaam", _client.CompanyFullName);
            AddData("Handelsregister (KVK)", _client.TradeRegisterNumber);
            AddData("Btw-identificatienr", _client.VatNumber);
            AddData("Organisatie-identificatienr (OIN)", _client.OinNumber);
        }

        private void AddAddresses()
        {
            AddAddress(_client); // Het adres dat bij de relatie of cliënt staat zelf.

            foreach(var address in _client.GetAllExtraAddress()) // Extra adressen op BM73 tabblad Adres
            {
                AddAddress(address);
            }            
        }

        /// <summary>
        /// Taking IAddress lets the client itself and each extra address share one block of six
        /// rows after a separator.
        /// </summary>
        private void AddAddress(IAddress address)
        {
            AddEmptyLine();
            AddData("Straat", address.StreetName);
            AddData("Huisnr", address.HouseNumber);
            AddData("Postcode", address.PostalCode);
            AddData("Plaats", address.City);
            AddData("Staat/Provincie/Eiland", address.State);
            AddData("Land", address.Country);
        }

        private void AddContactInfo()
        {
            ICollection<Client.Contact> contactList = _client.GetAllContactInfo();
            String[] header = new[] { "Telefoon", "Mobiel", "Fax", "E-mail" };

            AddEmptyLine();
            foreach(var contact in contactList)
            {
                // The contact type's integer value indexes the four labels: 0 gives Telefoon, 1
                // Mobiel, 2 Fax and 3 E-mail; any value outside 0 to 3 throws
                // IndexOutOfRangeException.
                string label = header[(int)contact.Type];
                AddData(label, contact.Value);                
            }

            // The three billing addresses are always printed after the contact entries, even when
            // they are empty, with no separator row of their own.
            AddData("E-mail voor facturatie", _client.BillingEmailAddress);
            AddData("CC voor facturatie", _client.BillingCCEmailAddress);
            AddData("BCC voor facturatie", _client.BillingBCCEmailAddress);
        }

        private void AddExtraInfo()
        {

            // When extra fields do not exist, the whole section is skipped, including its
            // separator row.
            if (!ClientLogic.ExtraFieldsExists)
            {
                return;
            }
            
            AddEmptyLine();
            foreach(var fieldValue in _client.ExtraFieldValues)
            {
                // Each extra field is labelled with its own field name.
                AddData(fieldValue.Key.Name, fieldValue.Value);
            }
        }

        private void AddIdentificationInfo()
        {
            // One block per identification record read in ReadData; with no records this section
            // adds no rows at all.
            foreach(ClientIdentification ident in _identifications)
            {
                AddIdentification(ident);
            }
        }

        private void AddIdentification(ClientIdentification identification)
        {
            AddEmptyLine();            
            // The identification type selects both the field set that GetFields reads and the
            // AddIdentificationFields overload that renders it.
            switch (identification.Type)
            {                
                case ClientIdentification.IdentificationType.Identity:
                    AddIdentificationFields(identification.GetFields<ClientIdentification.IdentifiyVerificationFields>());
                    break;
                case ClientIdentification.IdentificationType.Company:
                    AddIdentificationFields(identification.GetFields<ClientIdentification.CompanyVerificationFields>());
                    break;
                case ClientIdentification.IdentificationType.DueDiligence:
                    AddIdentificationFields(identification.GetFields<ClientIdentification.DueDiligenceFields>());
                    break;
                case ClientIdentification.IdentificationType.BeneficialOwner:
                    AddIdentificationFields(identification.GetFields<ClientIdentification.BeneficialOwnerFields>());
                    break;
                default:
                    // An unknown type stops generation of the whole document instead of skipping
                    // the record.
                    throw new InvalidOperationException($"{nameof(ClientPersonalInformation)}.{nameof(AddIdentification)}: Unexpected identification type {identification.Type}.");
            }
            
            // The check date closes every identification block, whatever its type.
            AddData("Gecontroleerd op", identification.Date);
        }

        private void AddIdentificationFields(ClientIdentification.IdentifiyVerificationFields fields)
        {
            AddData("Identiteitsbewijs", fields.DocumentType);
            AddData("Documentnummer (of deel ervan deel)", fields.DocumentNumber);
            AddData("Datum uitgifte", fields.DocumentDate);
            AddData("Plaats van uitgifte", fields.TownOfIssue);            
            AddData("Geldig tot", fields.ExpirationDate);
            AddData("Scan", fields.LinkToFile);
        }

        private void AddIdentificationFields(ClientIdentification.CompanyVerificationFields fields)
        {
            AddData("Document", fields.DocumentType);
            AddData("Datum uitgifte", fields.DocumentDate);
            AddData("Scan", fields.LinkToFile);
        }

        private void AddIdentificationFields(ClientIdentification.DueDiligenceFields fields)
        {
            AddData("Cliëntenonderzoek", fields.DueDiligenceTypeString);
            // Each risk factor is tested separately with HasFlag, so a combination of factors
            // shows ja on several rows.
            AddData("Politiek prominent persoon (PEP)", 
                     fields.HighRiskFactors.HasFlag(ClientIdentification.HighRiskFactors.PoliticalPerson));
            AddData("Familie of naaste van PEP", 
                     fields.HighRiskFactors.HasFlag(ClientIdentification.HighRiskFactors.FamilyOfPep));
            AddData("Hoog-risico land", 
                     fields.HighRiskFactors.HasFlag(ClientIdentification.HighRiskFactors.RiskCountry));
            AddData("Overige hoog risico", 
                     fields.HighRiskFactors.HasFlag(ClientIdentification.HighRiskFactors.Other));
            AddData("Toelichting", fields.Memo);
        }

        private void AddIdentificationFields(ClientIdentification.BeneficialOwnerFields fields)
        {
            // The family name and first names are combined into one value separated by a comma.
            AddData("Naam belanghebbende (UBO)", StringTools.JoinSkipEmpty(", ",fields.FamilyName, fields.FirstNames));
            AddData("Percentage bevoegdheid", NorlaniaToStringConverter.PercentageToPrintableString(fields.Percentage));                      
            AddData("Toelichting", fields.Memo);
        }

        /// <summary>
        /// Booleans are printed as ja or nee.
        /// </summary>
        private void AddData(string label, bool value)
        {
            AddData(label, (value ? "ja" : "nee"));
        }

        /// <summary>
        /// Dates go through the shared converter before they become a row.
        /// </summary>
        private void AddData(string label, DateTime value)
        {
            AddData(label, NorlaniaToStringConverter.DateToString(value));
        }
        
        private void AddData(string label, string value)
        {                       
            // The typed overloads all end here, and each call appends exactly one label/value row
            // to _table.
            Elements.AddNewLabelValueRow(_table, label, value);
        }       

        private void AddEmptyLine()
        {
            Elements.AddEmptyRow(_table);
        }

        /// <summary>
        /// Must run before GenerateDocument; the client and its identification list are both
        /// fetched for the same answered id.
        /// </summary>
        protected override void ReadData()
        {
            _client = new Client(ClientId.TypedAnswer);

            _identifications = new ClientIdentificationList();
            _identifications.ReadList(new ClientIdentificationFilter { ClientId = ClientId.TypedAnswer });
        }
    }
}
