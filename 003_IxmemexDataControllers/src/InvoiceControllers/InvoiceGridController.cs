/*
 * Builds the invoice grid: GetModel creates one GridDataModel, fills it with a line per invoice
 * that is neither deleted nor a concept, then adds tags, responsible lawyers and pro-deo numbers
 * to those lines, and wraps the model in a DataModelCache stamped with the server time and the
 * filter's where string. ReadInvoices has to run first, because it is the only step that adds
 * lines. The later readers only look lines up by invoice GUID with TryGetValue and skip rows whose
 * invoice was not loaded. Each query gets the caller's filter through SetWhereClauses, so a null
 * filter leaves the query unfiltered. The line objects are shared between the steps: later ones
 * append to ResponsibleLawyers and rewrite ProDeoNumber in place.
 */
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Linq;
using Ixmemex.DataModels;
using UriosCommon.DatabaseLayer.DataGridReaders.Dto;

namespace Ixmemex.DataControllers.InvoiceControllers
{
    public class InvoiceGridController : ReadDataController
    {
        /// <summary>
        /// Fills the inherited _relatedTables list with the names of the tables this grid is tied
        /// to, including ones reached only through joins and the tag reader.
        /// </summary>
        public InvoiceGridController()
        {
            _relatedTables.Add("Invoices");
            _relatedTables.Add("Clients");
            _relatedTables.Add("Payments");
            _relatedTables.Add("Lawyers");
            _relatedTables.Add("Companies");
            _relatedTables.Add("InvoiceTags");
            _relatedTables.Add("Tags");
        }

        /// <summary>
        /// The server time is taken before any query runs. WhereStatement is null when no filter is
        /// passed.
        /// </summary>
        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            var model = new Ixmemex.DataModels.GridDataModel();
            var modelCache = new DataModelCache
            {
                LastModifiedServerTime = GetDataCommandFactory().GetServerTime(),
                WhereStatement = dataFilter?.GetWhereString(),
                DataModel = model,
            };
            
            // This call must stay first, since the three calls after it only update lines that
            // already exist in the model.
            ReadInvoices(model, dataFilter);

            ReadTags(model, dataFilter);

            ReadCaseOwners(model, dataFilter);
            
            ReadProDeoNumbers(model, dataFilter);

            return modelCache;
        }

        /// <summary>
        /// Loads invoices together with their client and company names. Both joins are left joins,
        /// so an invoice without a client or company still gets a line. The fixed conditions
        /// exclude deleted and concept invoices.
        /// </summary>
        private void ReadInvoices(GridDataModel model, IDataFilter dataFilter)
        {
            var watch = Stopwatch.StartNew();
            using (var selectInvoice = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectInvoice.TableName = "Invoices";
                selectInvoice.AddField("InvoicesGUID");
                selectInvoice.AddField("InvoicesMemo");
                // HasMemo is a computed column next to the memo text, and ReadLineModel reads it
                // back under that alias.
                selectInvoice.AddHasDataAs("InvoicesMemo", "HasMemo");
                selectInvoice.AddField("InvoicesDate");
                selectInvoice.AddField("InvoicesPayWithinDays");
                selectInvoice.AddField("InvoicesNumber");
                selectInvoice.AddField("InvoicesTotal");
                selectInvoice.AddField("InvoicesAmountPaid");
                selectInvoice.AddField("InvoicesConcerning");
                selectInvoice.AddField("InvoicesCaseNumbers");
                selectInvoice.AddField("InvoicesIsDebet");
                selectInvoice.AddField("InvoicesIsPaid");
                selectInvoice.AddField("InvoicesDoNotRemind");
                selectInvoice.AddField("InvoicesIsCredited");
                selectInvoice.AddField("InvoicesIsUncollectable");
                selectInvoice.AddField("InvoicesLastPaymentDate");
                selectInvoice.AddField("InvoicesLastReminderDate");
                selectInvoice.AddField("InvoicesLastReminderType");
                selectInvoice.AddField("InvoicesLastYukiErrorMessage");

                selectInvoice.AddField("ClientsFirstName");
                selectInvoice.AddField("ClientsCallName");
                selectInvoice.AddField("ClientsLastname");
                selectInvoice.AddField("ClientsLastnamePrefix");
                selectInvoice.AddField("ClientsInitials");
                selectInvoice.AddField("ClientsCompanyName");
                selectInvoice.AddField("ClientsCompanyNamePrefix");
                selectInvoice.AddField("ClientsNumber");

                selectInvoice.AddField("CompaniesCompanyCode");
                selectInvoice.AddField("CompaniesCompanyName");

                selectInvoice.Where.AddWhere("InvoicesIsDeleted", false);
                selectInvoice.Where.AddWhere("InvoicesIsConcept", false);

                selectInvoice.AddLeftJoin("Clients", "InvoicesClientGUID", "ClientsGUID", true);
                selectInvoice.AddLeftJoin("Companies", "InvoicesCompanyGUID", "CompaniesGUID", true);

                // The caller's conditions are added after the fixed ones. With a null filter only
                // the deleted and concept conditions apply.
                dataFilter?.SetWhereClauses(selectInvoice);
                selectInvoice.Execute();

                while (selectInvoice.Read())
                {
                    var invoiceModel = ReadLineModel(selectInvoice);
                    // Lines are keyed by invoiceModel.Id, and the later readers look them up by
                    // invoice GUID.
                    model.Add(invoiceModel.Id, invoiceModel);
                }
            }
            watch.Stop();
        }

        /// <summary>
        /// Maps the current row of the invoice query to a grid line, so every column name here must
        /// match a field or alias added in ReadInvoices. ResponsibleLawyers starts as an empty list
        /// that ReadCaseOwners appends to, and ProDeoNumber is not set here.
        /// </summary>
        private DataModels.InvoiceModels.InvoiceGridLineDataModel ReadLineModel(IDbSelectCommand selectInvoice)
        {
            return new Ixmemex.DataModels.InvoiceModels.InvoiceGridLineDataModel
            {
                InvoiceId = selectInvoice.GetGuid("InvoicesGUID"),
                Memo = selectInvoice.GetString("InvoicesMemo"),
                HasMemo = selectInvoice.GetBoolean("HasMemo"),
                InvoiceDate = selectInvoice.GetDateTime("InvoicesDate"),
                InvoicesPayWithinDays = selectInvoice.GetInteger("InvoicesPayWithinDays"),
                InvoiceNumber = selectInvoice.GetString("InvoicesNumber"),
                InvoiceTotal = selectInvoice.GetDecimal("InvoicesTotal"),
                InvoiceAmountPaid = selectInvoice.GetDecimal("InvoicesAmountPaid"),
                InvoiceConcerning = selectInvoice.GetString("InvoicesConcerning"),
                InvoiceCaseNumbers = selectInvoice.GetString("InvoicesCaseNumbers"),
                InvoiceIsDebet = selectInvoice.GetBoolean("InvoicesIsDebet"),
                InvoiceIsPaid = selectInvoice.GetTrivalent("InvoicesIsPaid"),
                InvoiceIsCredited = selectInvoice.GetBoolean("InvoicesIsCredited"),
                InvoiceIsUncollectable = selectInvoice.GetBoolean("InvoicesIsUncollectable"),
                InvoiceLastPaymentDate = selectInvoice.GetDateTime("InvoicesLastPaymentDate"),
                InvoiceLastReminderDate = selectInvoice.GetDateTime("InvoicesLastReminderDate"),
                InvoiceLastReminderType = selectInvoice.GetInteger("InvoicesLastReminderType"),
                InvoiceLastYukiErrorMessage = selectInvoice.GetString("InvoicesLastYukiErrorMessage"),
                InvoiceDoNotRemind = selectInvoice.GetBoolean("InvoicesDoNotRemind"),


                CompanyFullName = selectInvoice.GetString("CompaniesCompanyName"),
                CompanyCode = selectInvoice.GetString("CompaniesCompanyCode"),

                Client = new ClientDto
                {
                    FirstName = selectInvoice.GetString("ClientsFirstName"),
                    CallName = selectInvoice.GetString("ClientsCallName"),
                    SurName = selectInvoice.GetString("ClientsLastname"),
                    SurnamePrefix = selectInvoice.GetString("ClientsLastnamePrefix"),
                    CompanyName = selectInvoice.GetString("ClientsCompanyName"),
                    CompanyPrefix = selectInvoice.GetString("ClientsCompanyNamePrefix"),
                    Initials = selectInvoice.GetString("ClientsInitials"),
                    Number = selectInvoice.GetString("ClientsNumber")
                },
                ResponsibleLawyers = new System.Collections.Generic.List<string>(),
            };
        }

        /// <summary>
        /// Adds the names of responsible lawyers from InvoicesWithCaseOwner. Grouping on both
        /// invoice and lawyer name returns each pair once, so a lawyer linked to an invoice through
        /// several rows is listed once. The inner join to Invoices supplies the columns for the
        /// concept and deleted conditions.
        /// </summary>
        private void ReadCaseOwners(GridDataModel model, IDataFilter dataFilter)
        {
            using (var selectCaseOwners = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectCaseOwners.TableName = "InvoicesWithCaseOwner";

                selectCaseOwners.AddField("InvoiceGUID");
                selectCaseOwners.AddField("LawyersName");
                selectCaseOwners.AddInnerJoin("Invoices", "InvoicesGUID", "InvoiceGUID", false);

                selectCaseOwners.Where.AddWhere("InvoicesIsConcept", false);
                selectCaseOwners.Where.AddWhere("InvoicesIsDeleted", false);

                selectCaseOwners.AddGroupByField("InvoiceGUID");
                selectCaseOwners.AddGroupByField("LawyersName");

                dataFilter?.SetWhereClauses(selectCaseOwners);
                selectCaseOwners.Execute();

                while (selectCaseOwners.Read())
                {
                    var id = selectCaseOwners.GetGuid("InvoiceGUID");
                    // Rows for invoices that have no line in the model are skipped.
                    if(model.TryGetValue(id, out var line))
                    {
                        var name = selectCaseOwners.GetString("LawyersName");
                        ((DataModels.InvoiceModels.InvoiceGridLineDataModel)line).ResponsibleLawyers.Add(name);
                    }
                }
            }
        }

        /// <summary>
        /// Collects pro-deo numbers from the descriptions of fixed turnover rows of four turnover
        /// types. A row counts only if its invoice has a line and its description starts with one
        /// of the prefixes. The remaining text is then added to the line's ProDeoNumber, separated
        /// by commas.
        /// </summary>
        private void ReadProDeoNumbers(GridDataModel model, IDataFilter dataFilter)
        {
            var turnoverTypes = new List<UriosCommon.DatabaseLayer.Enumerations.TurnoverType>
            {
                UriosCommon.DatabaseLayer.Enumerations.TurnoverType.FixedEntry,
                UriosCommon.DatabaseLayer.Enumerations.TurnoverType.DeductClientOwnContibution,
                UriosCommon.DatabaseLayer.Enumerations.TurnoverType.ContributionCouncil,
                UriosCommon.DatabaseLayer.Enumerations.TurnoverType.DeductClientOwnContibutionFromAmountOwed,
            };
            // These prefixes are compared as plain text at the start of the description, in list
            // order, and the first match decides what is cut off.
            var prefixes = new List<string>
            {
                "Eigen bijdrage, toevoeging",
                "[%t.+owncontribution%]",
                "[%t.+contributioncouncil%]",
                "[%t.+deductclientowncontribution%]",
                "[%t.+basisbedrag%]",
            };

            using (var selectFixedTurnover = GetDataCommandFactory().GetSelectDataCommand())
            {
                selectFixedTurnover.TableName = "FixedTurnover";
                selectFixedTurnover.AddInnerJoin("Invoices", "InvoicesGUID", "FixedTurnoverInvoiceGUID", false);

                selectFixedTurnover.AddField("FixedTurnoverInvoiceGUID");
                selectFixedTurnover.AddField("FixedTurnoverDescription");

                // Limits rows to the four turnover types above, passed as their integer values.
                selectFixedTurnover.Where.AddWhere("FixedTurnoverType", turnoverTypes.Select(type => (int)type));

                // No deleted or concept condition is set on this query. Rows of such invoices drop
                // out at the model lookup below, because ReadInvoices never added them.
                dataFilter?.SetWhereClauses(selectFixedTurnover);
                selectFixedTurnover.Execute();

                while (selectFixedTurnover.Read())
                {
                    var id = selectFixedTurnover.GetGuid("FixedTurnoverInvoiceGUID");
                    var description = selectFixedTurnover.GetString("FixedTurnoverDescription");

                    if (model.TryGetValue(id, out var line) && StartsWithPrefix(description, prefixes, out string noPrefix))
                    {
                        var invoiceLine = line as DataModels.InvoiceModels.InvoiceGridLineDataModel;
                        // Skips a number that is already in the text: if ProDeoNumber is "1234,
                        // 5678" and noPrefix is "5678", nothing is added. The test is a substring
                        // test, and an empty noPrefix always counts as contained, so it is never
                        // appended.
                        if (!invoiceLine.ProDeoNumber.Contains(noPrefix))
                        {
                            invoiceLine.ProDeoNumber = StringTools.JoinSkipEmpty(", ", invoiceLine.ProDeoNumber, noPrefix);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Tries each prefix in turn and stops at the first one that str starts with. withoutPrefix
        /// is then the trimmed result of StringTools.RemoveStart for that prefix; it is null and
        /// the result false when no prefix matches.
        /// </summary>
        private bool StartsWithPrefix(string str, IEnumerable<string> prefixes, out string withoutPrefix)
        {
            foreach (var prefix in prefixes)
            {
                if(str.StartsWith(prefix))
                {
                    withoutPrefix = StringTools.RemoveStart(str, prefix).Trim();
                    return true;
                }
            }

            withoutPrefix = null;
            return false;
        }

        /// <summary>
        /// Hands tag loading to ReadLabels with this controller's Config, the same model and
        /// filter, and TagType.Invoices.
        /// </summary>
        private void ReadTags(GridDataModel model, IDataFilter dataFilter)
        {
            new ReadLabels
            {
                Config = this.Config,
                Model = model,
                DataFilter = dataFilter,
                TagFor = ReadLabels.TagType.Invoices
            }.Read();
        }
    }
}
