/*
 * Narrows extra field values by the relation or case they belong to and by their field, each only
 * for a non-empty id. Both set selects one field's values for one owner. A new filter has both
 * empty, the same as after Reset.
 */
using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects extra field values by the relation or case they belong to and/or their field.</summary>
    public class ExtraFieldValueFilter : IDataFilter
    {
        public Guid EntityGUID { get; set; }
        public Guid FieldGUID { get; set; }

        public void Reset()
        {
            EntityGUID = Guid.Empty;
            FieldGUID = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (EntityGUID != Guid.Empty) command.Where.AddWhere("ExtraFieldValuesEntityGUID", EntityGUID);
            if (FieldGUID != Guid.Empty) command.Where.AddWhere("ExtraFieldValuesFieldGUID", FieldGUID);
        }
    }
}
