/*
 * Runs one select over a table and lets the caller's delegate add where and order clauses. Each
 * returned row becomes a new entity that loads itself from the command.
 */
using System;
using System.Collections.Generic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Reads the rows of one table, narrowed by the caller, as entities.</summary>
    internal static class EntityRows
    {
        public static List<T> Read<T>(string table, Action<IDbSelectCommand> narrow) where T : BusinessObject, new()
        {
            var result = new List<T>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                // Every column of the table is selected, so Load can reach any column the entity
                // needs.
                cmd.AddField(table + ".*");
                // Narrowing runs after the table and fields are set and before Execute, so its
                // clauses become part of the query.
                narrow(cmd);
                cmd.Execute();
                while (cmd.Read())
                {
                    var item = new T();
                    item.Load(cmd);
                    result.Add(item);
                }
            }
            return result;
        }
    }
}
