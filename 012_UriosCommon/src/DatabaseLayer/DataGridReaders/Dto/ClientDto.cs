using Norlania.Library.DataTypes;

namespace UriosCommon.DatabaseLayer.DataGridReaders.Dto
{
    /// <summary>The client columns a grid reads with its rows (Clients joined on the row's client).</summary>
    public class ClientDto
    {
        public string FirstName { get; set; }
        public string CallName { get; set; }
        public string SurName { get; set; }
        public string SurnamePrefix { get; set; }
        public string Initials { get; set; }
        public string CompanyName { get; set; }
        public string CompanyPrefix { get; set; }
        public string Number { get; set; }

        public bool IsCompany => !string.IsNullOrWhiteSpace(CompanyName);

        /// <summary>"Company, prefix" for a company, else "Surname, prefix, call name or initials".</summary>
        public string GetLastNameFirstName
        {
            get
            {
                if (IsCompany)
                    return StringTools.JoinSkipEmpty(", ", CompanyName, CompanyPrefix);
                string firstName = !string.IsNullOrWhiteSpace(CallName) ? CallName : !string.IsNullOrWhiteSpace(Initials) ? Initials : FirstName;
                return StringTools.JoinSkipEmpty(", ", SurName, SurnamePrefix, firstName);
            }
        }

        public override string ToString() => GetLastNameFirstName;
    }
}
