/*
 * Builds the cached agenda grid. One query reads undeleted deadlines, left-joined to their case
 * and lawyer, into a GridDataModel, and the shared ReadLabels helper then adds tags to those
 * lines. Compared with the day view, this query also returns the memo text, a HasMemo flag and the
 * case procedure number. GetModel runs the two steps in this order because labels are attached to
 * lines already in the model.
 */
using System.Diagnostics;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Ixmemex.DataModels.AgendaModels;

namespace Ixmemex.DataControllers.AgendaControllers
{
    public class AgendaGridController : ReadDataController
    {
        /// <summary>
        /// Names the tables this grid reads from, including the tag tables used by the label step.
        /// </summary>
        public AgendaGridController()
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
            // Server time is captured before any query runs; the filter's where text is stored
            // with the model and is null when there is no filter.
            var m = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = model
            };

            ReadAgenda(model, dataFilter);
            // ReadLabels gets the same model and filter as the agenda query, with TagFor set to
            // Agenda rather than the Cases value used by the case grid.
            var readLabels = new ReadLabels
            {
                Config = Config,
                Model = model,
                DataFilter = dataFilter,
                TagFor = ReadLabels.TagType.Agenda
            };
            readLabels.Read();
           
            return m;
        }

        private void ReadAgenda(GridDataModel model, IDataFilter dataFilter)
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
                // HasMemo is produced by the command under that alias, so the flag and the full
                // memo text both come back in each row.
                selectAgenda.AddHasDataAs("DeadlinesMemo", "HasMemo");
                selectAgenda.AddField("DeadlinesMemo");
                // Left joins keep deadlines without a case or a lawyer in the result.
                selectAgenda.AddLeftJoin("Cases", "DeadlinesCaseGUID", "CasesGUID", false);
                selectAgenda.AddField("CasesNumber");
                selectAgenda.AddField("CasesName");
                selectAgenda.AddField("CasesProcedureNumber");
                selectAgenda.AddLeftJoin("Lawyers", "DeadlinesEmployeeGUID", "LawyersGUID", false);
                selectAgenda.AddField("LawyersCode");
                selectAgenda.AddField("LawyersName");
                // Deleted deadlines are excluded first; the optional filter then adds its clauses
                // to the same command.
                selectAgenda.Where.AddWhere("DeadlinesIsDeleted", false);
                if (dataFilter != null) dataFilter.SetWhereClauses(selectAgenda);
                selectAgenda.Execute();
                while (selectAgenda.Read())
                {
                    AgendaGridLineDataModel m = ReadLineModel(selectAgenda);
                    // Lines are keyed by Id so the label step can find them again.
                    model.Add(m.Id, m);
                }
            }
            sw.Stop();
        }

        /// <summary>
        /// Maps one row. DeadlinesType is cast straight to AgendaType, so its integers must match
        /// that enumeration. HasMemo is read from the alias, not computed from Memo.
        /// </summary>
        private AgendaGridLineDataModel ReadLineModel(IDbSelectCommand selectAgenda)
        {
            return new AgendaGridLineDataModel
            {
                AgendaId = selectAgenda.GetGuid("DeadlinesGUID"),
                AgendaDate = selectAgenda.GetDateTime("DeadlinesDate"),
                AgendaType = (UriosCommon.DatabaseLayer.Enumerations.AgendaType)selectAgenda.GetInteger("DeadlinesType"),
                AgendaDescription = selectAgenda.GetString("DeadlinesDescription"),
                AgendaIsFinish = selectAgenda.GetBoolean("DeadlinesIsFinished"), 
                AgendaStartTime = selectAgenda.GetDateTime("DeadlinesStartTime"),
                AgendaExpectedDuration = selectAgenda.GetInteger("DeadlinesExpectedDuration"),
                CaseName= selectAgenda.GetString("CasesName"),
                CaseProcedureNumber= selectAgenda.GetString("CasesProcedureNumber"),
                CaseNumber = selectAgenda.GetString("CasesNumber"),
                EmployeeName = selectAgenda.GetString("LawyersName"),
                EmployeeCode = selectAgenda.GetString("LawyersCode"),
                HasMemo = selectAgenda.GetBoolean("HasMemo"),
                Memo = selectAgenda.GetString("DeadlinesMemo")
            };
        }
    }
}
