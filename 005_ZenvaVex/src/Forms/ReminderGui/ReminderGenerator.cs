using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataServices;
using Norlania.DataAccess.Database;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using System;
using System.Collections.Generic;
using System.Linq;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace ZenvaVex.Forms.ReminderGui
{
    /// <summary>
    /// This class encapsulates the actual creation of one or more Reminders, based
    /// on the user input.
    /// </summary>
    internal class ReminderGenerator
    {
        /// <summary>
        /// Identifier of the wizard page for a single client.
        /// </summary>
        private const uint Enum_ClientPage = 0x10000000u;

        /// <summary>
        /// Identifier of the wizard page for first reminders.
        /// </summary>
        private const uint Enum_FirstReminderPage = 0x20000000u;

        /// <summary>
        /// Identifier of the wizard page for second reminders.
        /// </summary>
        private const uint Enum_SecondReminderPage = 0x30000000u;

        /// <summary>
        /// Identifier of the wizard page for final reminders.
        /// </summary>
        private const uint Enum_FinalReminderPage = 0x40000000u;

        /// <summary>
        /// The wizard session with all user input.
        /// </summary>
        private IPathWizardSession _session;


        /// <summary>
        /// Hide the default constructor.
        /// </summary>
        private ReminderGenerator() { }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="session">The wizard session with uin input.</param>
        public ReminderGenerator(IPathWizardSession session)
        {
            _session = session;
        }

        /// <summary>
        /// Create the Reminder(s).
        /// </summary>
        public ICollection<Reminder> CreateReminders()
        {
            ICollection<Reminder> reminders = null;
            // Only the first choice on the route decides the mode. These identifiers must match
            // the values StartPanel stores as button tags; any other value, including the draft
            // page, falls through and gives an empty list.
            switch (_session.Level1)
            {
                case Enum_ClientPage:
                    reminders = CreateOneReminder();
                    break;

                case Enum_FirstReminderPage:
                    reminders = CreateMultipleReminders(ReminderType.FirstReminder);
                    break;

                case Enum_SecondReminderPage:
                    reminders = CreateMultipleReminders(ReminderType.SecondReminder);
                    break;

                case Enum_FinalReminderPage:
                    reminders = CreateMultipleReminders(ReminderType.FinalReminder);
                    break;
            }
            // Callers always get a collection, never null, so they can iterate without a check.
            if (reminders == null)
            {
                return new List<Reminder>(0);
            }
            return reminders;
        }

        /// <summary>
        /// Create one Reminder.
        /// </summary>
        private ICollection<Reminder> CreateOneReminder()
        {
            var reminder = new Reminder();
            List<Reminder> reminderList = new List<Reminder>(1);

            // Get the users wishes from the wizard session.
            Guid clientId = _session.GetTypedValue<Guid>(ReminderWizardSession.SessionKeys.ClientId, Guid.Empty);
            // If the session holds no date, the reminder is dated today, so interest runs up to
            // the day of generation.
            DateTime date = _session.GetTypedValue<DateTime>(ReminderWizardSession.SessionKeys.ReminderDate, DateTime.Today);


            // Fill the reminder object.
            reminder.ClientId = clientId;
            reminder.Date = date;
            reminder.AddInvoices(_session.GetAllValuesTyped<Guid>(ReminderWizardSession.SessionKeys.InvoiceId));
            reminder.Type = _session.GetTypedValue<ReminderType>(ReminderWizardSession.SessionKeys.ReminderType, ReminderType.FirstReminder);
            // The sentences are taken from the client's language here, whereas the batch path
            // keeps Dutch unless the client is found in the non-Dutch lookup.
            reminder.IntroducingSentence = reminder.Type.GetIntroductionSentence(reminder.Client.Language);
            reminder.ClosingSentence = reminder.Type.GetClosingSentence(reminder.Client.Language);

            // Calculate extra costs.
            CalculateLegalInterest(reminder);
            CalculateAdministrationCosts(reminder);

            // Set operation done.
            reminderList.Add(reminder);
            return reminderList;
        }

        /// <summary>
        /// Create reminders for all clients with outstanding invoices.
        /// </summary>
        private ICollection<Reminder> CreateMultipleReminders(ReminderType reminderType)
        {
            var popup = new Norlania.GUI.OnTopProgressMessage();
            try
            {
                // Create progress indicator.
                popup.Show();
                // The popup is closed in the finally block, so it also disappears when reading
                // invoices or clients throws.
                popup.Text = "Bezig met genereren van herinneringen.";

                // Get the user input.
                DateTime date = _session.GetTypedValue<DateTime>(ReminderWizardSession.SessionKeys.ReminderDate, DateTime.Today);
                // The Dutch sentences are computed once outside the loop and reused for every
                // client that is not in the language dictionary.
                string standardIntroductionSentence = reminderType.GetIntroductionSentence(Language.Dutch);
                string standardClosingSentence = reminderType.GetClosingSentence(Language.Dutch);


                // Get all outstanding invoices.
                var filter = new InvoiceFilter();
                filter.InvoiceIds = _session.GetAllValuesTyped<Guid>(ReminderWizardSession.SessionKeys.InvoiceId);
                FinalInvoiceList list = new FinalInvoiceList();
                list.ReadList(filter);

                // Create a list with matching the client id and invoice id.
                NonUniqueHashTable<Guid, Guid> dictionary = new NonUniqueHashTable<Guid, Guid>();
                foreach (FinalInvoice inv in list)
                {
                    dictionary.Add(inv.ClientId, inv.Id);
                }

                // Create the reminder objects.
                var reminders = new List<Reminder>(dictionary.Count);

                // Create a dictionary with all clients that speak a non Dutch language.
                // The values in the dictionary are the language code in which the
                // client id speaks.
                IDictionary<Guid, Language> languages = CreateNonDutchClientLanguageDictionary(dictionary.Keys);
                int i = 0;
                int n = dictionary.Keys.Count;
                foreach (Guid clientId in dictionary.Keys)
                {
                    i++;
                    // Example: with 12 clients the third pass shows "Herinnering 3 van 12".
                    popup.Text = "Bezig met genereren van herinneringen." + System.Environment.NewLine + 
                                 "Herinnering " + i + " van " + n + ".";
                    var reminder = new Reminder();
                    reminder.ClientId = clientId;
                    reminder.Date = date;
                    reminder.AddInvoices(dictionary.GetValues(clientId));
                    reminder.Type = reminderType;

                    // Calculate extra costs.
                    CalculateLegalInterest(reminder);
                    CalculateAdministrationCosts(reminder);

                    // Set the introducing sentences in the language of the client.
                    // If the client is Dutch, then simply use the standard sentence.
                    if (languages.TryGetValue(clientId, out Language language))
                    {
                        reminder.IntroducingSentence = reminderType.GetIntroductionSentence(language);
                        reminder.ClosingSentence = reminderType.GetClosingSentence(language);
                        reminder.Language = language;
                    }
                    else
                    {
                        reminder.IntroducingSentence = standardIntroductionSentence;
                        reminder.ClosingSentence = standardClosingSentence;
                        reminder.Language = Language.Dutch;
                    }

                    reminders.Add(reminder);
                }
                return reminders;
            }
            finally
            {
                popup.Close();
            }
        }

        /// <summary>
        /// Create a dictionary that contains a list of all non Dutch speaking clients, listed according
        /// to their client identity.
        /// The values in the dictionary are the languages of the clients.
        /// This language is used to e.g. obtain the correct translation.
        /// </summary>
        /// <param name="clientIds">The clients we are interested in.</param>
        /// <returns>The dictionary.</returns>
        private static IDictionary<Guid, Language> CreateNonDutchClientLanguageDictionary(IEnumerable<Guid> clientIds)
        {
            // Get all clients that match the filter.
            var filter = new ClientFilter();
            filter.ClientIds = clientIds;
            filter.NonDutch = true;
            ClientList clients = new ClientList();
            clients.ReadList(filter);

            // Build the dictionary.
            IDictionary<Guid, Language> dictionary = new Dictionary<Guid, Language>(clients.Count);
            foreach (Client client in clients)
            {
                // Duplicate client rows are skipped, so that Add cannot throw on a key already
                // present.
                if (!dictionary.ContainsKey(client.Id))
                {
                    dictionary.Add(client.Id, client.Language);
                }
            }
            return dictionary;
        }


        /// <summary>
        /// Calculate and set the legal interest.
        /// </summary>
        /// <param name="reminder">The reminder to set.</param>
        public static void CalculateLegalInterest(Reminder reminder)
        {
            // Check if we need to calculate.
            if (!reminder.Type.AddLegalInterest)
            {
                reminder.InterestCosts = 0;
                return;
            }

            // Get the number of days to wait, before legal interest is safe to charge over invoices.
            int daysToAdd = Configuration.Instance.GetSettingAsInteger(Constants.ReminderLegalInterestDays, 30);
            InterestMethod method = (InterestMethod)Configuration.Instance.GetSettingAsByte(Constants.ReminderLegalInterestMethod, (byte)InterestMethod.ActualDays);

            // Calculate legal interest.
            var interest = new InterestCalculator();
            // Companies and consumers are charged different statutory rates, so the client's kind
            // selects the rate.
            interest.ConsumerOrTrading = reminder.Client.IsCompany ? ConsumerOrTrading.Trading : ConsumerOrTrading.Consumer;
            interest.EndDate = reminder.Date;
            interest.InterestMethod = method;

            // Remember when legal interest was calculated for each invoice.
            var legalInterestDates = new Dictionary<Guid, DateTime>(reminder.GetInvoices().Count());

            // Calculate legal interest over the invoices.
            foreach (FinalInvoice invoice in reminder.GetInvoices())
            {
                interest.AddMutation(invoice.Date.AddDays(daysToAdd), invoice.TotalAmount, invoice.Number, invoice.Id);
                // Add throws if the same invoice occurs twice in the reminder.
                legalInterestDates.Add(invoice.Id, invoice.Date.AddDays(daysToAdd));
            }

            // Get the payments.
            var filter = new PaymentFilter();
            filter.PaymentIds = reminder.PaymentIds;
            PaymentList payments = new PaymentList();
            payments.ReadList(filter);


            // Calculate legal interest over the payments.
            foreach (Payment pay in payments)
            {
                DateTime effectiveDate;
                // A payment on an invoice of this reminder cannot reduce interest before that
                // invoice's interest start date, so the later of the two dates is used.
                if (legalInterestDates.TryGetValue(pay.InvoiceId, out DateTime legalInterestCalculatedDate))
                {
                    effectiveDate = DateTools.Max(pay.Date, legalInterestCalculatedDate);
                }
                else if (pay.Date.Ticks == 0)
                {
                    effectiveDate = reminder.Date;
                }
                else
                {
                    effectiveDate = pay.Date;
                }
                // Payments are entered as negative amounts, so they reduce the balance on which
                // interest accrues from their effective date.
                interest.AddMutation(effectiveDate, -pay.Amount, Constants.InterestPaidOnInvoiceSentenceId, pay.InvoiceId);
            }

            // Set the legal interest.
            reminder.InterestCosts = interest.Calculate();
        }

        /// <summary>
        /// Set the admininistration costs on an Reminder.
        /// </summary>
        /// <param name="reminder">The Reminder to fill.</param>
        public static void CalculateAdministrationCosts(Reminder reminder)
        {
            // Set the administration cost. Can be zero.
            reminder.AdministrationCosts = reminder.Type.AdministrativeCosts;

            // Set the collection costs.
            if (reminder.Type.AddLegalCollectionCost)
            {
                // Collection costs are based on the outstanding balance; invoices of 1000 with 400
                // paid give a base of 600.
                decimal outstandingSum = reminder.InvoicesSum - reminder.PaymentsSum;
                reminder.CollectionCosts = Tools.CollectionCost(outstandingSum);
            }
            else
            {
                reminder.CollectionCosts = 0;
            }
        }
    }
}
