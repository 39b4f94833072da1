using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Gives out numbers (archive numbers, debtor numbers, ...) and registers the numbers in use in
    /// RegisteredNumbers, one row per kind and number, so two workstations cannot claim the same one.
    /// Other number kinds are added in their own part of this class.
    /// </summary>
    public sealed partial class NumberGenerator
    {
        public const string KindArchive = "Archive";
        public const string KindClient = "Client";

        /// <summary>Default pattern of generated archive numbers: year, a dash and a four-digit counter.</summary>
        public const string DefaultArchiveNumberPattern = "{YYYY}-{NNNN}";

        private static readonly Regex _counterToken = new Regex("\\{(N+)\\}");

        public static NumberGenerator Instance { get; } = new NumberGenerator();

        private NumberGenerator()
        {
            AddNumberSources(_sources);
        }

        /// <summary>Other parts of this class add the tables their kinds of number are kept in.</summary>
        partial void AddNumberSources(List<NumberSource> sources);

        /// <summary>Where the numbers of one kind are kept, for rebuilding the register.</summary>
        private sealed class NumberSource
        {
            public string Kind;
            public string Table;
            public string NumberField;
        }

        private readonly List<NumberSource> _sources = new List<NumberSource>
        {
            new NumberSource { Kind = KindArchive, Table = "Cases", NumberField = "ArchiveNumber" },
        };

        #region Archive numbers

        /// <summary>
        /// The next archive number by the CasesArchiveNumberPattern setting, e.g. "2024-0007": {YYYY},
        /// {YY} and {MM} come from the date, {EMPLOYEE} and {COMPANY} are the codes of the case owner
        /// and company, and {NNNN} counts on from the highest number registered with the same other parts.
        /// </summary>
        public string GenerateNewArchiveNumber(DateTime date, Guid employeeId, Guid companyId)
        {
            string pattern = Configuration.Instance.GetSettingAsString("CasesArchiveNumberPattern", DefaultArchiveNumberPattern);
            if (string.IsNullOrWhiteSpace(pattern))
                pattern = DefaultArchiveNumberPattern;
            string employeeCode = employeeId == Guid.Empty ? string.Empty : new Employee(employeeId).ShortName;
            string companyCode = companyId == Guid.Empty ? string.Empty : new Company(companyId).ShortName;
            string filled = pattern
                .Replace("{YYYY}", date.Year.ToString("0000", CultureInfo.InvariantCulture))
                .Replace("{YY}", (date.Year % 100).ToString("00", CultureInfo.InvariantCulture))
                .Replace("{MM}", date.Month.ToString("00", CultureInfo.InvariantCulture))
                .Replace("{EMPLOYEE}", employeeCode)
                .Replace("{COMPANY}", companyCode);
            return NextNumber(KindArchive, filled);
        }

        /// <summary>Registers the archive number for the case; false when another case holds it.</summary>
        public bool ClaimArchiveNumber(string archiveNumber, Guid caseId)
        {
            return Claim(KindArchive, archiveNumber, caseId);
        }

        #endregion

        #region Debtor numbers

        /// <summary>
        /// The next debtor number by the ClientsNumberMethod setting: none gives an empty number,
        /// monthly numbering year and month with a three-digit counter (202403001), otherwise one
        /// more than the highest numeric debtor number in use.
        /// </summary>
        public string GenerateNewClientNumber(DateTime date)
        {
            Configuration.NumberMethod method = Configuration.Instance.ClientNumberMethod;
            if (method == Configuration.NumberMethod.None)
                return string.Empty;
            List<string> numbers = ClientNumbers();
            if (method == Configuration.NumberMethod.MonthlyIncreaseNumbering)
            {
                string prefix = date.ToString("yyyyMM", CultureInfo.InvariantCulture);
                int highest = numbers.Where(n => n.Length == prefix.Length + 3 && n.StartsWith(prefix, StringComparison.Ordinal))
                                     .Select(n => int.TryParse(n.Substring(prefix.Length), out int counter) ? counter : 0)
                                     .DefaultIfEmpty(0).Max();
                return prefix + (highest + 1).ToString("000", CultureInfo.InvariantCulture);
            }
            long max = numbers.Select(n => long.TryParse(n, NumberStyles.None, CultureInfo.InvariantCulture, out long value) ? value : 0L).DefaultIfEmpty(0L).Max();
            return (max + 1).ToString(CultureInfo.InvariantCulture);
        }

        private static List<string> ClientNumbers()
        {
            var numbers = new List<string>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = Client.TableName;
                cmd.AddField("ClientsNumber");
                cmd.Where.AddWhere("ClientsIsDeleted", false);
                cmd.Where.AddWhereIsNotNullOrEmpty("ClientsNumber");
                cmd.Execute();
                while (cmd.Read())
                    numbers.Add(cmd.GetString("ClientsNumber").Trim());
            }
            return numbers;
        }

        #endregion

        #region Register

        /// <summary>Empties the register and fills it again from the numbers the data holds now.</summary>
        public void ResetRegisteredNumbers()
        {
            DataCommandFactory factory = DataCommandFactory.Instance;
            Transactions.Run(() =>
            {
                using (IDbDeleteCommand delete = factory.GetDeleteDataCommand())
                {
                    delete.TableName = "RegisteredNumbers";
                    delete.Execute();
                }
                foreach (NumberSource source in _sources)
                {
                    var seen = new HashSet<string>();
                    using (IDbSelectCommand cmd = factory.GetSelectDataCommand())
                    {
                        cmd.TableName = source.Table;
                        cmd.AddField(source.Table + "GUID");
                        cmd.AddField(source.Table + source.NumberField);
                        cmd.Where.AddWhere(source.Table + "IsDeleted", false);
                        cmd.Where.AddWhereIsNotNullOrEmpty(source.Table + source.NumberField);
                        cmd.AddOrderByField(source.Table + "LastModifiedTime");
                        cmd.Execute();
                        while (cmd.Read())
                        {
                            string number = cmd.GetString(source.Table + source.NumberField).Trim();
                            if (seen.Add(number))
                                Insert(source.Kind, number, cmd.GetGuid(source.Table + "GUID"));
                        }
                    }
                }
            });
        }

        /// <summary>
        /// Registers a number of a kind for an entity. True when it is now registered for that entity
        /// (also when it already was); false for an empty number or one registered for another entity.
        /// </summary>
        public bool Claim(string kind, string number, Guid entityId)
        {
            if (string.IsNullOrWhiteSpace(number))
                return false;
            number = number.Trim();
            Guid owner = Owner(kind, number);
            if (owner != Guid.Empty)
                return owner == entityId;
            try
            {
                Insert(kind, number, entityId);
            }
            catch (DbException)
            {
                if (Owner(kind, number) != entityId)
                    return false;
            }
            ReleaseOthers(kind, number, entityId);
            return true;
        }

        /// <summary>The next number of a pattern whose counter is {N..}: one more than the highest registered one.</summary>
        private string NextNumber(string kind, string filledPattern)
        {
            Match match = _counterToken.Match(filledPattern);
            if (!match.Success)
                return filledPattern;
            string prefix = filledPattern.Substring(0, match.Index);
            string suffix = filledPattern.Substring(match.Index + match.Length);
            int width = match.Groups[1].Value.Length;
            int highest = 0;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "RegisteredNumbers";
                cmd.AddField("RegisteredNumbersNumber");
                cmd.Where.AddWhere("RegisteredNumbersKind", kind);
                if (prefix.Length > 0)
                    cmd.Where.AddWhereStartsWith("RegisteredNumbersNumber", prefix);
                cmd.Execute();
                while (cmd.Read())
                {
                    string number = cmd.GetString("RegisteredNumbersNumber");
                    if (number.Length <= prefix.Length + suffix.Length || !number.StartsWith(prefix, StringComparison.Ordinal) || !number.EndsWith(suffix, StringComparison.Ordinal))
                        continue;
                    string counter = number.Substring(prefix.Length, number.Length - prefix.Length - suffix.Length);
                    if (counter.All(char.IsDigit) && int.TryParse(counter, out int value) && value > highest)
                        highest = value;
                }
            }
            return prefix + (highest + 1).ToString(new string('0', width), CultureInfo.InvariantCulture) + suffix;
        }

        private static Guid Owner(string kind, string number)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "RegisteredNumbers";
                cmd.AddField("RegisteredNumbersEntityGUID");
                cmd.Where.AddWhere("RegisteredNumbersKind", kind);
                cmd.Where.AddWhere("RegisteredNumbersNumber", number);
                cmd.Execute();
                return cmd.Read() ? cmd.GetGuid("RegisteredNumbersEntityGUID") : Guid.Empty;
            }
        }

        /// <summary>An entity holds one number of a kind: its earlier ones are given free.</summary>
        private static void ReleaseOthers(string kind, string number, Guid entityId)
        {
            using (IDbDeleteCommand cmd = DataCommandFactory.Instance.GetDeleteDataCommand())
            {
                cmd.TableName = "RegisteredNumbers";
                cmd.Where.AddWhere("RegisteredNumbersKind", kind);
                cmd.Where.AddWhere("RegisteredNumbersEntityGUID", entityId);
                cmd.Where.AddWhere("RegisteredNumbersNumber", number, DbFieldComparer.NotEqual);
                cmd.Execute();
            }
        }

        private static void Insert(string kind, string number, Guid entityId)
        {
            using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                cmd.TableName = "RegisteredNumbers";
                cmd.AddValue("RegisteredNumbersGUID", Guid.NewGuid());
                cmd.AddValue("RegisteredNumbersLastModifiedTime", DateTime.Now);
                cmd.AddValue("RegisteredNumbersKind", kind);
                cmd.AddValue("RegisteredNumbersNumber", number);
                cmd.AddValue("RegisteredNumbersEntityGUID", entityId);
                cmd.Execute();
            }
        }

        #endregion
    }
}
