/*
 * Stores one identification check of a relation as a table row whose kind-specific details live as
 * one JSON text. The nested field classes give the shape of those details for each
 * IdentificationType, and callers read or replace them with GetFields and SetFields, choosing the
 * class that matches Type themselves. ReadFields and WriteFields copy the JSON text to and from
 * the database unchanged, so details only reach the database if SetFields runs before the row is
 * written. Deleting the row is a soft delete.
 */
using System;
using Newtonsoft.Json;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// One check of a relation for the Wwft (table ClientIdentifications): its kind, the date and the
    /// fields of that kind, kept as JSON in ClientIdentificationsFields.
    /// </summary>
    public class ClientIdentification : BusinessObject
    {
        /// <summary>
        /// The second group of names are aliases with the same numbers as the first, so either name
        /// stores and compares as the same value. The number is what ReadFields and WriteFields
        /// store, so existing values must keep their numbers.
        /// </summary>
        public enum IdentificationType
        {
            Identity = 0,
            Company = 1,
            DueDiligence = 2,
            BeneficialOwner = 3,

            Identification = Identity,
            Verification = Company,
            AmlInvestigation = DueDiligence,
            StakeholderDeterminaton = BeneficialOwner,
        }

        /// <summary>
        /// Powers of two, so several factors combine in one value, e.g. PoliticalPerson |
        /// RiskCountry is 5; None (0) means no factor.
        /// </summary>
        [Flags]
        public enum HighRiskFactors
        {
            None = 0,
            PoliticalPerson = 1,
            FamilyOfPep = 2,
            RiskCountry = 4,
            Other = 8,
        }

        public enum DueDiligenceType
        {
            Standard = 0,
            Simplified = 1,
            Enhanced = 2,
        }

        /// <summary>
        /// Defaults are empty strings and NorlaniaTypeConverter.DateUnknown, so a property missing
        /// from the stored JSON keeps these values after GetFields.
        /// </summary>
        public class IdentifiyVerificationFields
        {
            public string DocumentType { get; set; } = string.Empty;
            public string DocumentNumber { get; set; } = string.Empty;
            public DateTime DocumentDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
            public string TownOfIssue { get; set; } = string.Empty;
            public DateTime ExpirationDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
            public string LinkToFile { get; set; } = string.Empty;
        }

        public class CompanyVerificationFields
        {
            public string DocumentType { get; set; } = string.Empty;
            public DateTime DocumentDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
            public string LinkToFile { get; set; } = string.Empty;
        }

        public class DueDiligenceFields
        {
            public DueDiligenceType DueDiligenceType { get; set; }
            public HighRiskFactors HighRiskFactors { get; set; }
            public string Memo { get; set; } = string.Empty;

            /// <summary>
            /// Kept out of the JSON because it is worked out from DueDiligenceType each time;
            /// Standard and any number without a name fall to the default label.
            /// </summary>
            [JsonIgnore]
            public string DueDiligenceTypeString
            {
                get
                {
                    switch (DueDiligenceType)
                    {
                        case DueDiligenceType.Simplified: return "vereenvoudigd";
                        case DueDiligenceType.Enhanced: return "verscherpt";
                        default: return "standaard";
                    }
                }
            }
        }

        public class BeneficialOwnerFields
        {
            public string FamilyName { get; set; } = string.Empty;
            public string FirstNames { get; set; } = string.Empty;
            /// <summary>Share of the ownership or control, a fraction of one.</summary>
            public decimal Percentage { get; set; }
            public string Memo { get; set; } = string.Empty;
        }

        /// <summary>
        /// The JSON text as read from or written to ClientIdentificationsFields; empty when no
        /// details are stored.
        /// </summary>
        private string _fields = string.Empty;

        /// <summary>
        /// A new check gets a fresh id; the id constructor is for loading an existing row.
        /// </summary>
        public ClientIdentification()
        {
            Id = Guid.NewGuid();
        }

        public ClientIdentification(Guid id) : base(id) { }

        public Guid ClientId { get; set; }
        public IdentificationType Type { get; set; }
        /// <summary>
        /// Today is only the start value for a new check; ReadFields replaces it with the stored
        /// date.
        /// </summary>
        public DateTime Date { get; set; } = DateTime.Today;

        protected override string Table => "ClientIdentifications";
        protected override bool SoftDelete => true;

        /// <summary>The fields of the check, as the class that belongs to its Type; empty fields when none were stored.</summary>
        public T GetFields<T>() where T : class, new()
        {
            // Empty or whitespace text gives a fresh T, and JSON that reads as null is caught by
            // the ?? as well. The text is not checked against Type, so properties it lacks keep
            // T's defaults.
            return string.IsNullOrWhiteSpace(_fields) ? new T() : JsonConvert.DeserializeObject<T>(_fields) ?? new T();
        }

        public void SetFields<T>(T fields) where T : class
        {
            // Null clears the stored details, so GetFields then returns defaults. Type is not
            // changed here.
            _fields = fields == null ? string.Empty : JsonConvert.SerializeObject(fields);
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            ClientId = cmd.GetGuid("ClientIdentificationsClientGUID");
            // The stored number is cast without a range check.
            Type = (IdentificationType)cmd.GetInteger("ClientIdentificationsType");
            Date = cmd.GetDateTime("ClientIdentificationsDate");
            _fields = cmd.GetString("ClientIdentificationsFields");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("ClientIdentificationsClientGUID", DbValue.Of(ClientId));
            cmd.AddValue("ClientIdentificationsType", (int)Type);
            cmd.AddValue("ClientIdentificationsDate", DbValue.Of(Date));
            // The JSON text is written exactly as held.
            cmd.AddValue("ClientIdentificationsFields", _fields);
        }
    }
}
