/*
 * Builds a printable cover page for one case as a WPF flow document, driven by six report
 * questions whose answers start from stored settings and are saved back once they are used. The
 * constructor registers the questions and loads their defaults. ReadData checks the chosen case
 * id, loads the case into _case and stores the answers. GenerateDocument then reads _case, so it
 * depends on ReadData having run first. It appends the title, the optional memo, a table of case
 * fields, then either insolvency data or the fee policy, then one section per party relationship
 * sorted by role, and finally the legal aid applications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using Norlania.DataAccess.AbstractClasses;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using Activity = UriosCommon.BusinessLayer.Entities.Activity;
using Case = UriosCommon.BusinessLayer.Entities.Case;
using ContactPerson = UriosCommon.BusinessLayer.Entities.ContactPerson;
using Employee = UriosCommon.BusinessLayer.Entities.Employee;
using HourRate = UriosCommon.BusinessLayer.Entities.HourRate;
using StringTools = Norlania.Library.DataTypes.StringTools;
using IxdeRel.WpfDocument;

namespace IxdeRel.Reports
{
	public class CoverPage : ManagementReportAbstract
	{
		/// <summary>
		/// Null until ReadData loads it from the answered case id; every Print method reads it.
		/// </summary>
		private UriosCommon.BusinessLayer.Entities.Case _case;

		/// <summary>
		/// Guid.Empty counts as unanswered and makes ReadData throw.
		/// </summary>
		public ReportQuestion<Guid> CaseId = new ReportQuestion<Guid>
		{
			Question = "Dossier", 
			QuestionType = QuestionTypeEnum.Case
		};
		/// <summary>
		/// The initializer value is replaced in the constructor by the stored setting.
		/// </summary>
		public ReportQuestion<bool> ShowCaseMemo = new ReportQuestion<bool>
		{
			Question = "Toon dossiermemo", 
			QuestionType = QuestionTypeEnum.YesNo,
			Answer = true
		};
		public ReportQuestion<bool> ShowSalaryInfo = new ReportQuestion<bool>
		{
			Question = "Toon tariefbeleid", 
			QuestionType = QuestionTypeEnum.YesNo,
		};
		public ReportQuestion<bool> ShowExtraClientFields = new ReportQuestion<bool>
		{
			Question = "Toon extra relatievelden",
			QuestionType = QuestionTypeEnum.YesNo,
		};
		public ReportQuestion<bool> ShowExtraCaseFields = new ReportQuestion<bool>
		{
			Question = "Toon extra dossiervelden",
			QuestionType = QuestionTypeEnum.YesNo,
		};
		public ReportQuestion<bool> ShowDecisionInformation = new ReportQuestion<bool>
		{
			Question = "Toevoegingsaanvraag", 
			QuestionType = QuestionTypeEnum.YesNo,
		};

		public CoverPage()
		{
			_title = "Dossier: Voorblad";
			_description = "Dossiervoorblad met dossier- en relatiegegevens";
			_questions = new List<ReportQuestion>
			{
				CaseId, 
				ShowCaseMemo, 
				ShowSalaryInfo, 
				ShowExtraClientFields,
				ShowExtraCaseFields,
				ShowDecisionInformation
			};
			// Runs after the field initializers, so the stored settings overwrite the answers
			// those initializers set.
			ReadDefaultValuesFromDatabase();
			NeedsModuleManagementReports = false;
		}

		private void ReadDefaultValuesFromDatabase()
		{
			ShowCaseMemo.Answer = Configuration.Instance.GetSettingAsBoolean("CoverPageMemo", true);
			ShowSalaryInfo.Answer = Configuration.Instance.GetSettingAsBoolean("CoverPageFeePolicy", false);
			ShowExtraClientFields.Answer = Configuration.Instance.GetSettingAsBoolean("CoverPageClientFields", false);
			ShowExtraCaseFields.Answer = Configuration.Instance.GetSettingAsBoolean("CoverPageCaseFields", false);
			ShowDecisionInformation.Answer = Configuration.Instance.GetSettingAsBoolean("CoverPageLegalAid", false);
		}

		/// <summary>
		/// Uses the same five keys as ReadDefaultValuesFromDatabase, so the next cover page opens
		/// with the last choices made; renaming a key in only one of the two methods breaks that
		/// round trip.
		/// </summary>
		private void WriteSelectedValuesToDatabase()
		{
			Configuration.Instance.SetLocalSetting("CoverPageMemo", ShowCaseMemo.TypedAnswer);
			Configuration.Instance.SetLocalSetting("CoverPageFeePolicy", ShowSalaryInfo.TypedAnswer);
			Configuration.Instance.SetLocalSetting("CoverPageClientFields", ShowExtraClientFields.TypedAnswer);
			Configuration.Instance.SetLocalSetting("CoverPageCaseFields", ShowExtraCaseFields.TypedAnswer);
			Configuration.Instance.SetLocalSetting("CoverPageLegalAid", ShowDecisionInformation.TypedAnswer);
		}

		protected override void ReadData()
		{
			// Fails before anything is loaded or saved, so a report without a case leaves the
			// stored settings unchanged.
			if (Guid.Empty.Equals(CaseId.TypedAnswer))
			{
				throw new InvalidOperationException("CaseId is not set");
			}
			_case = new Case(CaseId.TypedAnswer);
			// Runs only after the case has loaded without an exception, so settings are stored
			// only for a report that can actually be built.
			WriteSelectedValuesToDatabase();
		}

		protected override void GenerateDocument()
		{
			// Trim drops the separating space when one part is empty: Number "" and Name "Jansen"
			// give "Jansen" rather than " Jansen".
			var caseShortName = (_case.Number + " " + _case.Name).Trim();
			_document.Blocks.Add(ReportParagraphs.DocumentTitle(caseShortName));

			if (ShowCaseMemo.TypedAnswer && !String.IsNullOrEmpty(_case.Memo))
			{
				_document.Blocks.Add(ReportParagraphs.Standard(_case.Memo));
			}

			PrintCaseFields();
			
			// Insolvency cases get the insolvency table instead of the fee policy section; the two
			// never appear together.
			if (_case.CaseType == CaseType.Insolvency)
			{
				PrintInsolvencyInfo();
			}
			else
			{
				PrintSalaryInfo();
			}

			// The null-conditional key lets null relationships take part in sorting without
			// throwing; PrintClient then skips them.
			foreach (var relationship in _case.GetAllPartyRelationships().OrderBy(rel => rel?.Relationship?.Role))
			{
				PrintClient(relationship);
			}
			PrintLegalAidInfo();
		}

		private void PrintCaseFields()
		{
			// Dossiergegevens
			var table = new List<string[]>();
			// The Wwft row is always added, so this table is never empty even when every optional
			// field is blank.
			table.Add(new[] { "Wwft", _case.Wwft ? "ja" : "nee" });
			if (!string.IsNullOrEmpty(_case.ArchiveNumber))
			{
				table.Add(new[] { "Archiefnummer", _case.ArchiveNumber});
			}
			if (!string.IsNullOrEmpty(_case.Category?.Name))
			{
				table.Add(new[] { "Dossiercategorie", _case.Category.Name});
			}
			// Activity.Undefined marks a case without time entries; in that case the row is left
			// out.
			if (_case.FirstActivity != Activity.Undefined)
			{
				table.Add(new[] { "Eerste tijdregel", _case.FirstActivity.Date.ToLongDutchDate() });
			}
			if (!string.IsNullOrWhiteSpace(_case.ProsecutionNumber))
			{
				table.Add(new[] { "Parketnummer", _case.ProsecutionNumber });
			}
			if (!string.IsNullOrWhiteSpace(_case.ProcedureNumber))
			{
				table.Add(new[] { "Rolnummer", _case.ProcedureNumber });
			}
			// Extra case fields with an empty value are skipped, and their names are printed with
			// a capital first letter.
			if (ShowExtraCaseFields.TypedAnswer)
			{
				foreach (var kvp in _case.ExtraFieldValues)
				{
					if (!string.IsNullOrEmpty(kvp.Value))
					{
						table.Add(new[] { kvp.Key.Name.CapitalizeFirstLetter(), kvp.Value });
					}
				}
			}
			_document.Blocks.Add(Elements.CreateWpfTable(table));
		}

		private void PrintSalaryInfo()
		{
			// Either guard ends the section silently, so no heading is printed for a case without
			// a fee policy or when the option is off.
			if (_case.FeePolicy == null)
			{
				return;
			}
			if (!ShowSalaryInfo.TypedAnswer)
			{
				return;
			}
			_document.Blocks.Add(ReportParagraphs.H1("Tariefbeleid"));

			var table = new List<string[]>();
			table.Add(new[] { "Naam van tariefbeleid", _case.FeePolicy.Name });
			_document.Blocks.Add(Elements.CreateWpfTable(table));

			// For other policy types only the policy name is shown, without a rate table.
			if (_case.FeePolicy.Type != FeePolicyType.CompletePolicy
				&& _case.FeePolicy.Type != FeePolicyType.OneHourFee)
			{
				return;
			}
			
			// Without time entries only the current rate for the case's own employee is listed.
			// Otherwise the list holds the current rate of each employee on the case, plus every
			// stored rate starting on or after the first time entry.
			var hourRates = new List<HourRate>();
			if (_case.FirstActivity == Activity.Undefined)
			{
				hourRates.Add(_case.FeePolicy.GetCurrentHourRate(_case.EmployeeId));
			}
			else
			{
				foreach (var employeeId in _case.AllEmployees)
				{
					hourRates.Add(_case.FeePolicy.GetCurrentHourRate(employeeId));
				}
				
				foreach (var hourRate in _case.FeePolicy.GetAllHourRates().OrderBy(rate => rate.EmployeeId).ThenBy(rate => rate.StartDate))
				{
					// A rate with an empty EmployeeId applies generally and is kept; rates of
					// employees outside this case are skipped.
					if (hourRate.EmployeeId != Guid.Empty && !_case.AllEmployees.Contains(hourRate.EmployeeId))
					{
						continue;
					}
					if (hourRate.StartDate >= _case.FirstActivity.Date)
					{
						hourRates.Add(hourRate);
						continue;
					}
				}
			}
			
			var table2 = new List<string[]>();
			table2.Add(new[] { string.Empty, "Ingangsdatum", "Uurtarief" });
			// Tracks the previous row's employee, so the name appears only on the first row of
			// each employee group. With two rates for employee A and one for B, the rows show A's
			// name, then a blank, then B's name.
			var lastEmployee = Guid.Empty;
			foreach (var hourRate in hourRates.OrderBy(rate => rate.EmployeeId).ThenBy(rate => rate.StartDate))
			{
				var employeeName = string.Empty;
				if (hourRate.EmployeeId != Guid.Empty && lastEmployee != hourRate.EmployeeId)
				{
					// An Employee is loaded once per group, not once per rate.
					employeeName = new Employee(hourRate.EmployeeId).FullName;
				}
				table2.Add(new[] { employeeName, hourRate.StartDate.ToShortDateString(), hourRate.HourFee.MoneyToPrintableString() });
				lastEmployee = hourRate.EmployeeId;
			}
			// Passes explicit widths for the label, date and fee columns.
			_document.Blocks.Add(Elements.CreateWpfTable(table2, null, new double[] {7.5, 3, 3}));
		}

		private void PrintLegalAidInfo()
		{
			if (!ShowDecisionInformation.TypedAnswer)
			{
				return;
			}

			// Reads every legal aid application of this case; the section is left out entirely
			// when there are none.
			var legalAid = new LegalAidList();
			var filter = new LegalAidFilter
			{
				CaseId = this._case.Id
			};
			legalAid.ReadList(filter);
			if (legalAid.Count() == 0)
			{
				return;
			}

			_document.Blocks.Add(ReportParagraphs.H1("Toevoegingsaanvraag"));

			var table = new List<string[]>();
			// Each application adds a block of rows sorted by application date. Empty strings and
			// invalid dates are dropped by AddLineIfNotEmpty.
			foreach (var aid in legalAid.OrderBy(aid => aid.ApplicationDate))
			{
				AddLineIfNotEmpty(table, "Nummer", aid.Number);
				AddLineIfNotEmpty(table, "Datum aanvraag", aid.ApplicationDate);
				AddLineIfNotEmpty(table, "Datum beslissing", aid.DecisionsDate);
				AddLineIfNotEmpty(table, "Besluit RvR", aid.Decision.ToString());
				table.Add(new[] { "Kopie toevoeging naar rechtbank", aid.CopyIsSentToCourt ? "ja" : "nee" });
				// A one-cell row that separates one application's block from the next.
				table.Add(new[] { string.Empty });
			}
			_document.Blocks.Add(Elements.CreateWpfTable(table));
		}

		private void PrintInsolvencyInfo()
		{
			// All four rows are added even when a value is empty, unlike the client table.
			var table = new List<string[]>();
			table.Add(new[] { "Nummer faillissement", _case.InsolvencyNumber });
			table.Add(new[] { "Datum uitspraak", _case.DateOfVerdict.ToShortDate() });
			table.Add(new[] { "Rechter-commissaris", _case.RechterCommissaris });
			table.Add(new[] { "Rechtbank", _case.Court });
			_document.Blocks.Add(Elements.CreateWpfTable(table));
		}

		private void PrintClient(UriosCommon.BusinessLayer.Entities.IClientRelationship relationship)
		{
			// A relationship missing its client, relationship or role is skipped as a whole,
			// heading included.
			if (relationship == null)
			{
				return;
			}
			if (relationship.Client == null)
			{
				return;
			}
			if (relationship.Relationship == null)
			{
				return;
			}
			if (relationship.Relationship.Role == null)
			{
				return;
			}

			var roleName = relationship.Relationship.Role.Name;
			_document.Blocks.Add(ReportParagraphs.H1(roleName.CapitalizeFirstLetter())); 
			
			var client = relationship.Client;
			var contactPerson = relationship.Relationship.ContactPerson;
			var table = new List<string[]>();
			AddLineIfNotEmpty(table, "Referentie", relationship.Relationship.YourReference);
			// A client with a company name is shown as a company with a contact. Without one, the
			// client is shown as a person under "Naam".
			if (!String.IsNullOrEmpty(client.CompanyFullName))
			{
				AddLine(table, "Bedrijfsnaam", client.CompanyFullName);
				AddLineIfNotEmpty(table, "Afdeling", contactPerson?.BusinessUnit);

				var contactName = string.Empty;
				// The contact line uses the relationship's contact person when there is one, and
				// otherwise the client's own salutation and name.
				if (contactPerson != null)
				{
					contactName = StringTools.JoinSkipEmpty(" ", new string[]
					{
						contactPerson.Gender.DhrMw, 
						contactPerson.FullNameWithoutBusinessUnit
					}); 
				}
				else
				{
					contactName = StringTools.JoinSkipEmpty(" ", new string[]
					{
						client.Gender.DhrMw, 
						client.FullName
					});
				}
				AddLineIfNotEmpty(table, "Contactpersoon", contactName);
			}
			else
			{
				var contactName = StringTools.JoinSkipEmpty(" ", new string[]
				{
					client.Gender.DhrMw, 
					client.FullName
				});
				AddLine(table, "Naam", contactName);
			}
			AddLineIfNotEmpty(table, "Adres", client.AllAddressesEnumeration());
			AddLineIfNotEmpty(table, "Geboortedatum", client.BirthDate.ToLongDutchDate());
			AddLineIfNotEmpty(table, "BSN", client.SocialSecurityNumber);
			AddLineIfNotEmpty(table, "Vreemdelingennummer", client.AlienNumber);
			AddLineIfNotEmpty(table, "KvK-nummer", client.TradeRegisterNumber);
			AddLineIfNotEmpty(table, "Btw-nummer", client.VatNumber);

			// With a contact person on the relationship, only general entries (empty
			// ContactPersonId) and that person's own entries remain.
			var contactInfo = client.GetAllContactInfo().AsEnumerable();
			if (contactPerson != null)
			{
				contactInfo = contactInfo.Where((contact) => contact.ContactPersonId == Guid.Empty || contact.ContactPersonId == contactPerson.Id);
			}
			foreach (var info in contactInfo.OrderBy((contact) => contact.Type))
			{
				var caption = GetContactTypeName(info.Type);
				// contactPerson doubles as a cache. It is reloaded only when an entry belongs to a
				// different person, and the loaded person stays set for the entries that follow.
				if (info.ContactPersonId != Guid.Empty)
				{
					if (contactPerson == null || contactPerson.Id != info.ContactPersonId)
					{
						contactPerson = new ContactPerson(info.ContactPersonId);
					}
					caption += " ";
					// Falls back to the business unit when the person has no name.
					caption += string.IsNullOrEmpty(contactPerson.FullNameWithoutBusinessUnit) ? contactPerson.BusinessUnit : contactPerson.FullNameWithoutBusinessUnit;
				}
				else if (contactPerson != null)
				{
					// A general entry is marked " algemeen" only while some contact person is set,
					// to tell it apart from personal entries.
					caption += " algemeen";
				}
				AddLineIfNotEmpty(table, caption, info.Value);
			}

			if (ShowExtraClientFields.TypedAnswer)
			{
				foreach (var kvp in client.ExtraFieldValues)
				{
					AddLineIfNotEmpty(table, kvp.Key.Name, kvp.Value);
				}
			}

			// The pro deo rows appear only when that module is enabled and the role number is 0.
			if (Configuration.Instance.ModuleProDeo == true && relationship.Relationship.Role.Number == 0)
			{
				table.Add(new[] { "Toevoeging", TrivalentLogic.ToString(relationship.Relationship.IsProDeo) });
				// Only a definite True lists the legal aid numbers, filtered by both this case and
				// this client.
				if (relationship.Relationship.IsProDeo == Trivalent.True)
				{
					var filter = new LegalAidFilter
					{
						CaseId = _case.Id,
						ClientId = relationship.Client.Id
					};
					var legalAids = new LegalAidList();
					legalAids.ReadList(filter);
					foreach (var legalAid in legalAids)
					{
						table.Add(new[] { "Toevoegingsnummer", legalAid.Number });
						table.Add(new[] { "Kopie toevoeging naar rechtbank", legalAid.CopyIsSentToCourt ? "ja" : "nee" });
					}
				}
			}
			_document.Blocks.Add(Elements.CreateWpfTable(table));
		}

		/// <summary>
		/// Unlisted types return an empty caption, so their row still prints with the person suffix
		/// alone or no label.
		/// </summary>
		private string GetContactTypeName(Norlania.Library.DataTypes.ContactInformationTypeEnumeration type)
		{
			switch (type)
			{
				case Norlania.Library.DataTypes.ContactInformationTypeEnumeration.Phone: return "Telefoon";
				case Norlania.Library.DataTypes.ContactInformationTypeEnumeration.Mobile: return "Mobiel";
				case Norlania.Library.DataTypes.ContactInformationTypeEnumeration.Fax: return "Fax";
				case Norlania.Library.DataTypes.ContactInformationTypeEnumeration.Email: return "E-mail";
				default: return "";
			}
		}
		
		private static void AddLineIfNotEmpty(List<string[]> table, string col1, string col2)
		{
			// Whitespace-only values count as empty, so no row shows a blank second column.
			if (String.IsNullOrWhiteSpace(col2))
			{
				return;
			}
			AddLine(table, col1, col2);
		}
		
		/// <summary>
		/// Used for dates; a date that fails ValidDate adds no row.
		/// </summary>
		private static void AddLineIfNotEmpty(List<string[]> table, string col1, DateTime col2)
		{
			if (col2.ValidDate() == false)
			{
				return;
			}
			AddLine(table, col1, col2.ToLongDutchDate());
		}

		/// <summary>
		/// Every table row built here has two cells: a label and its value.
		/// </summary>
		private static void AddLine(List<string[]> table, string col1, string col2)
		{
			table.Add(new [] { col1, col2 });
		}
	}
}
