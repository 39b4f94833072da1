using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.Printing;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Invoicing rules: what is billable for a client, the amounts of the activities and
    /// disbursements on an invoice, making an invoice final and the paid state of invoices.
    /// </summary>
    public static partial class InvoiceLogic
    {
        private static readonly DateTime NoStart = new DateTime(1900, 1, 1);
        private static Dictionary<Guid, List<Payment>> _visiblePaymentsByInvoiceId;

        #region Texts

        /// <summary>Fills in the [%...%] fields of a text with the values of the invoice.</summary>
        public static string SubstituteVariables(Invoice invoice, string text)
        {
            FinalInvoice final = invoice as FinalInvoice ?? (invoice is ConceptInvoice concept ? Invoice.CreateFinalInvoice(concept) : null);
            var body = InvoiceBody.GetBody();
            body.Invoice = final;
            return VariableDefinitions.TemplateVariables.SubstituteVariables(text, body);
        }

        /// <summary>
        /// The payment term in the closing sentence ("binnen 14 dagen", "within 30 days"); without one
        /// the office's term (setting InvoicePayWithinDays, 14 days).
        /// </summary>
        public static int GetDaysFromClosingSentence(string closingSentence, Guid clientId)
        {
            Match match = Regex.Match(closingSentence ?? string.Empty, @"(\d{1,3})\s*(dagen|dag|days|day|tagen|tage|jours|días|dias|giorni)", RegexOptions.IgnoreCase);
            return match.Success ? int.Parse(match.Groups[1].Value) : Configuration.Instance.GetSettingAsInteger("InvoicePayWithinDays", 14);
        }

        internal static LineType GetLineType(TurnoverType type)
        {
            switch (type)
            {
                case TurnoverType.SalaryTrialSolicitor: return LineType.SalaryTrialLawyer;
                case TurnoverType.SuccessionFee: return LineType.SuccessionFee;
                case TurnoverType.ApplyClientOwnContribution:
                case TurnoverType.OwnContribution: return LineType.ClientContribution;
                case TurnoverType.CouncilLegalAidContribution:
                case TurnoverType.BasisBedrag:
                case TurnoverType.TravelTimeAllowance:
                case TurnoverType.FixedExpenseAllowance:
                case TurnoverType.TravelAllowance: return LineType.CouncilOfLegalAidPart;
                case TurnoverType.Retainer: return LineType.Retainer;
                default: return LineType.Fee;
            }
        }

        #endregion

        #region Billable items

        /// <summary>
        /// The client's activities in the period whose share for the client is not billed yet: of the
        /// case, or of all the client's cases that are billed by the hour and not on an invoice of
        /// their own; narrowed to the company or lawyer when given. billableCases gets their cases.
        /// </summary>
        public static ICollection<Guid> GetBillableActivities(Client client, Case useCase, Guid companyId, Guid lawyerId, DateTime startDate, DateTime endDate, out Set<Guid> billableCases)
        {
            return GetBillableItems("Activities", "ActivityForClient", "Activity", client.Id, useCase?.Id ?? Guid.Empty, companyId, lawyerId, startDate, endDate, out billableCases);
        }

        public static ICollection<Guid> GetBillableDisbursements(Client client, Case useCase, Guid companyId, Guid lawyerId, DateTime startDate, DateTime endDate, out Set<Guid> billableCases)
        {
            return GetBillableItems("Disbursements", "DisbursementForClient", "Disbursement", client.Id, useCase?.Id ?? Guid.Empty, companyId, lawyerId, startDate, endDate, out billableCases);
        }

        public static ICollection<Guid> GetBillableDisbursements(Client client, Case useCase, Guid companyId, Guid lawyerId, DateTime startDate, DateTime endDate)
        {
            return GetBillableDisbursements(client, useCase, companyId, lawyerId, startDate, endDate, out Set<Guid> _);
        }

        public static ICollection<Guid> GetBillableDisbursements(Client client, Case useCase, Guid companyId, Guid lawyerId)
        {
            return GetBillableDisbursements(client, useCase, companyId, lawyerId, NoStart, DateTime.Today, out Set<Guid> _);
        }

        private static ICollection<Guid> GetBillableItems(string table, string shareTable, string item, Guid clientId, Guid caseId, Guid companyId, Guid lawyerId,
            DateTime startDate, DateTime endDate, out Set<Guid> billableCases)
        {
            var ids = new List<Guid>();
            billableCases = new Set<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = table;
                cmd.AddField(table + "GUID");
                cmd.AddField(table + "CaseGUID");
                cmd.AddInnerJoin(shareTable, shareTable + item + "GUID", table + "GUID");
                cmd.AddInnerJoin("Cases", "CasesGUID", table + "CaseGUID");
                cmd.Where.AddWhere(shareTable + "ClientGUID", clientId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Where.AddWhere(shareTable + "IsBilled", false);
                cmd.Where.AddWhere(table + "IsDeleted", false);
                cmd.Where.AddWhere(table + "IsCanceled", false);
                cmd.Where.AddWhere("CasesIsDeleted", false);
                cmd.Where.AddWhere(table + "Date", startDate.Date, DbFieldComparer.GreaterThanOrEqual);
                cmd.Where.AddWhere(table + "Date", endDate.Date.AddDays(1), DbFieldComparer.LessThan);
                if (caseId != Guid.Empty)
                {
                    cmd.Where.AddWhere(table + "CaseGUID", caseId);
                }
                else
                {
                    cmd.Where.AddWhere("CasesBillSeparately", false);
                    cmd.Where.AddWhere("CasesType", (int)CaseType.Internal, DbFieldComparer.NotEqual);
                    if (table == "Activities")
                        cmd.Where.AddWhere("(CasesFeePolicyGUID IS NULL OR CasesFeePolicyGUID NOT IN (SELECT FeePoliciesGUID FROM FeePolicies WHERE FeePoliciesType NOT IN ("
                            + FeePolicyType.OneHourFee.IntegerValue + "," + FeePolicyType.CompletePolicy.IntegerValue + ")))");
                }
                if (companyId != Guid.Empty) cmd.Where.AddWhere("CasesCompanyGUID", companyId);
                if (lawyerId != Guid.Empty) cmd.Where.AddWhere("CasesDefaultLawyerGUID", lawyerId);
                cmd.AddOrderByField(table + "Date");
                cmd.Execute();
                while (cmd.Read())
                {
                    Guid id = cmd.GetGuid(table + "GUID");
                    if (!ids.Contains(id)) ids.Add(id);
                    billableCases.Add(cmd.GetGuid(table + "CaseGUID"));
                }
            }
            return ids;
        }

        #endregion

        #region Composing a final invoice

        /// <summary>The client's share of a case item; 1 when the item has no share rows for the client.</summary>
        private static decimal ReadClientFactor(string shareTable, string item, Guid itemId, Guid clientId)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = shareTable;
                cmd.AddField(shareTable + "Percentage");
                cmd.Where.AddWhere(shareTable + item + "GUID", itemId);
                cmd.Where.AddWhere(shareTable + "ClientGUID", clientId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Execute();
                if (!cmd.Read()) return 1M;
                decimal percentage = cmd.GetDecimal(shareTable + "Percentage");
                return percentage > 0 ? percentage : 1M;
            }
        }

        /// <summary>
        /// The activities of a concept as billed: hours at the case's hour fee, times the rate factor
        /// and the client's share, at the VAT of the activity date. A credit concept credits invoiced
        /// activities with the opposite amounts.
        /// </summary>
        internal static List<InvoicedActivity> ComposeInvoicedActivities(ConceptInvoice concept)
        {
            var result = new List<InvoicedActivity>();
            if (!concept.IsDebet)
            {
                foreach (Guid id in concept.ActivityIds)
                {
                    var original = new InvoicedActivity(id);
                    result.Add(new InvoicedActivity
                    {
                        InvoiceId = concept.Id, ActivityId = original.ActivityId, CreditedId = original.Id, CaseId = original.CaseId,
                        EmployeeId = original.EmployeeId, Date = original.Date, DayOrder = original.DayOrder, Description = original.Description,
                        Duration = original.Duration, HourFee = original.HourFee, RateFactor = original.RateFactor, ClientFactor = original.ClientFactor,
                        Amount = -original.Amount, VatPercentage = original.VatPercentage, OfficeCostsPercentage = original.OfficeCostsPercentage,
                        Distance = -original.Distance, TravelingCostPerKm = original.TravelingCostPerKm, IsCredited = true,
                    });
                }
                return result;
            }
            decimal travelingCost = Configuration.Instance.GetSettingAsDecimal("OfficeTravelingCost", 0.19M);
            foreach (Guid id in concept.ActivityIds)
            {
                var activity = new Activity(id);
                FeePolicy policy = FeePolicyCache.Instance.GetFeePolicyByCaseId(activity.CaseId);
                decimal clientFactor = ReadClientFactor("ActivityForClient", "Activity", id, concept.ClientId);
                decimal hourFee = policy != null && policy.BillsHours ? policy.GetHourFee(activity.EmployeeId, activity.Date) : 0M;
                result.Add(new InvoicedActivity
                {
                    InvoiceId = concept.Id, ActivityId = id, CaseId = activity.CaseId, EmployeeId = activity.EmployeeId,
                    Date = activity.Date, DayOrder = activity.DayOrder, Description = activity.Description, Duration = activity.Duration,
                    HourFee = hourFee, RateFactor = activity.Factor, ClientFactor = clientFactor,
                    Amount = Math.Round(hourFee * activity.Duration / 60M * activity.Factor * clientFactor, 2, MidpointRounding.AwayFromZero),
                    VatPercentage = concept.NoVat ? 0M : Vat.GetDefaultRate(activity.Date),
                    OfficeCostsPercentage = policy == null ? OfficeCosts.Instance.GetPercentage(concept.Date, Guid.Empty) : policy.GetOfficeCosts(concept.Date),
                    Distance = activity.Distance, TravelingCostPerKm = activity.Distance > 0 ? travelingCost : 0M,
                });
            }
            return result;
        }

        /// <summary>The disbursements of a concept as billed: the client's share, at the disbursement's VAT.</summary>
        internal static List<InvoicedDisbursement> ComposeInvoicedDisbursements(ConceptInvoice concept)
        {
            var result = new List<InvoicedDisbursement>();
            foreach (Guid id in concept.DisbursementIds)
            {
                if (!concept.IsDebet)
                {
                    var original = new InvoicedDisbursement(id);
                    result.Add(new InvoicedDisbursement
                    {
                        InvoiceId = concept.Id, DisbursementId = original.DisbursementId, CreditedId = original.Id, DebetInvoiceId = original.InvoiceId,
                        CaseId = original.CaseId, Date = original.Date, Description = original.Description, Amount = -original.Amount,
                        ClientFactor = original.ClientFactor, AmountInvoiced = -original.AmountInvoiced, VatPercentage = original.VatPercentage, IsCredited = true,
                    });
                    continue;
                }
                var disbursement = new Disbursement(id);
                decimal clientFactor = ReadClientFactor("DisbursementForClient", "Disbursement", id, concept.ClientId);
                result.Add(new InvoicedDisbursement
                {
                    InvoiceId = concept.Id, DisbursementId = id, DebetInvoiceId = concept.Id, CaseId = disbursement.CaseId, Date = disbursement.Date,
                    Description = disbursement.Description, Amount = disbursement.Amount, ClientFactor = clientFactor,
                    AmountInvoiced = Math.Round(disbursement.Amount * clientFactor, 2, MidpointRounding.AwayFromZero),
                    VatPercentage = concept.NoVat ? 0M : disbursement.VatPercentage,
                });
            }
            return result;
        }

        /// <summary>
        /// Writes a final invoice made of a concept, in one transaction: header and totals, lines,
        /// billed activities and disbursements (their shares marked billed, or unbilled again when
        /// credited), settled retainers and retainers it bills, and the credit payments of a credit invoice.
        /// </summary>
        internal static void WriteFinalInvoice(FinalInvoice invoice, IList<Retainer> settledRetainers)
        {
            DataCommandFactory.Instance.BeginTransaction();
            try
            {
                if (string.IsNullOrEmpty(invoice.Number))
                    invoice.Number = GenerateAndClaimNumber(invoice);
                invoice.SaveHeader();
                ConceptInvoice.DeleteItems(invoice.Id);
                foreach (InvoiceLine line in invoice.GetAllLines())
                {
                    line.InvoiceId = invoice.Id;
                    line.Save();
                }
                foreach (InvoicedActivity activity in invoice.InvoicedActivities)
                {
                    activity.InvoiceId = invoice.Id;
                    activity.Save();
                    if (activity.CreditedId != Guid.Empty)
                        SetColumn("InvoicedActivities", activity.CreditedId, "IsCredited", true);
                    SetShareBilled("Activities", "ActivityForClient", "Activity", activity.ActivityId, invoice.ClientId, activity.CreditedId == Guid.Empty);
                }
                foreach (InvoicedDisbursement disbursement in invoice.InvoicedDisbursements)
                {
                    disbursement.InvoiceId = invoice.Id;
                    disbursement.Save();
                    if (disbursement.CreditedId != Guid.Empty)
                        SetColumn("InvoicedDisbursements", disbursement.CreditedId, "IsCredited", true);
                    SetShareBilled("Disbursements", "DisbursementForClient", "Disbursement", disbursement.DisbursementId, invoice.ClientId, disbursement.CreditedId == Guid.Empty);
                }
                foreach (InvoiceLine line in invoice.GetAllLines().Where(l => l.RetainerId != Guid.Empty))
                {
                    Retainer retainer = settledRetainers.First(r => r.Id == line.RetainerId);
                    retainer.AmountLeft = Math.Max(0M, retainer.AmountLeft + line.AmountInclVat);
                    retainer.Save();
                }
                if (invoice.IsDebet)
                {
                    foreach (FixedTurnover fixedTurnover in invoice.GetAllFixedTurnovers().Where(ft => ft.Type == TurnoverType.Retainer && ft.Amount > 0))
                    {
                        decimal exclVat = fixedTurnover.Amount + fixedTurnover.OfficeCostsAmount;
                        decimal amount = exclVat + Math.Round(exclVat * fixedTurnover.VatPercentage, 2, MidpointRounding.AwayFromZero);
                        new Retainer
                        {
                            ClientId = invoice.ClientId, CaseId = fixedTurnover.CaseId, CompanyId = invoice.CompanyId, EmployeeId = invoice.EmployeeId,
                            InvoiceId = invoice.Id, Date = invoice.Date, Amount = amount, AmountLeft = amount,
                            VatPercentage = fixedTurnover.VatPercentage, OfficeCostPercentage = fixedTurnover.OfficeCostsPercentage,
                        }.Save();
                    }
                }
                else
                {
                    WriteCreditPayments(invoice);
                }
                UpdatePaymentState(invoice.Id);
                DataCommandFactory.Instance.CommitTransaction();
            }
            catch
            {
                DataCommandFactory.Instance.RollbackTransaction();
                throw;
            }
        }

        /// <summary>
        /// Pays each credited invoice with the part of the credit invoice that credits it (VAT
        /// included), and the credit invoice with the same amounts back, so both end up settled.
        /// </summary>
        private static void WriteCreditPayments(FinalInvoice credit)
        {
            var credited = new Dictionary<Guid, decimal>();
            if (credit.CreditedInvoiceId != Guid.Empty)
            {
                credited[credit.CreditedInvoiceId] = -credit.TotalAmount;
            }
            else
            {
                foreach (FixedTurnover fixedTurnover in credit.GetAllFixedTurnovers().Where(ft => ft.DebetInvoiceId != Guid.Empty))
                    credited.AddToSum(fixedTurnover.DebetInvoiceId, -WithVat(fixedTurnover.Amount + fixedTurnover.OfficeCostsAmount, fixedTurnover.VatPercentage));
                foreach (InvoicedActivity activity in credit.InvoicedActivities.Where(a => a.CreditedId != Guid.Empty))
                    credited.AddToSum(new InvoicedActivity(activity.CreditedId).InvoiceId, -WithVat(activity.Amount + activity.OfficeCostsAmount + activity.TravelingCosts, activity.VatPercentage));
                foreach (InvoicedDisbursement disbursement in credit.InvoicedDisbursements.Where(d => d.DebetInvoiceId != Guid.Empty))
                    credited.AddToSum(disbursement.DebetInvoiceId, -WithVat(disbursement.AmountInvoiced, disbursement.VatPercentage));
            }
            foreach (var pair in credited.Where(p => p.Value != 0))
            {
                new Payment { InvoiceId = pair.Key, Date = credit.Date, Amount = pair.Value, Type = PaymentType.Credit, CreditInvoiceId = credit.Id }.Save();
                new Payment { InvoiceId = credit.Id, Date = credit.Date, Amount = -pair.Value, Type = PaymentType.Credit, CreditInvoiceId = pair.Key }.Save();
            }
        }

        private static decimal WithVat(decimal amount, decimal vat) => amount + Math.Round(amount * vat, 2, MidpointRounding.AwayFromZero);

        private static void SetColumn(string table, Guid id, string field, object value)
        {
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = table;
                cmd.AddValue(table + field, value);
                cmd.AddValue(table + "LastModifiedTime", DateTime.Now);
                cmd.Where.AddWhere(table + "GUID", id);
                cmd.Execute();
            }
        }

        /// <summary>Marks the client's share of an activity or disbursement billed (or not), and the item's billed fraction.</summary>
        private static void SetShareBilled(string table, string shareTable, string item, Guid itemId, Guid clientId, bool billed)
        {
            if (itemId == Guid.Empty) return;
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = shareTable;
                cmd.AddValue(shareTable + "IsBilled", billed);
                cmd.Where.AddWhere(shareTable + item + "GUID", itemId);
                cmd.Where.AddWhere(shareTable + "ClientGUID", clientId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Execute();
            }
            decimal fraction;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = shareTable;
                cmd.AddField(shareTable + "Percentage");
                cmd.AddField(shareTable + "IsBilled");
                cmd.Where.AddWhere(shareTable + item + "GUID", itemId);
                cmd.Where.AddWhere(shareTable + "IsDeleted", false);
                cmd.Execute();
                decimal total = 0M, billedPart = 0M;
                int rows = 0;
                while (cmd.Read())
                {
                    rows++;
                    decimal percentage = cmd.GetDecimal(shareTable + "Percentage");
                    total += percentage;
                    if (cmd.GetBoolean(shareTable + "IsBilled")) billedPart += percentage;
                }
                fraction = rows == 0 ? (billed ? 1M : 0M) : total == 0 ? billedPart / rows : Math.Min(1M, billedPart / total);
            }
            SetColumn(table, itemId, "IsBilled", fraction);
        }

        #endregion

        #region Payments

        internal static decimal GetPaymentsTotal(Guid invoiceId)
        {
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Payments";
                cmd.AddSum("PaymentsAmount");
                cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                cmd.Where.AddWhere("PaymentsIsDeleted", false);
                cmd.Execute();
                return cmd.ReadScalarAsDecimal();
            }
        }

        /// <summary>
        /// Stores what is paid on the invoice from its payments: the amount, the date of the last
        /// payment, paid in full (within half a cent), written off, credited.
        /// </summary>
        public static void UpdatePaymentState(Guid invoiceId)
        {
            if (invoiceId == Guid.Empty) return;
            List<Payment> payments = EntityRows.Read<Payment>("Payments", cmd =>
            {
                cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                cmd.Where.AddWhere("PaymentsIsDeleted", false);
            });
            decimal total;
            bool isDebet;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesTotal");
                cmd.AddField("InvoicesIsDebet");
                cmd.Where.AddWhere("InvoicesGUID", invoiceId);
                cmd.Execute();
                if (!cmd.Read()) return;
                total = cmd.GetDecimal("InvoicesTotal");
                isDebet = cmd.GetBoolean("InvoicesIsDebet");
            }
            decimal paid = payments.Sum(p => p.Amount);
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddValue("InvoicesAmountPaid", paid);
                cmd.AddValue("InvoicesIsPaid", Math.Abs(total - paid) < 0.005M ? 1 : 0);
                cmd.AddValue("InvoicesLastPaymentDate", payments.Count == 0 ? (object)null : payments.Max(p => p.Date));
                cmd.AddValue("InvoicesIsUncollectable", payments.Any(p => p.Type == PaymentType.Uncollectible));
                cmd.AddValue("InvoicesIsCredited", isDebet && payments.Any(p => p.Type == PaymentType.Credit));
                cmd.Where.AddWhere("InvoicesGUID", invoiceId);
                cmd.Execute();
            }
            _visiblePaymentsByInvoiceId = null;
        }

        /// <summary>Forgets the payments shown on invoices, so they are read again.</summary>
        public static void InitializeVisiblePaymentsByInvoiceIdCache()
        {
            _visiblePaymentsByInvoiceId = null;
        }

        /// <summary>The payments of the type entered with the invoice to be shown on it as already received.</summary>
        public static IList<Payment> GetVisibleOnInvoicePayments(Guid invoiceId, PaymentType paymentType)
        {
            var cache = _visiblePaymentsByInvoiceId ?? new Dictionary<Guid, List<Payment>>();
            if (!cache.TryGetValue(invoiceId, out List<Payment> payments))
            {
                payments = EntityRows.Read<Payment>("Payments", cmd =>
                {
                    cmd.Where.AddWhere("PaymentsInvoiceGUID", invoiceId);
                    cmd.Where.AddWhere("PaymentsIsVisibleOnInvoice", true);
                    cmd.Where.AddWhere("PaymentsIsDeleted", false);
                    cmd.AddOrderByField("PaymentsDate");
                });
                cache[invoiceId] = payments;
            }
            _visiblePaymentsByInvoiceId = cache;
            return payments.Where(p => p.Type == paymentType).ToList();
        }

        #endregion

        /// <summary>
        /// A new number for an invoice made final without one, when numbers are given
        /// automatically (monthly or not); empty for other numbering methods.
        /// </summary>
        private static string GenerateAndClaimNumber(FinalInvoice invoice)
        {
            Configuration.NumberMethod method = Configuration.Instance.InvoiceNumberMethod;
            if (method != Configuration.NumberMethod.Automatic && method != Configuration.NumberMethod.MonthlyIncreaseNumbering)
                return string.Empty;
            for (int attempt = 0; attempt < 10; attempt++)
            {
                string number = NumberGenerator.Instance.GenerateNewInvoiceNumber(invoice.Date, invoice.EmployeeId, invoice.CompanyId);
                if (NumberGenerator.Instance.ClaimInvoiceNumber(number, invoice.Id))
                    return number;
            }
            throw new UriosException("No invoice number could be claimed.", "Er kon geen declaratienummer worden vastgelegd.");
        }

        /// <summary>Releases the invoice number claimed for an invoice that did not become final.</summary>
        public static void RemoveClaimedNumber(Guid invoiceId) => NumberGenerator.Instance.ReleaseInvoiceNumber(invoiceId);
    }
}
