/*
 * Models a payment reminder to a client, with its letter fields, its costs and the set of final
 * invoices it covers. It is saved to Reminders, with link rows in ReminderInvoices. Invoice ids,
 * invoice objects, the client and the email are loaded on first use and cached; changing the
 * invoice set or reloading the fields clears the dependent caches. Save stamps TotalAmount from
 * the current invoices and costs, rewrites the link rows and, for a non-concept reminder, updates
 * the last reminder on those invoices, all inside Transactions.Run. ResetPaymentsAndReminders
 * recomputes that invoice state separately, given only a reminder id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Mail;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.DataTypes;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A payment reminder (table Reminders) to a client for unpaid final invoices (ReminderInvoices),
    /// with administration costs, statutory collection costs and interest. Making it final records
    /// the reminder on its invoices (last reminder date and kind).
    /// </summary>
    public class Reminder : BusinessObject, IEditableLetter, IHasEmail, ITaggable
    {
        /// <summary>
        /// Shared by all reminders; tags are linked by reminder Id through ReminderTags.
        /// </summary>
        private static readonly TagLinks TagLinksOfReminders = new TagLinks("ReminderTags", "Reminder");

        private Guid _clientId;
        private Client _client;
        /// <summary>
        /// Null until first asked for; Ids() fills it from the database or, for a new reminder,
        /// with an empty list.
        /// </summary>
        private List<Guid> _invoiceIds;
        /// <summary>
        /// Cache of the invoice objects for _invoiceIds; cleared whenever the id set changes.
        /// </summary>
        private List<FinalInvoice> _invoices;
        private Email _email;
        /// <summary>
        /// Tells a loaded null email apart from one not yet read, so a reminder without email is
        /// queried only once.
        /// </summary>
        private bool _emailRead;

        public Reminder()
        {
            // A new reminder gets a fresh non-empty Id at construction.
            Id = Guid.NewGuid();
        }

        public Reminder(Guid id) : base(id) { }

        protected override string Table => "Reminders";

        protected override bool SoftDelete => true;

        public Guid ClientId
        {
            get { return _clientId; }
            set
            {
                // Setting a different client drops the cached Client, so the next read loads the
                // new one.
                if (value != _clientId) _client = null;
                _clientId = value;
            }
        }
        /// <summary>
        /// Null for an empty client id; otherwise the client is created once and kept until
        /// ClientId changes.
        /// </summary>
        public virtual Client Client => _clientId == Guid.Empty ? null : _client ?? (_client = new Client(_clientId));
        public virtual DateTime Date { get; set; } = DateTime.Today;
        public ReminderType Type { get; set; } = ReminderType.FirstReminder;
        public Language Language { get; set; } = Language.Dutch;
        public bool IsConcept { get; set; } = true;
        /// <summary>The address the reminder is sent to; empty for the client's own.</summary>
        public virtual string Address { get; set; } = string.Empty;
        public string CompanyName { get; set; } = string.Empty;
        public string FirstName { get; set; } = string.Empty;
        public string Initials { get; set; } = string.Empty;
        public string LastNamePrefix { get; set; } = string.Empty;
        public string LastName { get; set; } = string.Empty;
        public string StreetName { get; set; } = string.Empty;
        public string StreetNumber { get; set; } = string.Empty;
        public string PostalCode { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
        public string Concerning { get; set; } = string.Empty;
        public string OurReference { get; set; } = string.Empty;
        public virtual string YourReference { get; set; } = string.Empty;
        public virtual string IntroducingSentence { get; set; } = string.Empty;
        public string ClosingSentence { get; set; } = string.Empty;
        public bool IsDefaultClosingSentence { get; set; } = true;
        public decimal AdministrationCosts { get; set; }
        public decimal CollectionCosts { get; set; }
        public decimal InterestCosts { get; set; }
        /// <summary>The amount asked as stored with the reminder; see CurrentTotalAmount.</summary>
        public decimal TotalAmount { get; set; }

        #region Invoices

        /// <summary>
        /// Returns a copy, so changing it does not touch the reminder; AddInvoice and RemoveInvoice
        /// change the set.
        /// </summary>
        public ICollection<Guid> InvoiceIds => Ids().ToList();

        private List<Guid> Ids()
        {
            if (_invoiceIds == null)
            {
                _invoiceIds = new List<Guid>();
                // A new reminder has no stored links, so no query is run.
                if (!IsNew)
                {
                    using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
                    {
                        cmd.TableName = "ReminderInvoices";
                        cmd.AddField("ReminderInvoicesInvoiceGUID");
                        cmd.Where.AddWhere("ReminderInvoicesReminderGUID", Id);
                        // Links flagged IsDeleted are skipped.
                        cmd.Where.AddWhere("ReminderInvoicesIsDeleted", false);
                        cmd.Execute();
                        while (cmd.Read()) _invoiceIds.Add(cmd.GetGuid("ReminderInvoicesInvoiceGUID"));
                    }
                }
            }
            return _invoiceIds;
        }

        public void AddInvoice(Guid invoiceId)
        {
            // Empty ids and ids already present are ignored, so adding the same invoice twice
            // keeps one link.
            if (invoiceId != Guid.Empty && !Ids().Contains(invoiceId))
            {
                Ids().Add(invoiceId);
                // The cached invoice objects no longer match the id set and are read again on next
                // use.
                _invoices = null;
            }
        }

        public void AddInvoices(IEnumerable<Guid> invoiceIds)
        {
            // Goes through AddInvoice one id at a time, so empty and duplicate ids are skipped
            // here too.
            foreach (Guid id in invoiceIds) AddInvoice(id);
        }

        public void RemoveInvoice(Guid invoiceId)
        {
            // The cache is cleared only when the id was actually in the set.
            if (Ids().Remove(invoiceId)) _invoices = null;
        }

        public virtual IEnumerable<FinalInvoice> GetInvoices()
        {
            if (_invoices == null)
            {
                // Invoices come sorted by date, and Sender takes the first of that order.
                var filter = new DatabaseLayer.DataFilters.InvoiceFilter { InvoiceIds = Ids().ToList(), SortByDate = true };
                var list = new FinalInvoiceList();
                // With no ids the list stays empty and no query is run.
                if (Ids().Count > 0) list.ReadList(filter);
                _invoices = list;
            }
            return _invoices;
        }

        /// <summary>The payments made on the reminder's invoices.</summary>
        public ICollection<Guid> PaymentIds
        {
            get
            {
                // No invoices means no payments, answered without a query.
                if (Ids().Count == 0) return new List<Guid>();
                return EntityRows.Read<Payment>("Payments", cmd =>
                {
                    // Matches payments on any of the reminder's invoice ids.
                    cmd.Where.AddWhere("PaymentsInvoiceGUID", Ids());
                    cmd.Where.AddWhere("PaymentsIsDeleted", false);
                }).Select(p => p.Id).ToList();
            }
        }

        /// <summary>
        /// These sums feed CurrentTotalAmount: invoices of 1000 with 400 paid, plus 15
        /// administration, 40 collection and 5 interest costs, give 660.
        /// </summary>
        public decimal InvoicesSum => GetInvoices().Sum(invoice => invoice.TotalAmount);
        public decimal PaymentsSum => GetInvoices().Sum(invoice => invoice.AmountPaid);
        /// <summary>What is open on the invoices plus the costs and interest of the reminder.</summary>
        public decimal CurrentTotalAmount => InvoicesSum - PaymentsSum + AdministrationCosts + CollectionCosts + InterestCosts;

        /// <summary>
        /// A case shared by several invoices is listed once.
        /// </summary>
        public ICollection<Guid> GetCaseIds() => GetInvoices().SelectMany(invoice => invoice.GetAllCaseIds()).Distinct().ToList();

        #endregion

        #region Letter

        /// <summary>The sender of the first invoice reminded of, else the office.</summary>
        public ILetterSender Sender
        {
            get
            {
                FinalInvoice first = GetInvoices().FirstOrDefault();
                return first == null ? LetterSender.Office : first.Sender;
            }
        }

        string ILetterObject.Concerning => Concerning;
        DateTime ILetterObject.Date => Date;

        /// <summary>
        /// Uses the reminder type's standard sentence in the reminder's language unless a custom
        /// sentence was chosen.
        /// </summary>
        public virtual string GetClosingSentence() => IsDefaultClosingSentence ? Type.GetClosingSentence(Language) : ClosingSentence;

        public Email Email
        {
            get
            {
                if (!_emailRead)
                {
                    // A new reminder has no email yet and is not queried.
                    _email = IsNew ? null : Email.ReadFor("EmailsReminderGUID", Id);
                    _emailRead = true;
                }
                return _email;
            }
        }

        /// <summary>
        /// Recipients are worked out by ILetterObjectLogic from this reminder.
        /// </summary>
        public MailAddressCollection GetEmailTo() => ILetterObjectLogic.GetEmailTo(this);
        public MailAddressCollection GetEmailCc() => ILetterObjectLogic.GetEmailCc(this);
        public MailAddressCollection GetEmailBcc() => ILetterObjectLogic.GetEmailBcc(this);

        public void AddTag(Tag tag) => TagLinksOfReminders.Add(Id, tag);
        public void RemoveTag(Tag tag) => TagLinksOfReminders.Remove(Id, tag);
        public IEnumerable<Tag> GetAllTags() => TagLinksOfReminders.GetAll(Id);

        #endregion

        #region Persistence

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            ClientId = cmd.GetGuid(Column("ClientGUID"));
            Date = cmd.GetDateTime(Column("Date"));
            // Type and Language are stored as integers and turned back into their types here.
            Type = ReminderType.GetByDbValue(cmd.GetInteger(Column("Type")));
            Language = (Language)cmd.GetInteger(Column("Language"));
            IsConcept = cmd.GetBoolean(Column("IsConcept"));
            Address = cmd.GetString(Column("Address"));
            CompanyName = cmd.GetString(Column("CompanyName"));
            FirstName = cmd.GetString(Column("FirstName"));
            Initials = cmd.GetString(Column("Initials"));
            LastNamePrefix = cmd.GetString(Column("LastNamePrefix"));
            LastName = cmd.GetString(Column("LastName"));
            StreetName = cmd.GetString(Column("StreetName"));
            StreetNumber = cmd.GetString(Column("StreetNumber"));
            PostalCode = cmd.GetString(Column("PostalCode"));
            City = cmd.GetString(Column("City"));
            Country = cmd.GetString(Column("Country"));
            Concerning = cmd.GetString(Column("Concerning"));
            OurReference = cmd.GetString(Column("OurReference"));
            YourReference = cmd.GetString(Column("YourReference"));
            IntroducingSentence = cmd.GetString(Column("IntroducingSentence"));
            ClosingSentence = cmd.GetString(Column("ClosingSentence"));
            IsDefaultClosingSentence = cmd.GetBoolean(Column("IsDefaultClosingSentence"));
            AdministrationCosts = cmd.GetDecimal(Column("AdministrationCosts"));
            CollectionCosts = cmd.GetDecimal(Column("CollectionCosts"));
            InterestCosts = cmd.GetDecimal(Column("InterestCosts"));
            TotalAmount = cmd.GetDecimal(Column("TotalAmount"));
            // A reload drops the cached invoice ids, invoices and email so they are read again for
            // the loaded Id.
            _invoiceIds = null;
            _invoices = null;
            _emailRead = false;
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("ClientGUID"), DbValue.Of(ClientId));
            cmd.AddValue(Column("Date"), Date);
            cmd.AddValue(Column("Type"), Type.DbValue);
            // Language is written as its integer value, which ReadFields casts back.
            cmd.AddValue(Column("Language"), (int)Language);
            cmd.AddValue(Column("IsConcept"), IsConcept);
            cmd.AddValue(Column("Address"), DbValue.Text(Address));
            cmd.AddValue(Column("CompanyName"), DbValue.Text(CompanyName));
            cmd.AddValue(Column("FirstName"), DbValue.Text(FirstName));
            cmd.AddValue(Column("Initials"), DbValue.Text(Initials));
            cmd.AddValue(Column("LastNamePrefix"), DbValue.Text(LastNamePrefix));
            cmd.AddValue(Column("LastName"), DbValue.Text(LastName));
            cmd.AddValue(Column("StreetName"), DbValue.Text(StreetName));
            cmd.AddValue(Column("StreetNumber"), DbValue.Text(StreetNumber));
            cmd.AddValue(Column("PostalCode"), DbValue.Text(PostalCode));
            cmd.AddValue(Column("City"), DbValue.Text(City));
            cmd.AddValue(Column("Country"), DbValue.Text(Country));
            cmd.AddValue(Column("Concerning"), DbValue.Text(Concerning));
            cmd.AddValue(Column("OurReference"), DbValue.Text(OurReference));
            cmd.AddValue(Column("YourReference"), DbValue.Text(YourReference));
            cmd.AddValue(Column("IntroducingSentence"), DbValue.Text(IntroducingSentence));
            cmd.AddValue(Column("ClosingSentence"), DbValue.Text(ClosingSentence));
            cmd.AddValue(Column("IsDefaultClosingSentence"), IsDefaultClosingSentence);
            // The invoice and payment sums are computed from the current invoices at write time
            // and stored as snapshots; ReadFields does not read them back.
            cmd.AddValue(Column("InvoicesSum"), InvoicesSum);
            cmd.AddValue(Column("PaymentsSum"), PaymentsSum);
            cmd.AddValue(Column("AdministrationCosts"), AdministrationCosts);
            cmd.AddValue(Column("CollectionCosts"), CollectionCosts);
            cmd.AddValue(Column("InterestCosts"), InterestCosts);
            // TotalAmount as set by Save just before, equal to CurrentTotalAmount at that moment.
            cmd.AddValue(Column("TotalAmount"), TotalAmount);
            // IsDeleted is written as false on every insert or update.
            cmd.AddValue(Column("IsDeleted"), false);
        }

        /// <summary>Saves the reminder with its invoices; a final reminder is recorded on each of them.</summary>
        public override void Save()
        {
            // TotalAmount is fixed before writing, so the stored amount matches the invoices and
            // costs at this save.
            TotalAmount = CurrentTotalAmount;
            Transactions.Run(() =>
            {
                base.Save();
                // All link rows of the reminder are deleted and then inserted again from the
                // current id set, which takes added and removed invoices into account in one pass.
                using (IDbDeleteCommand cmd = DataCommandFactory.Instance.GetDeleteDataCommand())
                {
                    cmd.TableName = "ReminderInvoices";
                    cmd.Where.AddWhere("ReminderInvoicesReminderGUID", Id);
                    cmd.Execute();
                }
                foreach (Guid invoiceId in Ids())
                {
                    using (IDbInsertCommand cmd = DataCommandFactory.Instance.GetInsertDataCommand())
                    {
                        cmd.TableName = "ReminderInvoices";
                        // Each link row gets its own new id and the current time.
                        cmd.AddValue("ReminderInvoicesGUID", Guid.NewGuid());
                        cmd.AddValue("ReminderInvoicesLastModifiedTime", DateTime.Now);
                        cmd.AddValue("ReminderInvoicesReminderGUID", Id);
                        cmd.AddValue("ReminderInvoicesInvoiceGUID", invoiceId);
                        cmd.AddValue("ReminderInvoicesIsDeleted", false);
                        cmd.Execute();
                    }
                }
                // Only a sent reminder counts as the invoices' last reminder; saving a concept
                // leaves them unchanged.
                if (!IsConcept)
                    ReminderLogic.UpdateLastReminder(Ids());
            });
        }

        public DataValidation DeleteValidation()
        {
            // Always exactly one question and never an error, so deletion is confirmed rather than
            // blocked; the wording depends on whether the reminder was already sent.
            var validation = new DataValidation { ShowDoYouWantToContinueQuestion = false };
            validation.AddMessage(IsConcept ? "Weet u zeker dat u deze conceptherinnering wilt verwijderen?"
                : "Deze herinnering is al verstuurd. Weet u zeker dat u deze herinnering wilt verwijderen?", DataValidationEnumeration.Question);
            return validation;
        }

        public static void Delete(Guid id) => new Reminder(id).Delete();

        /// <summary>Records again on the invoices of a (deleted) reminder their last reminder, from the final reminders left.</summary>
        public static void ResetPaymentsAndReminders(Guid reminderId)
        {
            // The link rows are read without an IsDeleted filter, so the invoices of a deleted
            // reminder are still found.
            var invoiceIds = new List<Guid>();
            using (IDbSelectCommand cmd = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "ReminderInvoices";
                cmd.AddField("ReminderInvoicesInvoiceGUID");
                cmd.Where.AddWhere("ReminderInvoicesReminderGUID", reminderId);
                cmd.Execute();
                while (cmd.Read()) invoiceIds.Add(cmd.GetGuid("ReminderInvoicesInvoiceGUID"));
            }
            // Last reminders are updated first, then each invoice's payment state is recomputed.
            ReminderLogic.UpdateLastReminder(invoiceIds);
            foreach (Guid invoiceId in invoiceIds)
                InvoiceLogic.UpdatePaymentState(invoiceId);
        }

        #endregion
    }
}
