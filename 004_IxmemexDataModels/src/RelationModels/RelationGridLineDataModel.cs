/*
 * Holds one row of a relation grid: identification numbers, contact persons, addresses, phone and
 * email lists, billing settings and extra fields are filled from outside, and read-only properties
 * turn them into display text. Name depends on IsCompany and on the number of contact persons. The
 * billing flags pick a BillingMethod, which in turn selects which billing details
 * InvoiceMethodDetails lists. Nested Address and ContactPerson types supply ordering and formatted
 * text for the address and contact person columns.
 */
using Norlania.Library.DataTypes;
using Internationalization;
using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using Ixmemex.DataModels.SharedModels;

namespace Ixmemex.DataModels.RelationModels
{
	public class RelationGridLineDataModel : HasLabels, ILineDataModel, IHasMemo, IHasExtraFields
	{
		public RelationGridLineDataModel()
		{
		}

		/// <summary>
		/// Id mirrors RelationId.
		/// </summary>
		public Guid Id { get { return RelationId; } }

		public Guid RelationId { get; set; }


		public string DebtorNumber { get; set; }
		public string SocialSecurityNumber { get; set; }
		public string AlienNumber { get; set; }
		public string CompanyNumber { get; set; }
		public string VatNumber { get; set; }
		public string CompanyName { get; set; }
		public string CompanyNamePrefix { get; set; }

		public ClientType RelationType { get; set; }

		public List<ContactPerson> ContactPersons { get; set; } = new List<ContactPerson>();


		public bool HasMemo { get; set; }

		public string Memo { get; set; }




		public string RelationCategoryCode { get; set; }
		public Guid CategoryId { get; set; }



		public Address BillingAddress { get; set; } = new Address();

		public List<string> PhoneNumbers { get; set; } = new List<string>();

		public List<string> EmailAddresses { get; set; } = new List<string>();

		public List<Address> ExtraAddresses { get; set; } = new List<Address>();

		public bool SendPdfInvoice { get; set; }

		public bool UseEconnect { get; set; }

		public bool UseLedes { get; set; }

		public string BillingEmailAddress { get; set; }
		public string BillingCCEmailAddress { get; set; }
		public string BillingBCCEmailAddress { get; set; }

		public string ClientsEconnectRecipient { get; set; }
		public string ClientsOinGovernmentNumber { get; set; }
		public int ClientsSex { get; set; }

		public List<ExtraFieldDataModel> ExtraFields { get; set; } = new List<ExtraFieldDataModel>();




		/// <summary>
		/// A relation counts as a company only when it is not of the Person type and has a
		/// non-blank CompanyName; a company type without a name is handled like a person in Name.
		/// </summary>
		public bool IsCompany
		{
			get
			{
				return RelationType != ClientType.Person && string.IsNullOrWhiteSpace(CompanyName) == false;
			}
		}

		public string ClientsGender
		{
			get
			{
				return Gender.GetByDbValue(ClientsSex).ManVrouw;
			}
		}

		/// <summary>
		/// One labelled line per non-blank number, in fixed order; TrimEnd removes the last
		/// newline, and the result is empty when none are set.
		/// </summary>
		public string OtherNumbers
		{
			get
			{
				string info = string.Empty;
				if (!string.IsNullOrWhiteSpace(CompanyNumber))
				{
					info += I.T("kvk: {0}", CompanyNumber) + Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(VatNumber))
				{
					info += I.T("btw: {0}", VatNumber) + Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(SocialSecurityNumber))
				{
					info += I.T("bsn: {0}", SocialSecurityNumber) + Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(AlienNumber))
				{
					info += I.T("V-nr: {0}", AlienNumber) + Environment.NewLine;
				}
				if (!string.IsNullOrWhiteSpace(ClientsOinGovernmentNumber))
				{
					info += I.T("oin: {0}", ClientsOinGovernmentNumber) + Environment.NewLine;
				}
				return info.TrimEnd();
			}
		}

		public string Name
		{
			get
			{
				if (IsCompany)
				{
					// Company name first, then its prefix, joined by ", ".
					return StringTools.JoinSkipEmpty(", ", CompanyName, CompanyNamePrefix);
				}
				else if (ContactPersons.Count == 1)
				{
					// With exactly one contact person, the name is built surname first: call name
					// with initials in parentheses when both exist, or initials alone; zero or
					// several persons give the no-name text below.
					ContactPerson contactPerson = ContactPersons.Single();
					string callName = contactPerson.CallName;
					if (string.IsNullOrWhiteSpace(callName))
					{
						callName = contactPerson.Initials;
					}
					else if (!string.IsNullOrWhiteSpace(contactPerson.Initials))
					{
						callName = contactPerson.CallName + " (" + contactPerson.Initials + ")";
					}

					return StringTools.JoinSkipEmpty(", ", contactPerson.Surname, contactPerson.SurnamePrefix, callName);
				}
				else
				{
					return I.T("(geen naam)");
				}
			}
		}

		public string ContactPersonNames
		{
			get
			{
				// Person relations list no contact persons.
				if (RelationType == ClientType.Person)
				{
					return string.Empty;
				}

				// Sorted by BusinessUnit, then Surname, each as "unit: name".
				IEnumerable<string> cpList = ContactPersons.OrderBy(cp => cp.BusinessUnit).ThenBy(cp => cp.Surname).Select(cp => cp.FullNameWithColon);

				// More than four names are joined on one line with ", ", fewer with newlines; five
				// persons give one comma-separated line, four give four lines. Count() runs the
				// query once and the join runs it again.
				string separator = cpList.Count() > 4 ? ", " : Environment.NewLine;
				return StringTools.JoinSkipEmpty(cpList, separator);
			}
		}

		public string ExtraAddressesString
		{
			get
			{
				// Each extra address on one line, with addresses separated by newlines.
				return string.Join(Environment.NewLine, ExtraAddresses.Select(a => a.FullAddressOneLine));
			}
		}

		public string PhoneNumbersString
		{
			get
			{
				return string.Join(Environment.NewLine, PhoneNumbers);
			}
		}

		public string EmailAddressesString
		{
			get
			{
				return string.Join(Environment.NewLine, EmailAddresses);
			}
		}

		/// <summary>
		/// First extra field with an exactly matching name, or null when none matches or its value
		/// is null.
		/// </summary>
		public object GetExtraFieldValueByName(string fieldName)
		{
			ExtraFieldDataModel field = this.ExtraFields.FirstOrDefault(extraField => extraField.FieldName == fieldName);
			if(field == null)
			{
				return null;
			}
			return field.FieldValue;
		}








		/// <summary>
		/// SendPdfInvoice takes precedence over UseEconnect, and with neither set the method is
		/// Post; UseLedes is not consulted.
		/// </summary>
		public BillingMethod BillingMethod
		{
			get
			{
				if (SendPdfInvoice)
				{
					return BillingMethod.Email;
				}
				if (UseEconnect)
				{
					return BillingMethod.Econnect;
				}
				return BillingMethod.Post;
			}
		}

		public string InvoiceMethod
		{
			get
			{
				return BillingMethod.Name;
			}
		}

		/// <summary>
		/// Lists the fields that belong to the chosen BillingMethod: to, cc and bcc addresses for
		/// email; recipient, email and OIN number for eConnect; nothing for post, so the result is
		/// then empty.
		/// </summary>
		public string InvoiceMethodDetails
		{
			get
			{
				string info = string.Empty;
				if (BillingMethod == BillingMethod.Email)
				{
					if (!string.IsNullOrWhiteSpace(BillingEmailAddress))
					{
						info += I.T("aan: {0}", BillingEmailAddress) + Environment.NewLine;
					}
					if (!string.IsNullOrWhiteSpace(BillingCCEmailAddress))
					{
						info += I.T("cc: {0}", BillingCCEmailAddress) + Environment.NewLine;
					}
					if (!string.IsNullOrWhiteSpace(BillingBCCEmailAddress))
					{
						info += I.T("bcc: {0}", BillingBCCEmailAddress) + Environment.NewLine;
					}
				}
				else if (BillingMethod == BillingMethod.Econnect)
				{
					if (!string.IsNullOrWhiteSpace(ClientsEconnectRecipient))
					{
						info += I.T("aan: {0}", ClientsEconnectRecipient) + Environment.NewLine;
					}
					if (!string.IsNullOrWhiteSpace(BillingEmailAddress))
					{
						info += I.T("e-mail: {0}", BillingEmailAddress) + Environment.NewLine;
					}
					if (!string.IsNullOrWhiteSpace(ClientsOinGovernmentNumber))
					{
						info += I.T("oin: {0}", ClientsOinGovernmentNumber) + Environment.NewLine;
					}
				}
				return info.TrimEnd();
			}
		}











		/// <summary>
		/// Postal address; CompareTo orders addresses, and ToString formats through the country
		/// object looked up from Country.
		/// </summary>
		public class Address : IComparable, IAddress
		{
			public string StreetName { get; set; }
			public string HouseNumber { get; set; }
			public string PostalCode { get; set; }
			public string City { get; set; }
			public string State { get; set; }
			public string Country { get; set; }

			public int CompareTo(object obj)
			{
				// A null or non-Address argument makes this address sort first by returning -1.
				Address other = obj as Address;
				if (other == null)
				{
					return -1;
				}

				// Fields are compared from broadest to narrowest (Country, State, City,
				// PostalCode, StreetName, HouseNumber) with culture-sensitive string.Compare; the
				// first difference decides, and a null field sorts before any string.
				int result = string.Compare(Country, other.Country);
				if (result != 0)
				{
					return result;
				}
				result = string.Compare(State, other.State);
				if (result != 0)
				{
					return result;
				}
				result = string.Compare(City, other.City);
				if (result != 0)
				{
					return result;
				}
				result = string.Compare(PostalCode, other.PostalCode);
				if (result != 0)
				{
					return result;
				}
				result = string.Compare(StreetName, other.StreetName);
				if (result != 0)
				{
					return result;
				}
				return string.Compare(HouseNumber, other.HouseNumber);
			}

			public string FullAddress
			{
				get
				{
					return ToString();
				}
			}

			public string FullAddressOneLine
			{
				get
				{
					// Replaces each newline in the formatted address with ", ", so separate street
					// and city lines become "street, city".
					return ToString().Replace(Environment.NewLine, ", ");
				}
			}

			public override string ToString()
			{
				return CountryLogic.GetCountry(Country).FormatAddress(this);
			}
		}





		public class ContactPerson
		{
			public string BusinessUnit { get; set; }

			private string _callName = "";

			/// <summary>
			/// An explicit non-blank call name wins; otherwise the part of FirstName before the
			/// first space is used.
			/// </summary>
			public string CallName
			{
				get
				{
					if(!string.IsNullOrWhiteSpace(_callName))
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

			public string PersonFullName
			{
				get
				{
					// Call name or, when it is blank, Initials, then surname prefix and surname,
					// separated by spaces.
					return StringTools.JoinSkipEmpty(" ", !string.IsNullOrWhiteSpace(CallName) ? CallName : Initials, SurnamePrefix, Surname);
				}
			}

			public string FullNameWithColon
			{
				get
				{
					// BusinessUnit and PersonFullName joined by ": ", the format that
					// ContactPersonNames lists.
					return StringTools.JoinSkipEmpty(": ", BusinessUnit, PersonFullName);
				}
			}
		}


	}






}
