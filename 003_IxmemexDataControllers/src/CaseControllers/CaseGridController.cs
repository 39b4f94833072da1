/*
 * Builds the cached case grid. ReadCases first loads one line per undeleted case with its
 * category, default lawyer, fee policy and company. Six readers then run in parallel. Each sends
 * its own query under the same filter and attaches escrow totals, tag labels, parties, extra
 * fields, legal aid records or the next open agenda item to lines already in the model. A row that
 * points to a case not in the model is dropped, so a secondary query may return more rows than the
 * grid shows with no effect. GetModel returns only after every parallel reader has finished.
 */
using System;
using System.Threading.Tasks;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Ixmemex.DataModels.CaseModels;
using Ixmemex.DataModels.SharedModels;

namespace Ixmemex.DataControllers.CaseControllers
{
    public class CaseGridController : ReadDataController
    {
        /// <summary>
        /// Names the tables whose data feeds this grid, including the tag tables used through the
        /// ReadLabels helper.
        /// </summary>
        public CaseGridController()
        {
            _relatedTables.Add("Cases");
            _relatedTables.Add("CaseForClient");
            _relatedTables.Add("Clients");
            _relatedTables.Add("Lawyers");
            _relatedTables.Add("Categaries");
            _relatedTables.Add("FeePolicies");
            _relatedTables.Add("Companies");
            _relatedTables.Add("EscrowAccount");
            _relatedTables.Add("ExtraFields");
            _relatedTables.Add("ExtraFieldValues");
            _relatedTables.Add("CaseTags");
            _relatedTables.Add("Tags");
            _relatedTables.Add("Deadlines");
            _relatedTables.Add("LegalAid");            
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            var model = new GridDataModel();
            // The server time is fetched before any query runs; a null filter leaves
            // WhereStatement null.
            var m = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = model
            };

            // ReadCases must finish before the parallel block. Every reader finds lines by case id
            // and adds nothing for ids that are absent.
            ReadCases(model, dataFilter);
            // Parallel.Invoke blocks until all six actions end and rethrows their failures as an
            // AggregateException. None of the five readers in this class adds or removes lines,
            // and each writes a different member of the lines: EscrowTotal, Parties, ExtraFields,
            // LegalAid, or the next-item fields.
            Parallel.Invoke(
                () => { ReadEscrowTotals(model, dataFilter); },
                () => { ReadLabels(model, dataFilter); },
                () => { ReadParties(model, dataFilter); },
                () => { ReadExtraFields(model, dataFilter); },
                () => { ReadLegalAid(model, dataFilter); },
                () => { ReadNextAgendaItem(model, dataFilter); }
            );

            return m;
        }

       

        private void ReadCases(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectCases = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectCases.TableName = "Cases";
                selectCases.AddField("CasesGUID");
                selectCases.AddField("CasesNumber");
                selectCases.AddField("CasesPhase");
                selectCases.AddField("CasesArchiveNumber");
                selectCases.AddField("CasesProsecutionNumber");
                selectCases.AddField("CasesProcedureNumber");
                selectCases.AddField("CasesMemo");
                selectCases.AddField("CasesName");
                selectCases.AddField("CasesFixedfee");
                selectCases.AddField("CasesType");
                selectCases.AddField("CasesIsProDeo");
                selectCases.AddField("CasesCompanyGUID");
                selectCases.AddField("CategariesGUID");
                selectCases.AddField("CategariesName");
                selectCases.AddField("LawyersCode");
                selectCases.AddField("LawyersName");
                selectCases.AddField("FeePoliciesGUID");
                selectCases.AddField("FeePoliciesType");
                selectCases.AddField("FeePoliciesName");
                selectCases.AddField("FeePoliciesDefaultAmount");
                selectCases.AddField("FeePoliciesOfficeCosts");
                selectCases.AddField("CompaniesCompanyCode");
                selectCases.AddField("CompaniesCompanyName");
                // All four joins are left joins, so a case with no default lawyer, category, fee
                // policy or company is still read, with those fields taken from empty columns.
                selectCases.AddLeftJoin("Lawyers", "CasesDefaultLawyerGUID", "LawyersGUID", true);
                selectCases.AddLeftJoin("Categaries", "CasesCategaryGUID", "CategariesGUID", false);
                selectCases.AddLeftJoin("FeePolicies", "CasesFeePolicyGUID", "FeePoliciesGUID", true);
                selectCases.AddLeftJoin("Companies", "CasesCompanyGUID", "CompaniesGUID", true);
                // Deleted cases are excluded before the filter adds its clauses; the same filter
                // is later applied to each secondary query so their rows match the same cases.
                selectCases.Where.AddWhere("CasesIsDeleted", false);
                if (dataFilter != null) dataFilter.SetWhereClauses(selectCases);
                
                selectCases.Execute();
                while (selectCases.Read())
                {
                    CaseGridLineDataModel m = ReadLineModel(selectCases);
                    // Lines are keyed by Id, and each secondary reader looks its rows up by a case
                    // GUID against these keys.
                    model.Add(m.Id, m);
                }
            }
        }

        /// <summary>
        /// Maps one case row. CasesFixedfee fills CaseSpecificAmount, CategariesName fills
        /// CaseCategoryCode, CasesIsProDeo is read as a trivalent value, and the fee policy type
        /// goes through GetByDbValue rather than a cast. HasMemo is true only when the memo has
        /// non-whitespace text, so a memo of spaces counts as none.
        /// </summary>
        private CaseGridLineDataModel ReadLineModel(IDbSelectCommand selectCases)
        {
            return new CaseGridLineDataModel
            {
                CaseId = selectCases.GetGuid("CasesGUID"),
                CaseNumber = selectCases.GetString("CasesNumber"),
                CasePhase = selectCases.GetInteger("CasesPhase"),
                ArchiveNumber = selectCases.GetString("CasesArchiveNumber"),
                ProsecutionNumber = selectCases.GetString("CasesProsecutionNumber"),
                ProcedureNumber = selectCases.GetString("CasesProcedureNumber"),
                CaseName = selectCases.GetString("CasesName"),
                CaseSpecificAmount = selectCases.GetDecimal("CasesFixedfee"),
                CaseType = (UriosCommon.DatabaseLayer.Enumerations.CaseType)selectCases.GetInteger("CasesType"),
                IsProDeo = selectCases.GetTrivalent("CasesIsProDeo"),

                CategoryId = selectCases.GetGuid("CategariesGUID"),
                CaseCategoryCode = selectCases.GetString("CategariesName"),

                CompanyFullName = selectCases.GetString("CompaniesCompanyName"),
                CompanyCode = selectCases.GetString("CompaniesCompanyCode"),

                EmployeeFullName = selectCases.GetString("LawyersName"),
                EmployeeCode = selectCases.GetString("LawyersCode"),

                FeePolicyId = selectCases.GetGuid("FeePoliciesGUID"),
                FeePolicyType = UriosCommon.DatabaseLayer.Enumerations.FeePolicyType.GetByDbValue(selectCases.GetInteger("FeePoliciesType")),
                FeePolicyName = selectCases.GetString("FeePoliciesName"),
                FeePolicyDefaultAmount = selectCases.GetDecimal("FeePoliciesDefaultAmount"),
                FeePolicyOfficeExpenses = selectCases.GetBoolean("FeePoliciesOfficeCosts"),
                Memo = selectCases.GetString("CasesMemo"),
                HasMemo = !String.IsNullOrWhiteSpace(selectCases.GetString("CasesMemo"))
            };
        }

        /// <summary>
        /// Sums undeleted escrow amounts per case into EscrowTotal. A case with entries of 100 and
        /// -25 gets 75; a case with no escrow rows gets no result row and keeps its default
        /// EscrowTotal.
        /// </summary>
        private void ReadEscrowTotals(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectEscrow = GetDataCommandFactory().GetSelectDataCommand())
            {
                // Cases and EscrowAccount are listed as two tables and tied by the
                // EscrowAccountCaseGUID=CasesGUID clause. This lets the filter's clauses act on
                // case columns and lets deleted cases be excluded.
                selectEscrow.TableName = "Cases, EscrowAccount";
                selectEscrow.AddField("EscrowAccountCaseGUID");
                selectEscrow.AddSum("EscrowAccountAmount");
                if (dataFilter != null) dataFilter.SetWhereClauses(selectEscrow);
                selectEscrow.Where.AddWhere("EscrowAccountIsDeleted", false);
                selectEscrow.Where.AddWhere("EscrowAccountCaseGUID=CasesGUID");
                selectEscrow.Where.AddWhere("CasesIsDeleted", false);

                // Grouping by case id gives one summed row per case.
                selectEscrow.AddGroupByField("EscrowAccountCaseGUID");

                selectEscrow.Execute();
                while (selectEscrow.Read())
                {
                    Guid id = selectEscrow.GetGuid("EscrowAccountCaseGUID");
                    ILineDataModel m;
                    if (model.TryGetValue(id, out m))
                    {
                        // The total is read back under the name of the summed column, not the
                        // plain amount column.
                        var total = selectEscrow.GetDecimal("SumOfEscrowAccountAmount");
                        ((CaseGridLineDataModel)m).EscrowTotal = total;
                    }
                }
            }
        }

        /// <summary>
        /// Delegates to the shared ReadLabels helper with TagFor set to Cases. The enum is written
        /// fully qualified because inside this class the simple name ReadLabels also names this
        /// method.
        /// </summary>
        private void ReadLabels(GridDataModel model, IDataFilter dataFilter)
        {
            new ReadLabels
            {
                Config = Config,
                Model = model,
                DataFilter = dataFilter,
                TagFor = Ixmemex.DataControllers.ReadLabels.TagType.Cases
            }.Read();
        }

        /// <summary>
        /// Adds one Party per undeleted CaseForClient row. Cases and Clients are inner joins, so a
        /// link to a missing case or client yields no party. ContactPersons and Roles are left
        /// joins, so a party with no contact person or no matching role row is still read.
        /// </summary>
        private void ReadParties(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectParties = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectParties.TableName = "CaseForClient";
                selectParties.AddField("CaseForClientCaseGUID");
                selectParties.AddField("ClientsType");
                selectParties.AddField("ClientsFirstName");
                selectParties.AddField("ClientsCallName");
                selectParties.AddField("ClientsLastname");
                selectParties.AddField("ClientsLastnamePrefix");
                selectParties.AddField("ClientsInitials");
                selectParties.AddField("ClientsCompanyName");
                selectParties.AddField("ClientsCompanyNamePrefix");
                selectParties.AddField("ContactPersonsGUID");
                selectParties.AddField("ContactPersonsBusinessUnit");
                selectParties.AddField("ContactPersonsFirstName");
                selectParties.AddField("ContactPersonsCallName");
                selectParties.AddField("ContactPersonsLastname");
                selectParties.AddField("ContactPersonsLastnamePrefix");
                selectParties.AddField("ContactPersonsInitials");
                selectParties.AddField("CaseForClientRole");
                selectParties.AddField("CaseForClientYourReference");
                selectParties.AddField("RolesName");
                selectParties.AddInnerJoin("Cases", "CaseForClientCaseGUID", "CasesGUID", false);
                selectParties.AddInnerJoin("Clients", "CaseForClientClientGUID", "ClientsGUID", false);
                selectParties.AddLeftJoin("ContactPersons", "CaseForClientContactPersonGUID", "ContactPersonsGUID", false);
                selectParties.AddLeftJoin("Roles", "CaseForClientRole", "RolesNumber", false);
                selectParties.Where.AddWhere("CaseForClientIsDeleted", false);
                // The filter is applied here as well, so links are read for the filtered cases;
                // rows for cases outside the model are skipped in the loop below.
                if (dataFilter != null) dataFilter.SetWhereClauses(selectParties);
                selectParties.Execute();
                while (selectParties.Read())
                {
                    Guid id = selectParties.GetGuid("CaseForClientCaseGUID");
                    ILineDataModel lineModel;
                    if (model.TryGetValue(id, out lineModel))
                    {
                        // A role number of 0 marks the party as a client. Any other number is kept
                        // with its role name. Company name, prefix and reference always come from
                        // the Clients and link rows.
                        var partyModel = new CaseGridLineDataModel.Party
                        {
                            ClientType = (UriosCommon.DatabaseLayer.Enumerations.ClientType)selectParties.GetInteger("ClientsType"),
                            CompanyName = selectParties.GetString("ClientsCompanyName"),
                            CompanyNamePrefix = selectParties.GetString("ClientsCompanyNamePrefix"),
                            IsClient = selectParties.GetInteger("CaseForClientRole") == 0,
                            RoleNumber = selectParties.GetInteger("CaseForClientRole"),
                            RoleName = selectParties.GetString("RolesName"),
                            Reference = selectParties.GetString("CaseForClientYourReference"),
                        };
                        // For a contact-person party, the business unit and the name fields come
                        // from the ContactPersons row. Any other client type takes its names from
                        // Clients and leaves BusinessUnit unset.
                        if (partyModel.ClientType == UriosCommon.DatabaseLayer.Enumerations.ClientType.CONTACTPERSON)
                        {
                            partyModel.BusinessUnit = selectParties.GetString("ContactPersonsBusinessUnit");
                            partyModel.FirstName = selectParties.GetString("ContactPersonsFirstName");
                            partyModel.CallName = selectParties.GetString("ContactPersonsCallName");
                            partyModel.Surname = selectParties.GetString("ContactPersonsLastname");
                            partyModel.SurnamePrefix = selectParties.GetString("ContactPersonsLastnamePrefix");
                            partyModel.Initials = selectParties.GetString("ContactPersonsInitials");
                        }
                        else
                        {
                            partyModel.FirstName = selectParties.GetString("ClientsFirstName");
                            partyModel.CallName = selectParties.GetString("ClientsCallName");
                            partyModel.Surname = selectParties.GetString("ClientsLastname");
                            partyModel.SurnamePrefix = selectParties.GetString("ClientsLastnamePrefix");
                            partyModel.Initials = selectParties.GetString("ClientsInitials");
                        }
                        ((CaseGridLineDataModel)lineModel).Parties.Add(partyModel);                        
                    }
                }
            }
        }

        /// <summary>
        /// Loads case extra-field values: only undeleted values of undeleted fields whose
        /// AvailableFor is Cases. Inner joins drop values whose field or case row is missing. Each
        /// remaining row adds one ExtraFieldDataModel to the line found by
        /// ExtraFieldValuesEntityGUID, so a case with four values gets four entries.
        /// </summary>
        private void ReadExtraFields(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectExtraFields = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectExtraFields.TableName = "ExtraFieldValues";
                selectExtraFields.AddInnerJoin("ExtraFields", "ExtraFieldValuesFieldGUID", "ExtraFieldsGUID", false);
                selectExtraFields.AddInnerJoin("Cases", "ExtraFieldValuesEntityGUID", "CasesGUID", false);
                selectExtraFields.AddField("ExtraFieldValuesEntityGUID");
                selectExtraFields.AddField("ExtraFieldsGUID");
                selectExtraFields.AddField("ExtraFieldValuesGUID");
                selectExtraFields.AddField("ExtraFieldValuesValue");
                selectExtraFields.AddField("ExtraFieldsType");
                selectExtraFields.AddField("ExtraFieldsName");
                selectExtraFields.Where.AddWhere("ExtraFieldValuesIsDeleted", false);
                selectExtraFields.Where.AddWhere("ExtraFieldsIsDeleted", false);
                selectExtraFields.Where.AddWhere("ExtraFieldsAvailableFor", "Cases");
                if (dataFilter != null) dataFilter.SetWhereClauses(selectExtraFields);
                selectExtraFields.Execute();
                while (selectExtraFields.Read())
                {
                    Guid id = selectExtraFields.GetGuid("ExtraFieldValuesEntityGUID");
                    ILineDataModel lineModel;
                    if (model.TryGetValue(id, out lineModel))
                    {
                        var extraModel = new ExtraFieldDataModel
                        {
                            FieldId = selectExtraFields.GetGuid("ExtraFieldsGUID"),
                            ValueId = selectExtraFields.GetGuid("ExtraFieldValuesGUID"),
                            FieldValue = selectExtraFields.GetString("ExtraFieldValuesValue"),
                            FieldName = selectExtraFields.GetString("ExtraFieldsName"),
                            FieldType = selectExtraFields.GetInteger("ExtraFieldsType")
                        };
                        ((CaseGridLineDataModel)lineModel).ExtraFields.Add(extraModel);
                    }
                }
            }
        }

        /// <summary>
        /// Adds every undeleted legal aid record of a case to that line's LegalAid list, so one
        /// case can carry several records. The decision integer is mapped through GetByDbValue, and
        /// both dates are read as DateTime values.
        /// </summary>
        private void ReadLegalAid(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectLegalAid = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectLegalAid.TableName = "LegalAid";
                selectLegalAid.AddInnerJoin("Cases", "CasesGUID", "LegalAidCaseGUID", false);
                selectLegalAid.AddField("LegalAidCaseGUID");
                selectLegalAid.AddField("LegalAidNumber");
                selectLegalAid.AddField("LegalAidApplicationDate");
                selectLegalAid.AddField("LegalAidDecisionsDate");
                selectLegalAid.AddField("LegalAidDecision");
                selectLegalAid.Where.AddWhere("LegalAidIsDeleted", false);
                if (dataFilter != null) dataFilter.SetWhereClauses(selectLegalAid);
                selectLegalAid.Execute();
                while (selectLegalAid.Read())
                {
                    Guid id = selectLegalAid.GetGuid("LegalAidCaseGUID");
                    ILineDataModel lineModel;
                    if (model.TryGetValue(id, out lineModel))
                    {
                        var legalAidModel = new CaseGridLineDataModel.LegalAidFields
                        {
                            Number = selectLegalAid.GetString("LegalAidNumber"),
                            ApplicationDate = selectLegalAid.GetDateTime("LegalAidApplicationDate"),
                            DecisionDate = selectLegalAid.GetDateTime("LegalAidDecisionsDate"),
                            Decision = UriosCommon.DatabaseLayer.Enumerations.LegalAidDecision.GetByDbValue(selectLegalAid.GetInteger("LegalAidDecision"))
                        };
                        ((CaseGridLineDataModel)lineModel).LegalAid.Add(legalAidModel);
                    }
                }
            }
        }

        /// <summary>
        /// Sets each case's next agenda item from undeleted, unfinished deadlines of undeleted
        /// cases. Cases and Deadlines are listed as two tables tied by the
        /// DeadlinesCaseGUID=CasesGUID clause, so the filter's case clauses apply.
        /// </summary>
        private void ReadNextAgendaItem(GridDataModel model, IDataFilter dataFilter)
        {
            using (IDbSelectCommand selectNextAgendaItem = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectNextAgendaItem.TableName = "Cases, Deadlines";
                selectNextAgendaItem.AddField("DeadlinesCaseGUID");
                selectNextAgendaItem.AddField("DeadlinesDate");
                selectNextAgendaItem.AddField("DeadlinesType");
                selectNextAgendaItem.AddField("DeadlinesStartTime");
                selectNextAgendaItem.AddField("DeadlinesDescription");
                if (dataFilter != null) dataFilter.SetWhereClauses(selectNextAgendaItem);
                selectNextAgendaItem.Where.AddWhere("DeadlinesIsDeleted", false);
                selectNextAgendaItem.Where.AddWhere("DeadlinesIsFinished", false);
                selectNextAgendaItem.Where.AddWhere("DeadlinesCaseGUID=CasesGUID");
                selectNextAgendaItem.Where.AddWhere("CasesIsDeleted", false);
                // Rows come sorted by date and then start time, so the first accepted row for a
                // case is its earliest qualifying item; later rows for that case find the date
                // already set and are ignored.
                selectNextAgendaItem.AddOrderByField("DeadlinesDate");
                selectNextAgendaItem.AddOrderByField("DeadlinesStartTime");
                selectNextAgendaItem.Execute();
                while (selectNextAgendaItem.Read())
                {
                    Guid id = selectNextAgendaItem.GetGuid("DeadlinesCaseGUID");
                    ILineDataModel lineModel;
                    if (model.TryGetValue(id, out lineModel))
                    {
                        var modelToUpdate = lineModel as CaseGridLineDataModel;
                        // Zero ticks is the default DateTime value, which here means no item has
                        // been chosen yet for this case.
                        if (modelToUpdate.DateAndTimeNextAgendaItem.Ticks <= 0)
                        {
                            var date = selectNextAgendaItem.GetDateTime("DeadlinesDate");
                            var time = selectNextAgendaItem.GetDateTime("DeadlinesStartTime");
                            var type = selectNextAgendaItem.GetInteger("DeadlinesType");
                            // Rows of type 2 or 3 are taken only when dated today or later; other
                            // types are taken even when their date has passed. A type 2 row dated
                            // yesterday is therefore skipped, and the case's next row in sort
                            // order is tested instead.
                            if ((type != 2 && type != 3) || date >= DateTime.Today)
                            {
                                // The date part comes from DeadlinesDate and the hour, minute and
                                // second from DeadlinesStartTime; milliseconds and any time stored
                                // in DeadlinesDate are dropped.
                                modelToUpdate.DateAndTimeNextAgendaItem = new DateTime(date.Year, date.Month, date.Day, time.Hour, time.Minute, time.Second);
                                modelToUpdate.DescriptionNextAgendaItem = selectNextAgendaItem.GetString("DeadlinesDescription");
                            }
                        }
                    }
                }
            }
        }
    }
}
