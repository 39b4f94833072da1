/*
 * Keeps the program's settings in two in-memory dictionaries. EnsureLoaded fills them from
 * OfficeConfiguration and LocalConfiguration, and fills them again when the database connection
 * string changes. Every read goes through TryGet, which takes the lock, loads if needed and looks
 * in the local dictionary before the office one. The typed getters then parse the invariant text
 * and fall back to their default when the key is missing or the text does not parse. The setters
 * turn a value into invariant text with ToText, write it with Store as an update or else an
 * insert, and put it in the matching dictionary under the same lock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using Norlania.Library.Iban;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// The program's settings: office settings (table OfficeConfiguration, one value per key for
    /// the whole office) and local settings (table LocalConfiguration, per Windows user, and per
    /// computer too while the office setting OfficeSettingsType is on). A local value goes before
    /// the office value of the same key. Values are kept as invariant text.
    /// </summary>
    public partial class Configuration
    {
        /// <summary>
        /// The one shared instance; the protected constructor leaves creation to this property and
        /// to subclasses.
        /// </summary>
        public static Configuration Instance { get; } = new Configuration();

        /// <summary>
        /// Guards both dictionaries and _loadedFrom; TryGet and both setters take it before calling
        /// EnsureLoaded.
        /// </summary>
        private readonly object _lock = new object();
        private Dictionary<string, string> _office;
        private Dictionary<string, string> _local;
        /// <summary>
        /// The connection string the dictionaries were read from; null forces the next access to
        /// read both tables again.
        /// </summary>
        private string _loadedFrom;

        protected Configuration() { }

        private static DataCommandFactory Factory => DataCommandFactory.Instance;

        private static string UserName => Environment.UserName;

        #region Reading

        /// <summary>The stored text of a key, or an empty string.</summary>
        public string GetSetting(string key)
        {
            return TryGet(key, out string value) ? value : string.Empty;
        }

        /// <summary>The stored text of a key; defaultValue when none or an empty text is stored, as for the other types.</summary>
        public string GetSettingAsString(string key, string defaultValue = "")
        {
            return TryGet(key, out string value) && !string.IsNullOrEmpty(value) ? value : defaultValue;
        }

        public bool GetSettingAsBoolean(string key, bool defaultValue = false)
        {
            if (!TryGet(key, out string value))
                return defaultValue;
            // Trimmed and compared without case. Only "1"/"true" and "0"/"false" are understood;
            // any other text, empty included, gives defaultValue.
            switch (value.Trim().ToLowerInvariant())
            {
                case "1":
                case "true":
                    return true;
                case "0":
                case "false":
                    return false;
                default:
                    return defaultValue;
            }
        }

        public int GetSettingAsInteger(string key, int defaultValue = 0)
        {
            // Parsed invariantly, with surrounding white space allowed: " 12 " gives 12, "abc"
            // gives defaultValue.
            return TryGet(key, out string value) && int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int result)
                ? result : defaultValue;
        }

        public byte GetSettingAsByte(string key, byte defaultValue = 0)
        {
            // Text outside 0 to 255, such as "300" or "-1", does not parse and gives defaultValue.
            return TryGet(key, out string value) && byte.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out byte result)
                ? result : defaultValue;
        }

        public decimal GetSettingAsDecimal(string key, decimal defaultValue = 0m)
        {
            // A dot is the decimal separator in any user culture, matching ToText: 12.5m is stored
            // as "12.5" and read back as 12.5.
            return TryGet(key, out string value) && decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal result)
                ? result : defaultValue;
        }

        public Guid GetSettingAsGUID(string key, Guid defaultValue)
        {
            return TryGet(key, out string value) && Guid.TryParse(value, out Guid result) ? result : defaultValue;
        }

        /// <summary>
        /// A text kept per language under key + culture name ("EmailSubjectnl-NL"); without a text
        /// in that language the Dutch one is used.
        /// </summary>
        public string GetSettingAsLanguageString(string key, Language language)
        {
            string text = GetSettingAsString(key + LanguageTools.Instance.GetRFC4646(language));
            return string.IsNullOrEmpty(text) ? GetSettingAsString(key + LanguageTools.Instance.GetRFC4646(Language.DutchNetherlands)) : text;
        }

        /// <summary>Whether a group of settings (e.g. "EmailSettings") is kept per lawyer or company instead of for the office.</summary>
        public bool IsSettingPerLegalEntity(string key)
        {
            return GetSettingAsBoolean(key + "PerLegalEntity");
        }

        #endregion

        #region Writing

        public void SetOfficeSetting(string key, object value)
        {
            // Converted before taking the lock; ToText does not touch shared state.
            string text = ToText(value);
            lock (_lock)
            {
                // Loading first makes sure the dictionaries exist before this key is written into
                // one.
                EnsureLoaded();
                Store("OfficeConfiguration", text, ("Key", key));
                // The cache is updated only after Store returns, so a failed write leaves the old
                // value in memory.
                _office[key] = text;
                // OfficeSettingsType decides whether local rows are keyed by computer, so clearing
                // _loadedFrom makes the next access read the local rows again with the new machine
                // part.
                if (key == "OfficeSettingsType")
                    _loadedFrom = null;
            }
        }

        public void SetLocalSetting(string key, object value)
        {
            string text = ToText(value);
            lock (_lock)
            {
                EnsureLoaded();
                // A local row is identified by key, Windows user and machine name; the machine
                // name is empty while settings are per user only.
                Store("LocalConfiguration", text, ("Key", key), ("UserName", UserName), ("MachineName", MachineName));
                // Stored locally, this value now shadows any office value of the same key for this
                // user.
                _local[key] = text;
            }
        }

        /// <summary>Writes the value into the table's row with these key fields, adding the row when there is none.</summary>
        private void Store(string table, string text, params (string Field, object Value)[] keys)
        {
            using (IDbUpdateCommand update = Factory.GetUpdateDataCommand())
            {
                update.TableName = table;
                update.AddValue(table + "Value", text);
                update.AddValue(table + "LastModifiedTime", DateTime.Now);
                foreach (var (field, value) in keys)
                    update.Where.AddWhere(table + field, value);
                // When the update touches at least one row, the setting existed and no insert is
                // needed; if several rows match, all are updated.
                if (update.Execute() > 0)
                    return;
            }
            // No row matched, so one is added with a fresh GUID and the key fields the update
            // searched on.
            using (IDbInsertCommand insert = Factory.GetInsertDataCommand())
            {
                insert.TableName = table;
                insert.AddValue(table + "GUID", Guid.NewGuid());
                insert.AddValue(table + "LastModifiedTime", DateTime.Now);
                foreach (var (field, value) in keys)
                    insert.AddValue(table + field, value);
                insert.AddValue(table + "Value", text);
                insert.Execute();
            }
        }

        /// <summary>
        /// Checks a value before it is stored as an office setting: IBAN numbers, e-mail addresses
        /// and folders by their kind (told by the key), and the length of short texts.
        /// </summary>
        public void ValidateOfficeSetting(string key, string value, DataValidation validation)
        {
            // Null, empty and whitespace values pass without any check.
            value = value?.Trim() ?? string.Empty;
            if (value.Length == 0)
                return;
            // The checks form one chain, so at most one message is added. A key containing "Iban"
            // whose IBAN is valid still goes on to the e-mail, folder and length checks.
            if (key.IndexOf("Iban", StringComparison.OrdinalIgnoreCase) >= 0 && !IbanValidator.IsValid(value))
                validation.AddMessage(string.Format("Het IBAN-nummer '{0}' is ongeldig.", value));
            else if (key.EndsWith("Email", StringComparison.OrdinalIgnoreCase)
                     && !System.Text.RegularExpressions.Regex.IsMatch(value, @"^[^@\s]+@[^@\s]+\.[^@\s]+$"))
                validation.AddMessage(string.Format("Het e-mailadres '{0}' is ongeldig.", value));
            else if (key.EndsWith("Folder", StringComparison.OrdinalIgnoreCase) && !Directory.Exists(value))
                validation.AddMessage(string.Format("De map '{0}' bestaat niet.", value), DataValidationEnumeration.Warning);
            else if (!key.StartsWith("Email", StringComparison.OrdinalIgnoreCase) && value.Length > MaxShortTextLength && value.IndexOf('\n') < 0)
                validation.AddMessage(string.Format("De waarde '{0}...' is langer dan {1} tekens.", value.Substring(0, 20), MaxShortTextLength));
        }

        /// <summary>Longest single-line office value (names, addresses, numbers).</summary>
        public const int MaxShortTextLength = 255;

        #endregion

        #region Named settings

        /// <summary>
        /// Read as a byte with OneCompany (0) as the default; every alias of a structure is stored
        /// as its number.
        /// </summary>
        public CompanyStructure GetCompanyStructure() => (CompanyStructure)GetSettingAsByte("OfficeStructure", (byte)CompanyStructure.OneCompany);

        public InsolvencyAssetsAddressee GetInsolvencyAssetsAddressee =>
            (InsolvencyAssetsAddressee)GetSettingAsInteger("InsolvencyAssetsAddressee", (int)InsolvencyAssetsAddressee.Court);

        public DisbursementsCompensationMethod GetDisbursementsCompensationMethod =>
            (DisbursementsCompensationMethod)GetSettingAsInteger("OfficeDisbursementsCompensationMethod", (int)DisbursementsCompensationMethod.BasicSalaryWithoutProductivityAndClientsCirculation);

        /// <summary>
        /// Case and invoice numbers default to Automatic; archive and relation numbers (next lines)
        /// default to None.
        /// </summary>
        public NumberMethod CaseNumberMethod => (NumberMethod)GetSettingAsInteger("CasesNumberMethod", (int)NumberMethod.Automatic);
        public NumberMethod ArchiveNumberMethod => (NumberMethod)GetSettingAsInteger("CasesArchiveNumberMethod", (int)NumberMethod.None);
        public NumberMethod InvoiceNumberMethod => (NumberMethod)GetSettingAsInteger("InvoicesNumberMethod", (int)NumberMethod.Automatic);
        public NumberMethod ClientNumberMethod => (NumberMethod)GetSettingAsInteger("ClientsNumberMethod", (int)NumberMethod.None);

        /// <summary>
        /// An empty stored text also gives "€", because GetSettingAsString treats empty as missing.
        /// </summary>
        public string CurrencySymbol => GetSettingAsString("OfficeCurrencySymbol", "€");

        public bool VoipSystemIsSet => !string.IsNullOrWhiteSpace(GetSettingAsString("ViaVoipUserName"));

        public bool ModuleProDeo => GetSettingAsBoolean("ModuleProDeo");
        public bool ModuleInsolvency => GetSettingAsBoolean("ModuleInsolvency");
        /// <summary>
        /// The property name differs from the key it reads, "ModuleProcuraat"; the same holds for
        /// the accounting export below, which reads "ModuleExportSnelStart".
        /// </summary>
        public bool ModuleTrialLawyer => GetSettingAsBoolean("ModuleProcuraat");
        public bool ModuleDebtorManagement => GetSettingAsBoolean("ModuleDebtorManagement");
        public bool ModuleLanguages => GetSettingAsBoolean("ModuleLanguages");
        public bool ModuleDeadlines => GetSettingAsBoolean("ModuleDeadlines");
        public bool ModuleDocumentManagement => GetSettingAsBoolean("ModuleDocumentManagement");
        public bool ModuleExportToAccountingSoftware => GetSettingAsBoolean("ModuleExportSnelStart");
        public bool ModuleWwft => GetSettingAsBoolean("ModuleWwft");
        public bool ModuleElectronicBilling => GetSettingAsBoolean("ModuleElectronicBilling");
        public bool ModuleLedes => GetSettingAsBoolean("ModuleLedes");
        public bool ModuleSalesReports => GetSettingAsBoolean("ModuleSalesReports");
        public bool ModuleDataProtection => GetSettingAsBoolean("ModuleDataProtection");
        public bool ModuleThirdPartyPaymentAdministration => GetSettingAsBoolean("ModuleThirdPartyPaymentAdministration");
        public bool ModuleSubscriptionFees => GetSettingAsBoolean("ModuleSubscriptionFees");
        public bool ModuleIncasso => GetSettingAsBoolean("ModuleIncasso");

        #endregion

        #region Store

        /// <summary>Computer part of the local settings' key: empty while settings are kept per user only.</summary>
        private string MachineName => IsOffice("OfficeSettingsType", true) ? Environment.MachineName : string.Empty;

        /// <summary>
        /// Reads _office directly, without lock or load, so the caller must already have loaded it.
        /// A missing key gives defaultValue, and only "1" or "true" count as on.
        /// </summary>
        private bool IsOffice(string key, bool defaultValue)
        {
            return _office.TryGetValue(key, out string value) ? value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) : defaultValue;
        }

        private bool TryGet(string key, out string value)
        {
            lock (_lock)
            {
                EnsureLoaded();
                // Local first: a key in both tables yields the local value.
                return _local.TryGetValue(key, out value) || _office.TryGetValue(key, out value);
            }
        }

        /// <summary>Reads both tables once per database the program is connected to.</summary>
        private void EnsureLoaded()
        {
            // The connection string identifies the database; connecting to another one makes the
            // next access read both tables from it.
            string source = Factory.GetDatabaseConnectionString();
            if (_loadedFrom == source && _office != null)
                return;

            // New dictionaries replace the old ones. The office table must be read first, because
            // MachineName on the local query reads _office.
            _office = new Dictionary<string, string>();
            _local = new Dictionary<string, string>();
            using (IDbSelectCommand select = Factory.GetSelectDataCommand())
            {
                select.TableName = "OfficeConfiguration";
                select.AddField("OfficeConfigurationKey");
                select.AddField("OfficeConfigurationValue");
                select.Execute();
                while (select.Read())
                    _office[select.GetString("OfficeConfigurationKey")] = select.GetString("OfficeConfigurationValue") ?? string.Empty;
            }
            using (IDbSelectCommand select = Factory.GetSelectDataCommand())
            {
                select.TableName = "LocalConfiguration";
                select.AddField("LocalConfigurationKey");
                select.AddField("LocalConfigurationValue");
                select.Where.AddWhere("LocalConfigurationUserName", UserName);
                // While settings are per user only, the machine name is empty, so only rows stored
                // with an empty machine name match.
                select.Where.AddWhere("LocalConfigurationMachineName", MachineName);
                select.Execute();
                while (select.Read())
                    _local[select.GetString("LocalConfigurationKey")] = select.GetString("LocalConfigurationValue") ?? string.Empty;
            }
            // Set only after both reads succeed; if a read throws, _loadedFrom still differs from
            // the source and the next call tries again.
            _loadedFrom = source;
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case bool b:
                    return b ? "1" : "0";
                case Enum e:
                    // Enums are stored as their number, e.g. CompanyStructure.Companies as "2",
                    // which the integer and byte getters read back.
                    return Convert.ToInt64(e, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
                case DateTime d:
                    // Date and time to the second, with no time zone.
                    return d.ToString("yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture);
                case IFormattable f:
                    // Numbers are written with invariant formatting, so 1.5m becomes "1.5", as the
                    // decimal getter expects.
                    return f.ToString(null, CultureInfo.InvariantCulture);
                default:
                    // Strings and any other type are stored through their ToString.
                    return value.ToString();
            }
        }

        #endregion
    }
}
