/*
 * Stored case type numbers 0 through 11, followed by alias names that each share a number with one
 * of them.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Type of a case (CasesType). The aliases are other names used for the same stored type.
    /// </summary>
    public enum CaseType
    {
        Standard = 0,
        Insolvency = 1,
        Procuratie = 2,
        Internal = 3,
        Incasso = 4,
        Judicial = 5,
        General = 6,
        Disciplinary = 7,
        Fixed = 8,
        Disbursement = 9,
        OutOfCourt = 10,
        SecondLine = 11,

        /// <summary>
        /// An alias is the same value as its target: Enum.Parse("Faillissement") gives 1, and
        /// ToString on a shared number may return any of the names that carry it.
        /// </summary>
        Normal = Standard,
        Regular = Standard,
        Default = Standard,
        Gewoon = Standard,
        Advice = Standard,
        Proceeding = Standard,
        ProDeo = Standard,
        Surseance = Insolvency,
        Faillissement = Insolvency,
        Bankruptcy = Insolvency,
        JudicialProcedure = Insolvency,
        Succession = Insolvency,
        PGOO = Insolvency,
        Proefprocuratie = Procuratie,
        Procuraat = Procuratie,
        Procurement = Procuratie,
        Prosecution = Procuratie,
        Criminal = Procuratie,
        Proces = Procuratie,
        Mediation = Procuratie,
        Intern = Internal,
        IntakeCase = Internal,
        /// <summary>
        /// MfaPro shares the number 4 with Incasso.
        /// </summary>
        MfaPro = Incasso,
    }
}
