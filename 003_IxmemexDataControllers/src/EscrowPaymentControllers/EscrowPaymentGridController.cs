/*
 * Builds the escrow payment grid. GetModel records the server time and the filter's where text in
 * a DataModelCache. It then selects non-deleted EscrowAccount rows inner-joined to Cases and adds
 * one line model per row. Finally it runs ReadLabels with the escrow account tag type on the same
 * model and filter. Only the case number and name are taken from the joined case.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Ixmemex.DataModels.EscrowPaymentModels;
using System.Diagnostics;

namespace Ixmemex.DataControllers.EscrowPaymentControllers
{
    public class EscrowPaymentGridController : ReadDataController
    {
        public EscrowPaymentGridController() : base()
        {
            _relatedTables.Add("EscrowAccount");
            _relatedTables.Add("Cases");
            _relatedTables.Add("EscrowAccountTags");
            _relatedTables.Add("Tags");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            GridDataModel model = new GridDataModel();
            // The cache is created before the query, so LastModifiedServerTime is the time before
            // any rows are read; a null filter leaves WhereStatement null.
            DataModelCache cache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime()
                , WhereStatement = dataFilter != null ? dataFilter.GetWhereString() : null
				, DataModel = model
			};
			Stopwatch sw = Stopwatch.StartNew();
			using (IDbSelectCommand selectDisbursements = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectDisbursements.TableName = "EscrowAccount";
                // Inner join: escrow rows whose case GUID matches no Cases row are not returned.
                selectDisbursements.AddInnerJoin("Cases", "CasesGUID", "EscrowAccountCaseGUID", true);
                selectDisbursements.AddField("EscrowAccountGUID");
                selectDisbursements.AddField("EscrowAccountDate");
                selectDisbursements.AddField("CasesNumber");
                selectDisbursements.AddField("CasesName");
                selectDisbursements.AddField("CasesType");
                selectDisbursements.AddField("EscrowAccountDescription");
                selectDisbursements.AddField("EscrowAccountAmount");
                // Fixed soft-delete condition; the optional filter then adds its clauses to the
                // same command.
                selectDisbursements.Where.AddWhere("EscrowAccountIsDeleted", false);

                if (dataFilter != null)
                {
					dataFilter.SetWhereClauses( selectDisbursements );
                }

                selectDisbursements.Execute();

                while (selectDisbursements.Read())
                {
	                EscrowPaymentGridLineDataModel lineModel = ReadLineModel( selectDisbursements );
	                // Lines are keyed by the line model's Id property.
	                model.Add(lineModel.Id, lineModel );
                }

				sw.Stop();
			}
			// Labels are read after the select command is disposed, on the model already filled
			// with every returned row.
			new ReadLabels()
			{
				Config = Config,
				Model = model,
				DataFilter = dataFilter,
				TagFor = ReadLabels.TagType.EscrowAccount

			}.Read();

            return cache;
        }

        private EscrowPaymentGridLineDataModel ReadLineModel(IDbSelectCommand selectDisbursements)
        {
            // PaymentDate keeps only the date part of EscrowAccountDate; the amount is read as a
            // decimal.
            return new EscrowPaymentGridLineDataModel
            {
                EscrowPaymentId = selectDisbursements.GetGuid("EscrowAccountGUID"),
				PaymentDate = selectDisbursements.GetDateTime( "EscrowAccountDate" ).Date,
                CaseNumber = selectDisbursements.GetString("CasesNumber"),
                CaseName = selectDisbursements.GetString("CasesName"),
                PaymentDescription = selectDisbursements.GetString("EscrowAccountDescription"),
                Amount = selectDisbursements.GetDecimal("EscrowAccountAmount"),
            };
        }
    }
}
