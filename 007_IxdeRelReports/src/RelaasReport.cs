/*
 * Prints a dossier overview of one chosen case. ReadData loads the case from the CaseId answer and
 * must run first, because every Print method reads _case. GenerateDocument writes the title and
 * memo, a field table, insolvency details for insolvency cases, one section per party relationship
 * ordered by role, and then documents, time entries and agenda items. Each table is built as a
 * list of string arrays and passed to CreateWpfTable with column widths that add up to 15. The
 * documents, time-entry and agenda sections are left out when they have no rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Documents;
using UriosCommon;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Modules.Documents;
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;

namespace IxdeRel.Reports
{
	public class RelaasReport : ManagementReportAbstract
	{
		/// <summary>
		/// TypedAnswer returns Guid.Empty while no answer is set, which ReadData treats as missing.
		/// </summary>
		public ReportQuestion<Guid> CaseId = new ReportQuestion<Guid>
		{
			Question = "Dossier",
			QuestionType = QuestionTypeEnum.Case
		};

		public RelaasReport()
		{
			_title = "Dossier: Relaas";
			_description = "Toont alle partijen, tijdregels, bestandsnamen en memo's van het gekozen dossier.";
			_questions = new List<ReportQuestion>
			{
				CaseId
			};
			NeedsModuleManagementReports = false;
		}

		/// <summary>
		/// Set only by ReadData; GenerateDocument and the Print methods depend on it.
		/// </summary>
		Case _case;
		protected override void ReadData()
		{
			if (Guid.Empty.Equals(CaseId.TypedAnswer))
				throw new InvalidOperationException("CaseId is not set");

			_case = new Case(CaseId.TypedAnswer);
		}

		protected override void GenerateDocument()
		{
			// Trim drops the separator when one part is empty, e.g. Number "" and Name "Smith"
			// give "Smith".
			var number = (_case.Number + " " + _case.Name).Trim();

			_document.Blocks.Add(WpfDocument.ReportParagraphs.DocumentTitle(number));
			if (!string.IsNullOrEmpty(_case.Memo))
				_document.Blocks.Add(WpfDocument.ReportParagraphs.Standard(_case.Memo));
			PrintExtraFields();
			if (_case.CaseType == CaseType.Insolvency)
				PrintInsolvencyInfo();

			foreach (var rel in _case.GetAllPartyRelationships().OrderBy(rel => rel.Relationship.Role))
			{
				PrintClient(rel);
			}

			PrintDocuments();
			PrintActivities();
			PrintAgenda();
		}

		private void PrintDocuments()
		{
			// A missing documents folder silently omits the section.
			if (!FolderManagement.FolderExists(_case.DocumentsFolder))
				return;

			// Any exception while listing the folder is shown in the document as a message instead
			// of stopping the report.
			try
			{
				var docFiles = FolderManagement.GetDocuments(_case.DocumentsFolder, true).OrderBy(f => f.LastModified);

				if (!docFiles.Any())
					return;

				_document.Blocks.Add(WpfDocument.ReportParagraphs.H1("Documenten"));

				var lines = new List<String[]>();
				lines.Add(new[] { "Datum", "Bestand", "Map" });
				lines.AddRange(docFiles.Select(doc => new[] { NorlaniaToStringConverter.DateToString(doc.LastModified), doc.Name, doc.SubFolder }));

				// Column widths are 2.5, 12.5 - w and w: with subfolders they are 2.5, 8.5, 4;
				// without, the "Map" header is blanked and the file name gets all 12.5.
				double col3Width;
				// Skip(1) leaves the header row out of the check.
				if (lines.Skip(1).Any(row => row[2].Length > 0))
				{
					col3Width = 4;
				}
				else
				{
					lines[0][2] = String.Empty;
					col3Width = 0;
				}

				_document.Blocks.Add(WpfDocument.Elements.CreateWpfTable(lines, new[] { 2.5, 12.5 - col3Width, col3Width }));
			}
			catch (Exception ex)
			{

				_document.Blocks.Add(WpfDocument.ReportParagraphs.Standard("Kan documenten niet laden uit map. Foutmelding: " + ex.Message));
			}
		}

		private void PrintActivities()
		{
			if (_case.Activities.Count <= 0)
				return;

			_document.Blocks.Add(WpfDocument.ReportParagraphs.H1("Tijdregels"));

			var lines = new List<String[]>();
			lines.Add(new[] { "Datum", "Omschrijving", "Tijd" });
			// Entries are ordered by date, and an activity's memo goes under its description on a
			// new line of the same cell.
			foreach (var a in _case.Activities.OrderBy(a => a.Date))
			{
				var description = a.Description;
				if (!string.IsNullOrEmpty(a.Memo))
					description += "\n" + a.Memo;
				lines.Add(new[] { NorlaniaToStringConverter.DateToString(a.Date), description, GlobalMethods.FormatDuration(a.Duration) });
			}
			_document.Blocks.Add(WpfDocument.Elements.CreateWpfTable(lines, new[] { 2.5, 11.5, 1 }));
		}

		private void PrintAgenda()
		{
			// All deadlines of the case are read, and only appointments and deadlines are kept in
			// memory.
			var allDeadlines = new DeadlineList();
			allDeadlines.ReadList(new DeadlineFilter { CaseId = _case.Id });

			var deadlines = allDeadlines.Where(d => d.Type == AgendaType.Appointment || d.Type == AgendaType.Deadline).ToList();
			if (deadlines.Count <= 0)
				return;

			_document.Blocks.Add(WpfDocument.ReportParagraphs.H1("Termijnen en afspraken"));

			var lines = new List<String[]>();
			lines.Add(new[] { "Datum", "Omschrijving" });
			foreach (var a in deadlines.OrderBy(d => d.Date))
			{
				var description = a.Description;
				if (!string.IsNullOrEmpty(a.Memo))
					description += "\n" + a.Memo;
				lines.Add(new[] { NorlaniaToStringConverter.DateToString(a.Date), description });
			}
			_document.Blocks.Add(WpfDocument.Elements.CreateWpfTable(lines, new[] { 2.5, 12.5 }));
		}

		/// <summary>
		/// The table is added even when no rows qualify; the employee row appears only for a
		/// non-empty EmployeeId.
		/// </summary>
		private void PrintExtraFields()
		{
			List<String[]> lines = new List<String[]>();
			if (_case.EmployeeId != Guid.Empty)
				lines.Add(new[] { "Medewerker", _case.Employee.FullName });
			if (!String.IsNullOrEmpty(_case.ArchiveNumber))
				lines.Add(new[] { "Archiefnummer", _case.ArchiveNumber });
			// Activity.Undefined serves as the marker for a case without activities.
			if (_case.FirstActivity != Activity.Undefined)
				lines.Add(new[] { "Eerste tijdregel", DateTools.ToLongDutchDate(_case.FirstActivity.Date, false) });

			if (!string.IsNullOrWhiteSpace(_case.ProsecutionNumber))
				lines.Add(new[] { "Parketnummer", _case.ProsecutionNumber });

			if (!string.IsNullOrWhiteSpace(_case.ProcedureNumber))
				lines.Add(new[] { "Rolnummer", _case.ProcedureNumber });

			foreach (var extraField in _case.ExtraFieldValues)
			{
				if (!String.IsNullOrEmpty(extraField.Value))
					lines.Add(new[] { extraField.Key.Name.CapitalizeFirstLetter(), extraField.Value });
			}

			_document.Blocks.Add(WpfDocument.Elements.CreateWpfTable(lines, new[] { 6.5, 8.5 }));
		}

		/// <summary>
		/// All four rows are printed, whether or not their values are filled.
		/// </summary>
		private void PrintInsolvencyInfo()
		{
			List<String[]> lines = new List<String[]>();
			lines.Add(new[] { "Nummer faillissement", _case.InsolvencyNumber });
			lines.Add(new[] { "Datum uitspraak", DateTools.ToShortDate(_case.DateOfVerdict, Language.nl) });
			lines.Add(new[] { "Rechter-commissaris", _case.RechterCommissaris });
			lines.Add(new[] { "Rechtbank", _case.Court });

			_document.Blocks.Add(WpfDocument.Elements.CreateWpfTable(lines, new[] { 6.5, 8.5 }));
		}

		/// <summary>
		/// The heading is the capitalised role name. Companies show the company name and contact,
		/// associations list their contact persons, and anyone else shows just a name. Then
		/// address, identifiers, contact info, extra fields and memo follow, with empty values
		/// skipped.
		/// </summary>
		void PrintClient(IClientRelationship relationship)
		{
			var title = relationship.Relationship.Role.Name;
			_document.Blocks.Add(WpfDocument.ReportParagraphs.H1(title.CapitalizeFirstLetter()));
			var client = relationship.Client;
			var selectedContactPerson = relationship.Relationship.ContactPerson;
			var lines = new List<String[]>();
			if (client.Type == ClientType.Company)
			{
				AddLine(lines, "Bedrijfsnaam", client.CompanyFullName);
				AddLineIfNotEmpty(lines, "Contactpersoon", client.FullName);
			}
			else if (client.Type == ClientType.Association)
			{
				AddLine(lines, "Bedrijfsnaam", client.CompanyFullName);

				// The label appears only on the first contact line; with selected B among A, B and
				// C, the rows are "Contactpersonen: B", then A and C with empty labels.
				string contactPersonTitle = client.ContactPersons.Count > 1 ? "Contactpersonen" : "Contactpersoon";

				if (selectedContactPerson != null)
				{
					AddLineIfNotEmpty(lines, contactPersonTitle, selectedContactPerson.FullName);
					contactPersonTitle = string.Empty;
				}

				foreach (var c in client.ContactPersons)
				{
					if (selectedContactPerson == null || c.Id != selectedContactPerson.Id)
					{
						AddLineIfNotEmpty(lines, contactPersonTitle, c.FullName);
						contactPersonTitle = string.Empty;
					}
				}
			}
			else
			{
				AddLine(lines, "Naam", client.FullName);
			}
			AddLineIfNotEmpty(lines, "Adres", client.AllAddressesEnumeration());

			AddLineIfNotEmpty(lines, "Geboortedatum", DateTools.ToLongDutchDate(client.BirthDate, false));
			AddLineIfNotEmpty(lines, "BSN", client.SocialSecurityNumber);
			AddLineIfNotEmpty(lines, "Vreemdelingennummer", client.AlienNumber);
			AddLineIfNotEmpty(lines, "KvK-nummer", client.TradeRegisterNumber);
			AddLineIfNotEmpty(lines, "Btw-nummer", client.VatNumber);

			// Contact info is ordered by type; types not known to GetContactTypeName get an empty
			// label.
			foreach (var contact in client.GetAllContactInfo().OrderBy(contact => contact.Type))
			{
				AddLineIfNotEmpty(lines, GetContactTypeName(contact.Type), contact.Value);
			}

			foreach (var extraField in client.ExtraFieldValues)
			{
				AddLineIfNotEmpty(lines, extraField.Key.Name, extraField.Value);
			}
			AddLineIfNotEmpty(lines, "Memo", client.Memo);
			_document.Blocks.Add(WpfDocument.Elements.CreateWpfTable(lines, new[] { 6.5, 8.5 }));
		}

		private string GetContactTypeName(ContactInformationTypeEnumeration type)
		{
			switch (type)
			{
				case ContactInformationTypeEnumeration.Telefoon:
					return "Telefoon";
				case ContactInformationTypeEnumeration.Gsm:
					return "Mobiel";
				case ContactInformationTypeEnumeration.Telefax:
					return "Fax";
				case ContactInformationTypeEnumeration.Email:
					return "E-mail";
			}

			return "";
		}

		/// <summary>
		/// Null, empty and whitespace-only values are dropped, so "  " produces no row.
		/// </summary>
		private static void AddLineIfNotEmpty(List<string[]> table, string col1, string col2)
		{
			if (String.IsNullOrEmpty(col2))
				return;
			if (0 == col2.Trim().Length)
				return;
			AddLine(table, col1, col2);
		}

		/// <summary>
		/// Adds the row unconditionally, used for fields every client shows.
		/// </summary>
		private static void AddLine(List<string[]> table, string col1, string col2)
		{
			table.Add(new[] { col1, col2 });
		}
	}
}
