using Norlania.DataAccess.DataCommands;

namespace Norlania.DataAccess.AbstractClasses
{
    /// <summary>
    /// A filter that adds its conditions to a command; GetWhereString identifies the filter, for
    /// example as a cache key.
    /// </summary>
    public interface IDataFilter
    {
        string GetWhereString();
        void Reset();
        void SetWhereClauses(IDbWhereClause command);
    }
}
