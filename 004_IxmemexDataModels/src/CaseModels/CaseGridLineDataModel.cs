/*
 * Holds one row of a case overview grid: plain properties are filled from outside, and read-only
 * properties turn them into display text. Legal aid entries and parties feed the legal aid status,
 * legal aid description, pro deo number, other-numbers and party-names texts. Case type, the pro
 * deo flag and the fee policy fields drive the fee policy title and description. Text getters
 * append one labelled line per non-blank value and trim the trailing newline. ProDeoNumber keeps
 * its first result, so OtherNumbers, which reads it, sees LegalAid as it was on that first read.
 */
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Internationalization;
using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon;
using Ixmemex.DataModels.SharedModels;
using UriosCommon.BusinessLayer;

namespace Ixmemex.DataModels.CaseModels
{
	public class CaseGridLineDataModel : HasLabels, ILineDataModel, IHasMemo, IHasExtraFields
	{
		public CaseGridLineDataModel()
		{
		}

		/// <summary>
		/// Id is CaseId, so the two always match; there is no separate setter.
		/// </summary>
		public Guid Id
		{
			get
			{
				return CaseId;
			}
		}



		public Guid CaseId { get; set; }

		public string CaseNumber { get; set; }

		public int CasePhase { get; set; }

		public string ArchiveNumber { get; set; }

		public string ProsecutionNumber { get; set; }

		public string ProcedureNumber { get; set; }

		public string CaseName { get; set; }

		public CaseType CaseType { get; set; }

		public string CompanyFullName { get; set; }

		public string CompanyCode { get; set; }

		public string EmployeeFullName { get; set; }

		public string EmployeeCode { get; set; }

		public Guid FeePolicyId { get; set; }

		public string FeePolicyName { get; set; }

		public FeePolicyType FeePolicyType { get; set; }

		public bool FeePolicyOfficeExpenses { get; set; }

		public decimal FeePolicyDefaultAmount { get; set; }

		public decimal CaseSpecificAmount { get; set; }

		public DateTime DateAndTimeNextAgendaItem { get; set; }
		public string DescriptionNextAgendaItem { get; set; }

		public decimal? EscrowTotal { get; set; }

		public Trivalent IsProDeo { get; set; }

		public bool HasMemo { get; set; }

		public string Memo { get; set; }


		public string CaseCategoryCode { get; set; }

		public Guid CategoryId { get; set; }

		public List<Party> Parties { get; set; } = new List<Party>();

		public List<LegalAidFields> LegalAid { get; set; } = new List<LegalAidFields>();


		/// <summary>
		/// Gives the decision name of the LegalAid entry with the latest ApplicationDate, or empty
		/// when there are none; with equal dates OrderByDescending keeps list order, so the earlier
		/// entry in the list wins.
		/// </summary>
		public string LegalAidStatus
		{
			get
			{
				return LegalAid.Any() ? LegalAid.OrderByDescending(l => l.ApplicationDate).First().Decision.Name : string.Empty;
			}
		}

		public string CasePhaseString
		{
			get
			{
				return CaseEnums.CasePhaseToString(CasePhase);
			}
		}

		public string LegalAidDescription
		{
			get
			{
				if (!LegalAid.Any())
				{
					return string.Empty;
				}

				// Same latest-entry choice as LegalAidStatus.
				LegalAidFields legalAid = LegalAid.OrderByDescending(l => l.ApplicationDate).First();

				string description = string.Empty;
				if (!string.IsNullOrWhiteSpace(legalAid.Number))
				{
					description += I.T("nummer: {0}", legalAid.Number) + Environment.NewLine;
				}
				// Zero ticks is DateTime's default value, taken here as no date, so that line is
				// left out; for example a number plus an application date with an unset decision
				// date gives two lines.
				if (legalAid.ApplicationDate.Ticks > 0)
				{
					description += I.T("aanvraag: {0}", DateTools.ToLongDutchDate(legalAid.ApplicationDate)) + Environment.NewLine;
				}
				if (legalAid.DecisionDate.Ticks > 0)
				{
					description += I.T("besluit: {0}",  DateTools.ToLongDutchDate(legalAid.DecisionDate)) + Environment.NewLine;
				}
				// TrimEnd drops the newline after the last line, and the result is empty when no
				// part was added.
				return description.TrimEnd();
			}
		}

		/// <summary>
		/// Joins the numbers of all LegalAid entries with ", " via JoinSkipEmpty. The result is
		/// computed on first read and kept in _proDeoNumber, so entries added to or removed from
		/// LegalAid after that are not reflected.
		/// </summary>
		public string ProDeoNumber
		{
			get
			{
				if (_proDeoNumber == null)
				{
					_proDeoNumber = StringTools.JoinSkipEmpty(LegalAid.Select(legalAid => legalAid.Number), ", ");
				}
				return _proDeoNumber;
			}
		}
		private string _proDeoNumber = null;


		public string OtherNumbers
		{
			get
			{
				string other = string.Empty;
				if (!string.IsNullOrWhiteSpace(ArchiveNumber))
				{
					other += I.T("archief: {0}", ArchiveNumber) +Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(ProsecutionNumber))
				{
					other += I.T("parket: {0}", ProsecutionNumber) + Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(ProcedureNumber))
				{
					other += I.T("rol: {0}", ProcedureNumber) + Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(ProDeoNumber))
				{
					other += I.T("toev: {0}", ProDeoNumber) + Environment.NewLine;
				}
				// Non-blank party references, with exact duplicates removed by Distinct; for
				// example references "A", "A" and "B" become one line holding "A, B".
				IEnumerable<string> references = Parties.Select(party => party.Reference).Where(reference => !string.IsNullOrWhiteSpace(reference)).Distinct();
				if (references.Any())
				{
					other += I.T("kenmerk: {0}", StringTools.JoinSkipEmpty(references, ", ")) + Environment.NewLine;
				}
				return other.TrimEnd();
			}
		}


		public string PartyNames
		{
			get
			{
				string names = string.Empty;
				// Parties with RoleNumber 5 are left out; the rest are sorted by RoleNumber
				// (stable for equal numbers), each as a "RoleName: name" line.
				foreach (Party party in Parties.Where(p => p.RoleNumber != 5).OrderBy(p => p.RoleNumber))
				{
					names += party.RoleName + ": " + party.FullNameWithCommas + Environment.NewLine;
				}
				return names.TrimEnd();
			}
		}






		public string FeePolicyTitle
		{
			get
			{
				// Checks run in a fixed order: the insolvency, internal and prosecution case types
				// win over the pro deo flag, which is only read for other case types; an IsProDeo
				// value that is neither Yes nor No gives the plain FeePolicyName.
				if (CaseType == CaseType.Insolvency)
				{
					return I.T("Insolventie");
				}
				if (CaseType == CaseType.Internal)
				{
					return I.T("Intern");
				}
				if (CaseType == CaseType.Prosecution)
				{
					return I.T("Procuraat");
				}
				if (IsProDeo== Trivalent.Yes)
				{
					return I.T("Toevoeging");
				}
				if (IsProDeo == Trivalent.No)
				{
					return I.T("{0} / Toev.", FeePolicyName);
				}
				return FeePolicyName;
			}
		}

		/// <summary>
		/// A positive case-specific amount overrides the policy default; zero or a negative amount
		/// falls back, so 0 with a default of 250 gives 250.
		/// </summary>
		public decimal GetBillableFixedFee()
		{
			if (CaseSpecificAmount > 0)
			{
				return CaseSpecificAmount;
			}
			return FeePolicyDefaultAmount;
		}

		public string FeePolicyDescription
		{
			get
			{
				// Only proceeding and pro deo case types get a description, and none when IsProDeo
				// is Yes; otherwise the parts collected below are joined by newlines.
				if (CaseType == CaseType.Proceeding || CaseType == CaseType.ProDeo)
				{
					if (IsProDeo == Trivalent.Yes)
					{
						return string.Empty;
					}

					List<string> parameters = new List<string>();

					// Fixed price adds only a positive fee; a subscription adds the fee with the
					// short type name, or the full type name when the fee is zero or less.
					if (FeePolicyType == FeePolicyType.FixedPrice)
					{
						decimal fee = GetBillableFixedFee();
						if (fee > 0)
						{
							parameters.Add(GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(fee));
						}
					} 
					else if (FeePolicyType.IsSubscription)
					{
						decimal fee = GetBillableFixedFee();
						if (fee>0)
						{
							parameters.Add(GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(fee) + " " + FeePolicyType.ShortName);
						}
						else
						{
							parameters.Add(FeePolicyType.FullName);
						}
					}

					// The policy flag alone adds the current office cost percentage for
					// FeePolicyId; with the flag off, the global setting adds an explicit
					// no-office-costs part, and with both off nothing is added.
					if (OfficeCosts.Instance.OfficeCostsEnabled || FeePolicyOfficeExpenses)
					{
						if (FeePolicyOfficeExpenses)
						{
							parameters.Add(I.T("{0} kantoorkosten", NorlaniaToStringConverter.PercentageToPrintableString(OfficeCosts.Instance.GetPercentage(DateTime.Today, FeePolicyId))));
						}
						else
						{
							parameters.Add(I.T("geen kantoorkosten"));
						}
					}
					return StringTools.JoinSkipEmpty(Environment.NewLine, parameters.ToArray());
				}
				else
				{
					return string.Empty;
				}
			}
		}

		/// <summary>
		/// Returns the value of the first extra field whose name matches exactly (string ==, so
		/// case-sensitive), or null when none matches; a matching field holding null also yields
		/// null.
		/// </summary>
		public object GetExtraFieldValueByName(string fieldName)
		{
			ExtraFieldDataModel field = this.ExtraFields.FirstOrDefault(extraField => extraField.FieldName == fieldName);
			if (field == null)
			{
				return null;
			}
			return field.FieldValue;
		}

		public List<ExtraFieldDataModel> ExtraFields { get; set; } = new List<ExtraFieldDataModel>();

		public string TimeAndDescriptionNextAgendaItem
		{
			get
			{
				// Time of day of the next agenda item, a space, then the description; Trim removes
				// the space when the description is null or empty.
				return (NorlaniaToStringConverter.TimeToString(DateAndTimeNextAgendaItem.TimeOfDay) + " " + DescriptionNextAgendaItem).Trim();
			}
		}


		/// <summary>
		/// One party on the case; its name properties combine company and person fields for
		/// display.
		/// </summary>
		public class Party
		{
			public ClientType ClientType { get; set; }
			
			public string CompanyName { get; set; }
			public string CompanyNamePrefix { get; set; }

			public string BusinessUnit { get; set; }

			private string _callName = "";

			/// <summary>
			/// A non-blank value set here wins; otherwise the part of FirstName up to the first
			/// space is used. The field starts as an empty string, so an unset call name falls
			/// back.
			/// </summary>
			public string CallName
			{
				get
				{
					if (!string.IsNullOrWhiteSpace(_callName))
					{
						return _callName;
					}
					return StringTools.TillFirstSpace(FirstName);
				}
				set
				{
					_callName = value;
				}
			}

			public string FirstName { get; set; }
			public string Surname { get; set; }
			public string SurnamePrefix { get; set; }
			public string Initials { get; set; }

			public string Reference { get; set; }

			public bool IsClient { get; set; }
			public string RoleName { get; set; }
			public int RoleNumber { get; set; }

			public string CompanyFullName
			{
				get
				{
					return StringTools.JoinSkipEmpty(" ", CompanyNamePrefix, CompanyName);
				}
			}

			public string PersonFullName
			{
				get
				{
					// Call name, or Initials when the call name is blank, then surname prefix and
					// surname, joined by spaces.
					return StringTools.JoinSkipEmpty(" ", !string.IsNullOrWhiteSpace(CallName) ? CallName : Initials, SurnamePrefix, Surname);
				}
			}

			public string FullNameWithNewLines
			{
				get
				{
					// Uses CompanyName without its prefix; FullNameWithCommas below joins the same
					// three parts with ", " and is the form PartyNames shows.
					return StringTools.JoinSkipEmpty(Environment.NewLine, CompanyName, BusinessUnit, PersonFullName);
				}
			}

			public string FullNameWithCommas
			{
				get
				{
					return StringTools.JoinSkipEmpty(", ", CompanyName, BusinessUnit, PersonFullName);
				}
			}
		}

		/// <summary>
		/// One legal aid record; ApplicationDate picks the latest record, and a default DateTime on
		/// either date counts as unset in LegalAidDescription.
		/// </summary>
		public class LegalAidFields
		{
			public string Number { get; set; }
			public DateTime ApplicationDate { get; set; }
			public DateTime DecisionDate { get; set; }
			public LegalAidDecision Decision { get; set; }
		}
	}



}
