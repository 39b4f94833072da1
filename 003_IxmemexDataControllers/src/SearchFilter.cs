/*
 * Filter for SearchController that carries only a search expression, which also serves as the
 * cache key and adds no where clauses.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace Ixmemex.DataControllers
{
    public class SearchFilter : IDataFilter
    {
        public string SearchExpression { get; set; }

        public string GetWhereString()
        {
            return SearchExpression;
        }

        public void Reset()
        {
            SearchExpression = null;
        }

        public void SetWhereClauses(IDbWhereClause selectCmd)
        {
        }
    }
}
