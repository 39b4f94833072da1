/*
 * Routes save and delete notifications from database tables to one event per kind of data, through
 * a single shared instance. Raise looks the table up ignoring case and skips tables it does not
 * know. It hands the event call to DataCommandFactory.AfterCommit, so subscribers hear of a change
 * only after the commit. Several tables feed one event, so a subscriber learns the kind of data,
 * the action and a row id, but not which table changed.
 */
using System;
using System.Collections.Generic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// Tells the open screens that data changed: one event per kind of data, raised with the
    /// record's id whenever a row of one of its tables is saved or deleted.
    /// </summary>
    public class DataChangedEventListener
    {
        /// <summary>
        /// The private constructor makes this the only instance, so all code subscribes and raises
        /// through it.
        /// </summary>
        public static DataChangedEventListener Instance { get; } = new DataChangedEventListener();

        /// <summary>
        /// These are getters, not delegates. An event field holds whatever subscribers it has at
        /// the moment it is read, so storing the field values at construction would keep them null.
        /// Each getter reads the field when the deferred call runs.
        /// </summary>
        private readonly Dictionary<string, Func<DataChangedEventHandler>> _eventsByTable;

        private DataChangedEventListener()
        {
            // Keys must match table names as Raise receives them, spelling included, apart from
            // case; a duplicate key would throw here. Adding a table takes one entry here and, for
            // a new kind of data, one event below.
            _eventsByTable = new Dictionary<string, Func<DataChangedEventHandler>>(StringComparer.OrdinalIgnoreCase)
            {
                { "Activities", () => ActivityChanged }, { "ActivityForClient", () => ActivityChanged },
                { "ActivityTags", () => TagActivityChanged }, { "ActivityAbbreviations", () => ActivityAbbreviationChanged },
                { "Deadlines", () => DeadlineChanged }, { "DeadlineTags", () => TagDeadlineChanged },
                { "DeadlineAbbreviations", () => DeadlineAbbreviationChanged },
                { "Disbursements", () => DisbursementChanged }, { "DisbursementForClient", () => DisbursementChanged },
                { "DisbursementTags", () => TagDisbursementChanged }, { "DisbursementAbbreviations", () => DisbursementAbbreviationChanged },
                { "Cases", () => CaseChanged }, { "CaseForClient", () => CaseChanged }, { "CaseTags", () => TagCaseChanged },
                { "Clients", () => ClientChanged }, { "ContactPersons", () => ClientChanged }, { "ClientTags", () => TagClientChanged }, { "Companies", () => CompanyChanged },
                { "Categaries", () => CaseCategoryChanged }, { "ClientCategaries", () => ClientCategoryChanged },
                { "Lawyers", () => EmployeeChanged }, { "RecofaFactors", () => RecofaFactorsChanged },
                { "ExtraFields", () => ExtraFieldChanged }, { "ExtraFieldValues", () => ExtraFieldValueChanged },
                { "Tags", () => TagChanged }, { "Phases", () => PhaseChanged }, { "Logs", () => LogChanged },
                { "FeePolicies", () => FeePolicyChanged }, { "HourRates", () => HourRateChanged }, { "OfficeCosts", () => OfficeCostsChanged },
                { "IncassoClaims", () => IncassoClaimChanged }, { "Invoices", () => InvoiceChanged }, { "InvoiceLines", () => InvoiceChanged },
                { "Reminders", () => ReminderChanged }, { "Retainers", () => RetainerChanged }, { "EscrowAccount", () => ThirdPartyPaymentChanged },
                { "Roles", () => RoleChanged }, { "MobileDevices", () => MobileDeviceChanged },
            };
        }

        public event DataChangedEventHandler ActivityChanged;
        public event DataChangedEventHandler ActivityAbbreviationChanged;
        public event DataChangedEventHandler CaseCategoryChanged;
        public event DataChangedEventHandler CaseChanged;
        public event DataChangedEventHandler ClientCategoryChanged;
        public event DataChangedEventHandler ClientChanged;
        public event DataChangedEventHandler CompanyChanged;
        public event DataChangedEventHandler DeadlineAbbreviationChanged;
        public event DataChangedEventHandler DeadlineChanged;
        public event DataChangedEventHandler DisbursementAbbreviationChanged;
        public event DataChangedEventHandler DisbursementChanged;
        public event DataChangedEventHandler EmployeeChanged;
        public event DataChangedEventHandler ExtraFieldChanged;
        public event DataChangedEventHandler ExtraFieldValueChanged;
        public event DataChangedEventHandler FeePolicyChanged;
        public event DataChangedEventHandler HourRateChanged;
        public event DataChangedEventHandler IncassoClaimChanged;
        /// <summary>
        /// Invoices and InvoiceLines both raise this, so the id may be that of an invoice line. The
        /// same holds for the other shared events, such as Clients and ContactPersons for
        /// ClientChanged.
        /// </summary>
        public event DataChangedEventHandler InvoiceChanged;
        public event DataChangedEventHandler LogChanged;
        public event DataChangedEventHandler OfficeCostsChanged;
        public event DataChangedEventHandler PhaseChanged;
        public event DataChangedEventHandler RecofaFactorsChanged;
        public event DataChangedEventHandler ReminderChanged;
        public event DataChangedEventHandler RetainerChanged;
        public event DataChangedEventHandler RoleChanged;
        public event DataChangedEventHandler MobileDeviceChanged;
        public event DataChangedEventHandler TagActivityChanged;
        public event DataChangedEventHandler TagCaseChanged;
        public event DataChangedEventHandler TagChanged;
        public event DataChangedEventHandler TagClientChanged;
        public event DataChangedEventHandler TagDeadlineChanged;
        public event DataChangedEventHandler TagDisbursementChanged;
        public event DataChangedEventHandler ThirdPartyPaymentChanged;

        /// <summary>Raises the event of the table's kind of data (tables without one are ignored), inside a transaction after its commit.</summary>
        public void Raise(string table, DataChangedEventArgs.DataAction action, Guid id)
        {
            // The null check is needed because TryGetValue throws on a null key. The handler is
            // looked up and the args are built only when the deferred action runs, and ?.Invoke
            // skips events that have no subscribers.
            if (table != null && _eventsByTable.TryGetValue(table, out Func<DataChangedEventHandler> handler))
                DataCommandFactory.Instance.AfterCommit(() => handler()?.Invoke(this, new DataChangedEventArgs(action, id)));
        }
    }
}
