/*
 * Builds a landscape report, grouped by each selected case owner, of clients on that owner's
 * active cases whose identification checks are incomplete. ReadData loads every client
 * identification and one row per client–case link for the selected owners. GenerateDocument then
 * walks the owners and their distinct clients, asking ClientIsIdentifiedAndVerified for a list of
 * messages. A client is printed only when that list is not empty. Both collections are shared
 * fields, so ReadData must run before GenerateDocument, and the Employees question must already
 * hold an answer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using Internationalization;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class WwftNotIdentifiedRelationReport : ManagementReportAbstract
	{
		/// <summary>
		/// One entry per client–case link row, so a client with several cases appears several times
		/// here.
		/// </summary>
		private List<CaseForClientInformation> _clientsWithCases;
		/// <summary>
		/// Holds identification records for all clients, not only those in this report; lookups
		/// filter it by ClientId.
		/// </summary>
		private ClientIdentificationList _identifications;

		public WwftNotIdentifiedRelationReport() 
		{
			_title = "Cliënten en relaties: Geen of onvolledige identificatie en verificatie";
			_description = "Dit rapport toont alle cliënten van lopende dossiers voor wie geen of onvolledige "
				+ "identificatie en/of verificatie is ingevoerd.";
			// Field initializers run before the constructor body, so Employees is already set when
			// it is put in this list.
			_questions = new List<ReportQuestion>{ Employees };
			NeedsModuleManagementReports = false;
        }

        /// <summary>
        /// The chosen employees both limit the query in ReadClientsWithCases and decide which
        /// sections GenerateDocument writes.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        protected override void ReadData()
        {
            // Both reads must finish before the document is built; ReadClientsWithCases also
            // depends on Employees.TypedAnswer.
            ReadClientIdentifications();
            ReadClientsWithCases();
        }

        protected override void GenerateDocument()
        {
            SetA4Landscape(_document, 1);
            _document.Blocks.Add(ReportParagraphs.DocumentTitle(_title));

            // Owners appear in order of DateFirstOath, and each one gets a heading even when none
            // of their clients is flagged.
            foreach (var lawyer in Employees.TypedAnswer.OrderBy(l => l.DateFirstOath))
            {
                AddLawyerSection(lawyer);
            }
        }

        private void AddLawyerSection(Employee lawyer)
        {
            _document.Blocks.Add(ReportParagraphs.H1(lawyer.FullName));

            // Distinct collapses a client's several case rows into one, because ClientIdAndName
            // compares by ClientId only.
            foreach (var client in _clientsWithCases
                .Where(c => c.CaseOwnerId == lawyer.Id)
                .Select(c => c.ToClientIdAndName())
                .Distinct())
            {
                if (!ClientIsIdentifiedAndVerified(client.ClientId, out List<string> messages))
                {
                    _document.Blocks.Add(ReportParagraphs.StandardBold(client.ClientFullName));
                    _document.Blocks.Add(ReportParagraphs.Standard(StringTools.JoinSkipEmpty(messages,
                        Environment.NewLine)));
                }
            }
        }

        /// <summary>
        /// Returns true only when no message was collected; messages comes back empty in that case
        /// and is never null.
        /// </summary>
        private bool ClientIsIdentifiedAndVerified(Guid clientId, out List<string> messages)
        {
            // This is deferred LINQ, so each check below scans the full identification list again.
            var identificationsForClient = _identifications.Where(id => id.ClientId == clientId);
            // First cannot fail here, because clientId always comes from a row of
            // _clientsWithCases; company status is taken from the first matching row.
            bool isACompany = _clientsWithCases.First(c => c.ClientId == clientId).IsCompany;
            // Looks at all of the client's rows across the selected owners, not only the current
            // owner's cases.
            var caseForClientIsWwftCase = _clientsWithCases.Any(c => c.ClientId == clientId && c.IsWwftCase);
            messages = new List<string>();

            if (!identificationsForClient.Where(id => id.Type == ClientIdentification.IdentificationType.Identification)
                .Any())
            {
                messages.Add("Cliënt is niet geïdentificeerd.");
            }
            else if (!HasNonExpiredIdentificationDocument(identificationsForClient))
            {
                // Reached only when at least one Identification record exists and none expires
                // after today, so every one has ExpirationDate <= today and Last always finds a
                // record.
                var latestId = GetLatestExpiredIdentificationDocument(identificationsForClient);

                // When DateTools.ValidDate rejects the stored date, the record is reported as
                // lacking an expiry date instead of as expired.
                if (DateTools.ValidDate(latestId.ExpirationDate))
                {
                    messages.Add("Het identificatiedocument is op " + DateTools.ToLongDutchDate(latestId.ExpirationDate,
                        false) + " verlopen.");
                }
                else
                {
                    messages.Add("Geen vervaldatum ingevuld bij identificatiedocument.");
                }
            }

            if (caseForClientIsWwftCase)
            {
                if (!identificationsForClient
                    .Where(id => id.Type == ClientIdentification.IdentificationType.AmlInvestigation).Any())
                {
                    var cases = _clientsWithCases.Where(c => c.ClientId == clientId && c.IsWwftCase)
                        .Select(c => c.CaseName);
                    // The count picks the singular or plural template; with two Wwft cases the
                    // plural "Dossiers ##CASE_NAME## vallen…" is used and the placeholder then
                    // receives both case names.
                    var caseText = Internationalization.I.P("Dossier ##CASE_NAME## valt onder de Wwft.",
                        "Dossiers ##CASE_NAME## vallen onder de Wwft.", cases.Count());
                    caseText = caseText.Replace("##CASE_NAME##", StringTools.CreateEnumerationText(cases, "en"));
                    caseText += " Er is geen cliëntonderzoek uitgevoerd.";
                    messages.Add(caseText);
                }
            }

            if (isACompany)
            {
                // Companies additionally need a Verification record and a stakeholder
                // determination; persons skip both checks.
                if (!identificationsForClient.Where(id => id.Type == ClientIdentification.IdentificationType.Verification)
                    .Any())
                {
                    messages.Add("Onderneming is niet geverifieerd.");
                }
            }

            if (isACompany)
            {
                if (!identificationsForClient
                    .Where(id => id.Type == ClientIdentification.IdentificationType.StakeholderDeterminaton).Any())
                {
                    messages.Add("Er is geen belanghebbende van de onderneming vastgesteld.");
                }
            }

            return !messages.Any();
        }

        private bool HasNonExpiredIdentificationDocument(IEnumerable<ClientIdentification> identifications)
        {
            // The comparison is strictly greater than today, so a document that expires today
            // counts as expired.
            return identifications
                    .Where(id => id.Type == ClientIdentification.IdentificationType.Identification)
                    .Select(id => id.GetFields<ClientIdentification.IdentifiyVerificationFields>())
                    .Where(fields => fields.ExpirationDate > DateTime.Today)
                    .Any();
        }

        private ClientIdentification.IdentifiyVerificationFields GetLatestExpiredIdentificationDocument(
            IEnumerable<ClientIdentification> identifications)
        {
            // Sorting ascending and taking Last yields the most recent expiry date among the
            // expired documents.
            return identifications
                .Where(id => id.Type == ClientIdentification.IdentificationType.Identification)
                .Select(id => id.GetFields<ClientIdentification.IdentifiyVerificationFields>())
                .Where(fields => fields.ExpirationDate <= DateTime.Today)
                .OrderBy(fields => fields.ExpirationDate)
                .Last();
        }

		private void ReadClientIdentifications()
		{
			_identifications = new ClientIdentificationList();
			// Reads every identification record in one call rather than querying per client.
			_identifications.ReadAll();
        }

        private void ReadClientsWithCases()
        {
            _clientsWithCases = new List<CaseForClientInformation>();

            // The selected owner ids become the filter on CasesDefaultLawyerGUID below.
            var lawyerIds = Employees.TypedAnswer.Select(e => e.Id).ToList();

            // The using block disposes the data command once every row has been read.
            using (var _dbCmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                _dbCmd.TableName = "Clients";
                _dbCmd.AddInnerJoin("CaseForClient", "CaseForClientClientGUID", "ClientsGUID");
                _dbCmd.AddInnerJoin("Cases", "CaseForClientCaseGUID", "CasesGUID");
                _dbCmd.AddField("CasesGUID");
                _dbCmd.AddField("CasesNumber");
                _dbCmd.AddField("CasesName");
                _dbCmd.AddField("CasesDefaultLawyerGUID");
                _dbCmd.AddField("CasesWwft");
                _dbCmd.AddField("ClientsGUID");
                _dbCmd.AddField("ClientsCompanyNamePrefix");
                _dbCmd.AddField("ClientsCompanyName");
                _dbCmd.AddField("ClientsFirstName");
                _dbCmd.AddField("ClientsLastname");
                _dbCmd.Where.AddWhere("CasesDefaultLawyerGUID", lawyerIds);
                _dbCmd.Where.AddWhere("CaseForClientIsDeleted", false);
                _dbCmd.Where.AddWhere("CasesIsDeleted", false);
                // Only cases in the Active phase are included; cases in other phases never appear
                // in the report.
                _dbCmd.Where.AddWhere("CasesPhase", CasePhase.Active, DbFieldComparer.IsEqualTo);
                _dbCmd.Where.AddWhere("ClientsIsDeleted", false);
                _dbCmd.Where.AddWhere("CaseForClientIsDeleted", false);
                _dbCmd.Where.AddWhere("CaseForClientRole", 0);
                _dbCmd.Execute();

                while (_dbCmd.Read())
                {
                    // Each row pairs one client with one case, so a client linked to several
                    // matching cases produces several entries.
                    var clientInfo = new CaseForClientInformation
                    {
                        CaseId = _dbCmd.GetGuid("CasesGUID"),
                        CaseName = _dbCmd.GetString("CasesName"),
                        CaseNumber = _dbCmd.GetString("CasesNumber"),
                        CaseOwnerId = _dbCmd.GetGuid("CasesDefaultLawyerGUID"),
                        IsWwftCase = _dbCmd.GetBoolean("CasesWwft"),
                        ClientId = _dbCmd.GetGuid("ClientsGUID"),
                        ClientCompanyName = StringTools.JoinSkipEmpty(" ",
                            _dbCmd.GetString("ClientsCompanyNamePrefix"), _dbCmd.GetString("ClientsCompanyName")),
                        ClientFirstName = _dbCmd.GetString("ClientsFirstName"),
                        ClientLastName = _dbCmd.GetString("ClientsLastname"),
                    };

                    _clientsWithCases.Add(clientInfo);
                }
            }
        }

        private class CaseForClientInformation
        {
            public Guid ClientId { get; set; }
            public string ClientCompanyName { get; set; }
            public string ClientFirstName { get; set; }
            public string ClientLastName { get; set; }
            /// <summary>
            /// For companies this is the company name; for persons it is the last name, then ", ",
            /// then the first name.
            /// </summary>
            public string ClientFullName
            {
                get
                {
                    return IsCompany ? ClientCompanyName : StringTools.JoinSkipEmpty(", ", ClientLastName,
                        ClientFirstName);
                }
            }
            /// <summary>
            /// Any non-blank company name marks the client as a company, and that drives the extra
            /// company checks.
            /// </summary>
            public bool IsCompany {  get { return !string.IsNullOrWhiteSpace(ClientCompanyName); } }
            public Guid CaseId { get; set; }
            public string CaseNumber { get; set; }
            public string CaseName { get; set; }
            public Guid CaseOwnerId {  get; set; }
            public bool IsWwftCase { get; set; }

            public ClientIdAndName ToClientIdAndName()
            {
                return new ClientIdAndName
                {
                    ClientId = ClientId,
                    ClientFullName = ClientFullName
                };
            }
        }

        /// <summary>
        /// Two instances are equal when their ClientIds match, regardless of name; GetHashCode
        /// matches this, which lets Distinct in AddLawyerSection merge duplicates.
        /// </summary>
        private class ClientIdAndName
        {
            public Guid ClientId;
            public string ClientFullName;

            public static bool operator ==(ClientIdAndName gender1, ClientIdAndName gender2)
            {
                // The null-conditional yields Guid? values: two nulls compare equal, and null
                // against a non-null instance compares unequal.
                return gender1?.ClientId == gender2?.ClientId;
            }

            public static bool operator !=(ClientIdAndName gender1, ClientIdAndName gender2)
            {
                return !(gender1 == gender2);
            }

            public override bool Equals(object obj)
            {
                // The comparison item == null below goes through the overloaded operator, which
                // returns true for a null item, so non-matching types return false.
                ClientIdAndName item = obj as ClientIdAndName;
                if (item == null)
                {
                    return false;
                }

                return ClientId == item.ClientId;
            }

            public override int GetHashCode()
            {
                // Hashes only ClientId, consistent with Equals, as required for hash-based
                // operations such as Distinct.
                return ClientId.GetHashCode();
            }

            public override string ToString()
            {
                // The full name is returned so the instance shows as the client's display name
                // wherever it is converted to text.
                return ClientFullName;
            }
        }
    }
}
