/*
 * Abstract base for invoices in the Invoices table. It holds the header shared by concepts and
 * final invoices, the letter texts and e-mail addresses used when an invoice is sent, and the
 * fixed amounts (FixedTurnover rows) on the invoice. The client, the custom e-mail and the fixed
 * amounts are loaded lazily on first access and cached in fields that ReadFields resets, so a
 * reload never keeps stale copies. Fixed amounts are added, changed or removed only in memory;
 * removals are queued and reach the database only when a subclass calls SaveFixedTurnovers.
 * CreateInstance reads the concept and debit flags to open the right subclass for an id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// An invoice (table Invoices): a concept (ConceptInvoice, debit or credit) that holds what it
    /// will bill, or a final invoice (FinalInvoice) with its printed lines and totals. A concept and
    /// the final invoice made of it share the id.
    /// </summary>
    public abstract class Invoice : BusinessObject, IEditableLetter, IHasEmail
    {
        /// <summary>
        /// Backs ClientId. The setter clears _client when the id changes, so the Client getter
        /// reloads the matching client.
        /// </summary>
        private Guid _clientId;
        /// <summary>
        /// The cached client, created lazily by the Client getter.
        /// </summary>
        private Client _client;
        private Email _email;
        /// <summary>
        /// Needed because a null _email is a valid result (no custom message). This flag separates
        /// that case from "not read yet".
        /// </summary>
        private bool _emailRead;
        /// <summary>
        /// Null means not loaded yet. GetAllFixedTurnovers fills it and ReadFields sets it back to
        /// null.
        /// </summary>
        internal List<FixedTurnover> _fixedTurnovers;
        /// <summary>
        /// Amounts removed by UpdateFixedAmount, kept until SaveFixedTurnovers deletes the saved
        /// ones.
        /// </summary>
        internal readonly List<FixedTurnover> _removedFixedTurnovers = new List<FixedTurnover>();

        protected Invoice() { }

        protected Invoice(Guid id) : base(id) { }

        protected override string Table => "Invoices";

        protected override bool SoftDelete => true;

        #region Header

        public virtual DateTime Date { get; set; } = DateTime.Today;
        public string Number { get; set; } = string.Empty;
        public Guid ClientId
        {
            get { return _clientId; }
            set
            {
                // Only a different id drops the cached client; assigning the same id keeps it.
                if (value != _clientId) _client = null;
                _clientId = value;
            }
        }
        public virtual Client Client
        {
            // An empty id always gives null. Otherwise the cached client is used, or a Client is
            // built once from the id and cached.
            get { return _clientId == Guid.Empty ? null : _client ?? (_client = new Client(_clientId)); }
            set
            {
                _client = value;
                // Keeps the id and the object in step; assigning null sets the id to Empty, so the
                // getter then returns null.
                _clientId = value?.Id ?? Guid.Empty;
            }
        }
        public Guid CaseId { get; set; }
        public Guid CompanyId { get; set; }
        public Guid EmployeeId { get; set; }
        public Language Language { get; set; } = Language.Dutch;
        public bool NoVat { get; set; }
        public bool OutsideEU { get; set; }
        /// <summary>An address other than the client's, e.g. the legal aid board or a court; empty for the client's own.</summary>
        public string Address { get; set; } = string.Empty;
        public virtual string Concerning { get; set; } = string.Empty;
        public virtual string CaseNumbers { get; set; } = string.Empty;
        public virtual string YourReference { get; set; } = string.Empty;
        public string OurReference { get; set; } = string.Empty;
        public virtual string IntroducingSentence { get; set; } = string.Empty;
        public virtual string ClosingSentence { get; set; } = string.Empty;
        public bool IsDefaultClosingSentence { get; set; } = true;
        public int PayWithinDays { get; set; }
        public string Memo { get; set; } = string.Empty;
        public bool IsConcept { get; set; } = true;
        public virtual bool IsDebet { get; set; } = true;
        /// <summary>On a credit invoice: the final invoice it credits as a whole.</summary>
        public Guid CreditedInvoiceId { get; set; }
        public RetainerSettlement RetainerSettlement { get; set; } = RetainerSettlement.None;
        public bool ShowRetainerSettlement { get; set; }
        public Guid RecofaRetainerRequestId { get; set; }
        public SendingMethodType SendingMethod { get; set; }
        public string EConnectExternalId { get; set; } = string.Empty;
        public string EConnectConsignmentId { get; set; } = string.Empty;
        public virtual decimal AmountPaid { get; set; }
        public bool IsCredited { get; set; }
        public bool IsUncollectable { get; set; }
        public bool DoNotRemind { get; set; }
        public DateTime LastPaymentDate { get; set; }
        public DateTime LastReminderDate { get; set; }
        public ReminderType LastReminderType { get; set; } = ReminderType.None;

        /// <summary>The amounts stored with the invoice (final invoices); a concept computes them when made final.</summary>
        protected decimal StoredTotal { get; set; }
        protected decimal StoredTotalExclVat { get; set; }
        protected bool StoredIsPaid { get; set; }

        /// <summary>
        /// Worked out anew on each access from CompanyId and EmployeeId, so changing either changes
        /// the sender.
        /// </summary>
        public ILetterSender Sender => LetterSender.For(CompanyId, EmployeeId);

        #endregion

        #region Letter texts and e-mail

        /// <summary>The closing sentence from the settings, by debit or credit and the invoice's language.</summary>
        public string DefaultClosingSentence => Configuration.Instance.GetSettingAsLanguageString(IsDebet ? "ClosingDefaultInvoice" : "ClosingCreditInvoice", Language);

        /// <summary>
        /// Returns the settings text while IsDefaultClosingSentence is set, and the edited text
        /// otherwise.
        /// </summary>
        public virtual string GetClosingSentence() => IsDefaultClosingSentence ? DefaultClosingSentence : ClosingSentence;

        /// <summary>Puts the default closing sentence in ClosingSentence when the default is chosen and it is there.</summary>
        public void SetDefaultClosingSentenceIfApplicable()
        {
            // ClosingSentence is left as it is unless the default is chosen and the settings give
            // a non-empty sentence for this language and invoice kind.
            if (IsDefaultClosingSentence && !string.IsNullOrEmpty(DefaultClosingSentence))
                ClosingSentence = DefaultClosingSentence;
        }

        public Email Email
        {
            get
            {
                // The message is read at most once per load. A new invoice has no stored row, so
                // it gets null without a query.
                if (!_emailRead)
                {
                    _email = IsNew ? null : Email.ReadFor("EmailsInvoiceGUID", Id);
                    _emailRead = true;
                }
                return _email;
            }
        }

        public MailAddressCollection GetEmailTo() => ILetterObjectLogic.GetEmailTo(this);
        public MailAddressCollection GetEmailCc() => ILetterObjectLogic.GetEmailCc(this);
        public MailAddressCollection GetEmailBcc() => ILetterObjectLogic.GetEmailBcc(this);

        #endregion

        #region Fixed amounts

        public virtual ICollection<FixedTurnover> GetAllFixedTurnovers()
        {
            // A new invoice starts with an empty list. A saved one reads its non-deleted rows,
            // ordered by OrderNumber, and the list is cached until ReadFields runs again.
            if (_fixedTurnovers == null)
                _fixedTurnovers = IsNew ? new List<FixedTurnover>() : Lists.EntityRows.Read<FixedTurnover>("FixedTurnover", cmd =>
                {
                    cmd.Where.AddWhere("FixedTurnoverInvoiceGUID", Id);
                    cmd.Where.AddWhere("FixedTurnoverIsDeleted", false);
                    cmd.AddOrderByField("FixedTurnoverOrderNumber");
                });
            return _fixedTurnovers;
        }

        public void AddFixedTurnover(FixedTurnover fixedTurnover)
        {
            var all = GetAllFixedTurnovers();
            fixedTurnover.InvoiceId = Id;
            // The new amount gets the number after the highest one, not the count plus one. With
            // numbers 1, 2 and 5 it gets 6; on an empty list it gets 1. Gaps are never closed.
            fixedTurnover.OrderNumber = all.Count == 0 ? 1 : all.Max(ft => ft.OrderNumber) + 1;
            all.Add(fixedTurnover);
        }

        /// <summary>Adds a fixed amount (excluding VAT and office costs) and returns its id.</summary>
        public Guid AddFixedAmount(Guid caseId, TurnoverType type, string description, decimal amount, decimal vatPercentage, decimal officeCostsPercentage)
        {
            // The id is set here rather than on save, so the caller can pass it to
            // UpdateFixedAmount before the invoice is saved.
            var fixedTurnover = new FixedTurnover
            {
                Id = Guid.NewGuid(), CaseId = caseId, Type = type, Description = description ?? string.Empty,
                Amount = amount, VatPercentage = vatPercentage, OfficeCostsPercentage = officeCostsPercentage,
            };
            AddFixedTurnover(fixedTurnover);
            return fixedTurnover.Id;
        }

        /// <summary>Changes a fixed amount added before; an amount of zero removes it.</summary>
        public void UpdateFixedAmount(Guid id, string description, decimal amount, decimal vatPercentage, decimal officeCostsPercentage)
        {
            FixedTurnover fixedTurnover = GetAllFixedTurnovers().FirstOrDefault(ft => ft.Id == id);
            // An unknown id is silently ignored.
            if (fixedTurnover == null) return;
            // An amount of zero removes the line and queues it for deletion. A line that was never
            // saved is simply dropped later, because SaveFixedTurnovers skips IsNew rows.
            if (amount == 0)
            {
                GetAllFixedTurnovers().Remove(fixedTurnover);
                _removedFixedTurnovers.Add(fixedTurnover);
                return;
            }
            fixedTurnover.Description = description ?? string.Empty;
            fixedTurnover.Amount = amount;
            fixedTurnover.VatPercentage = vatPercentage;
            fixedTurnover.OfficeCostsPercentage = officeCostsPercentage;
        }

        /// <summary>Whether the invoice is addressed to the legal aid board (it bills the board's part of a pro deo case).</summary>
        public bool IsCouncilOfLegalAid => GetAllFixedTurnovers().Any(ft => ft.Type == TurnoverType.CouncilLegalAidContribution || ft.Type == TurnoverType.BasisBedrag);

        #endregion

        /// <summary>
        /// Each subclass supplies the ids of the activities and disbursements it bills.
        /// </summary>
        public abstract ICollection<Guid> ActivityIds { get; }
        public abstract ICollection<Guid> DisbursementIds { get; }

        /// <summary>The cases the invoice bills: its own case and those of its lines.</summary>
        public virtual ICollection<Guid> GetAllCaseIds()
        {
            // Collects the case ids of all fixed amounts plus the invoice's own CaseId. The set
            // drops duplicates, and removing Empty skips lines or an invoice without a case. For
            // example, CaseId A with lines on A, B and none gives [A, B].
            var ids = new HashSet<Guid>(GetAllFixedTurnovers().Select(ft => ft.CaseId)) { CaseId };
            ids.Remove(Guid.Empty);
            return ids.ToList();
        }

        #region Persistence

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Date = cmd.GetDateTime("InvoicesDate");
            Number = cmd.GetString("InvoicesNumber");
            ClientId = cmd.GetGuid("InvoicesClientGUID");
            CaseId = cmd.GetGuid("InvoicesCaseGUID");
            CompanyId = cmd.GetGuid("InvoicesCompanyGUID");
            EmployeeId = cmd.GetGuid("InvoicesEmployeeGUID");
            CreditedInvoiceId = cmd.GetGuid("InvoicesCreditedInvoiceGUID");
            RecofaRetainerRequestId = cmd.GetGuid("InvoicesRecofaRetainerRequestGUID");
            Language = (Language)cmd.GetInteger("InvoicesLanguage");
            // The column stores the opposite (taxable), so the value is inverted here and inverted
            // back in WriteFields.
            NoVat = !cmd.GetBoolean("InvoicesIsTaxable");
            OutsideEU = cmd.GetBoolean("InvoicesNoVatOutsideEU");
            Address = cmd.GetString("InvoicesAddress");
            Concerning = cmd.GetString("InvoicesConcerning");
            CaseNumbers = cmd.GetString("InvoicesCaseNumbers");
            YourReference = cmd.GetString("InvoicesYourReference");
            OurReference = cmd.GetString("InvoicesOurReference");
            IntroducingSentence = cmd.GetString("InvoicesIntroducingSentence");
            ClosingSentence = cmd.GetString("InvoicesClosingSentence");
            IsDefaultClosingSentence = cmd.GetBoolean("InvoicesIsDefaultClosingSentence");
            PayWithinDays = cmd.GetInteger("InvoicesPayWithinDays");
            Memo = cmd.GetString("InvoicesMemo");
            IsConcept = cmd.GetBoolean("InvoicesIsConcept");
            IsDebet = cmd.GetBoolean("InvoicesIsDebet");
            RetainerSettlement = (RetainerSettlement)cmd.GetInteger("InvoicesRetainerSettlement");
            ShowRetainerSettlement = cmd.GetBoolean("InvoicesShowRetainerSettlement");
            SendingMethod = (SendingMethodType)cmd.GetInteger("InvoicesSendingMethod");
            EConnectExternalId = cmd.GetString("InvoicesEConnectExternalId");
            EConnectConsignmentId = cmd.GetString("InvoicesEConnectConsignmentId");
            StoredTotal = cmd.GetDecimal("InvoicesTotal");
            StoredTotalExclVat = cmd.GetDecimal("InvoicesTotalExclVat");
            AmountPaid = cmd.GetDecimal("InvoicesAmountPaid");
            // The paid state is stored as an integer, and only 1 counts as paid.
            StoredIsPaid = cmd.GetInteger("InvoicesIsPaid") == 1;
            IsCredited = cmd.GetBoolean("InvoicesIsCredited");
            IsUncollectable = cmd.GetBoolean("InvoicesIsUncollectable");
            DoNotRemind = cmd.GetBoolean("InvoicesDoNotRemind");
            LastPaymentDate = cmd.GetDateTime("InvoicesLastPaymentDate");
            LastReminderDate = cmd.GetDateTime("InvoicesLastReminderDate");
            LastReminderType = ReminderType.GetByDbValue(cmd.GetInteger("InvoicesLastReminderType"));
            // Clears every cache after a reload, so the fixed amounts and the e-mail are read
            // again and any pending removals are discarded.
            _fixedTurnovers = null;
            _removedFixedTurnovers.Clear();
            _emailRead = false;
        }

        /// <summary>Writes the header; the amounts and paid state are written by the final invoice and the payments.</summary>
        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            // Read once into a local variable. This may create the Client from ClientId, and it
            // fills the company-name and last-name columns below.
            Client client = Client;
            cmd.AddValue("InvoicesDate", Date);
            cmd.AddValue("InvoicesNumber", Number ?? string.Empty);
            cmd.AddValue("InvoicesClientGUID", DbValue.Of(ClientId));
            cmd.AddValue("InvoicesCaseGUID", DbValue.Of(CaseId));
            cmd.AddValue("InvoicesCompanyGUID", DbValue.Of(CompanyId));
            cmd.AddValue("InvoicesEmployeeGUID", DbValue.Of(EmployeeId));
            cmd.AddValue("InvoicesCreditedInvoiceGUID", DbValue.Of(CreditedInvoiceId));
            cmd.AddValue("InvoicesRecofaRetainerRequestGUID", DbValue.Of(RecofaRetainerRequestId));
            cmd.AddValue("InvoicesLanguage", (int)Language);
            cmd.AddValue("InvoicesIsTaxable", !NoVat);
            cmd.AddValue("InvoicesNoVatOutsideEU", OutsideEU);
            cmd.AddValue("InvoicesAddress", DbValue.Text(Address));
            // The company name is filled only for a company client; otherwise, and when there is
            // no client, an empty string is written.
            cmd.AddValue("InvoicesCompanyName", client == null || !client.IsCompany ? string.Empty : client.CompanyFullName);
            cmd.AddValue("InvoicesLastName", client == null ? string.Empty : client.LastNameCommaPrefix);
            cmd.AddValue("InvoicesConcerning", DbValue.Text(Concerning));
            cmd.AddValue("InvoicesCaseNumbers", DbValue.Text(CaseNumbers));
            cmd.AddValue("InvoicesYourReference", DbValue.Text(YourReference));
            cmd.AddValue("InvoicesOurReference", DbValue.Text(OurReference));
            cmd.AddValue("InvoicesIntroducingSentence", DbValue.Text(IntroducingSentence));
            cmd.AddValue("InvoicesClosingSentence", DbValue.Text(ClosingSentence));
            cmd.AddValue("InvoicesIsDefaultClosingSentence", IsDefaultClosingSentence);
            cmd.AddValue("InvoicesPayWithinDays", PayWithinDays);
            cmd.AddValue("InvoicesMemo", DbValue.Text(Memo));
            cmd.AddValue("InvoicesIsConcept", IsConcept);
            cmd.AddValue("InvoicesIsDebet", IsDebet);
            cmd.AddValue("InvoicesRetainerSettlement", (int)RetainerSettlement);
            cmd.AddValue("InvoicesShowRetainerSettlement", ShowRetainerSettlement);
            cmd.AddValue("InvoicesSendingMethod", (int)SendingMethod);
            cmd.AddValue("InvoicesEConnectExternalId", DbValue.Text(EConnectExternalId));
            cmd.AddValue("InvoicesEConnectConsignmentId", DbValue.Text(EConnectConsignmentId));
            cmd.AddValue("InvoicesDoNotRemind", DoNotRemind);
            // Each header save marks the row as not deleted.
            cmd.AddValue("InvoicesIsDeleted", false);
        }

        /// <summary>Saves the fixed amounts of the invoice and deletes those removed from it.</summary>
        protected void SaveFixedTurnovers()
        {
            // Each amount is pointed at this invoice's id before it is saved, including any added
            // without AddFixedTurnover.
            foreach (FixedTurnover fixedTurnover in GetAllFixedTurnovers())
            {
                fixedTurnover.InvoiceId = Id;
                fixedTurnover.Save();
            }
            // Only removed rows that already exist in the database are deleted. The queue is
            // cleared afterwards, so a second save does not delete them again.
            foreach (FixedTurnover removed in _removedFixedTurnovers.Where(ft => !ft.IsNew))
                removed.Delete();
            _removedFixedTurnovers.Clear();
        }

        /// <summary>Copies the header (not the id or the amounts) from another invoice.</summary>
        internal void CopyHeaderFrom(Invoice other)
        {
            // The fields left out are the id, IsConcept, the amounts, the paid, credited and
            // uncollectable state, the payment and reminder dates, the e-mail external ids and the
            // fixed amounts. Setting ClientId drops the cached client when it differs.
            Date = other.Date; Number = other.Number; ClientId = other.ClientId; CaseId = other.CaseId;
            CompanyId = other.CompanyId; EmployeeId = other.EmployeeId; CreditedInvoiceId = other.CreditedInvoiceId;
            RecofaRetainerRequestId = other.RecofaRetainerRequestId; Language = other.Language; NoVat = other.NoVat;
            OutsideEU = other.OutsideEU; Address = other.Address; Concerning = other.Concerning; CaseNumbers = other.CaseNumbers;
            YourReference = other.YourReference; OurReference = other.OurReference; IntroducingSentence = other.IntroducingSentence;
            ClosingSentence = other.ClosingSentence; IsDefaultClosingSentence = other.IsDefaultClosingSentence;
            PayWithinDays = other.PayWithinDays; Memo = other.Memo; IsDebet = other.IsDebet;
            RetainerSettlement = other.RetainerSettlement; ShowRetainerSettlement = other.ShowRetainerSettlement;
            SendingMethod = other.SendingMethod; DoNotRemind = other.DoNotRemind;
        }

        /// <summary>Opens the invoice as what it is: a final invoice, or a debit or credit concept.</summary>
        public static Invoice CreateInstance(Guid id)
        {
            // Reads only the two flags needed to pick the subclass. A missing row throws
            // DataNotFoundException.
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesIsConcept");
                cmd.AddField("InvoicesIsDebet");
                cmd.Where.AddWhere("InvoicesGUID", id);
                cmd.Execute();
                if (!cmd.Read())
                    throw new Norlania.DataAccess.DataNotFoundException("Invoices", id);
                // A non-concept is always a FinalInvoice, whatever its debit flag. The debit flag
                // only decides between the two concept kinds.
                if (!cmd.GetBoolean("InvoicesIsConcept")) return new FinalInvoice(id);
                if (cmd.GetBoolean("InvoicesIsDebet")) return new DebetConceptInvoice(id);
                return new CreditConceptInvoice(id);
            }
        }

        /// <summary>The final invoice a concept becomes: its lines and totals, not yet saved.</summary>
        public static FinalInvoice CreateFinalInvoice(ConceptInvoice concept) => FinalInvoice.FromConcept(concept);

        /// <summary>
        /// Opens the invoice through CreateInstance, so the matching subclass's Delete runs. An
        /// unknown id throws before anything is deleted.
        /// </summary>
        public static void Delete(Guid id) => CreateInstance(id).Delete();

        #endregion
    }
}
