/*
 * Loads and saves an employee row in the "Lawyers" table through the BusinessObject hooks
 * ReadFields and WriteFields, with soft delete. The password is kept only as a Base64 PBKDF2 hash
 * and salt in private fields. SetNewPassword changes them in memory, and they reach the database
 * on the next Save. Recofa factors are read lazily on first use and dropped again whenever the row
 * is reread. Validate rejects an empty name and a short name already used by another non-deleted
 * employee.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A lawyer or other employee of the office (table Lawyers).</summary>
    public class Employee : BusinessObject, ILetterSender
    {
        public Employee() { }

        public Employee(Guid id) : base(id) { }

        /// <summary>
        /// The same table name is used by base persistence and by the ShortNameInUse query.
        /// </summary>
        protected override string Table => "Lawyers";

        /// <summary>
        /// Deleted employees stay as rows, so ShortNameInUse filters on IsDeleted; a deleted
        /// employee's short name can then be given to someone else.
        /// </summary>
        protected override bool SoftDelete => true;

        public string FullName { get; set; } = string.Empty;
        public string ShortName { get; set; } = string.Empty;
        public string PhoneNumber { get; set; } = string.Empty;
        public string Email { get; set; } = string.Empty;
        /// <summary>Date of the oath as a lawyer, or of starting as an insolvency employee; unknown when not given.</summary>
        public DateTime DateFirstOath { get; set; } = NorlaniaTypeConverter.DateUnknown;
        public bool IsFaillissementsmedewerker { get; set; }
        /// <summary>Bar registration: the practitioner's and the provider's reference.</summary>
        public string ACode { get; set; } = string.Empty;
        public string KCode { get; set; } = string.Empty;
        public LawyerPermission UserRights { get; set; } = LawyerPermission.AllRights;
        public bool IsActive { get; set; } = true;
        /// <summary>Own VAT and trade register number, for an employee who bills as an entrepreneur.</summary>
        public string VatNumber { get; set; } = string.Empty;
        public string TradeRegisterNumber { get; set; } = string.Empty;
        /// <summary>Whether the employee may use the web app (limited by the licence's web app users).</summary>
        public bool WebAppAccess { get; set; }

        /// <summary>
        /// Both are Base64 strings. Both empty means the employee has no password, which
        /// ValidatePassword and SetNewPassword treat as a separate case.
        /// </summary>
        private string _passwordHash = string.Empty;
        private string _passwordSalt = string.Empty;
        /// <summary>
        /// This is null until RecofaFactors is first read. ReadFields resets it to null so the list
        /// is reread for the loaded Id.
        /// </summary>
        private List<RecofaFactor> _recofaFactors;

        /// <summary>The employee's Recofa experience factors, oldest first.</summary>
        public List<RecofaFactor> RecofaFactors => _recofaFactors ?? (_recofaFactors = RecofaFactor.ReadForEmployee(Id));

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            // NULL text columns become empty strings, so the Trim calls in WriteFields and
            // Validate never see null after a read.
            FullName = cmd.GetString(Column("Name")) ?? string.Empty;
            ShortName = cmd.GetString(Column("Code")) ?? string.Empty;
            PhoneNumber = cmd.GetString(Column("PhoneNumber")) ?? string.Empty;
            Email = cmd.GetString(Column("Email")) ?? string.Empty;
            // A NULL date is read as DateUnknown, and WriteFields turns DateUnknown back into
            // NULL, so an unknown date survives a read and save unchanged.
            DateFirstOath = cmd.IsNull(Column("DateFirstOath")) ? NorlaniaTypeConverter.DateUnknown : cmd.GetDateTime(Column("DateFirstOath"));
            IsFaillissementsmedewerker = cmd.GetBoolean(Column("IsFaillissementsmedewerker"));
            ACode = cmd.GetString(Column("ACode")) ?? string.Empty;
            KCode = cmd.GetString(Column("KCode")) ?? string.Empty;
            // The stored integer is cast directly to LawyerPermission, and WriteFields casts it
            // back the same way.
            UserRights = (LawyerPermission)cmd.GetInteger(Column("UserRights"));
            IsActive = cmd.GetBoolean(Column("IsActive"));
            VatNumber = cmd.GetString(Column("VatNumber")) ?? string.Empty;
            TradeRegisterNumber = cmd.GetString(Column("TradeRegisterNumber")) ?? string.Empty;
            WebAppAccess = cmd.GetBoolean(Column("WebAppAccess"));
            _passwordHash = cmd.GetString(Column("PasswordHash")) ?? string.Empty;
            _passwordSalt = cmd.GetString(Column("PasswordSalt")) ?? string.Empty;
            // This clears the cached factors so the next RecofaFactors access reads them for the
            // row just loaded.
            _recofaFactors = null;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            // Name and Code are saved trimmed, which matches the trimmed ShortName that
            // ShortNameInUse compares against stored codes.
            cmd.AddValue(Column("Name"), FullName.Trim());
            cmd.AddValue(Column("Code"), ShortName.Trim());
            cmd.AddValue(Column("PhoneNumber"), PhoneNumber);
            cmd.AddValue(Column("Email"), Email);
            // Only the date part is stored; any time of day is dropped.
            cmd.AddValue(Column("DateFirstOath"), NorlaniaTypeConverter.IsDateUnknown(DateFirstOath) ? (object)null : DateFirstOath.Date);
            cmd.AddValue(Column("IsFaillissementsmedewerker"), IsFaillissementsmedewerker);
            cmd.AddValue(Column("ACode"), ACode);
            cmd.AddValue(Column("KCode"), KCode);
            cmd.AddValue(Column("UserRights"), (int)UserRights);
            cmd.AddValue(Column("IsActive"), IsActive);
            cmd.AddValue(Column("VatNumber"), VatNumber.Trim());
            cmd.AddValue(Column("TradeRegisterNumber"), TradeRegisterNumber.Trim());
            cmd.AddValue(Column("WebAppAccess"), WebAppAccess);
            // Hash and salt are written on every save. A password change made by SetNewPassword
            // takes effect only once Save runs.
            cmd.AddValue(Column("PasswordHash"), _passwordHash);
            cmd.AddValue(Column("PasswordSalt"), _passwordSalt);
        }

        public override DataValidation Validate()
        {
            DataValidation validation = base.Validate();
            if (string.IsNullOrWhiteSpace(FullName))
                validation.AddMessage("U heeft geen naam ingevuld.", DataValidationEnumeration.Error);
            // A blank short name skips the uniqueness query, so any number of employees may have
            // no short name.
            if (!string.IsNullOrWhiteSpace(ShortName) && ShortNameInUse())
                validation.AddMessage(string.Format("De afkorting '{0}' wordt al gebruikt door een andere medewerker.", ShortName.Trim()), DataValidationEnumeration.Error);
            return validation;
        }

        /// <summary>Asks before deleting an employee to whom open cases or activities still belong.</summary>
        public DataValidation DeleteValidation()
        {
            var validation = new DataValidation();
            // This counts non-deleted cases whose CasesDefaultLawyerGUID is this employee. The
            // result is only a warning, so the caller can still go ahead with the delete.
            int cases = Count("Cases", "CasesDefaultLawyerGUID");
            if (cases > 0)
                validation.AddMessage(string.Format("{0} is nog behandelaar van {1} dossier(s). Weet u zeker dat u deze medewerker wilt verwijderen?", FullName, cases),
                                      DataValidationEnumeration.Warning);
            return validation;
        }

        /// <summary>True when the text matches the password, or when the employee has no password and the text is empty.</summary>
        public bool ValidatePassword(string password)
        {
            // Without a stored hash, only a null or empty password is accepted.
            if (string.IsNullOrEmpty(_passwordHash))
                return string.IsNullOrEmpty(password);
            // The stored salt is decoded and the given text is hashed with it. An empty text never
            // matches a stored hash.
            return !string.IsNullOrEmpty(password) && Hash(password, Convert.FromBase64String(_passwordSalt)) == _passwordHash;
        }

        /// <summary>
        /// Sets a new password when the current one is right (an employee without a password may
        /// give any current text); an empty new password removes it. Stored on Save.
        /// </summary>
        public bool SetNewPassword(string currentPassword, string newPassword)
        {
            // The current password is checked only when a hash exists.
            if (!string.IsNullOrEmpty(_passwordHash) && !ValidatePassword(currentPassword))
                return false;
            if (string.IsNullOrEmpty(newPassword))
            {
                _passwordHash = string.Empty;
                _passwordSalt = string.Empty;
            }
            else
            {
                // Sixteen random bytes come from the cryptographic generator. Each new password
                // gets a fresh salt, so the same password gives a different stored hash every
                // time.
                var salt = new byte[16];
                using (var random = RandomNumberGenerator.Create())
                    random.GetBytes(salt);
                _passwordSalt = Convert.ToBase64String(salt);
                _passwordHash = Hash(newPassword, salt);
            }
            return true;
        }

        /// <summary>The Recofa factor in force on a date: the latest one starting on or before it, 1 without any.</summary>
        public decimal CalculateExperienceFactor(DateTime date)
        {
            // Start dates are compared without their time part. Example: factors starting in year
            // 1 (1.1) and in year 3 (1.2). A date in year 2 matches only the first and gives 1.1.
            // A date in year 4 matches both, and after ordering, LastOrDefault picks 1.2.
            RecofaFactor factor = RecofaFactors.Where(f => f.StartDate.Date <= date.Date).OrderBy(f => f.StartDate).LastOrDefault();
            // When no factor has started by the date, the result is 1.
            return factor?.Factor ?? 1m;
        }

        public override string ToString() => FullName;

        private static string Hash(string password, byte[] salt)
        {
            // This is PBKDF2 with HMAC-SHA256, 10000 iterations and 32 output bytes. Changing any
            // of these makes every stored hash fail ValidatePassword.
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000, HashAlgorithmName.SHA256))
                return Convert.ToBase64String(pbkdf2.GetBytes(32));
        }

        private bool ShortNameInUse()
        {
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = Table;
                // This counts rows with the same trimmed code that are not deleted.
                select.AddCount(Column("GUID"));
                select.Where.AddWhere(Column("Code"), ShortName.Trim());
                select.Where.AddWhere(Column("IsDeleted"), false);
                // The employee's own row is excluded, so re-saving an unchanged employee does not
                // clash with itself.
                select.Where.AddWhere(Column("GUID"), Id, DbFieldComparer.NotEqual);
                return select.ReadScalarAsInteger() > 0;
            }
        }

        /// <summary>
        /// Key and delete column names are built by prefixing the table name, for example "Cases"
        /// gives "CasesGUID" and "CasesIsDeleted". The employee column is passed in whole.
        /// </summary>
        private int Count(string table, string employeeField)
        {
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = table;
                select.AddCount(table + "GUID");
                select.Where.AddWhere(employeeField, Id);
                select.Where.AddWhere(table + "IsDeleted", false);
                return select.ReadScalarAsInteger();
            }
        }
    }
}
