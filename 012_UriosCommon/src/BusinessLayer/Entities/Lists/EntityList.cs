using System;
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>
    /// Entities of one table, read through a select command with the caller's filter; rows marked
    /// TableIsDeleted are left out unless asked for.
    /// </summary>
    public abstract class EntityList<T> : GenericEntityList<T> where T : BusinessObject, new()
    {
        private readonly string _table;
        private readonly bool _softDelete;
        private readonly string[] _orderBy;

        protected EntityList(string table, bool softDelete, params string[] orderBy)
        {
            _table = table;
            _softDelete = softDelete;
            _orderBy = orderBy;
        }

        /// <summary>Id and the given text of every entity read, for an ICoupleDataList (choosing an entity by typing).</summary>
        protected Dictionary<Guid, string> CoupleData(Func<T, string> text)
        {
            var dictionary = new Dictionary<Guid, string>();
            foreach (T entity in this)
                dictionary[entity.Id] = text(entity);
            return dictionary;
        }

        /// <summary>An enumerator of the list that can be reset (the callers step through a list twice).</summary>
        public new IEnumerator<T> GetEnumerator() => base.GetEnumerator();

        public virtual void ReadList(IDataFilter filter)
        {
            Read(filter, false);
        }

        public void ReadAll()
        {
            Read(null, false);
        }

        public void ReadAllIncludingDeletedRecords()
        {
            Read(null, true);
        }

        protected void Read(IDataFilter filter, bool includeDeleted, Action<IDbSelectCommand> prepare = null)
        {
            Clear();
            AddRange(EntityRows.Read<T>(_table, cmd =>
            {
                if (_softDelete && !includeDeleted)
                    cmd.Where.AddWhere(_table + "IsDeleted", false);
                filter?.SetWhereClauses(cmd);
                prepare?.Invoke(cmd);
                foreach (string field in _orderBy)
                    cmd.AddOrderByField(field);
            }));
        }
    }
}
