using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Writes a filter's conditions as text, the key under which the grid controllers cache its result.</summary>
    internal static class WhereText
    {
        private sealed class Holder : IDbWhereClause
        {
            public WhereConditions Where { get; } = new WhereConditions();
        }

        public static string Of(IDataFilter filter)
        {
            var holder = new Holder();
            filter.SetWhereClauses(holder);
            return filter.GetType().Name + ":" + holder.Where;
        }
    }
}
