using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the Wwft checks of one relation; an empty id selects all.</summary>
    public class ClientIdentificationFilter : IDataFilter
    {
        public Guid ClientId { get; set; }

        public void Reset()
        {
            ClientId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (ClientId != Guid.Empty)
                command.Where.AddWhere("ClientIdentificationsClientGUID", ClientId);
        }
    }
}
