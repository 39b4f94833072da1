/*
 * Keeps the link rows between one kind of entity and tags in a table whose column names all begin
 * with the table name. Add inserts a link only when Has finds no live one. Remove marks live links
 * deleted instead of removing rows. GetAll joins Tags to list an entity's live tags. Add and
 * Remove raise a data-changed event for the table only when they actually changed something, so a
 * repeated call stays silent.
 */
using System;
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// The labels of one entity in its link table, e.g. ActivityTags with ActivityTagsActivityGUID
    /// and ActivityTagsTagGUID; removed links are marked IsDeleted.
    /// </summary>
    public sealed class TagLinks
    {
        private readonly string _table;
        private readonly string _entityColumn;

        /// <param name="table">The link table, e.g. "ActivityTags".</param>
        /// <param name="entityName">The entity part of its id column, e.g. "Activity".</param>
        public TagLinks(string table, string entityName)
        {
            _table = table;
            // With table "ActivityTags" and entityName "Activity" this gives
            // "ActivityTagsActivityGUID".
            _entityColumn = table + entityName + "GUID";
        }

        public void Add(Guid entityId, Tag tag)
        {
            // An existing live link makes the call a no-op, with no insert and no event. A link
            // that was removed earlier does not count, so re-adding creates a new row.
            if (Has(entityId, tag.Id)) return;
            using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
            {
                cmd.TableName = _table;
                // Each link row gets a fresh id of its own. It is never reused from a deleted link
                // for the same pair.
                cmd.AddValue(_table + "GUID", Guid.NewGuid());
                cmd.AddValue(_table + "LastModifiedTime", DateTime.Now);
                cmd.AddValue(_table + "IsDeleted", false);
                cmd.AddValue(_entityColumn, entityId);
                cmd.AddValue(_table + "TagGUID", tag.Id);
                cmd.Execute();
            }
            DataChangedEventListener.Instance.Raise(_table, DataChangedEventArgs.DataAction.Insert, entityId);
        }

        public void Remove(Guid entityId, Tag tag)
        {
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = _table;
                cmd.AddValue(_table + "IsDeleted", true);
                cmd.AddValue(_table + "LastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere(_entityColumn, entityId);
                cmd.Where.AddWhere(_table + "TagGUID", tag.Id);
                cmd.Where.AddWhere(_table + "IsDeleted", false);
                // Zero rows changed means there was no live link for this pair, so no Delete event
                // is raised. The IsDeleted = false condition keeps already removed links from
                // being stamped again.
                if (cmd.Execute() == 0) return;
            }
            DataChangedEventListener.Instance.Raise(_table, DataChangedEventArgs.DataAction.Delete, entityId);
        }

        public IEnumerable<Tag> GetAll(Guid entityId)
        {
            return EntityRows.Read<Tag>("Tags", cmd =>
            {
                // The inner join keeps only tags that have a link row for this entity.
                cmd.AddInnerJoin(_table, _table + "TagGUID", "TagsGUID");
                cmd.Where.AddWhere(_entityColumn, entityId);
                cmd.Where.AddWhere(_table + "IsDeleted", false);
                // A soft-deleted tag drops out of the result even while its link row is still
                // live.
                cmd.Where.AddWhere("TagsIsDeleted", false);
                // Distinct collapses several live links to the same tag into one result, which the
                // list then orders by code.
                cmd.Distinct = true;
                cmd.AddOrderByField("TagsCode");
            });
        }

        private bool Has(Guid entityId, Guid tagId)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = _table;
                // Counts live links for this entity and tag pair, and any count above zero means
                // present.
                cmd.AddCount(_table + "GUID");
                cmd.Where.AddWhere(_entityColumn, entityId);
                cmd.Where.AddWhere(_table + "TagGUID", tagId);
                cmd.Where.AddWhere(_table + "IsDeleted", false);
                return cmd.ReadScalarAsInteger() > 0;
            }
        }
    }
}
