/*
 * Attaches tag codes and colours to lines already present in a GridDataModel. Read runs one
 * distinct select that joins the entity's tags table to the main table and to Tags, applies the
 * caller's filter, and adds a label to the matching line for each row. TagType supplies the table
 * and column names for each entity, deriving most of them from MainTable unless a preset sets
 * them. Config, TagFor and Model must be set before Read, and the lines in Model must be
 * HasLabels.
 */
using System;
using System.Text;
using Ixmemex.DataModels;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using System.Diagnostics;
using UriosCommon;
using Norlania.Library.DataTypes;

namespace Ixmemex.DataControllers
{
    public class ReadLabels
    {
        public LocalConfig Config { get; set; }
        public TagType TagFor { get; set; }
        public GridDataModel Model { get; set; }
        public IDataFilter DataFilter { get; set; }

        public void Read()
        {
            Stopwatch timeChecker = Stopwatch.StartNew();
            using (IDbSelectCommand cmd = GetDataCommandFactory().GetSelectDataCommand())
            {
                cmd.TableName = TagFor.TagsTable;
                cmd.AddInnerJoin(TagFor.MainTable, TagFor.MainTableId, TagFor.TagsTableEntityId);
                cmd.AddInnerJoin("Tags", "TagsGUID", TagFor.TagsTable + "TagGUID");
                cmd.AddField(TagFor.MainTableId);
                cmd.AddField("TagsCode");
                cmd.AddField("TagsColor");
                cmd.Where.AddWhere(TagFor.MainTable + "IsDeleted", false);
                cmd.Where.AddWhere("TagsIsDeleted", false);
                cmd.Where.AddWhere(TagFor.TagsTable + "IsDeleted", false);
                // Only tags flagged as available for this entity type are returned; the flag
                // column's name comes from TagsAvailableFor.
                cmd.Where.AddWhere(TagFor.TagsAvailableFor, true);
                DataFilter?.SetWhereClauses(cmd);
                // Distinct drops repeated entity and tag pairs, and ordering by TagsCode makes
                // each line receive its labels in code order.
                cmd.Distinct = true;
                cmd.AddOrderByField("TagsCode");
                cmd.Execute();
                while (cmd.Read())
                {
                    Guid labelfor = cmd.GetGuid(TagFor.MainTableId);
                    string tagCode = cmd.GetString("TagsCode");
                    int tagColor = cmd.GetInteger("TagsColor");
                    IDataModel dataModel;
                    // Rows for entities not in Model, such as those the grid's own query excluded,
                    // are skipped; a found line that is not HasLabels would make the cast throw.
                    if (Model.TryGetValue(labelfor, out dataModel))
                    {
                        ((HasLabels)dataModel).Labels.Add(new HasLabels.LabelCodeAndColor(tagCode, tagColor));
                    }
                }
            }
            timeChecker.Stop();
        }

        protected DataCommandFactory GetDataCommandFactory()
        {
            DataCommandFactory dcf = new DataCommandFactory();
            Config.Init(dcf);
            return dcf;
        }

        /// <summary>
        /// The private constructor leaves the static presets as the only way to get an instance,
        /// and each preset returns a new object on every access.
        /// </summary>
        public class TagType
        {
            public string MainTable;
            private string _tagsTable;
            private string _tagsAvailableFor;
            private string _tagsTableEntityId;

            private TagType() { }

            /// <summary>
            /// MainTable plus GUID, e.g. ClientsGUID for Relations; it serves both as the join
            /// column and as the lookup key into Model.
            /// </summary>
            public string MainTableId { get { return MainTable + "GUID"; } }
            /// <summary>
            /// Unless set, this is built from TagsTable, so a preset that overrides TagsTable also
            /// changes this default; EscrowAccount sets it explicitly.
            /// </summary>
            public string TagsTableEntityId { get { return _tagsTableEntityId ?? TagsTable + StringTools.RemoveEnd(TagsTable, "Tags") + "GUID"; } set { _tagsTableEntityId = value; } }
            /// <summary>
            /// Unless set, this is derived from MainTable with RemoveEnd and the suffix Tags;
            /// Activities and EscrowAccount set it explicitly.
            /// </summary>
            public string TagsTable { get { return _tagsTable ?? StringTools.RemoveEnd(MainTable, "s") + "Tags"; } set { _tagsTable = value; } }
            /// <summary>
            /// Unless set, this is TagsAvailableFor plus MainTable, e.g. TagsAvailableForCases for
            /// the Cases preset.
            /// </summary>
            public string TagsAvailableFor { get { return _tagsAvailableFor ?? "TagsAvailableFor" + MainTable; } set { _tagsAvailableFor = value; } }

            /// <summary>
            /// Relations reads the tags of Clients rows but uses its own availability column
            /// instead of TagsAvailableForClients.
            /// </summary>
            public static TagType Relations => new TagType
            {
                MainTable = "Clients",
                TagsAvailableFor = "TagsAvailableForRelations"
            };

            public static TagType Cases => new TagType
            {
                MainTable = "Cases"
            };

            public static TagType Activities => new TagType
            {
                MainTable = "Activities",
                TagsTable = "ActivityTags"
            };

            public static TagType Disbursements => new TagType
            {
                MainTable = "Disbursements"
            };

            public static TagType Invoices => new TagType
            {
                MainTable = "Invoices"
            };

            public static TagType Reminders => new TagType
            {
                MainTable = "Reminders"
            };

            /// <summary>
            /// Agenda reads the tags of Deadlines rows, so its derived names are built from
            /// Deadlines.
            /// </summary>
            public static TagType Agenda => new TagType
            {
                MainTable = "Deadlines"
            };

            public static TagType EscrowAccount => new TagType
            {
                MainTable = "EscrowAccount",
                TagsTable = "EscrowAccountTags",
                TagsAvailableFor = "TagsForEscrowAccount",
                TagsTableEntityId = "EscrowAccountTagsPaymentGUID"
            };
        }
    }
}
