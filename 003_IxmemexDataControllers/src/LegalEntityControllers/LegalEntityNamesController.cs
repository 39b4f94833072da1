/*
 * Builds the list of legal entity names used as senders, based on how the office is structured.
 * GetModel first reads the OfficeStructure value from OfficeConfiguration. Depending on that value
 * it returns a single fixed entry, lists every lawyer, or lists every company, and it wraps the
 * list in a DataModelCache stamped with the server time. A filter is not accepted, so the list
 * always covers the whole table that was chosen.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using System;
using UriosCommon.DatabaseLayer.Enumerations;

namespace Ixmemex.DataControllers.LegalEntityControllers
{
    public class LegalEntityNamesController : ReadDataController
    {
        /// <summary>
        /// Records the three tables this list depends on in the inherited _relatedTables list.
        /// </summary>
        public LegalEntityNamesController()
        {
            _relatedTables.Add("Lawyers");
            _relatedTables.Add("OfficeConfiguration");
            _relatedTables.Add("Companies");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            // Any non-null filter is rejected, which is why WhereStatement below is always null.
            if (dataFilter != null)
                throw new NotSupportedException("LegalEntityNamesController.GetModel: Setting data filter is not supported.");

            var listModel = new Ixmemex.DataModels.ListDataModel();
            var modelCache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = null,
                DataModel = listModel,
            };

            UriosCommon.BusinessLayer.Configuration.CompanyStructure structurement = UriosCommon.BusinessLayer.Configuration.CompanyStructure.Undefined;

            using (var selectStructurement = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectStructurement.TableName = "OfficeConfiguration";
                selectStructurement.AddField("OfficeConfigurationValue");
                selectStructurement.Where.AddWhere("OfficeConfigurationKey", "OfficeStructure");
                selectStructurement.Execute();

                // The configuration value is read as an integer and cast to CompanyStructure. An
                // integer with no named member still casts, and ends in the
                // InvalidOperationException branch below.
                structurement = (UriosCommon.BusinessLayer.Configuration.CompanyStructure)selectStructurement.ReadScalarAsInteger();
            }

            if (structurement == UriosCommon.BusinessLayer.Configuration.CompanyStructure.Undefined)
            {
                // When no structure is configured, the list holds one entry with an empty Guid and
                // the fixed name, and its IsActive keeps its default value.
                listModel.Add(new Ixmemex.DataModels.LegalEntityModels.LegalEntityNameDataModel
                {
                    Id = Guid.Empty,
                    Name = "Kantoor",
                });
            }
            else
            {
                // Both branches alias their columns to the same Senders names, so a single read
                // loop serves both lawyers and companies.
                using (var selectSenders = GetDataCommandFactory().GetSelectDataCommand())
                {
                    if (structurement == UriosCommon.BusinessLayer.Configuration.CompanyStructure.LawFirm)
                    {
                        selectSenders.TableName = "Lawyers";
                        selectSenders.AddFieldAs("LawyersGUID", "SendersGUID");
                        selectSenders.AddFieldAs("LawyersName", "SendersName");
                        selectSenders.AddFieldAs("LawyersIsActive", "SendersIsActive");
                        selectSenders.AddFieldAs("LawyersIsDeleted", "SendersIsDeleted");
                    }
                    else if (structurement == UriosCommon.BusinessLayer.Configuration.CompanyStructure.Partnership)
                    {
                        selectSenders.TableName = "Companies";
                        selectSenders.AddFieldAs("CompaniesGUID", "SendersGUID");
                        selectSenders.AddFieldAs("CompaniesCompanyName", "SendersName");
                        // Companies are selected with the literal 1 as SendersIsActive, so only
                        // CompaniesIsDeleted can make a company inactive.
                        selectSenders.AddFieldAs("1", "SendersIsActive");
                        selectSenders.AddFieldAs("CompaniesIsDeleted", "SendersIsDeleted");
                    }
                    else
                    {
                        throw new InvalidOperationException("LegalEntityNamesController.GetModel: Unsupported company structure.");
                    }

                    // No where clause is set, so deleted lawyers or companies are listed too, with
                    // IsActive false.
                    selectSenders.Execute();
                    while (selectSenders.Read())
                    {
                        // IsActive is true only when the active flag is set and the deleted flag
                        // is clear: a row that is both active and deleted gives false.
                        listModel.Add(new Ixmemex.DataModels.LegalEntityModels.LegalEntityNameDataModel
                        {
                            Id = selectSenders.GetGuid("SendersGUID"),
                            Name = selectSenders.GetString("SendersName"),
                            IsActive = selectSenders.GetBoolean("SendersIsActive") && !selectSenders.GetBoolean("SendersIsDeleted"),
                        });
                    }
                }
            }

            return modelCache;
        }
    }
}
