/*
 * Gives the office structure setting (OfficeStructure) its three numeric values: 0, 1 and 2. All
 * other members are aliases that share one of these numbers, so any alias compares equal to its
 * base value. The setting is stored and read as the number, so the alias used to write it is not
 * kept. Converting a value to text may return any of its names, so code should compare values, not
 * names.
 */
namespace UriosCommon.BusinessLayer
{
    public partial class Configuration
    {
        /// <summary>
        /// Office structure (setting OfficeStructure): one office, a sender per lawyer, or senders
        /// from the companies list. The aliases are other names used for the same structure.
        /// </summary>
        public enum CompanyStructure
        {
            /// <summary>
            /// Value 0. It is also what GetCompanyStructure returns when the setting is missing or
            /// is not a byte.
            /// </summary>
            OneCompany = 0,
            OfficePerLawyer = 1,
            Companies = 2,

            /// <summary>
            /// Undefined shares 0 with OneCompany, so an office with no structure set is treated as
            /// a single office.
            /// </summary>
            Undefined = OneCompany,
            Single = OneCompany,
            SingleCompany = OneCompany,
            Singular = OneCompany,
            SinglePerson = OneCompany,
            Enkelvoudig = OneCompany,
            IndividualOffice = OneCompany,
            NotSpecified = OneCompany,
            None = OneCompany,
            NoCompany = OneCompany,
            NoCompanyStructure = OneCompany,
            NoStructure = OneCompany,
            KantoorMetSoloPractitioners = OneCompany,

            /// <summary>
            /// Every alias from here to Standard has the value 1.
            /// </summary>
            LawFirm = OfficePerLawyer,
            CompanyPerLawyer = OfficePerLawyer,
            Lawyer = OfficePerLawyer,
            LawyerGroup = OfficePerLawyer,
            FirmWithLawyers = OfficePerLawyer,
            IndependentLawyers = OfficePerLawyer,
            IndependentPersons = OfficePerLawyer,
            OneFirmSeveralLawyers = OfficePerLawyer,
            Individual = OfficePerLawyer,
            Employees = OfficePerLawyer,
            WithEmployee = OfficePerLawyer,
            WithOfficers = OfficePerLawyer,
            SelfEmployed = OfficePerLawyer,
            Zelfstandige = OfficePerLawyer,
            Meervoudig = OfficePerLawyer,
            AdvocatenkantoorBinnenInternal = OfficePerLawyer,
            CompaniesAndLawyers = OfficePerLawyer,
            PartnershipsBv = OfficePerLawyer,
            ElibCenterStructure = OfficePerLawyer,
            GeenKantoor = OfficePerLawyer,
            FamilyLaw = OfficePerLawyer,
            Standard = OfficePerLawyer,

            /// <summary>
            /// Every alias from here to the end has the value 2.
            /// </summary>
            Partnership = Companies,
            CompaniesFromList = Companies,
            Company = Companies,
            CompanyOffice = Companies,
            MultiCompany = Companies,
            MultipleCompanies = Companies,
            Multiple = Companies,
            MultipleOwners = Companies,
            MultiPlayerFirm = Companies,
            Firm = Companies,
            FirmWithCompanies = Companies,
            OnlyCompanies = Companies,
            WithCompany = Companies,
            WithCompanyLocations = Companies,
            Organisation = Companies,
            Business = Companies,
            BusinessCompany = Companies,
            BusinessLaw = Companies,
            Onderneming = Companies,
            AdministrativeEntity = Companies,
            OfficeStructure = Companies,
            KantoorMetAfdelingen = Companies,
            Client = Companies,
        }
    }
}
