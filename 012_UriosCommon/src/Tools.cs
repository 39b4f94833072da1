using System;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon
{
    /// <summary>File dialogs returning (chosen, file name), and questions about the program's database.</summary>
    public sealed class Tools
    {
        /// <summary>The instance for the members that are not static (hashing).</summary>
        public static Tools Instance { get; } = new Tools();

        private Tools() { }

        /// <summary>SHA-256 of the text (UTF-8) as lower-case hex, e.g. to store a password without the password itself.</summary>
        public string GetHashFromString(string text)
        {
            using (var sha = System.Security.Cryptography.SHA256.Create())
                return string.Concat(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty)).Select(b => b.ToString("x2")));
        }

        /// <summary>The same Guid for the same text (MD5 of its UTF-8 bytes), e.g. a row id for a file path.</summary>
        public Guid GuidFromString(string text)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return new Guid(md5.ComputeHash(System.Text.Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }

        public static (bool, string) GetFileNameFromFileDialog(IWin32Window owner, string filter, FileDialog dialog)
        {
            using (dialog)
            {
                dialog.Filter = filter;
                return dialog.ShowDialog(owner) == DialogResult.OK ? (true, dialog.FileName) : (false, string.Empty);
            }
        }

        public static (bool, string) GetFileNameFromSaveFileDialog(IWin32Window owner, string filter)
        {
            return GetFileNameFromFileDialog(owner, filter, new SaveFileDialog { OverwritePrompt = true });
        }

        public static (bool, string) GetCSVFileNameFromSaveFileDialog(IWin32Window owner)
        {
            return GetFileNameFromSaveFileDialog(owner, "CSV-bestand (*.csv)|*.csv|Alle bestanden (*.*)|*.*");
        }

        public static DateTime GetServerTime() => DataCommandFactory.Instance.GetServerTime();

        /// <summary>True when the database has a view of this name.</summary>
        public static bool ViewExists(string viewName) => CountTables(viewName, true) > 0;

        /// <summary>True when the database has no tables yet.</summary>
        public static bool IsDatabaseEmpty() => CountTables(null, false) == 0;

        private static int CountTables(string name, bool views)
        {
            using (IDbSelectCommand select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "INFORMATION_SCHEMA.TABLES";
                select.AddCount("TABLE_NAME");
                select.Where.AddWhere(DataCommandFactory.Instance.IsMySQL ? "TABLE_SCHEMA" : "TABLE_CATALOG", DataCommandFactory.Instance.Database);
                if (views)
                    select.Where.AddWhere("TABLE_TYPE", "VIEW");
                if (name != null)
                    select.Where.AddWhere("TABLE_NAME", name);
                return select.ReadScalarAsInteger();
            }
        }

        /// <summary>
        /// The statutory extrajudicial collection costs (Besluit vergoeding voor buitengerechtelijke
        /// incassokosten) on an outstanding amount: 15% of the first 2,500, 10% of the next 2,500,
        /// 5% of the next 5,000, 1% of the next 190,000 and 0.5% above that; at least 40 and at
        /// most 6,775. Nothing is due on nothing outstanding.
        /// </summary>
        public static decimal CollectionCost(decimal outstanding)
        {
            if (outstanding <= 0) return 0m;
            decimal[] limits = { 2500m, 5000m, 10000m, 200000m, decimal.MaxValue };
            decimal[] rates = { 0.15m, 0.10m, 0.05m, 0.01m, 0.005m };
            decimal cost = 0m, lower = 0m;
            for (int i = 0; i < limits.Length && outstanding > lower; i++)
            {
                cost += (Math.Min(outstanding, limits[i]) - lower) * rates[i];
                lower = limits[i];
            }
            return Math.Round(Math.Min(Math.Max(cost, 40m), 6775m), 2);
        }
    }
}
