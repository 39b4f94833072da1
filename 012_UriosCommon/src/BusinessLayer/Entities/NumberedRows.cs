/*
 * Two scalar queries on a numbered table. Max returns the largest value of a field across every
 * row, and Count returns how many rows not marked deleted hold a given value.
 */
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>The highest number given in a table (deleted rows too), and how many live rows hold a value.</summary>
    internal static class NumberedRows
    {
        public static int Max(string table, string field)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                // No IsDeleted clause here, so a number used by a deleted row still counts toward
                // the maximum.
                cmd.AddMax(field);
                cmd.Execute();
                return cmd.ReadScalarAsInteger();
            }
        }

        public static int Count(string table, string field, object value)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                cmd.AddFieldAs("COUNT(*)", "NumberOfRows");
                cmd.Where.AddWhere(field, value);
                // The deleted-flag column is the table name plus IsDeleted, e.g. CasesIsDeleted
                // for Cases.
                cmd.Where.AddWhere(table + "IsDeleted", false);
                cmd.Execute();
                return cmd.ReadScalarAsInteger();
            }
        }
    }
}
