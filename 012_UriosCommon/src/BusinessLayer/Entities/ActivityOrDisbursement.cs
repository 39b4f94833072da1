/*
 * Each line and its per-client share rows are read, cached and written here; the shares are read
 * lazily, and Save writes the line, its shares and the deletion of removed shares in one
 * transaction. Which shares survive a save depends on call order: SetClientRelationship marks
 * clients as set explicitly, and Save reads those marks when the line is new or its case changed.
 * The static helpers open or read lines and then call Save, so moving lines and reapplying ratios
 * follow the same share rules.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// Base of activities and disbursements: a dated line of a case, split over the case's paying
    /// clients (TClient rows), billed for a fraction (IsBilled, 0 to 1) and kept with IsDeleted.
    /// A new line, or one moved to another case, takes the shares of its case unless the shares
    /// were set with SetClientRelationship.
    /// </summary>
    public abstract class ActivityOrDisbursement<TClient> : BusinessObject, IActivityOrDisbursement, ITaggable
        where TClient : ItemClient, new()
    {
        private Guid _caseId;
        /// <summary>
        /// The case id as last read or saved; Save compares CaseId with it to tell whether the line
        /// moved to another case.
        /// </summary>
        private Guid _savedCaseId;
        /// <summary>
        /// Cached Case object for _caseId, built on first use of Case or handed in by UseCase.
        /// </summary>
        private Case _case;
        /// <summary>
        /// Null until Clients is first read; ReadFields sets it back to null so a reopened line
        /// reads its shares again.
        /// </summary>
        private List<TClient> _clients;
        /// <summary>
        /// Shares taken out of Clients whose rows are deleted on the next Save; cleared after it.
        /// </summary>
        private readonly List<TClient> _removedClients = new List<TClient>();
        /// <summary>
        /// Clients given a share through SetClientRelationship since the last Save; when non-empty,
        /// a case change keeps these instead of copying the case's shares.
        /// </summary>
        private readonly HashSet<Guid> _clientsSet = new HashSet<Guid>();

        protected ActivityOrDisbursement() { }

        protected ActivityOrDisbursement(Guid id) : base(id) { }

        public DateTime Date { get; set; } = DateTime.Today;
        public string Description { get; set; } = string.Empty;
        public bool IsCanceled { get; set; }

        /// <summary>The billed fraction, 0 to 1; above 0.005 the line counts as (partly) billed.</summary>
        public decimal PercentageIsBilled { get; set; }

        /// <summary>
        /// Example: 0.005 counts as not billed, 0.006 as billed; ReadNonBilledOfCase uses the same
        /// 0.005 bound.
        /// </summary>
        public bool IsBilled => PercentageIsBilled > 0.005M;

        public Guid CaseId
        {
            get { return _caseId; }
            set
            {
                // Setting the same id keeps the cached case; only a real change drops it.
                if (value != _caseId) _case = null;
                _caseId = value;
            }
        }

        /// <summary>
        /// Null for an empty case id, otherwise a Case built once and kept until CaseId changes.
        /// </summary>
        public Case Case => _caseId == Guid.Empty ? null : _case ?? (_case = new Case(_caseId));

        /// <summary>"tijdregel" or "verschot", for messages.</summary>
        protected abstract string Noun { get; }

        /// <summary>The labels of the line (ActivityTags, DisbursementTags).</summary>
        protected abstract TagLinks Tags { get; }

        public void AddTag(Tag tag) => Tags.Add(Id, tag);
        public void RemoveTag(Tag tag) => Tags.Remove(Id, tag);
        public IEnumerable<Tag> GetAllTags() => Tags.GetAll(Id);

        protected override bool SoftDelete => true;

        public IList<TClient> Clients => _clients ?? (_clients = ReadClients());

        internal string TableName => Table;

        /// <summary>Gives the line its case object, read once for many lines.</summary>
        internal void UseCase(Case loadedCase)
        {
            // A null case or one with another id is ignored, so the cache always matches _caseId.
            if (loadedCase != null && loadedCase.Id == _caseId) _case = loadedCase;
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            // The time part is dropped, as in WriteFields.
            Date = cmd.GetDateTime(Column("Date")).Date;
            // Both ids get the read value, so a freshly read line does not count as moved.
            _caseId = _savedCaseId = cmd.GetGuid(Column("CaseGUID"));
            // Both caches may belong to the previous row, so they are reloaded on next use.
            _case = null;
            _clients = null;
            Description = cmd.GetString(Column("Description"));
            IsCanceled = cmd.GetBoolean(Column("IsCanceled"));
            PercentageIsBilled = cmd.GetDecimal(Column("IsBilled"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("Date"), Date.Date);
            cmd.AddValue(Column("CaseGUID"), CaseId);
            cmd.AddValue(Column("Description"), Description);
            cmd.AddValue(Column("IsCanceled"), IsCanceled);
            cmd.AddValue(Column("IsBilled"), PercentageIsBilled);
            // Each write stores the line as not deleted.
            cmd.AddValue(Column("IsDeleted"), false);
        }

        /// <summary>
        /// The line's shares as parties of its case: each client's link to the case, carrying the
        /// line's share as its Percentage.
        /// </summary>
        public ICollection<IClientRelationship> GetAllPartyRelationships()
        {
            var result = new List<IClientRelationship>();
            foreach (TClient share in Clients)
            {
                // An existing party of the case is reused; otherwise an unsaved party is made so
                // every share still appears.
                CaseClient party = CaseClient.GetCaseClient(CaseId, share.ClientId) ?? new CaseClient { CaseId = CaseId, ClientId = share.ClientId };
                // The line's share replaces the case percentage on the returned party.
                party.Percentage = share.Percentage;
                result.Add(new Case.ClientRelationship(party, DataStatus.Unchanged));
            }
            return result;
        }

        /// <summary>Sets the share (a fraction of one) of a client in this line.</summary>
        public void SetClientRelationship(Guid clientId, decimal percentage)
        {
            // A second call for the same client updates its share instead of adding a duplicate.
            TClient share = Clients.FirstOrDefault(c => c.ClientId == clientId);
            if (share == null)
            {
                share = new TClient { ClientId = clientId };
                Clients.Add(share);
            }
            share.Percentage = percentage;
            _clientsSet.Add(clientId);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            if (CaseId == Guid.Empty)
                validation.AddMessage("U heeft geen dossier geselecteerd.", DataValidationEnumeration.Error);
            return validation;
        }

        public override void Save()
        {
            // A new line counts as a case change, so it always goes through the share rules below.
            bool caseChanged = IsNew || CaseId != _savedCaseId;
            if (caseChanged)
            {
                // Example: a line moved from case A to case B with no explicit shares drops all
                // its shares and takes B's; if only client X was set explicitly, every other share
                // is dropped and X's share is kept.
                if (_clientsSet.Count == 0)
                    TakeSharesOfCase();
                else
                    foreach (TClient share in Clients.Where(c => !_clientsSet.Contains(c.ClientId)).ToList())
                        RemoveShare(share);
            }
            Transactions.Run(() =>
            {
                // The line is written first; each share then gets the line's Id before it is
                // saved.
                base.Save();
                foreach (TClient share in Clients)
                {
                    share.ItemId = Id;
                    share.Save();
                }
                // Shares that were never saved have no row, so only saved ones are deleted.
                foreach (TClient share in _removedClients.Where(c => !c.IsNew))
                    share.Delete();
            });
            // Reset after the transaction so the next Save starts with no pending removals, no
            // explicit clients and the current case as saved.
            _removedClients.Clear();
            _clientsSet.Clear();
            _savedCaseId = CaseId;
        }

        /// <summary>Deletes the line with its client shares.</summary>
        public override void Delete()
        {
            // Only saved shares have rows to delete; they go before the line itself.
            foreach (TClient share in Clients.Where(c => !c.IsNew))
                share.Delete();
            base.Delete();
        }

        /// <summary>
        /// A (partly) billed line can't be deleted; any other deletion is asked for confirmation.
        /// </summary>
        public virtual DataValidation DeleteValidation()
        {
            var validation = new DataValidation { ShowDoYouWantToContinueQuestion = false };
            // Uses IsBilled, so a line billed for 0.004 can still be deleted.
            if (IsBilled)
                validation.AddMessage("Deze " + Noun + " is (gedeeltelijk) gedeclareerd en kan daarom niet worden verwijderd.", DataValidationEnumeration.Error);
            else
                validation.AddMessage("Weet u zeker dat u deze " + Noun + " wilt verwijderen?", DataValidationEnumeration.Question);
            return validation;
        }

        /// <summary>The lines of a case that are not deleted and not billed at all.</summary>
        internal static List<T> ReadNonBilledOfCase<T>(Guid caseId) where T : ActivityOrDisbursement<TClient>, new()
        {
            // A throwaway instance supplies the table name, which prefixes every column name.
            string table = new T().Table;
            return EntityRows.Read<T>(table, cmd =>
            {
                cmd.Where.AddWhere(table + "CaseGUID", caseId);
                cmd.Where.AddWhere(table + "IsDeleted", false);
                // Strictly below 0.005, the lines for which IsBilled is false; cancelled lines are
                // included, and GetListOfNonBilledDisbursementsByCase filters those out.
                cmd.Where.AddWhere(table + "IsBilled", 0.005m, DbFieldComparer.LessThan);
            });
        }

        /// <summary>
        /// Moves lines to another case, where they take that case's client shares. Nothing moves
        /// when one of them is (partly) billed.
        /// </summary>
        internal static bool MoveToCase<T>(ICollection<Guid> ids, Guid caseId, string plural, out string message) where T : ActivityOrDisbursement<TClient>, new()
        {
            message = string.Empty;
            if (caseId == Guid.Empty)
            {
                message = "U heeft geen dossier gekozen.";
                return false;
            }
            // All lines are opened before checking, so the count covers the whole selection: with
            // 5 selected and 2 billed the message reads "2 van de 5" and none move.
            var items = ids.Select(id =>
            {
                var item = new T();
                item.Open(id);
                return item;
            }).ToList();
            int billed = items.Count(item => item.IsBilled);
            if (billed > 0)
            {
                message = $"{billed} van de {items.Count} geselecteerde {plural} zijn (gedeeltelijk) gedeclareerd en kunnen niet naar een ander dossier worden verplaatst.";
                return false;
            }
            // All moves share one transaction; each freshly opened line has no explicit shares, so
            // its Save takes the new case's shares.
            Transactions.Run(() =>
            {
                foreach (T item in items)
                {
                    item.CaseId = caseId;
                    item.Save();
                }
            });
            return true;
        }

        /// <summary>Gives every line of the case that is not billed yet the given client shares.</summary>
        internal static void ApplyClientRatio<T>(Guid caseId, IDictionary<Guid, decimal> percentages) where T : ActivityOrDisbursement<TClient>, new()
        {
            foreach (T item in ReadNonBilledOfCase<T>(caseId))
            {
                // Example: with {A: 0.6, B: 0.4} and a line that had shares for A and C, A becomes
                // 0.6, B is added with 0.4 and C is removed.
                foreach (KeyValuePair<Guid, decimal> pair in percentages)
                    item.SetClientRelationship(pair.Key, pair.Value);
                foreach (TClient share in item.Clients.Where(c => !percentages.ContainsKey(c.ClientId)).ToList())
                    item.RemoveShare(share);
                // The case is unchanged, so Save keeps the shares exactly as set here.
                item.Save();
            }
        }

        /// <summary>
        /// The share leaves the list at once; its row is deleted on the next Save.
        /// </summary>
        private void RemoveShare(TClient share)
        {
            Clients.Remove(share);
            _removedClients.Add(share);
        }

        private void TakeSharesOfCase()
        {
            // Every current share goes first, so a line without a case ends up with no shares.
            foreach (TClient share in Clients.ToList())
                RemoveShare(share);
            if (CaseId == Guid.Empty) return;
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "CaseForClient";
                cmd.AddField("CaseForClientClientGUID");
                cmd.AddField("CaseForClientPercentage");
                cmd.Where.AddWhere("CaseForClientCaseGUID", CaseId);
                cmd.Where.AddWhere("CaseForClientIsDeleted", false);
                // Only the case's non-deleted parties with a positive percentage become shares,
                // with that percentage copied as is.
                cmd.Where.AddWhere("CaseForClientPercentage", 0m, DbFieldComparer.GreaterThan);
                cmd.Execute();
                while (cmd.Read())
                    Clients.Add(new TClient { ClientId = cmd.GetGuid("CaseForClientClientGUID"), Percentage = cmd.GetDecimal("CaseForClientPercentage") });
            }
        }

        private List<TClient> ReadClients()
        {
            // A new line has no share rows yet, so no query is run for it.
            if (IsNew) return new List<TClient>();
            // An instance used only for its table and item column names.
            var probe = new TClient();
            return EntityRows.Read<TClient>(probe.TableName, cmd =>
            {
                cmd.Where.AddWhere(probe.ItemColumn, Id);
                cmd.Where.AddWhere(probe.TableName + "IsDeleted", false);
            });
        }
    }
}
