/*
 * Keeps the ids a concept invoice bills in four lists, one per kind, loaded lazily from
 * ConceptInvoiceItems on first use and rewritten in full on Save. Callers change the lists only
 * through the Add, Remove and Set methods, because the public id properties return copies.
 * Invoices to remind of are also cached as FinalInvoice objects next to their ids. Save and Delete
 * each run inside one transaction, and ReadFields drops both caches so a reloaded invoice reads
 * its items again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// An invoice being made: the activities and disbursements it will bill (on a credit concept:
    /// the invoiced activities and disbursements it credits), its fixed amounts, the unpaid invoices
    /// it reminds of and the retainers it may settle (table ConceptInvoiceItems).
    /// </summary>
    public class ConceptInvoice : Invoice
    {
        /// <summary>
        /// Each kind is an index into _items and the number stored as ConceptInvoiceItemsKind; Save
        /// loops from 0 to 3, so the kinds must stay these four consecutive numbers.
        /// </summary>
        private const int ActivityItem = 0, DisbursementItem = 1, RemindInvoiceItem = 2, RetainerItem = 3;

        /// <summary>
        /// Null until the first Items call and set back to null by ReadFields.
        /// </summary>
        private List<Guid>[] _items;
        /// <summary>
        /// Cache of loaded invoices by id; ids read from the database have no entry until
        /// GetAllRemindInvoices creates one.
        /// </summary>
        private Dictionary<Guid, FinalInvoice> _remindInvoices = new Dictionary<Guid, FinalInvoice>();

        public ConceptInvoice()
        {
            Id = Guid.NewGuid();
        }

        public ConceptInvoice(Guid id) : base(id) { }

        private List<Guid> Items(int kind)
        {
            // All four lists are built in one query on first access to any kind; a new invoice has
            // no stored rows, so it skips the query.
            if (_items == null)
            {
                _items = new[] { new List<Guid>(), new List<Guid>(), new List<Guid>(), new List<Guid>() };
                if (!IsNew)
                {
                    using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                    {
                        cmd.TableName = "ConceptInvoiceItems";
                        cmd.AddField("ConceptInvoiceItemsKind");
                        cmd.AddField("ConceptInvoiceItemsItemGUID");
                        cmd.Where.AddWhere("ConceptInvoiceItemsInvoiceGUID", Id);
                        cmd.Execute();
                        while (cmd.Read())
                            _items[cmd.GetInteger("ConceptInvoiceItemsKind")].Add(cmd.GetGuid("ConceptInvoiceItemsItemGUID"));
                    }
                }
            }
            return _items[kind];
        }

        private static void AddItem(List<Guid> items, Guid id)
        {
            // Ignores the empty id and duplicates, so each list holds distinct non-empty ids;
            // adding the same id twice keeps one.
            if (id != Guid.Empty && !items.Contains(id)) items.Add(id);
        }

        /// <summary>A copy of the ids; change them through Add/RemoveActivity.</summary>
        public override ICollection<Guid> ActivityIds => Items(ActivityItem).ToList();
        public override ICollection<Guid> DisbursementIds => Items(DisbursementItem).ToList();
        public ICollection<Guid> SettleableRetainerIds => Items(RetainerItem).ToList();

        public void AddActivity(Guid id) => AddItem(Items(ActivityItem), id);
        /// <summary>
        /// Removing an id that is not in the list does nothing.
        /// </summary>
        public void RemoveActivity(Guid id) => Items(ActivityItem).Remove(id);
        public void AddActivities(IEnumerable<Guid> ids) { foreach (Guid id in ids) AddActivity(id); }
        public void AddDisbursement(Guid id) => AddItem(Items(DisbursementItem), id);
        public void RemoveDisbursement(Guid id) => Items(DisbursementItem).Remove(id);
        public void AddDisbursements(IEnumerable<Guid> ids) { foreach (Guid id in ids) AddDisbursement(id); }

        #region Unpaid invoices to remind of

        public void AddRemindInvoice(FinalInvoice invoice)
        {
            // A duplicate id is not added again, but the cached object is still replaced with the
            // one given.
            AddItem(Items(RemindInvoiceItem), invoice.Id);
            _remindInvoices[invoice.Id] = invoice;
        }

        public void RemoveRemindInvoice(FinalInvoice invoice)
        {
            Items(RemindInvoiceItem).Remove(invoice.Id);
            _remindInvoices.Remove(invoice.Id);
        }

        /// <summary>
        /// Compares by id only, so another object for the same invoice also counts.
        /// </summary>
        public bool ContainsRemindInvoice(FinalInvoice invoice) => Items(RemindInvoiceItem).Contains(invoice.Id);

        /// <summary>Each unpaid invoice with the amount that is still to be paid on it.</summary>
        public IList<Tuple<FinalInvoice, decimal>> GetAllRemindInvoices()
        {
            return Items(RemindInvoiceItem).Select(id =>
            {
                // An id with no cached object is loaded by creating FinalInvoice(id) and cached,
                // so later calls reuse it; AmountToPay is read again on each call.
                if (!_remindInvoices.TryGetValue(id, out FinalInvoice invoice))
                    _remindInvoices[id] = invoice = new FinalInvoice(id);
                return Tuple.Create(invoice, invoice.AmountToPay);
            }).ToList();
        }

        #endregion

        #region Retainers

        /// <summary>The client's retainers with an amount left, for the invoice's case or for no case, oldest first.</summary>
        public IList<Retainer> GetAvailableRetainers()
        {
            // Retainers already chosen are kept below even when their case differs, but the query
            // still drops deleted ones, those of another client and those with nothing left.
            var chosen = new HashSet<Guid>(Items(RetainerItem));
            return Lists.EntityRows.Read<Retainer>("Retainers", cmd =>
            {
                cmd.Where.AddWhere("RetainersClientGUID", ClientId);
                cmd.Where.AddWhere("RetainersIsDeleted", false);
                cmd.Where.AddWhere("RetainersAmountLeft", 0M, DbFieldComparer.GreaterThan);
                cmd.AddOrderByField("RetainersDate");
            }).Where(r => chosen.Contains(r.Id) || CaseId == Guid.Empty || r.CaseId == Guid.Empty || r.CaseId == CaseId).ToList();
        }

        public void SetSettleableRetainers(IEnumerable<Guid> retainerIds)
        {
            // The choice is replaced, not added to; empty ids and duplicates are dropped by
            // AddItem.
            Items(RetainerItem).Clear();
            foreach (Guid id in retainerIds) AddItem(Items(RetainerItem), id);
        }

        /// <summary>Chooses every available retainer to settle, when the invoice settles retainers at all.</summary>
        public void SetDefaultSettleableRetainers()
        {
            // With RetainerSettlement None the choice is cleared instead of filled.
            SetSettleableRetainers(RetainerSettlement == RetainerSettlement.None ? new List<Guid>() : GetAvailableRetainers().Select(r => r.Id).ToList());
        }

        #endregion

        /// <summary>The date of the latest activity on the invoice, or the invoice date when it has none.</summary>
        public DateTime GetLastActivityDateOrElseInvoiceDate()
        {
            List<Guid> ids = Items(ActivityItem);
            if (ids.Count == 0) return Date;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                // A debit concept holds ids of Activities, a credit concept ids of
                // InvoicedActivities; column names are built from the chosen table name.
                cmd.TableName = IsDebet ? "Activities" : "InvoicedActivities";
                cmd.AddMax(cmd.TableName + "Date");
                cmd.Where.AddWhere(cmd.TableName + "GUID", ids);
                cmd.Execute();
                // A MinValue result falls back to the invoice date.
                DateTime last = cmd.ReadScalarAsDateTime();
                return last == DateTime.MinValue ? Date : last;
            }
        }

        public override ICollection<Guid> GetAllCaseIds()
        {
            // Starts from the base case ids and adds the distinct cases of the activities and
            // disbursements, querying only kinds with ids; the empty id is removed at the end, so
            // items without a case add nothing.
            var ids = new HashSet<Guid>(base.GetAllCaseIds());
            foreach (var pair in new[] { Tuple.Create("Activities", ActivityItem), Tuple.Create("Disbursements", DisbursementItem) })
            {
                string table = IsDebet ? pair.Item1 : "Invoiced" + pair.Item1;
                List<Guid> items = Items(pair.Item2);
                if (items.Count == 0) continue;
                using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    cmd.TableName = table;
                    cmd.Distinct = true;
                    cmd.AddField(table + "CaseGUID");
                    cmd.Where.AddWhere(table + "GUID", items);
                    cmd.Execute();
                    while (cmd.Read()) ids.Add(cmd.GetGuid(table + "CaseGUID"));
                }
            }
            ids.Remove(Guid.Empty);
            return ids.ToList();
        }

        /// <summary>Saves the concept; one that has been made final (IsConcept off) is saved as the final invoice and is left alone here.</summary>
        public override void Save()
        {
            // Once final the invoice is saved as a final invoice elsewhere, so a concept Save
            // would write outdated concept rows.
            if (!IsConcept) return;
            Transactions.Run(() =>
            {
                // The invoice row is saved first, then the fixed amounts; item rows are then
                // deleted and inserted again, one per id in each list, so removed ids vanish.
                // Inside the transaction a failure keeps the old rows.
                base.Save();
                SaveFixedTurnovers();
                DeleteItems(Id);
                for (int kind = 0; kind < 4; kind++)
                {
                    foreach (Guid itemId in Items(kind))
                    {
                        using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
                        {
                            cmd.TableName = "ConceptInvoiceItems";
                            // Rows are recreated on each save, so each gets a new id.
                            cmd.AddValue("ConceptInvoiceItemsGUID", Guid.NewGuid());
                            cmd.AddValue("ConceptInvoiceItemsLastModifiedTime", DateTime.Now);
                            cmd.AddValue("ConceptInvoiceItemsInvoiceGUID", Id);
                            cmd.AddValue("ConceptInvoiceItemsKind", kind);
                            cmd.AddValue("ConceptInvoiceItemsItemGUID", itemId);
                            cmd.Execute();
                        }
                    }
                }
            });
        }

        /// <summary>Deletes the concept with its fixed amounts, payments entered with it and custom e-mail.</summary>
        public override void Delete()
        {
            Transactions.Run(() =>
            {
                // Items, stored fixed amounts (new ones have no row), payments not deleted and the
                // e-mail go first; the invoice row itself only when it was ever stored.
                DeleteItems(Id);
                foreach (FixedTurnover fixedTurnover in GetAllFixedTurnovers().Where(ft => !ft.IsNew))
                    fixedTurnover.Delete();
                foreach (Payment payment in Lists.EntityRows.Read<Payment>("Payments", cmd =>
                {
                    cmd.Where.AddWhere("PaymentsInvoiceGUID", Id);
                    cmd.Where.AddWhere("PaymentsIsDeleted", false);
                }))
                    payment.Delete();
                Email?.Delete();
                if (!IsNew) base.Delete();
            });
        }

        /// <summary>
        /// Static and internal so the items can be removed with only the invoice id.
        /// </summary>
        internal static void DeleteItems(Guid invoiceId)
        {
            using (IDbDeleteCommand cmd = DataCommandFactory.Instance.GetDeleteDataCommand())
            {
                cmd.TableName = "ConceptInvoiceItems";
                cmd.Where.AddWhere("ConceptInvoiceItemsInvoiceGUID", invoiceId);
                cmd.Execute();
            }
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            base.ReadFields(cmd);
            // Both caches are dropped so the next access reads the items and remind invoices of
            // the reloaded invoice again.
            _items = null;
            _remindInvoices = new Dictionary<Guid, FinalInvoice>();
        }
    }
}
