using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the extra fields of one kind of data (the table name, e.g. "Clients"); by default all.</summary>
    public class ExtraFieldFilter : IDataFilter
    {
        public string AvailableFor { get; set; }

        public void Reset()
        {
            AvailableFor = null;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (!string.IsNullOrEmpty(AvailableFor)) command.Where.AddWhere("ExtraFieldsAvailableFor", AvailableFor);
        }
    }
}
