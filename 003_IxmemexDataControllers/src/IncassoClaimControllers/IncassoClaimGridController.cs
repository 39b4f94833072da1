/*
 * Builds the incasso claim grid. GetModel creates a DataModelCache holding the server time, the
 * filter's where text and an empty GridDataModel. ReadIncassoClaims then fills that model with one
 * line per non-deleted claim joined to its client. ReadLineModel maps each row to an
 * IncassoClaimDataModel with a ClientDto carrying the client's name parts, company name and
 * number. Unlike the other grid controllers here, no labels are read afterwards.
 */
using Norlania.DataAccess.AbstractClasses;
using Ixmemex.DataModels;
using Ixmemex.DataModels.CaseModels;
using Ixmemex.DataModels.IncassoClaimModels;
using UriosCommon.DatabaseLayer;
using UriosCommon.DatabaseLayer.DataGridReaders.Dto;
using UriosCommon.DatabaseLayer.Enumerations;
using Norlania.DataAccess.DataCommands;

namespace Ixmemex.DataControllers.IncassoClaimControllers
{
    public class IncassoClaimGridController : ReadDataController
    {
        public IncassoClaimGridController() : base()
        {
            // Registers table names in the inherited _relatedTables list; only IncassoClaims and
            // Clients are read by the query below.
            _relatedTables.Add("IncassoClaims");
            _relatedTables.Add("CaseForClient");
            _relatedTables.Add("Clients");
            _relatedTables.Add("Cases");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            GridDataModel model = new GridDataModel();
            // Built before reading, so the server time precedes the query; the model is filled in
            // place after being put in the cache.
            DataModelCache cache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter != null ? dataFilter.GetWhereString() : null,
                DataModel = model
            };
            
            // The cache already references this model, so the rows added here are what the
            // returned cache carries.
            ReadIncassoClaims(model, dataFilter);
            return cache;
        }

        private void ReadIncassoClaims(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectClaim = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectClaim.TableName = "IncassoClaims";
                selectClaim.AddField("IncassoClaimsGUID");
                selectClaim.AddField("IncassoClaimsDate");
                selectClaim.AddField("IncassoClaimsInvoiceNumber");
                selectClaim.AddField("IncassoClaimsDescription");
                selectClaim.AddField("IncassoClaimsAmount");
                selectClaim.AddField("IncassoClaimsIsPaid");

                // Inner join on the claim's client GUID; claims without a matching client row are
                // dropped from the grid.
                selectClaim.AddInnerJoin("Clients", "ClientsGUID", "IncassoClaimsClientGUID", false);
                selectClaim.AddField("ClientsCallName");
                selectClaim.AddField("ClientsFirstName");
                selectClaim.AddField("ClientsLastname");
                selectClaim.AddField("ClientsLastnamePrefix");
                selectClaim.AddField("ClientsInitials");
                selectClaim.AddField("ClientsCompanyName");
                selectClaim.AddField("ClientsCompanyNamePrefix");
                selectClaim.AddField("ClientsNumber");

                // Soft-delete condition first; a non-null filter then adds its own clauses to the
                // same command.
                selectClaim.Where.AddWhere("IncassoClaimsIsDeleted", false);

                if (dataFilter != null)
                {
                    dataFilter.SetWhereClauses(selectClaim);
                }

                selectClaim.Execute();

                while (selectClaim.Read())
                {
                    IncassoClaimDataModel lineModel = ReadLineModel(selectClaim);
                    // Lines are keyed by the line model's Id property.
                    model.Add(lineModel.Id, lineModel);
                }
            }
        }

        private IncassoClaimDataModel ReadLineModel(IDbSelectCommand selectClaim)
        {
            // The claim date keeps its time part, and IsPaid is read with GetTrivalent rather than
            // as a plain boolean; ClientsLastname fills SurName and ClientsCompanyNamePrefix fills
            // CompanyPrefix.
            return new IncassoClaimDataModel
            {
                IncassoClaimId = selectClaim.GetGuid("IncassoClaimsGUID"),
                IncassoClaimDate = selectClaim.GetDateTime("IncassoClaimsDate"),
                IncassoClaimInvoiceNumber = selectClaim.GetString("IncassoClaimsInvoiceNumber"),
                IncassoClaimDescription = selectClaim.GetString("IncassoClaimsDescription"),

                IncassoClaimAmount = selectClaim.GetDecimal("IncassoClaimsAmount"),
                IncassoClaimIsPaid = selectClaim.GetTrivalent("IncassoClaimsIsPaid"),

                Client = new ClientDto()
                {
                    FirstName = selectClaim.GetString("ClientsFirstName"),
                    CallName = selectClaim.GetString("ClientsCallName"),
                    SurName = selectClaim.GetString("ClientsLastname"),
                    SurnamePrefix = selectClaim.GetString("ClientsLastnamePrefix"),
                    CompanyName = selectClaim.GetString("ClientsCompanyName"),
                    CompanyPrefix = selectClaim.GetString("ClientsCompanyNamePrefix"),
                    Initials = selectClaim.GetString("ClientsInitials"),
                    Number = selectClaim.GetString("ClientsNumber")
                },
            };
        }
    }
}
