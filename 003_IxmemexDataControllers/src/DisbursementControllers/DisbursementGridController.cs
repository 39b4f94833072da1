/*
 * Builds the disbursement grid. GetModel stamps a DataModelCache with the server time and the
 * filter's where text. It then selects non-deleted disbursements joined to their case, turns each
 * row into a line model through ReadLineModel and adds it to the model keyed by disbursement id.
 * Finally it hands the same model and filter to ReadLabels for disbursement tags before returning
 * the cache. The cache's DataModel points at the model object, so lines added after the cache is
 * created still belong to it.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Ixmemex.DataModels.DisbursementModels;
using UriosCommon.DatabaseLayer.Enumerations;
using System.Diagnostics;

namespace Ixmemex.DataControllers.DisbursementControllers
{
    public class DisbursementGridController : ReadDataController
    {
        public DisbursementGridController() : base()
        {
            // Registers table names in the inherited _relatedTables list; Disbursements and Cases
            // are the two the query below reads.
            _relatedTables.Add("Disbursements");
            _relatedTables.Add("Cases");
            _relatedTables.Add("DisbursementForClient");
            _relatedTables.Add("DisbursementTags");
            _relatedTables.Add("Tags");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            GridDataModel model = new GridDataModel();
            // The server time is read before the select runs, so it cannot be later than the rows
            // that end up in the model; a null filter leaves WhereStatement null.
            DataModelCache cache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime()
                , WhereStatement = dataFilter != null ? dataFilter.GetWhereString() : null
                , DataModel = model
            };
            Stopwatch sw = Stopwatch.StartNew();
            using (IDbSelectCommand selectDisbursements = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectDisbursements.TableName = "Disbursements";
                // Inner join, so a disbursement whose case GUID matches no Cases row is left out
                // of the grid.
                selectDisbursements.AddInnerJoin("Cases", "CasesGUID", "DisbursementsCaseGUID", true);
                selectDisbursements.AddField("DisbursementsGUID");
                selectDisbursements.AddField("DisbursementsDate");
                selectDisbursements.AddField("CasesGUID");
                selectDisbursements.AddField("CasesNumber");
                selectDisbursements.AddField("CasesName");
                selectDisbursements.AddField("CasesType");
                selectDisbursements.AddField("DisbursementsDescription");
                selectDisbursements.AddField("DisbursementsAmount");
                selectDisbursements.AddField("DisbursementsVatPercentage");
                selectDisbursements.AddField("DisbursementsIsCanceled");
                selectDisbursements.AddField("DisbursementsIsBilled");
                // Soft-deleted rows are excluded first; the filter's clauses are then added to the
                // same command alongside this condition.
                selectDisbursements.Where.AddWhere("DisbursementsIsDeleted", false);

                if (dataFilter != null)
                {
                    dataFilter.SetWhereClauses(selectDisbursements);
                }

                selectDisbursements.Execute();

                while (selectDisbursements.Read())
                {
                    DisbursementGridLineDataModel lineModel = ReadLineModel(selectDisbursements);
                    // Each line is keyed by its disbursement GUID.
                    model.Add(lineModel.DisbursementId, lineModel);
                }
                sw.Stop();
            }
            // Runs after the select's using block has closed, so the disbursement command is
            // already disposed when labels are read for the same model and filter.
            new ReadLabels()
            {
	            Config = Config,
				Model = model,
				DataFilter = dataFilter,
	            TagFor = ReadLabels.TagType.Disbursements
            }.Read();

            return cache;
        }

        private DisbursementGridLineDataModel ReadLineModel(IDbSelectCommand selectDisbursements)
        {
            // Dates are cut to the day with .Date, so a row stamped 14:30 on a day shows as
            // midnight of that day; the stored integer CasesType is cast straight to the CaseType
            // enum.
            return new DisbursementGridLineDataModel
            {
                DisbursementId = selectDisbursements.GetGuid("DisbursementsGUID"),
                DisbursementDate = selectDisbursements.GetDateTime("DisbursementsDate").Date,
                CaseId = selectDisbursements.GetGuid("CasesGUID"),
                CaseNumber = selectDisbursements.GetString("CasesNumber"),
                CaseName = selectDisbursements.GetString("CasesName"),
                CaseType = (CaseType)selectDisbursements.GetInteger("CasesType"),
                DisbursementDescription = selectDisbursements.GetString("DisbursementsDescription"),
                DisbursementAmountExclVat = selectDisbursements.GetDecimal("DisbursementsAmount"),
                DisbursementVatPercentage = selectDisbursements.GetDecimal("DisbursementsVatPercentage"),
                DisbursementIsCancelled = selectDisbursements.GetBoolean("DisbursementsIsCanceled"),
                DisbursementIsBilled = selectDisbursements.GetDecimal("DisbursementsIsBilled")
            };
        }
    }
}
