using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Base of the entities: one row of TableName, its columns named TableName + field
    /// ("TagsCode"), its key TableName + "GUID". Save inserts a new row or updates the existing one
    /// and stamps TableName + "LastModifiedTime"; Delete marks TableName + "IsDeleted" where the
    /// table keeps deleted rows, else removes the row.
    /// </summary>
    public abstract class BusinessObject : IBusinessObject
    {
        protected BusinessObject() { }

        protected BusinessObject(Guid id)
        {
            Open(id);
        }

        public virtual Guid Id { get; set; }

        /// <summary>True until the object is read from or saved to the database.</summary>
        public bool IsNew { get; protected set; } = true;

        public DataStatus Status { get; set; } = DataStatus.New;

        /// <summary>The table the object lives in, e.g. "Tags".</summary>
        protected abstract string Table { get; }

        /// <summary>Whether the table has an IsDeleted column, so that Delete only marks the row.</summary>
        protected virtual bool SoftDelete => false;

        protected string Column(string field) => Table + field;

        /// <summary>Reads the object's own columns from the current row.</summary>
        protected abstract void ReadFields(IDbSelectCommand cmd);

        /// <summary>Adds the object's own columns, without the key, to an insert or update.</summary>
        protected abstract void WriteFields(IDbInsertOrUpdateCommand cmd);

        public virtual void Open(Guid id)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = Table;
                cmd.AddField("*");
                cmd.Where.AddWhere(Column("GUID"), id);
                cmd.Execute();
                if (!cmd.Read())
                    throw new DataNotFoundException(Table, id);
                Id = id;
                ReadFields(cmd);
            }
            IsNew = false;
            Status = DataStatus.Unchanged;
        }

        /// <summary>Fills the object from the current row of a select over its table (lists read this way).</summary>
        internal void Load(IDbSelectCommand cmd)
        {
            Id = cmd.GetGuid(Column("GUID"));
            ReadFields(cmd);
            IsNew = false;
            Status = DataStatus.Unchanged;
        }

        public virtual DataValidation Validate()
        {
            return new DataValidation();
        }

        public virtual void Save()
        {
            bool inserted = IsNew;
            if (IsNew)
            {
                if (Id == Guid.Empty)
                    Id = Guid.NewGuid();
                using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
                {
                    cmd.TableName = Table;
                    cmd.AddValue(Column("GUID"), Id);
                    cmd.AddValue(Column("LastModifiedTime"), DateTime.Now);
                    WriteFields(cmd);
                    cmd.Execute();
                }
                IsNew = false;
            }
            else
            {
                using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
                {
                    cmd.TableName = Table;
                    cmd.AddValue(Column("LastModifiedTime"), DateTime.Now);
                    WriteFields(cmd);
                    cmd.Where.AddWhere(Column("GUID"), Id);
                    cmd.Execute();
                }
            }
            Status = DataStatus.Unchanged;
            DataChangedEventListener.Instance.Raise(Table, inserted ? DataChangedEventArgs.DataAction.New : DataChangedEventArgs.DataAction.Edit, Id);
        }

        public virtual void Delete()
        {
            if (SoftDelete)
            {
                using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
                {
                    cmd.TableName = Table;
                    cmd.AddValue(Column("IsDeleted"), true);
                    cmd.AddValue(Column("LastModifiedTime"), DateTime.Now);
                    cmd.Where.AddWhere(Column("GUID"), Id);
                    cmd.Execute();
                }
            }
            else
            {
                using (IDbDeleteCommand cmd = DataCommandFactory.Instance.GetDeleteDataCommand())
                {
                    cmd.TableName = Table;
                    cmd.Where.AddWhere(Column("GUID"), Id);
                    cmd.Execute();
                }
            }
            Status = DataStatus.Deleted;
            DataChangedEventListener.Instance.Raise(Table, DataChangedEventArgs.DataAction.Delete, Id);
        }
    }
}
