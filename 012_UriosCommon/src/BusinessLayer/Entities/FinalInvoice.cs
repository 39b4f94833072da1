/*
 * Represents a final invoice that exists in one of two states. Read from the database, it lazily
 * loads its lines, billed activities and billed disbursements, and takes its totals from the
 * stored columns. Built by FromConcept, it composes activities, disbursements and lines from a
 * concept and computes its totals from those lines (_fromConcept). The caller must set IsConcept
 * to false before Save for the invoice to go through InvoiceLogic.WriteFinalInvoice, together with
 * the retainers that ComposeLines chose to settle; any other Save is a plain header save. Credit
 * concepts for the invoice come from CreateCreditConceptInvoice, and tags are kept through a
 * shared TagLinks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A final invoice: its billed activities and disbursements, fixed amounts and printed lines
    /// (InvoiceLines), with the total including VAT and what has been paid on it. One made of a
    /// concept (Invoice.CreateFinalInvoice) computes all this; saving it after IsConcept is set to
    /// false writes it once and for all: the lines, the billed shares of the activities and
    /// disbursements, the settled and new retainers and, for a credit invoice, the credit payments.
    /// </summary>
    public class FinalInvoice : Invoice, ITaggable
    {
        /// <summary>
        /// These lists are null until first read and are reset by ReadFields. FromConcept fills
        /// them directly instead of reading them.
        /// </summary>
        private List<InvoiceLine> _lines;
        private List<InvoicedActivity> _activities;
        private List<InvoicedDisbursement> _disbursements;
        /// <summary>
        /// ComposeLines fills this with the retainers it deducted, and Save hands them to
        /// WriteFinalInvoice.
        /// </summary>
        private List<Retainer> _settledRetainers = new List<Retainer>();
        /// <summary>
        /// While true, the totals are computed from the lines instead of the stored columns. It is
        /// cleared after the final write and by ReadFields.
        /// </summary>
        private bool _fromConcept;
        /// <summary>
        /// This is the concept the invoice was made from. SaveHeader checks whether it is new, and
        /// Save marks it as no longer a concept.
        /// </summary>
        private ConceptInvoice _concept;

        public FinalInvoice()
        {
            // IsConcept starts false here; FromConcept sets it back to true.
            IsConcept = false;
        }

        public FinalInvoice(Guid id) : base(id) { }

        #region Content

        public virtual IEnumerable<InvoiceLine> GetAllLines()
        {
            // A new invoice has no stored lines yet, so it gets an empty list instead of a query.
            if (_lines == null)
                _lines = IsNew ? new List<InvoiceLine>() : Lists.EntityRows.Read<InvoiceLine>("InvoiceLines", cmd =>
                {
                    cmd.Where.AddWhere("InvoiceLinesInvoiceGUID", Id);
                    cmd.Where.AddWhere("InvoiceLinesIsDeleted", false);
                    // Lines are ordered by OrderNumber, which ComposeLines numbers from 1 in the
                    // order they are added.
                    cmd.AddOrderByField("InvoiceLinesOrderNumber");
                });
            return _lines;
        }

        public ICollection<InvoicedActivity> InvoicedActivities
        {
            get
            {
                if (_activities == null)
                    _activities = IsNew ? new List<InvoicedActivity>() : Lists.EntityRows.Read<InvoicedActivity>("InvoicedActivities", cmd =>
                    {
                        cmd.Where.AddWhere("InvoicedActivitiesInvoiceGUID", Id);
                        cmd.Where.AddWhere("InvoicedActivitiesIsDeleted", false);
                    });
                return _activities;
            }
        }

        public ICollection<InvoicedDisbursement> InvoicedDisbursements
        {
            get
            {
                if (_disbursements == null)
                    _disbursements = IsNew ? new List<InvoicedDisbursement>() : Lists.EntityRows.Read<InvoicedDisbursement>("InvoicedDisbursements", cmd =>
                    {
                        cmd.Where.AddWhere("InvoicedDisbursementsInvoiceGUID", Id);
                        cmd.Where.AddWhere("InvoicedDisbursementsIsDeleted", false);
                    });
                return _disbursements;
            }
        }

        /// <summary>In the order of the specification: by date, then by the order within the day.</summary>
        public virtual ICollection<InvoicedActivity> InvoicedActivitiesSorted => InvoicedActivities.OrderBy(a => a.Date).ThenBy(a => a.DayOrder).ToList();

        public virtual ICollection<InvoicedDisbursement> InvoicedDisbursementsSorted => InvoicedDisbursements.OrderBy(d => d.Date).ToList();

        /// <summary>The activities billed (or, on a credit invoice, credited).</summary>
        public override ICollection<Guid> ActivityIds => InvoicedActivities.Select(a => a.ActivityId).Distinct().ToList();
        public override ICollection<Guid> DisbursementIds => InvoicedDisbursements.Select(d => d.DisbursementId).Distinct().ToList();

        public override ICollection<Guid> GetAllCaseIds()
        {
            // The set merges the header's cases with those of the billed items without duplicates.
            // Guid.Empty is removed so that items without a case are not counted.
            var ids = new HashSet<Guid>(base.GetAllCaseIds());
            ids.UnionWith(InvoicedActivities.Select(a => a.CaseId));
            ids.UnionWith(InvoicedDisbursements.Select(d => d.CaseId));
            ids.Remove(Guid.Empty);
            return ids.ToList();
        }

        #endregion

        #region Amounts

        private IEnumerable<InvoiceLine> TotalLines => GetAllLines().Where(line => line.CountsInTotal);

        /// <summary>
        /// A loaded invoice returns StoredTotalExclVat, which SaveHeader wrote. A new invoice or
        /// one made of a concept sums its lines that count in the total.
        /// </summary>
        public decimal TotalExclVat => _fromConcept || IsNew ? TotalLines.Sum(line => line.Amount) : StoredTotalExclVat;

        /// <summary>The VAT of the invoice: per VAT rate the rounded VAT over the summed amounts.</summary>
        public decimal TotalVatAmount => TotalLines.GroupBy(line => line.VatPercentage)
            .Sum(group => Math.Round(group.Sum(line => line.Amount) * group.Key, 2, MidpointRounding.AwayFromZero));

        /// <summary>
        /// TotalVatAmount rounds once per VAT rate, not per line. Example: two lines of 0.03 at
        /// 0.21 give 0.06 × 0.21 = 0.0126, which rounds to 0.01; rounding each line would give
        /// 0.02.
        /// </summary>
        public virtual decimal TotalAmount => _fromConcept || IsNew ? TotalExclVat + TotalVatAmount : StoredTotal;

        /// <summary>
        /// This is negative when more has been paid than the total.
        /// </summary>
        public decimal AmountToPay => TotalAmount - AmountPaid;

        /// <summary>True when paid in full, Unknown when partly paid, False when nothing is paid.</summary>
        public Trivalent IsSettled
        {
            get
            {
                // A remainder below half a cent, either way, counts as fully paid. For example,
                // 0.004 gives True.
                if (Math.Abs(AmountToPay) < 0.005M) return Trivalent.True;
                // Only exactly nothing paid gives False. A partial payment, or an overpayment of
                // half a cent or more, gives Unknown.
                return AmountPaid == 0 ? Trivalent.False : Trivalent.Unknown;
            }
        }

        /// <summary>An invoice of an insolvency case, or for a Recofa retainer request.</summary>
        public bool IsInsolvency
        {
            get
            {
                // An invoice for a Recofa retainer request counts as insolvency without any query.
                if (RecofaRetainerRequestId != Guid.Empty) return true;
                ICollection<Guid> caseIds = GetAllCaseIds();
                // With no case ids the query is skipped.
                if (caseIds.Count == 0) return false;
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = "Cases";
                    cmd.AddCount("CasesGUID");
                    // This counts how many of the invoice's cases are of type Insolvency. A single
                    // match is enough.
                    cmd.Where.AddWhere("CasesGUID", caseIds);
                    cmd.Where.AddWhere("CasesType", (int)CaseType.Insolvency);
                    cmd.Execute();
                    return cmd.ReadScalarAsInteger() > 0;
                }
            }
        }

        #endregion

        #region Made of a concept

        internal static FinalInvoice FromConcept(ConceptInvoice concept)
        {
            // A saved concept passes its Id to the constructor; an unsaved one gets a new invoice.
            FinalInvoice invoice = concept.IsNew ? new FinalInvoice() : new FinalInvoice(concept.Id);
            // The Id is set in both cases, so the composed lines carry the concept's Id as
            // InvoiceId.
            invoice.Id = concept.Id;
            invoice.CopyHeaderFrom(concept);
            // The invoice stays a concept until the caller sets IsConcept to false; only then does
            // Save write it as final.
            invoice.IsConcept = true;
            invoice._fromConcept = true;
            invoice._concept = concept;
            invoice._fixedTurnovers = concept.GetAllFixedTurnovers().ToList();
            invoice._removedFixedTurnovers.AddRange(concept._removedFixedTurnovers);
            // Activities, disbursements and AmountPaid must be set before ComposeLines, which
            // groups the first two and subtracts the payments when settling retainers.
            invoice._activities = InvoiceLogic.ComposeInvoicedActivities(concept);
            invoice._disbursements = InvoiceLogic.ComposeInvoicedDisbursements(concept);
            invoice.AmountPaid = InvoiceLogic.GetPaymentsTotal(concept.Id);
            invoice._lines = invoice.ComposeLines(concept);
            return invoice;
        }

        private List<InvoiceLine> ComposeLines(ConceptInvoice concept)
        {
            var lines = new List<InvoiceLine>();
            // Lines are numbered by the current count, 1 upward. Each amount is rounded to cents
            // away from zero, so 12.345 becomes 12.35 and -12.345 becomes -12.35.
            void Add(LineType type, string description, decimal amount, decimal vat, Guid remindInvoiceId = default(Guid), Guid retainerId = default(Guid))
            {
                lines.Add(new InvoiceLine
                {
                    InvoiceId = Id, OrderNumber = lines.Count + 1, Type = type, Description = description,
                    Amount = Math.Round(amount, 2, MidpointRounding.AwayFromZero), VatPercentage = vat,
                    RemindInvoiceId = remindInvoiceId, RetainerId = retainerId,
                });
            }

            // This adds one fee line per VAT rate, highest rate first.
            foreach (var group in InvoicedActivities.GroupBy(a => a.VatPercentage).OrderByDescending(g => g.Key))
                Add(LineType.Fee, "[%t.+salary%]", group.Sum(a => a.Amount), group.Key);
            foreach (FixedTurnover fixedTurnover in GetAllFixedTurnovers().OrderBy(ft => ft.OrderNumber))
                Add(InvoiceLogic.GetLineType(fixedTurnover.Type), fixedTurnover.Description, fixedTurnover.Amount, fixedTurnover.VatPercentage);
            // Office costs of both activities and fixed amounts are pooled per VAT rate. A rate
            // whose office costs sum to zero gets no line, and the same holds for traveling costs.
            var officeCosts = InvoicedActivities.Select(a => Tuple.Create(a.VatPercentage, a.OfficeCostsAmount))
                .Concat(GetAllFixedTurnovers().Select(ft => Tuple.Create(ft.VatPercentage, ft.OfficeCostsAmount)));
            foreach (var group in officeCosts.GroupBy(t => t.Item1).Where(g => g.Sum(t => t.Item2) != 0))
                Add(LineType.OfficeCosts, "[%t.+officecosts%]", group.Sum(t => t.Item2), group.Key);
            foreach (var group in InvoicedActivities.GroupBy(a => a.VatPercentage).Where(g => g.Sum(a => a.TravelingCosts) != 0))
                Add(LineType.DisbursementsTaxable, "[%t.+travelingcosts%]", group.Sum(a => a.TravelingCosts), group.Key);
            // Disbursements at a rate above zero become a taxable line; those at zero become a
            // non-taxable line.
            foreach (var group in InvoicedDisbursements.GroupBy(d => d.VatPercentage).OrderByDescending(g => g.Key))
                Add(group.Key > 0 ? LineType.DisbursementsTaxable : LineType.DisbursementsNotTaxable,
                    group.Key > 0 ? "[%t.+taxeddisbursements%]" : "[%t.+untaxeddisbursements%]", group.Sum(d => d.AmountInvoiced), group.Key);

            // _lines is set before settling retainers because TotalExclVat and TotalVatAmount read
            // the lines through GetAllLines, and they must see the lines composed so far.
            _lines = lines;
            // Only debit invoices with a settlement mode deduct retainers.
            if (IsDebet && RetainerSettlement != RetainerSettlement.None)
            {
                // This is the amount still to pay, including VAT, before any retainer is deducted.
                decimal remaining = TotalExclVat + TotalVatAmount - AmountPaid;
                var chosen = new HashSet<Guid>(concept.SettleableRetainerIds);
                foreach (Retainer retainer in concept.GetAvailableRetainers().Where(r => chosen.Contains(r.Id)))
                {
                    // SettleCompletely deducts the whole AmountLeft; otherwise the deduction is
                    // capped at what remains. Example: AmountLeft 121.00 with 60.50 remaining
                    // gives a settle of 60.50.
                    decimal settle = RetainerSettlement == RetainerSettlement.SettleCompletely ? retainer.AmountLeft : Math.Min(retainer.AmountLeft, remaining);
                    // A retainer with nothing left is skipped. Once capped settling has used up
                    // the remaining amount, later retainers are skipped as well.
                    if (settle <= 0) continue;
                    // Settle includes VAT, so it is divided by 1 plus the rate. Continuing the
                    // example at 0.21: 60.50 / 1.21 = 50.00, which is added as a line of -50.00.
                    decimal amount = Math.Round(settle / (1 + retainer.VatPercentage), 2, MidpointRounding.AwayFromZero);
                    Add(LineType.DeductRetainer, "[%t.+deductretainer%]", -amount, retainer.VatPercentage, retainerId: retainer.Id);
                    // The remaining amount is reduced by the new deduction line's AmountInclVat,
                    // negated.
                    remaining -= lines.Last().AmountInclVat * -1;
                    // These retainers are passed to WriteFinalInvoice on Save.
                    _settledRetainers.Add(retainer);
                }
            }
            // Remind-invoice lines come last, at VAT 0, after the retainer loop, so they do not
            // change the remaining amount used there.
            foreach (var remind in concept.GetAllRemindInvoices())
                Add(LineType.RemindInvoice, StringTools.JoinSkipEmpty(" ", "[%t.+remindinvoice%]", remind.Item1.Number), remind.Item2, 0, remindInvoiceId: remind.Item1.Id);
            return lines;
        }

        #endregion

        /// <summary>A credit concept that credits this invoice in full: its activities, disbursements and fixed amounts.</summary>
        public CreditConceptInvoice CreateCreditConceptInvoice()
        {
            // The credit copies the header, then becomes a non-debit concept with no number,
            // today's date and a link to this invoice, and settles no retainers.
            var credit = new CreditConceptInvoice();
            credit.CopyHeaderFrom(this);
            credit.IsDebet = false;
            credit.Number = string.Empty;
            credit.Date = DateTime.Today;
            credit.CreditedInvoiceId = Id;
            credit.RetainerSettlement = RetainerSettlement.None;
            credit.ShowRetainerSettlement = false;
            credit.IsDefaultClosingSentence = true;
            // Only items not yet credited are added, so a second credit does not take back what an
            // earlier one already did.
            credit.AddActivities(InvoicedActivities.Where(a => !a.IsCredited).Select(a => a.Id));
            credit.AddDisbursements(InvoicedDisbursements.Where(d => !d.IsCredited).Select(d => d.Id));
            foreach (FixedTurnover fixedTurnover in GetAllFixedTurnovers().Where(ft => !ft.IsCredited))
            {
                // Each fixed amount not yet credited is copied onto the credit and linked back to
                // this invoice through DebetInvoiceId.
                FixedTurnover copy = fixedTurnover.Copy(credit.Id, -1);
                copy.DebetInvoiceId = Id;
                credit.AddFixedTurnover(copy);
            }
            return credit;
        }

        public override void Save()
        {
            // The final write happens only for an invoice made of a concept that the caller has
            // switched to non-concept; every other case saves the header through the base class.
            if (_fromConcept && !IsConcept)
            {
                InvoiceLogic.WriteFinalInvoice(this, _settledRetainers);
                // Once written, the flags are cleared, so the totals now come from the stored
                // columns and a later Save takes the base path.
                _fromConcept = false;
                _concept.IsConcept = false;
            }
            else
            {
                base.Save();
            }
        }

        /// <summary>Writes the header with the totals; used once when the invoice is made final.</summary>
        internal void SaveHeader()
        {
            // The live totals are stored first, because these getters return the stored values
            // once _fromConcept is cleared.
            StoredTotal = TotalAmount;
            StoredTotalExclVat = TotalExclVat;
            // Its concept may have been saved ("Opslaan als concept") after this invoice was made of it: then its row is updated.
            if (!_concept.IsNew) IsNew = false;
            base.Save();
            // After the base save, the stored totals are written to the Invoices row by GUID with
            // a separate update, and then the fixed amounts are saved.
            using (IDbUpdateCommand cmd = DataCommandFactory.Instance.GetUpdateDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddValue("InvoicesTotal", StoredTotal);
                cmd.AddValue("InvoicesTotalExclVat", StoredTotalExclVat);
                cmd.Where.AddWhere("InvoicesGUID", Id);
                cmd.Execute();
            }
            SaveFixedTurnovers();
        }

        /// <summary>
        /// The cast holds in this class because GetAllLines only ever assigns a List.
        /// </summary>
        internal IList<InvoiceLine> Lines => (IList<InvoiceLine>)GetAllLines();

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            base.ReadFields(cmd);
            // The caches are cleared so a reloaded invoice reads its lines again and reports its
            // stored totals.
            _lines = null;
            _activities = null;
            _disbursements = null;
            _fromConcept = false;
        }

        #region Labels

        /// <summary>
        /// One TagLinks instance serves every invoice; each call is keyed by the invoice Id.
        /// </summary>
        private static readonly TagLinks TagLinksOfInvoices = new TagLinks("InvoiceTags", "Invoice");

        public void AddTag(Tag tag) => TagLinksOfInvoices.Add(Id, tag);
        public void RemoveTag(Tag tag) => TagLinksOfInvoices.Remove(Id, tag);
        public IEnumerable<Tag> GetAllTags() => TagLinksOfInvoices.GetAll(Id);

        #endregion

        /// <summary>
        /// The text joins number, date and client name; Client?. keeps a missing client from
        /// throwing.
        /// </summary>
        public override string ToString() => StringTools.JoinSkipEmpty(" ", Number, Norlania.Library.Converters.NorlaniaToStringConverter.DateToString(Date), Client?.LastNameFirstName);
    }
}
