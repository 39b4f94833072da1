/*
 * Holds the menu constants for a report wizard session that derives from PathWizardSession. It has
 * an enumeration of keys for values kept during a session, and uint codes for menu choices. Each
 * level of choice gets its own hex digit: CHOICE1 codes use the top four bits, most CHOICE2 codes
 * the next four, and CHOICE3 codes the four after that. This lets codes from different levels sit
 * in one value without overlapping. The class adds no fields or methods beyond these constants.
 */
using Norlania.Library;
using System.Windows.Forms;

namespace ZenvaVex.Forms.ReportGui
{
    class ReportWizardSession : PathWizardSession
    {
        #region constants for setting up the report menu

        /// <summary>
        /// Members are numbered from Date = 0 upward in declaration order, up to
        /// EmployeeOrCompanyId = 10. Inserting or reordering members therefore changes the numeric
        /// value of every later key.
        /// </summary>
        public enum SessionKeys
        {
            Date,
            CaseId,
            PeriodStart,
            PeriodEnd,
            FirstReport,
            LastReport,
            GerealiseerdActief,
            Boedelfactor,
            ReportNumber,
            PrintTravels,
            EmployeeOrCompanyId
        }

        /// <summary>
        /// Top-level menu codes step by one in the highest hex digit, so each leaves the lower 28
        /// bits free for deeper choices.
        /// </summary>
        public const uint CHOICE1_TURNOVER          = 0x10000000;
        public const uint CHOICE1_ACTIVITIES        = 0x20000000;
        public const uint CHOICE1_INSOLVENCY        = 0x30000000;
        public const uint CHOICE1_PRO_DEO           = 0x40000000;
        public const uint CHOICE1_DEBTORS           = 0x50000000;
        public const uint CHOICE1_REPORT_OTHER      = 0x60000000;
        public const uint CHOICE1_REPORT_EXPORT     = 0x70000000;
        /// <summary>
        /// This and the later top-level codes set the highest bit. 0x80000000 fits in uint but is
        /// above int.MaxValue, so these constants need an unsigned type.
        /// </summary>
        public const uint CHOICE1_REPORT_WWFT       = 0x80000000;
        public const uint CHOICE1_REPORT_IMPORT     = 0x90000000;
        public const uint CHOICE1_ESCROW_ACCOUNT    = 0xA0000000;

        /// <summary>
        /// Second-level codes use the second hex digit. For example, CHOICE1_ESCROW_ACCOUNT |
        /// CHOICE2_ESCROW_ONE_CASE gives 0xA8000000.
        /// </summary>
        public const uint CHOICE2_RECOFA_RETAINER_REQUEST     = 0x01000000;
        public const uint CHOICE2_RECOFA_REPORT               = 0x02000000;
        public const uint CHOICE2_RECOFA_MANAGEMENT_REPORT_1  = 0x0A000000;
        public const uint CHOICE2_RECOFA_MANAGEMENT_REPORT_2  = 0x0B000000;
        public const uint CHOICE2_COUNCIL_OF_LEGAL_AID_REPORT = 0x03000000;
        public const uint CHOICE2_STATUS_LEGAL_AID_REQUESTS   = 0x05000000;
        public const uint CHOICE2_ESCROW_OPEN_CASES           = 0x06000000;
        public const uint CHOICE2_ESCROW_ALL_MUTATION         = 0x07000000;
        public const uint CHOICE2_ESCROW_ONE_CASE             = 0x08000000;

        /// <summary>
        /// These values reuse digits already taken by the group above, such as 0x01000000 and
        /// 0x02000000. A second-level code on its own therefore does not say which option it is; it
        /// has to be read together with its first-level code.
        /// </summary>
        public const uint CHOICE2_REPORT_HOUR_FEE_PER_INVOICE = 0x01000000;
        public const uint CHOICE2_REPORT_ACTIVITIES_BILLED    = 0x02000000;
        public const uint CHOICE2_REPORT_SALARY_LAWYER        = 0x03000000;
        public const uint CHOICE2_REPORT_PAYMENTS_RECEIVED    = 0x04000000;
        public const uint CHOICE2_REPORT_PRODUCTIVITY         = 0x05000000;
        public const uint CHOICE2_REPORT_TURNOVER_LAWYER_2    = 0x06000000;
        public const uint CHOICE2_REPORT_TURNOVER_PER_LINE_TYPE = 0x07000000;
        public const uint CHOICE2_REPORT_TURNOVER_LAWYER        = 0x08000000;
        public const uint CHOICE2_REPORT_SPECIFICATION_TURNOVER_LAWYER = 0x09000000;
        public const uint CHOICE2_REPORT_SPECIFICATION_SALARY_LAWYER   = 0x0A000000;
        public const uint CHOICE2_REPORT_HOURS_PER_CATEGORY     = 0x0B000000;
        public const uint CHOICE2_REPORT_NN_ANNUAL_STATEMENT     = 0x0C000000;
        public const uint CHOICE2_REPORT_HOURS_PER_FEEPOLICY      = 0x0E000000;
        public const uint CHOICE2_REPORT_SALES_VAT                = 0x0F000000;
        public const uint CHOICE2_REPORT_WEEK_REPORT    = 0x00100000;

        /// <summary>
        /// Export codes take values from 0x01000000 to 0x0F000000. Several of them match report or
        /// import codes with the same digit.
        /// </summary>
        public const uint CHOICE2_EXPORT_SNELSTART_INVOICES    = 0x07000000;
        public const uint CHOICE2_EXPORT_EXACT_ONLINE_INVOICES = 0x09000000;
        public const uint CHOICE2_EXPORT_YUKI_INVOICES         = 0x04000000;
        public const uint CHOICE2_EXPORT_EBOEKHOUDEN_INVOICES  = 0x08000000;
        public const uint CHOICE2_EXPORT_CASH_INVOICES         = 0x0C000000;
        public const uint CHOICE2_EXPORT_KING_INVOICES         = 0x0E000000;
        public const uint CHOICE2_EXPORT_UNIT4_INVOICES        = 0x05000000;
        public const uint CHOICE2_EXPORT_EXACT_GLOBE_INVOICES  = 0x06000000;
        public const uint CHOICE2_EXPORT_MINOX_INVOICES        = 0x01000000;
        public const uint CHOICE2_EXPORT_ACCOUNT_VIEW_DECLARATIES  = 0x0A000000;
        public const uint CHOICE2_EXPORT_TWINFIELD_INVOICES        = 0x0B000000;
        public const uint CHOICE2_EXPORT_IMUIS_INVOICES            = 0x0F000000;
        public const uint CHOICE2_EXPORT_AFASPROFIT_INVOICES       = 0x02000000;
        public const uint CHOICE2_EXPORT_ACUMULUS_INVOICES         = 0x03000000;
        public const uint CHOICE2_EXPORT_ZOHO_BOOKS_INVOICES       = 0x0D000000;
        /// <summary>
        /// The import codes 0x07000000 to 0x0A000000 are the same values as four of the export
        /// codes above, so only the first-level code tells an import from an export.
        /// </summary>
        public const uint CHOICE2_IMPORT_SNELSTART_PAYMENTS    = 0x07000000;
        public const uint CHOICE2_IMPORT_AUDITFILE_PAYMENTS    = 0x08000000;
        public const uint CHOICE2_IMPORT_EXACT_ONLINE_PAYMENTS = 0x09000000;
        public const uint CHOICE2_IMPORT_XMLAUDITFILE_PAYMENTS = 0x0A000000;

        /// <summary>
        /// Third-level codes use the third hex digit. For example, CHOICE1_DEBTORS |
        /// CHOICE3_DEBTORS_SELECT_CHOICE gives 0x50300000.
        /// </summary>
        public const uint CHOICE3_RECOFA_CASE_CHOICE          = 0x00100000;
        public const uint CHOICE3_SNELSTART_DECLARATIES_CHOICE= 0x00200000;
        public const uint CHOICE3_DEBTORS_SELECT_CHOICE       = 0x00300000;
        public const uint CHOICE3_EMPLOYEE_SELECT_CHOICE      = 0x00400000;

        #endregion
    }
}
