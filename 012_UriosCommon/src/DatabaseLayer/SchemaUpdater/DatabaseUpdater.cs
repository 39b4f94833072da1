/*
 * Brings the database to the program's schema at start-up and fills in VAT codes. UpdateValues
 * runs DatabaseSchema.Apply and then UpdateVatCodes, writing each step's text to an optional
 * progress form. UpdateIndexes is a separate pass: it runs only the index statements of the schema
 * script, then optimizes every base table of the current database. UpdateVatCodes walks the legal
 * entities that LegalEntities finds for the office structure and inserts only the rates an entity
 * lacks. All database work goes through the shared DataCommandFactory instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using UriosCommon.DatabaseLayer.Schema;

namespace UriosCommon.DatabaseLayer.SchemaUpdater
{
    /// <summary>Brings an existing database up to the program's schema and keeps derived values in step.</summary>
    public static class DatabaseUpdater
    {
        /// <summary>The VAT rates (fractions) that get a code per legal entity.</summary>
        public static readonly decimal[] VatRates = { 0.21m, 0.09m, 0m };

        /// <summary>
        /// Read on every use, so each call goes to whatever instance DataCommandFactory holds at
        /// that moment.
        /// </summary>
        private static DataCommandFactory Factory => DataCommandFactory.Instance;

        /// <summary>Runs at start-up: the schema's statements (new tables and columns), then the VAT codes; progress shows each step.</summary>
        public static void UpdateValues(Form progressMessage)
        {
            // Show does nothing for a null form, so callers without a progress window can pass
            // null.
            Show(progressMessage, "Bezig met bijwerken van de databasestructuur . . .");
            DatabaseSchema.Apply(Factory);
            // The VAT codes step runs only after the structure step has finished.
            Show(progressMessage, "Bezig met bijwerken van de btw-codes . . .");
            UpdateVatCodes();
        }

        /// <summary>Creates the schema's indexes that are missing, then rebuilds every table with its indexes and statistics.</summary>
        public static void UpdateIndexes()
        {
            // Only statements that IsIndexStatement accepts are run: "CREATE UNIQUE INDEX ix ON t
            // (c)" is run, "CREATE TABLE t (...)" is skipped.
            foreach (string statement in DatabaseSchema.Split(DatabaseSchema.Script).Where(IsIndexStatement))
                Factory.ExecuteCommand(statement);
            // Tables keeps only names made of letters, digits and underscores, and only such names
            // are put between the backticks here.
            foreach (string table in Tables())
                Factory.ExecuteCommand("OPTIMIZE TABLE `" + table + "`");
        }

        /// <summary>
        /// Gives every legal entity of the office structure (the office, each lawyer or each company)
        /// a VAT code row per rate; existing codes stay as they are.
        /// </summary>
        public static void UpdateVatCodes()
        {
            foreach (Guid legalEntity in LegalEntities())
            {
                // The percentages this entity already has. Decimal equality ignores scale, so a
                // stored 0.2100 still counts as 0.21.
                var present = new HashSet<decimal>();
                using (IDbSelectCommand select = Factory.GetSelectDataCommand())
                {
                    select.TableName = "VatCodes";
                    select.AddField("VatCodesPercentage");
                    select.Where.AddWhere("VatCodesLegalEntityGUID", legalEntity);
                    select.Execute();
                    while (select.Read())
                        present.Add(select.GetDecimal("VatCodesPercentage"));
                }
                // An entity that has only 0.21 gets rows for 0.09 and 0. A second run inserts
                // nothing, because every rate is then present.
                foreach (decimal rate in VatRates.Where(rate => !present.Contains(rate)))
                {
                    using (IDbInsertCommand insert = Factory.GetInsertDataCommand())
                    {
                        insert.TableName = "VatCodes";
                        insert.AddValue("VatCodesGUID", Guid.NewGuid());
                        insert.AddValue("VatCodesLastModifiedTime", DateTime.Now);
                        insert.AddValue("VatCodesLegalEntityGUID", legalEntity);
                        insert.AddValue("VatCodesPercentage", rate);
                        // The code text starts empty; only the percentage is filled in.
                        insert.AddValue("VatCodesCode", string.Empty);
                        insert.Execute();
                    }
                }
            }
        }

        /// <summary>
        /// OneCompany yields the single key Guid.Empty, so its VAT codes are stored under the empty
        /// GUID. OfficePerLawyer reads Lawyers, and any other structure reads Companies. Column
        /// names are the table name plus a suffix, e.g. LawyersGUID and LawyersIsDeleted. Rows
        /// marked deleted are skipped.
        /// </summary>
        private static IEnumerable<Guid> LegalEntities()
        {
            var structure = Configuration.Instance.GetCompanyStructure();
            if (structure == Configuration.CompanyStructure.OneCompany)
                return new[] { Guid.Empty };
            string table = structure == Configuration.CompanyStructure.OfficePerLawyer ? "Lawyers" : "Companies";
            var ids = new List<Guid>();
            using (IDbSelectCommand select = Factory.GetSelectDataCommand())
            {
                select.TableName = table;
                select.AddField(table + "GUID");
                select.Where.AddWhere(table + "IsDeleted", false);
                select.Execute();
                while (select.Read())
                    ids.Add(select.GetGuid(table + "GUID"));
            }
            return ids;
        }

        private static bool IsIndexStatement(string statement)
        {
            // The pattern is anchored at the start and ignores case. It matches CREATE [UNIQUE]
            // INDEX and ALTER TABLE x ADD [UNIQUE] INDEX or KEY. A statement with leading
            // whitespace does not match.
            return Regex.IsMatch(statement, @"^(CREATE\s+(UNIQUE\s+)?INDEX|ALTER\s+TABLE\s+\S+\s+ADD\s+(UNIQUE\s+)?(INDEX|KEY))", RegexOptions.IgnoreCase);
        }

        private static List<string> Tables()
        {
            var tables = new List<string>();
            using (IDbSelectCommand select = Factory.GetSelectDataCommand())
            {
                select.TableName = "information_schema.TABLES";
                select.AddField("TABLE_NAME");
                // Limited to the connected database, and to base tables, which leaves views out.
                select.Where.AddWhere("TABLE_SCHEMA", Factory.Database);
                select.Where.AddWhere("TABLE_TYPE", "BASE TABLE");
                select.Execute();
                while (select.Read())
                    tables.Add(select.GetString("TABLE_NAME"));
            }
            return tables.Where(t => Regex.IsMatch(t, "^[A-Za-z0-9_]+$")).ToList();
        }

        private static void Show(Form progressMessage, string text)
        {
            if (progressMessage == null)
                return;
            progressMessage.Text = text;
            // Refresh repaints the form at once instead of waiting for the message loop.
            progressMessage.Refresh();
        }
    }
}
