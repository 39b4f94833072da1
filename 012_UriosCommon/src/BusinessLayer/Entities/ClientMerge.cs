using System;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    public partial class Client
    {
        /// <summary>
        /// Takes over everything of another relation: every row of any table whose column ends in
        /// ClientGUID (case links, contact persons, contact information, addresses, labels, time and
        /// disbursement shares, invoices, ...) is pointed at this relation, and the other relation's
        /// extra field values for fields this relation has no value of. The other relation itself is
        /// left for the caller to delete. Runs in the caller's transaction when there is one.
        /// </summary>
        public void Merge(Guid otherClientId)
        {
            if (otherClientId == Guid.Empty || otherClientId == Id)
                return;
            DataCommandFactory factory = DataCommandFactory.Instance;
            Transactions.Run(() =>
            {
                foreach (KeyValuePair<string, string> tableAndColumn in ClientReferenceColumns())
                {
                    using (IDbUpdateCommand cmd = factory.GetUpdateDataCommand())
                    {
                        cmd.TableName = tableAndColumn.Key;
                        cmd.AddValue(tableAndColumn.Value, Id);
                        cmd.AddValue(tableAndColumn.Key + "LastModifiedTime", DateTime.Now);
                        cmd.Where.AddWhere(tableAndColumn.Value, otherClientId);
                        cmd.Execute();
                    }
                }
                MergeExtraFieldValues(otherClientId);
            });
            _contactRows = null;
            _extraAddresses = null;
            _wwftDocuments = null;
            _contactPersons = null;
        }

        /// <summary>Table and column of every ...ClientGUID column of the database's own tables (not views), Clients excluded.</summary>
        private static List<KeyValuePair<string, string>> ClientReferenceColumns()
        {
            var result = new List<KeyValuePair<string, string>>();
            DataCommandFactory factory = DataCommandFactory.Instance;
            using (IDbSelectCommand cmd = factory.GetSelectDataCommand())
            {
                cmd.TableName = "INFORMATION_SCHEMA.COLUMNS c INNER JOIN INFORMATION_SCHEMA.TABLES t ON t.TABLE_NAME = c.TABLE_NAME AND " +
                                (factory.IsMySQL ? "t.TABLE_SCHEMA = c.TABLE_SCHEMA" : "t.TABLE_CATALOG = c.TABLE_CATALOG");
                cmd.AddFieldAs("c.TABLE_NAME", "TableName");
                cmd.AddFieldAs("c.COLUMN_NAME", "ColumnName");
                cmd.Where.AddWhere(factory.IsMySQL ? "c.TABLE_SCHEMA = DATABASE()" : "c.TABLE_CATALOG = DB_NAME()");
                cmd.Where.AddWhere("t.TABLE_TYPE", "BASE TABLE");
                cmd.Where.AddWhere("c.COLUMN_NAME LIKE '%ClientGUID'");
                cmd.Where.AddWhere("c.TABLE_NAME", TableName, DbFieldComparer.NotEqual);
                cmd.Execute();
                while (cmd.Read())
                    result.Add(new KeyValuePair<string, string>(cmd.GetString("TableName"), cmd.GetString("ColumnName")));
            }
            return result;
        }

        private void MergeExtraFieldValues(Guid otherClientId)
        {
            var ownFieldIds = new List<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "ExtraFieldValues";
                cmd.AddField("ExtraFieldValuesFieldGUID");
                cmd.Where.AddWhere("ExtraFieldValuesEntityGUID", Id);
                cmd.Where.AddWhere("ExtraFieldValuesIsDeleted", false);
                cmd.Execute();
                while (cmd.Read())
                    ownFieldIds.Add(cmd.GetGuid("ExtraFieldValuesFieldGUID"));
            }
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = "ExtraFieldValues";
                cmd.AddValue("ExtraFieldValuesEntityGUID", Id);
                cmd.AddValue("ExtraFieldValuesLastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere("ExtraFieldValuesEntityGUID", otherClientId);
                cmd.Where.AddWhere("ExtraFieldValuesIsDeleted", false);
                cmd.Where.AddWhere("ExtraFieldValuesFieldGUID", ownFieldIds, DbFieldComparer.NotEqual);
                cmd.Execute();
            }
        }
    }
}
