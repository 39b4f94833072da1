using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.Tests
{
    internal static class TestRows
    {
        /// <summary>Inserts a row with a new id into table; each field is named without the table prefix.</summary>
        public static Guid Insert(string table, params (string Field, object Value)[] values)
        {
            Guid id = Guid.NewGuid();
            using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                cmd.TableName = table;
                cmd.AddValue(table + "GUID", id);
                foreach (var value in values)
                    cmd.AddValue(table + value.Field, value.Value);
                cmd.Execute();
            }
            return id;
        }
    }
}
