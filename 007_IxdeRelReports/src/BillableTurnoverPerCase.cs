/*
 * Builds a landscape report listing, per selected case owner, the amount that can still be billed
 * on each of their cases, with one totals row per owner. ReadData runs several database readers
 * that each add one kind of amount into _data, a dictionary keyed by case id, and then
 * ReadCaseData attaches case number, name and owner to the rows already collected.
 * GenerateDocument writes the heading paragraphs and then one table per selected employee, built
 * by filtering _data on that employee. The optional escrow column is governed by the same
 * ShowSaldoEscrowAccount answer in ReadData, CreateNewTable and CreateTableRow, so header, data
 * rows and totals stay aligned.
 */
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;
using Norlania.Library.DataTypes;
using Internationalization;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.Reports;
using IxdeRel.WpfDocument;
using static IxdeRel.WpfDocument.ReportParagraphs;

namespace IxdeRel.Reports
{
    public class BillableTurnoverPerCase : ManagementReportAbstract
    {
        /// <summary>
        /// Accumulator for one case: each reader adds its amounts into the matching property, and
        /// the same type serves as the per-employee totals row.
        /// </summary>
        private class DataRow
        {
            public Guid EmployeeId { get; set; }

            public Guid CaseId { get; set; }

            public string CaseNumber { get; set; }

            public string CaseName { get; set; }

            public decimal Salary { get; set; }

            public decimal TravelExpenses { get; set; }

            public decimal Disbursements { get; set; }

            public decimal RetainerSettlement { get; set; }

            public decimal EscrowAccount { get; set; }

            /// <summary>
            /// Escrow is shown in its own column but is not part of this sum; for example Salary
            /// 1000, travel 50, disbursements 200 and retainer 300 give 1000 + 50 + 200 - 300 =
            /// 950.
            /// </summary>
            public decimal Total
            {
                get
                {
                    return Salary + TravelExpenses + Disbursements - RetainerSettlement;
                }
            }

            /// <summary>
            /// Adds only the amount fields into a new row; EmployeeId, CaseId, CaseNumber and
            /// CaseName stay at their defaults, which is what the totals row in
            /// PrintEmployeeSection receives.
            /// </summary>
            public static DataRow operator +(DataRow lhs, DataRow rhs)
            {
                return new DataRow
                {
                    Salary = lhs.Salary + rhs.Salary,
                    Disbursements = lhs.Disbursements + rhs.Disbursements,
                    TravelExpenses = lhs.TravelExpenses + rhs.TravelExpenses,
                    RetainerSettlement = lhs.RetainerSettlement + rhs.RetainerSettlement,
                    EscrowAccount = lhs.EscrowAccount + rhs.EscrowAccount
                };
            }
        }

        /// <summary>
        /// Selected employees drive every query filter on CasesDefaultLawyerGUID and the list of
        /// sections printed.
        /// </summary>
        public ReportQuestion<List<Employee>> Employees = new ReportQuestion<List<Employee>>
        {
            Question = "Dossiereigenaar",
            QuestionType = QuestionTypeEnum.SelectEmployees
        };

        /// <summary>
        /// Only offered when the escrow module is enabled; its answer decides whether escrow is
        /// read and whether the extra column is drawn.
        /// </summary>
        public ReportQuestion<bool> ShowSaldoEscrowAccount = new ReportQuestion<bool>
        {
            Question = "Saldo derdengelden",
            QuestionType = QuestionTypeEnum.YesNo
        };

        /// <summary>
        /// Set by ReadRetainers when a retainer has no case id; GenerateDocument then adds a
        /// warning paragraph.
        /// </summary>
        private bool _retainersForMultipleCases;

        /// <summary>
        /// One row per case id; rows are created on first use by AddRecordIfNeeded, so readers may
        /// run in any order before ReadCaseData.
        /// </summary>
        private Dictionary<Guid, DataRow> _data = new Dictionary<Guid, DataRow>();

        public BillableTurnoverPerCase()
        {
            _title = "Omzet: Nu te declareren omzet per dossier";
            _description = "Toont per dossier wat er op dit moment te declareren is aan honorarium op basis van uurtarief of vaste prijs en verschotten. Alle bedragen zijn exclusief kantoorkosten en exclusief btw. Toevoegingen, abonnementen en insolventie dossiers zijn niet meegenomen.";

            _questions = new List<ReportQuestion> { Employees };

            // The escrow question is appended last, after the employee question, and only when the
            // third-party payment module is on.
            if (Configuration.Instance.ModuleThirdPartyPaymentAdministration)
            {
                _questions.Add(ShowSaldoEscrowAccount);
            }
        }

        protected override void GenerateDocument()
        {
            SetA4Landscape(_document);

            string dateAsString = DateTools.ToLongDutchDate(DateTime.Today);

            _document.Blocks.Add(DocumentTitle(_title));
            _document.Blocks.Add(StandardBold(dateAsString));
            _document.Blocks.Add(ReportParagraphs.Standard("Alle bedragen, ook het totaal, zijn exclusief kantoorkosten en exclusief btw."));
            _document.Blocks.Add(ReportParagraphs.Standard("Toevoegingen, abonnementen en insolventie dossiers zijn niet meegenomen."));

            // Relies on ReadRetainers having run during ReadData, since the flag is only ever set
            // there.
            if (_retainersForMultipleCases)
            {
                _document.Blocks.Add(ReportParagraphs.Standard("⚠ Voorschotten die niet gekoppeld zijn aan een dossier zijn niet opgenomen in dit rapport."));
            }

            // One section per selected employee, in the order of the answer list; employees with
            // no rows still get a heading and a table holding only a blank totals row.
            foreach (Employee employee in Employees.TypedAnswer)
            {
                PrintEmployeeSection(employee);
            }
        }

        private void PrintEmployeeSection(Employee employee)
        {
            _document.Blocks.Add(H1(I.T("Dossiereigenaar: {0}", employee.FullName)));

            Table table = CreateNewTable();

            DataRow grandTotals = new DataRow();

            // Rows are matched on the EmployeeId filled by ReadCaseData; a row never matched there
            // keeps an empty id and appears under no employee. Sorting is by case number as a
            // string.
            foreach (var row in _data.Values.Where(d => d.EmployeeId == employee.Id).OrderBy(d => d.CaseNumber))
            {
                var tableRow = CreateTableRow(row);
                table.RowGroups[0].Rows.Add(tableRow);

                // Running sum through the DataRow operator, so the totals row repeats each amount
                // column and its own Total.
                grandTotals += row;
            }

            var lastRow = CreateTableRow(grandTotals);
            // Drawn with a top line to separate the totals from the case rows.
            Elements.SetTopLine(lastRow);

            table.RowGroups[0].Rows.Add(lastRow);

            _document.Blocks.Add(table);
        }

        /// <summary>
        /// Builds the table with a single row group whose first row is the header; callers append
        /// data rows to RowGroups[0] after it.
        /// </summary>
        private Table CreateNewTable()
        {
            int smallColumnWidth = 100;
            int wideColumnWidth = 250;

            Table table = new Table
            {
                CellSpacing = 0
            };

            TableRow tableRow = new TableRow();

            table.RowGroups.Add(new TableRowGroup());

            // Column 1
            table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell("Dossiernr", alignRight: false));

            // Column 2
            table.Columns.Add(new TableColumn { Width = new GridLength(wideColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell("Dossiernaam", alignRight: false));

            // Column 3
            table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell(title: "Honorarium", alignRight: true));

            // Column 4
            table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell(title: "Reiskosten", alignRight: true));

            // Column 5
            table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell(title: "Verschotten", alignRight: true));

            // Column 6
            table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell(title: "Af: voorschot", alignRight: true));

            // Column 7
            table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
            tableRow.Cells.Add(CreateHeaderCell(title: "Totaal", alignRight: true));

            // Optional column 8
            if (ShowSaldoEscrowAccount.TypedAnswer)
            {
                table.Columns.Add(new TableColumn { Width = new GridLength(smallColumnWidth) });
                tableRow.Cells.Add(CreateHeaderCell(title: "Saldo derdengeld", alignRight: true));
            }

            // Create row
            table.RowGroups[0].Rows.Add(tableRow);

            table.CellSpacing = 0;

            return table;
        }

        /// <summary>
        /// Cell order has to follow the column order defined in CreateNewTable.
        /// </summary>
        private TableRow CreateTableRow(DataRow data)
        {
            TableRow tableRow = new TableRow();

            tableRow.Cells.Add(CreateTextCell(data.CaseNumber));
            tableRow.Cells.Add(CreateTextCell(data.CaseName));
            tableRow.Cells.Add(CreateMoneyCell(data.Salary));
            tableRow.Cells.Add(CreateMoneyCell(data.TravelExpenses));
            tableRow.Cells.Add(CreateMoneyCell(data.Disbursements));
            tableRow.Cells.Add(CreateMoneyCell(data.RetainerSettlement));
            tableRow.Cells.Add(CreateMoneyCell(data.Total));

            if (ShowSaldoEscrowAccount.TypedAnswer)
            {
                tableRow.Cells.Add(CreateMoneyCell(data.EscrowAccount));
            }

            return tableRow;
        }

        private TableCell CreateTextCell(string text)
        {
            return new TableCell(ReportParagraphs.Standard(text));
        }

        private TableCell CreateMoneyCell(decimal amount)
        {
            // Zero amounts are printed as empty cells, so an all-zero row shows only case number
            // and name.
            if (amount == decimal.Zero) return new TableCell();

            return new TableCell(StandardAlignedRight(NorlaniaToStringConverter.MoneyToPrintableString(amount)));
        }

        /// <summary>
        /// ReadCaseData runs last because it only fills rows already present in _data; a case with
        /// no amounts from the earlier readers never gets a row.
        /// </summary>
        protected override void ReadData()
        {
            ReadBillableSalary();
            ReadBillableFixedFee();
            ReadBillableTravelExpenses();
            ReadBillableDisbursements();
            ReadRetainers();

            if (ShowSaldoEscrowAccount.TypedAnswer)
            {
                ReadEscrowAccount();
            }

            ReadCaseData();
        }

        /// <summary>
        /// Hourly work: for each unbilled activity the amount comes from FeePolicyCache using the
        /// case's fee policy, the activity's lawyer, date, duration and rate factor, and is
        /// credited to the activity's case.
        /// </summary>
        private void ReadBillableSalary()
        {
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Activities";
                
                command.AddInnerJoin("Cases", "ActivitiesCaseGUID", "CasesGUID");
                command.AddInnerJoin("FeePolicies", "CasesFeePolicyGUID", "FeePoliciesGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));

                command.AddField("ActivitiesDate");
                command.AddField("ActivitiesDuration");
                command.AddField("ActivitiesRateFactor");
                command.AddField("ActivitiesIsBilled");
                command.AddField("ActivitiesCaseGUID");
                command.AddField("ActivitiesLawyerGUID");
                command.AddField("FeePoliciesGUID");

                // Cases whose phase equals CasePhase.Case are excluded here and in every reader
                // except ReadBillableFixedFee.
                command.Where.AddWhere("CasesPhase", CasePhase.Case, DbFieldComparer.Unequal);
                // Only standard cases are counted here, so insolvency, internal and procuration
                // cases stay out; the travel reader uses the same filter; fixed fees and
                // disbursements have no case type filter.
                command.Where.AddWhere("CasesType", CaseType.Normal);
                command.Where.AddWhere("CasesIsProDeo", Trivalent.InConceptAsNo);
                command.Where.AddWhere("ActivitiesIsDeleted", false);
                command.Where.AddWhere("ActivitiesIsCanceled", false);
                // IsBilled is read as a decimal fraction below 1, so partly billed activities are
                // still included.
                command.Where.AddWhere("ActivitiesIsBilled", 1, DbFieldComparer.Smaller);

                // Fixed-price cases are left to ReadBillableFixedFee; only these two policy types
                // are priced per activity here.
                List<FeePolicyType> types = new List<FeePolicyType> {
                    FeePolicyType.OneHourFee,
                    FeePolicyType.CompletePolicy };
                command.Where.AddWhere("FeePoliciesType", types);

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("ActivitiesCaseGUID");
                    Guid feePolicyId = command.GetGuid("FeePoliciesGUID");
                    Guid employeeId = command.GetGuid("ActivitiesLawyerGUID");
                    DateTime date = command.GetDateTime("ActivitiesDate");
                    int duration = command.GetInteger("ActivitiesDuration");
                    decimal rateFactor = command.GetDecimal("ActivitiesRateFactor");
                    decimal isBilled = command.GetDecimal("ActivitiesIsBilled");

                    decimal salary = FeePolicyCache.Instance.CalculateBillableAmount(feePolicyId, employeeId, date, duration, rateFactor);
                    // Keeps only the unbilled share: an amount of 200 with isBilled 0.25
                    // contributes 200 * (1 - 0.25) = 150.
                    salary *= decimal.One - isBilled;

                    AddRecordIfNeeded(caseId);

                    _data[caseId].Salary += salary;
                }
            }
        }

        /// <summary>
        /// Fixed-price cases marked for period billing contribute their whole fee as salary once
        /// per case, with no billed-state or phase filter on this query.
        /// </summary>
        private void ReadBillableFixedFee()
        {
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Cases";

                command.AddInnerJoin("FeePolicies", "CasesFeePolicyGUID", "FeePoliciesGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));

                command.Where.AddWhere("FeePoliciesType", FeePolicyType.FixedPrice);
                command.Where.AddWhere("CasesShowForPeriodBilling", true);

                command.AddField("CasesGUID");
                command.AddField("CasesFixedfee");
                command.AddField("FeePoliciesDefaultAmount");

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("CasesGUID");

                    decimal caseFee = command.GetDecimal("CasesFixedfee");
                    decimal policyFee = command.GetDecimal("FeePoliciesDefaultAmount");

                    // A positive case-level fee wins over the policy default; for example caseFee
                    // 0 with a policy amount of 500 gives 500, while caseFee 750 gives 750.
                    decimal salary = (caseFee > decimal.Zero) ? caseFee : policyFee;

                    AddRecordIfNeeded(caseId);

                    _data[caseId].Salary += salary;
                }
            }
        }

        /// <summary>
        /// Unbilled disbursements are summed per case, scaled by the unbilled fraction as in the
        /// salary reader.
        /// </summary>
        private void ReadBillableDisbursements()
        {
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Disbursements";

                command.AddInnerJoin("Cases", "DisbursementsCaseGUID", "CasesGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));

                command.AddField("DisbursementsAmount");
                command.AddField("DisbursementsIsBilled");
                command.AddField("DisbursementsCaseGUID");

                command.Where.AddWhere("CasesPhase", CasePhase.Case, DbFieldComparer.Unequal);
                command.Where.AddWhere("DisbursementsIsDeleted", false);
                command.Where.AddWhere("DisbursementsIsCanceled", false);
                command.Where.AddWhere("DisbursementsIsBilled", 1, DbFieldComparer.Smaller);

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("DisbursementsCaseGUID");

                    decimal disbursements = command.GetDecimal("DisbursementsAmount");
                    // A disbursement of 80 with IsBilled 0.5 adds 40.
                    disbursements *= decimal.One - command.GetDecimal("DisbursementsIsBilled");

                    AddRecordIfNeeded(caseId);

                    _data[caseId].Disbursements += disbursements;
                }
            }
        }

        /// <summary>
        /// Travel cost is distance times the office rate setting; a zero setting means no travel
        /// amounts are read at all and the column stays blank.
        /// </summary>
        private void ReadBillableTravelExpenses()
        {
            decimal settingValue = UriosCommon.BusinessLayer.Configuration.Instance.GetSettingAsDecimal("OfficeTravelingCost");

            if (settingValue == decimal.Zero)
            {
                return;
            }

            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Activities";

                command.AddInnerJoin("Cases", "ActivitiesCaseGUID", "CasesGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));

                command.AddField("ActivitiesDistance");
                command.AddField("ActivitiesCaseGUID");
                command.AddField("ActivitiesIsBilled");

                command.Where.AddWhere("CasesPhase", CasePhase.Case, DbFieldComparer.Unequal);
                command.Where.AddWhere("CasesType", CaseType.Normal);
                command.Where.AddWhere("CasesIsProDeo", Trivalent.InConceptAsNo);
                command.Where.AddWhere("ActivitiesIsDeleted", false);
                command.Where.AddWhere("ActivitiesIsCanceled", false);
                command.Where.AddWhere("ActivitiesIsBilled", 1, DbFieldComparer.Smaller);

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("ActivitiesCaseGUID");

                    int distance = command.GetInteger("ActivitiesDistance");
                    decimal isBilled = command.GetDecimal("ActivitiesIsBilled");

                    // For example a rate of 0.19 and a distance of 40 give 7.60, then reduced by
                    // the billed fraction.
                    decimal amount = settingValue * distance;
                    amount *= decimal.One - isBilled;

                    AddRecordIfNeeded(caseId);

                    _data[caseId].TravelExpenses += amount;
                }
            }
        }

        /// <summary>
        /// Retainer amounts still left on unsettled retainers are summed per case and later
        /// subtracted in DataRow.Total.
        /// </summary>
        private void ReadRetainers()
        {
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Retainers";
                command.AddField("RetainersCaseGUID");
                command.AddField("RetainersAmountLeft");

                command.Where.AddWhere("RetainersIsDeleted", false);
                command.Where.AddWhere("RetainersIsSettled", 1, DbFieldComparer.Unequal);

                command.AddInnerJoin("Cases", "RetainersCaseGUID", "CasesGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                command.Where.AddWhere("CasesPhase", CasePhase.Case, DbFieldComparer.Unequal);

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("RetainersCaseGUID");
                    decimal amount = command.GetDecimal("RetainersAmountLeft");

                    // A retainer with an empty case id is not tied to a case, so it is skipped and
                    // only raises the warning flag.
                    if (caseId == Guid.Empty)
                    {
                        _retainersForMultipleCases = true;
                        continue;
                    }

                    AddRecordIfNeeded(caseId);

                    _data[caseId].RetainerSettlement += amount;
                }
            }
        }

        /// <summary>
        /// Escrow balances are summed per case in the query itself, so each case yields one row
        /// here.
        /// </summary>
        private void ReadEscrowAccount()
        {
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "EscrowAccount";
                command.AddField("EscrowAccountCaseGUID");
                command.AddGroupByFields();
                command.AddSum("EscrowAccountAmount");

                command.Where.AddWhere("EscrowAccountIsDeleted", false);

                command.AddInnerJoin("Cases", "EscrowAccountCaseGUID", "CasesGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                command.Where.AddWhere("CasesPhase", CasePhase.Case, DbFieldComparer.Unequal);

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("EscrowAccountCaseGUID");
                    // Reads the summed value under the SumOfEscrowAccountAmount column name rather
                    // than the original field.
                    decimal amount = command.GetDecimal("SumOfEscrowAccountAmount");

                    AddRecordIfNeeded(caseId);

                    _data[caseId].EscrowAccount += amount;
                }
            }
        }

        /// <summary>
        /// Fills case number, name and owning lawyer for rows already collected; cases with no
        /// amounts are read but ignored.
        /// </summary>
        private void ReadCaseData()
        {
            using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                command.TableName = "Cases";

                command.AddField("CasesGUID");
                command.AddField("CasesNumber");
                command.AddField("CasesName");
                command.AddField("CasesDefaultLawyerGUID");

                command.Where.AddWhere("CasesDefaultLawyerGUID", Employees.TypedAnswer.Select(employee => employee.Id));
                command.Where.AddWhere("CasesPhase", CasePhase.Case, DbFieldComparer.Unequal);

                command.Execute();

                while (command.Read())
                {
                    Guid caseId = command.GetGuid("CasesGUID");

                    if (_data.ContainsKey(caseId))
                    {
                        _data[caseId].CaseName = command.GetString("CasesName");
                        _data[caseId].CaseNumber = command.GetString("CasesNumber");
                        // The owner comes from the case's default lawyer, not from the activity
                        // lawyer used for pricing, and is what PrintEmployeeSection groups on.
                        _data[caseId].EmployeeId = command.GetGuid("CasesDefaultLawyerGUID");
                    }
                }
            }
        }

        /// <summary>
        /// Guarantees _data[caseId] exists before a reader adds to it, so the += lines never hit a
        /// missing key; an existing row is left untouched.
        /// </summary>
        private void AddRecordIfNeeded(Guid caseId)
        {
            if (_data.ContainsKey(caseId))
            {
                return;
            }

            _data.Add(caseId, new DataRow { CaseId = caseId });
        }
    }
}
