/*
 * Builds the cached day-agenda grid. One query reads undeleted deadlines, with their case and
 * lawyer names, into a GridDataModel. A second query then attaches tag labels to the lines that
 * were read. GetModel keeps this order, because the label pass only adds to lines already in the
 * model and does nothing when the model is empty. The caller's filter narrows only the deadline
 * query; the label query is limited by the ids of the lines the first query produced.
 */
using System;
using System.Diagnostics;
using System.Linq;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Ixmemex.DataModels.AgendaModels;

namespace Ixmemex.DataControllers.AgendaControllers
{
    public class AgendaDayControlController : ReadDataController
    {
        /// <summary>
        /// Names the five tables the two queries read from, including DeadlineTags and Tags, which
        /// only the label pass uses.
        /// </summary>
        public AgendaDayControlController()
        {
            _relatedTables.Add("Deadlines");
            _relatedTables.Add("Cases");
            _relatedTables.Add("Lawyers");
            _relatedTables.Add("DeadlineTags");
            _relatedTables.Add("Tags");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            var model = new GridDataModel();
            // The server time is fetched before either query runs, so the recorded time is not
            // later than the data read after it. A null filter leaves WhereStatement null.
            var m = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = model
            };

            // Lines must exist before labels are read, because ReadDayAgendaLabels builds its id
            // list from them and only attaches labels to lines it finds.
            ReadDayAgenda(model, dataFilter);
            ReadDayAgendaLabels(model);

            return m;
        }

        /// <summary>
        /// Public, so it can be called on its own for any filled model. It reads the tags of all
        /// lines with one IN query and appends each row to the matching line's Labels list.
        /// </summary>
        public void ReadDayAgendaLabels(GridDataModel model)
        {
            // With no lines the IN list would be empty, so no query is sent at all.
            if (model.Count == 0) return;
            Stopwatch sw = Stopwatch.StartNew();
            // Each AgendaId is wrapped in single quotes, so after the join below two lines give an
            // IN list of the form 'id1','id2'.
            var ids = model.GetAllLines<AgendaDayControlDataModel>().Select(m => string.Format("'{0}'", m.AgendaId)).ToList();
            using (IDbSelectCommand selectLabels = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectLabels.TableName = "Tags";
                selectLabels.AddInnerJoin("DeadlineTags", "DeadlineTagsTagGUID", "TagsGUID", false);
                selectLabels.AddField("DeadlineTagsDeadlineGUID");
                selectLabels.AddField("TagsGUID");
                selectLabels.AddField("TagsCode");
                selectLabels.AddField("TagsColor");
                selectLabels.Where.AddWhere("DeadlineTagsIsDeleted", false);
                selectLabels.Where.AddWhere("TagsIsDeleted", false);
                selectLabels.Where.AddWhereIn("DeadlineTagsDeadlineGUID", string.Join(",", ids));
                // Distinct collapses repeated rows for the same deadline and tag pair, so one tag
                // is not added twice to the same line.
                selectLabels.Distinct = true;
                selectLabels.Execute();
                while (selectLabels.Read())
                {
                    Guid id = selectLabels.GetGuid("DeadlineTagsDeadlineGUID");
                    AgendaDayControlDataModel m;
                    // Rows whose deadline GUID is not a key of the model are skipped.
                    if (model.TryGetValue(id, out m))
                    {
                        ReadLabelModel(m, selectLabels);
                    }
                }
            }
            sw.Stop();
        }

        private void ReadDayAgenda(GridDataModel model, IDataFilter dataFilter)
        {
            Stopwatch sw = Stopwatch.StartNew();
            using (IDbSelectCommand selectAgenda = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectAgenda.TableName = "Deadlines";
                selectAgenda.AddField("DeadlinesGUID");
                selectAgenda.AddField("DeadlinesDate");
                selectAgenda.AddField("DeadlinesType");
                selectAgenda.AddField("DeadlinesEmployeeGUID");
                selectAgenda.AddField("DeadlinesCaseGUID");
                selectAgenda.AddField("DeadlinesDescription");
                selectAgenda.AddField("DeadlinesIsFinished");
                selectAgenda.AddField("DeadlinesStartTime");
                selectAgenda.AddField("DeadlinesExpectedDuration");
                // Left joins keep deadlines that have no case or no lawyer; their case and lawyer
                // fields are read from the empty joined columns.
                selectAgenda.AddLeftJoin("Cases", "DeadlinesCaseGUID", "CasesGUID", false);
                selectAgenda.AddField("CasesNumber");
                selectAgenda.AddField("CasesName");
                selectAgenda.AddLeftJoin("Lawyers", "DeadlinesEmployeeGUID", "LawyersGUID", false);
                selectAgenda.AddField("LawyersCode");
                selectAgenda.AddField("LawyersName");
                // Only deleted deadlines are excluded here; the optional filter then adds its own
                // clauses to the same command.
                selectAgenda.Where.AddWhere("DeadlinesIsDeleted", false);
                if (dataFilter != null) dataFilter.SetWhereClauses(selectAgenda);
                selectAgenda.Execute();
                while (selectAgenda.Read())
                {
                    AgendaDayControlDataModel m = ReadLineModel(selectAgenda);
                    // Lines are keyed by their Id, the key the label pass uses to find a line
                    // again.
                    model.Add(m.Id, m);
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Maps one deadline row. DeadlinesType is cast straight to AgendaType, so the stored
        /// integers must match that enumeration's values.
        /// </summary>
        private AgendaDayControlDataModel ReadLineModel(IDbSelectCommand selectAgenda)
        {
            return new AgendaDayControlDataModel
            {
                AgendaId = selectAgenda.GetGuid("DeadlinesGUID"),
                Date = selectAgenda.GetDateTime("DeadlinesDate"),
                Type = (UriosCommon.DatabaseLayer.Enumerations.AgendaType)selectAgenda.GetInteger("DeadlinesType"),
                Description = selectAgenda.GetString("DeadlinesDescription"),
                AgendaIsFinished = selectAgenda.GetBoolean("DeadlinesIsFinished"),
                StartTime = selectAgenda.GetDateTime("DeadlinesStartTime"),
                ExpectedDuration = selectAgenda.GetInteger("DeadlinesExpectedDuration"),
                CaseName = selectAgenda.GetString("CasesName"),
                CaseNumber = selectAgenda.GetString("CasesNumber"),
                EmployeeName = selectAgenda.GetString("LawyersName"),
                EmployeeCode = selectAgenda.GetString("LawyersCode")
            };
        }

        /// <summary>
        /// Appends one label per result row; it runs once for each row in the label read loop, so a
        /// deadline with three tags gets three labels.
        /// </summary>
        private void ReadLabelModel(AgendaDayControlDataModel model, IDbSelectCommand selectLabel)
        {
            model.Labels.Add(new AgendaDayControlDataModel.LabelDataModel
            {
                Code = selectLabel.GetString("TagsCode"),
                Id = selectLabel.GetGuid("TagsGUID"),
                Color = selectLabel.GetInteger("TagsColor")
            });
        }
    }
}
