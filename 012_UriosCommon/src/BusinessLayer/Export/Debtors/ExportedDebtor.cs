/*
 * Holds a debtor as the exports use it. Read builds one from the Clients columns of the current
 * row, trimming each value and deriving the number, display name and company flag. Address and
 * CountryCode are computed again on every access from the stored fields.
 */
using System;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Export.Debtors
{
    /// <summary>A relation as an accounting package knows its debtors: number, name, address, VAT number.</summary>
    public class ExportedDebtor
    {
        public Guid Id { get; set; }
        /// <summary>The relation number; without one, the first eight characters of its id.</summary>
        public string Number { get; set; }
        public string Name { get; set; }
        public bool IsCompany { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string PostalCode { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string Email { get; set; }
        public string VatNumber { get; set; }

        /// <summary>
        /// Street "Kerkstraat" with an empty house number gives "Kerkstraat". When both are empty
        /// the result is "".
        /// </summary>
        public string Address => (Street + " " + HouseNumber).Trim();

        /// <summary>Two-letter ISO code of the country; a relation without one is in the Netherlands.</summary>
        public string CountryCode => ExportFormat.CountryCode(Country);

        /// <summary>Reads the Clients columns of the current row.</summary>
        internal static ExportedDebtor Read(IDbSelectCommand cmd)
        {
            var id = cmd.GetGuid("ClientsGUID");
            var type = (ClientType)cmd.GetInteger("ClientsType");
            string company = cmd.GetString("ClientsCompanyName").Trim();
            // Initials win over first name unless they are blank. Blank parts are dropped and the
            // rest are trimmed and joined by single spaces: "J.", "van", "Dam" give "J. van Dam".
            string person = string.Join(" ", new[]
            {
                string.IsNullOrWhiteSpace(cmd.GetString("ClientsInitials")) ? cmd.GetString("ClientsFirstName") : cmd.GetString("ClientsInitials"),
                cmd.GetString("ClientsLastnamePrefix"),
                cmd.GetString("ClientsLastname")
            }.Where(part => !string.IsNullOrWhiteSpace(part)).Select(part => part.Trim()));
            // The number is trimmed here, so a value of only spaces counts as missing and takes
            // the fallback below.
            string number = cmd.GetString("ClientsNumber").Trim();
            // The fallback number is the first eight of the 32 hex digits of the id, upper-cased.
            // IsCompany needs both a company name and a type other than PrivatePerson. Name is the
            // company in that case, otherwise the person's name, and the company name again if
            // that is empty.
            return new ExportedDebtor
            {
                Id = id,
                Number = number.Length > 0 ? number : id.ToString("N").Substring(0, 8).ToUpperInvariant(),
                IsCompany = company.Length > 0 && type != ClientType.PrivatePerson,
                Name = company.Length > 0 && type != ClientType.PrivatePerson ? company : (person.Length > 0 ? person : company),
                Street = cmd.GetString("ClientsAddress").Trim(),
                HouseNumber = cmd.GetString("ClientsHouseNumber").Trim(),
                PostalCode = cmd.GetString("ClientsPostalCode").Trim(),
                City = cmd.GetString("ClientsCity").Trim(),
                Country = cmd.GetString("ClientsCountry").Trim(),
                Email = cmd.GetString("ClientsBillingEmailAddress").Trim(),
                VatNumber = cmd.GetString("ClientsVatNumber").Trim()
            };
        }
    }
}
