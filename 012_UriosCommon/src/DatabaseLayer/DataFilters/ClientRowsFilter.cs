using System;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.DatabaseLayer.DataFilters
{
    /// <summary>Selects the rows of one relation by the table's relation column; an empty id selects all.</summary>
    public abstract class ClientRowsFilter : IDataFilter
    {
        private readonly string _clientColumn;

        protected ClientRowsFilter(string clientColumn)
        {
            _clientColumn = clientColumn;
        }

        public Guid ClientId { get; set; }

        public void Reset()
        {
            ClientId = Guid.Empty;
        }

        public string GetWhereString() => WhereText.Of(this);

        public void SetWhereClauses(IDbWhereClause command)
        {
            if (ClientId != Guid.Empty)
                command.Where.AddWhere(_clientColumn, ClientId);
        }
    }
}
