/*
 * Holds one row of a contact person grid, with phone numbers, email addresses and linked cases
 * kept as lists and joined into ", "-separated text for display. The person name is built surname
 * first, and the business unit is added in parentheses when both are present.
 */
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixmemex.DataModels.RelationModels
{
	public class ContactPersonGridLineDataModel : ILineDataModel
	{
		public ContactPersonGridLineDataModel()
		{
		}

		/// <summary>
		/// Id mirrors ContactPersonId; RelationId links the row to its relation.
		/// </summary>
		public Guid Id
		{
			get
			{
				return ContactPersonId;
			}
		}

		public Guid RelationId { get; set; }

		public Guid ContactPersonId { get; set; }

		public string CallName { get; set; }

		public string FirstName { get; set; }

		public string Surname { get; set; }

		public string SurnamePrefix { get; set; }

		public string Initials { get; set; }

		public string BusinessUnit { get; set; }

		public List<string> PhoneNumbers { get; set; } = new List<string>();

		public List<string> EmailAddresses { get; set; } = new List<string>();

		public List<CaseNameAndNumber> CaseNumbersAndNames { get; set; } = new List<CaseNameAndNumber>();

		public string BusinessUnitAndPersonName
		{
			get
			{
				// Returns whichever of the two is non-empty, or "PersonName (BusinessUnit)" when
				// both are.
				if (string.IsNullOrEmpty(BusinessUnit))
				{
					return PersonName;
				}
				if (string.IsNullOrEmpty(PersonName))
				{
					return BusinessUnit;
				}
				return PersonName + " (" + BusinessUnit + ")";
			}
		}

		public string PersonName
		{
			get
			{
				// Call name, with Initials in parentheses when both are non-blank, or Initials
				// alone when the call name is blank; the result is placed after Surname and
				// SurnamePrefix, separated by ", ".
				string callName = CallName;
				if (string.IsNullOrWhiteSpace(callName))
				{
					callName = Initials;
				}
				else if (!string.IsNullOrWhiteSpace(Initials))
				{
					callName = CallName + " (" + Initials + ")";
				}

				return StringTools.JoinSkipEmpty(", ", Surname, SurnamePrefix, callName);
			}
		}

		public string PhoneNumbersString
		{
			get
			{
				return string.Join(", ", PhoneNumbers);
			}
		}

		public string EmailAddressesString
		{
			get
			{
				return string.Join(", ", EmailAddresses);
			}
		}

		public string CasesString
		{
			get
			{
				return string.Join(", ", CaseNumbersAndNames.Select(c => c.ToString()));
			}
		}



		public class CaseNameAndNumber
		{
			public string CaseName;
			public string CaseNumber;
			/// <summary>
			/// Case name, followed by the case number in parentheses unless that number is blank.
			/// </summary>
			public override string ToString()
			{
				if (string.IsNullOrWhiteSpace(CaseNumber))
				{
					return CaseName;
				}
				return CaseName + " (" + CaseNumber + ")";
			}
		}
	}
}
