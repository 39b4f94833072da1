/*
 * Turns the answers stored in an InvoiceWizardSession into a collection of concept invoices.
 * CreateInvoices is the entry point: it fixes the invoice date and default VAT rate in fields,
 * then picks a builder by the session's Level1 kind, and for client invoices the Level4 reason
 * picks one or more further builders. Each builder reads its client, case and amounts from session
 * keys and fills a new invoice. Shared helpers attach case names, numbers and client references,
 * earlier unpaid invoices and retainer settlement settings. A nested singleton caches per
 * case-and-client references from the database, and constructing a generator reloads it.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using Norlania.GUI;
using Norlania.Library.DataStructure;
using Norlania.Library.DataTypes;
using UriosCommon;
using UriosCommon.DatabaseLayer;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataFilters;
using Norlania.DataAccess.DataCommands;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Forms.InvoiceGui
{
    /// <summary>
    /// Holds one wizard session plus the date and VAT rate of the current run. The builders depend
    /// on _invoiceDate and _vatPercentage, which are set only in CreateInvoices, so the private
    /// Create methods must be reached through that method.
    /// </summary>
    internal class InvoiceGenerator
    {
        /// <summary>
        /// Source of every wizard answer read below; set once by the public constructor and only
        /// read afterwards.
        /// </summary>
        private InvoiceWizardSession _session;
        /// <summary>
        /// Loaded from configuration in the private constructor; no method in this class reads it.
        /// </summary>
        private CompanyStructure _companyStructure;
        /// <summary>
        /// Set at the start of each CreateInvoices call and read by the builders as the invoice
        /// date, as the end of the open-ended disbursement range, and as the date for office-cost
        /// and VAT lookups.
        /// </summary>
        private DateTime _invoiceDate;
        /// <summary>
        /// Default VAT rate for _invoiceDate, set by CreateInvoices. Several builders let a session
        /// VatPercentage value override it and drop it to 0 for NoVat clients.
        /// </summary>
        private decimal _vatPercentage;
        /// <summary>
        /// Read once per generator from the InvoiceShowNonPaid setting, false when unset. Most
        /// builders use it to decide whether earlier unpaid invoices are listed, but
        /// CreatePeriodInvoices takes the session's ShowNonPaidInvoices answer instead.
        /// </summary>
        private readonly bool _showNonPaidInvoices = Configuration.Instance.GetSettingAsBoolean("InvoiceShowNonPaid", false);

        /// <summary>
        /// Runs before the public constructor through the this() chain, so the company structure is
        /// loaded before the session is stored.
        /// </summary>
        private InvoiceGenerator()
        {
            _companyStructure = Configuration.Instance.GetCompanyStructure();
        }

        public InvoiceGenerator(InvoiceWizardSession session)
            : this()
        {
            _session = session;
            // Reloads the shared reference cache for this run, so references entered since an
            // earlier generator was built are picked up before any builder calls GetReference.
            YourReferencesCache.Instance.Clear();
        }

        /// <summary>
        /// Returns the invoices for the wizard's Level1 choice, with every Date overwritten by the
        /// chosen invoice date. An unknown Level1 throws NotImplementedException. A known kind
        /// whose builder finds nothing returns an empty collection, not an exception.
        /// </summary>
        public ICollection<ConceptInvoice> CreateInvoices()
        {
            ICollection<ConceptInvoice> invoices = null;

            // The date is read first because the VAT lookup on the next line and every builder
            // depend on it; when the session has no InvoiceDate, today's date is used.
            _invoiceDate = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.InvoiceDate, DateTime.Today);
            _vatPercentage = Vat.GetDefaultRate(_invoiceDate);

            // Client invoices and filtered invoices share CreateClientInvoice, which branches
            // further on Level4. All-clients runs go to period billing. Credits either copy
            // existing final invoices or credit a typed amount.
            switch (_session.Level1)
            {
                case InvoiceWizardSession.InvoiceKindCreateClientInvoice:
                    invoices = CreateClientInvoice();
                    break;

                case InvoiceWizardSession.InvoiceKindCreateFilteredInvoice:
                    invoices = CreateClientInvoice();
                    break;

                case InvoiceWizardSession.InvoiceKindCreateForAllClients:
                    invoices = CreatePeriodInvoices();
                    break;

                case InvoiceWizardSession.InvoiceKindCreateSubscriptionInvoices:
                    invoices = CreateSubscriptionInvoices();
                    break;

                case InvoiceWizardSession.InvoiceKindCreateCreditInvoice:
                    invoices = CreateCreditInvoices();
                    break;

                case InvoiceWizardSession.InvoiceKindCreateSpecialCreditInvoice:
                    invoices = CreateCreditAmountInvoice();
                    break;

                default:
                    invoices = null;
                    break;
            }

            // Only the default branch leaves invoices null, because each builder returns a new
            // list; so this throw is reached only for a Level1 value not listed above.
            if (invoices == null)
            {
                // Noodoplossing! Deze methode is geen 100% representatie van de opties die de InvoiceWizard kan presenteren. Voorlopig ga ik er van uit dat niet als hier dus nog niet gedefinieerd
                throw new NotImplementedException();
            }

            // Overwrites the date on every result, including credit invoices produced by
            // FinalInvoice.CreateCreditConceptInvoice, so all invoices from one run carry the same
            // date.
            foreach (var invoice in invoices)
            {
                invoice.Date = _invoiceDate;
            }

            return invoices;
        }

        /// <summary>
        /// Builds one credit invoice per InvoiceId value stored in the session, in the order the
        /// session returns them. An empty set of ids gives an empty list.
        /// </summary>
        private List<ConceptInvoice> CreateCreditInvoices()
        {
            ICollection<Guid> invoiceIds = _session.GetAllValuesTyped<Guid>(InvoiceWizardSession.SessionKeys.InvoiceId);

            List<ConceptInvoice> invoices = new List<ConceptInvoice>();

            // Each id is loaded as a FinalInvoice inside CreateCreditInvoice, so every id must
            // refer to an existing final invoice.
            foreach (Guid invoiceId in invoiceIds)
            {
                invoices.Add(CreateCreditInvoice(invoiceId));
            }

            return invoices;
        }

        /// <summary>
        /// Wraps the single typed-amount credit in a list so CreateInvoices can treat every kind
        /// alike.
        /// </summary>
        private List<ConceptInvoice> CreateCreditAmountInvoice()
        {
            return new List<ConceptInvoice> {CreateFixedAmountCreditInvoice()};
        }

        /// <summary>
        /// Period billing for all selected clients: one invoice per ClientBillingInformation entry,
        /// so the result count always equals the number of entries. The fee policy of a separately
        /// billed case decides between a fixed-price, disbursements-only or hour-based invoice.
        /// </summary>
        private ICollection<ConceptInvoice> CreatePeriodInvoices()
        {
            var clientWithCases = _session.GetAllValuesTyped<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);

            // Without PeriodStart the period begins at 1 January 2000, which takes in everything
            // up to PeriodEnd; PeriodEnd falls back to the invoice date.
            DateTime periodStart = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.PeriodStart, new DateTime(2000, 1, 1));
            DateTime periodEnd = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.PeriodEnd, _invoiceDate);
            bool printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, true);
            // This session answer, not the _showNonPaidInvoices setting field, controls reminders
            // for period invoices; disbursements default to printed here.
            bool showNonPaidInvoices = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ShowNonPaidInvoices, false);

            OnTopProgressMessage progress = new OnTopProgressMessage();
            List<ConceptInvoice> invoices = new List<ConceptInvoice>();

            // The progress window is shown before the loop and closed in the finally block, so it
            // also closes when a builder throws part way.
            progress.Show();
            try
            {
                var i = 0;
                var max = clientWithCases.Count;
                foreach (ClientBillingInformation billinginfo in clientWithCases)
                {
                    i++;
                    progress.Text = $"Bezig met genereren van conceptdeclaraties.{Environment.NewLine}Declaratie {i} van {max}.";

                    FeePolicy clientFeePolicy = null;

                    // A fee policy is looked up only when the entry bills a separate case with a
                    // non-empty FeePolicyId; otherwise clientFeePolicy stays null and the entry is
                    // billed by the hour.
                    if (billinginfo.UseSeparateCase && billinginfo.Case != null && billinginfo.Case.FeePolicyId != Guid.Empty)
                    {
                        clientFeePolicy = FeePolicyCache.Instance.GetFeePolicyById(billinginfo.Case.FeePolicyId);
                    }

                    // Separate cases on a fixed-price or subscription policy do not get hour
                    // billing. Example: a FixedPrice case with ShowForPeriodBilling set gets its
                    // billable fixed fee; the same case without that flag, or any subscription
                    // case, gets only its disbursements.
                    if (billinginfo.UseSeparateCase && clientFeePolicy != null && (clientFeePolicy.Type == FeePolicyType.FixedPrice || clientFeePolicy.Type.IsSubscription))
                    {
                        // The fixed-price invoice uses the case's current billable fixed fee, the
                        // run's default VAT rate and the chosen period for activities.
                        if (clientFeePolicy.Type == FeePolicyType.FixedPrice && billinginfo.Case.ShowForPeriodBilling)
                        {
                            // Bepaal fixed price van dit dossier
                            invoices.Add(CreateFixedPriceInvoice(billinginfo.Case.GetBillableFixedFee(),
                                                                 billinginfo, printDisbursements, showNonPaidInvoices, _vatPercentage,
                                                                 periodStart, periodEnd));
                        }
                        else
                        {
                            // Subscription cases and fixed-price cases not shown for period
                            // billing fall here, listing only billable disbursements up to the
                            // invoice date.
                            invoices.Add(CreateDisbursementsOnlyInvoice(billinginfo));
                        }
                    }
                    else
                    {
                        // Hour-based billing for the period; this covers clients without a
                        // separate case and separate cases whose policy is neither fixed price nor
                        // subscription.
                        invoices.Add(CreateHourFeeInvoice(billinginfo, periodStart, periodEnd,
                                                          printDisbursements, showNonPaidInvoices));
                    }
                }
            }
            finally
            {
                // Runs whether or not the loop completes, so the window never stays on screen.
                progress.Close();
            }

            return invoices;
        }

        /// <summary>
        /// Collects invoices for one client by the Level4 reason. The reason checks are independent
        /// ifs, and the pro deo reason alone can add up to three invoices: client contribution,
        /// legal aid board and legal costs. If no check matches, the list comes back empty.
        /// </summary>
        private List<ConceptInvoice> CreateClientInvoice()
        {
            List<ConceptInvoice> invoices = new List<ConceptInvoice>();

            // Pro deo: each of the three targets is billed only when its checkbox is set and the
            // related session amount or relationship is present.
            if (InvoiceWizardSession.InvoicereasonProdeo == _session.Level4)
            {
                bool proDeoBillClient = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ProDeoBillClient, false);
                bool proDeoBillCouncilOfLegalAid = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ProDeoBillCouncilOfLegalAid, false);
                bool proDeoBillCompensationOfLegalCost = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ProDeoBillCompensationOfLegalCost, false);

                // The client's own contribution is billed only when it is strictly positive; zero
                // or a negative value adds nothing.
                if (proDeoBillClient && _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ClientContribution,decimal.Zero) > decimal.Zero)
                {
                    invoices.Add(CreateInvoiceClientContribution());
                }

                // A positive TotalPaymentProDeoCase gives the lump-sum legal aid invoice and takes
                // priority; only without it does a positive RvRBasicAmount give the itemised one.
                // Both checks need the council checkbox.
                if (proDeoBillCouncilOfLegalAid && _session.GetTypedValue(InvoiceWizardSession.SessionKeys.TotalPaymentProDeoCase, decimal.Zero) > decimal.Zero)
                {
                    invoices.Add(CreateInvoiceToLegalAidBoard());
                }
                else if (proDeoBillCouncilOfLegalAid && _session.GetTypedValue(InvoiceWizardSession.SessionKeys.RvRBasicAmount, decimal.Zero) > decimal.Zero)
                {
                    invoices.Add(CreateSpecifiedInvoiceToLegalAidBoard());
                }

                // The legal cost invoice is addressed through the stored client relationship, so
                // it is skipped when no relationship was chosen.
                if (proDeoBillCompensationOfLegalCost && _session.GetTypedValue<IClientRelationship>(InvoiceWizardSession.SessionKeys.ClientRelationship, null) != null)
                { 
                    invoices.Add(CreateInvoiceOfLegalCost());
                }

                
            }

            // The three retainer and subscription reasons share one builder, which inside tells
            // them apart again by Level4 to decide how the amount is read.
            if (InvoiceWizardSession.InvoicereasonRetainer == _session.Level4
                || InvoiceWizardSession.InvoicereasonSubscription == _session.Level4
                || InvoiceWizardSession.InvoicereasonRetainerSubscription == _session.Level4)
            {
                invoices.Add(CreateRetainerInvoice());
            }
            
            // Filtered billing bills the single selected client and case by the hour over the
            // chosen period; unlike period billing, disbursements default to not printed here, and
            // reminders follow the setting field.
            if (InvoiceWizardSession.InvoicereasonFilter == _session.Level4)
            {
                ClientBillingInformation selectedClient = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
                DateTime periodStart = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.PeriodStart, new DateTime(2000, 1, 1));
                DateTime periodEnd = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.PeriodEnd, _invoiceDate);
                bool printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, false);

                DebetConceptInvoice invoice = CreateHourFeeInvoice(selectedClient,
                                                                  periodStart, periodEnd,
                                                                  printDisbursements, _showNonPaidInvoices);
                invoices.Add(invoice);
            }

            if (InvoiceWizardSession.InvoicereasonProcureurs == _session.Level4)
            {
                invoices.Add(CreateProcureursInvoice());
            }

            // Fixed price is billed with activities from 1 January 2000 up to the invoice date, so
            // no period answer from the session is used.
            if (InvoiceWizardSession.InvoicereasonFixedPrice == _session.Level4)
            {
                // Geen perioden voor fixed price nodig.. Alles in 1e periode factureren
                invoices.Add(CreateFixedPriceInvoice(new DateTime(2000, 1, 1), _invoiceDate));
            }

            if (InvoiceWizardSession.InvoicereasonInsolvency == _session.Level4)
            {
                invoices.Add(CreateInsolvencyInvoice());
            }

            if (InvoiceWizardSession.InvoicereasonDisbursements == _session.Level4)
            {
                invoices.Add(CreateDisbursementsOnlyInvoice());
            }

            if (InvoiceWizardSession.InvoicereasonSuccessionFee == _session.Level4)
            {
                invoices.Add(CreateSuccessionFeeInvoice());
            }

            return invoices;
        }

        /// <summary>
        /// Reads the selected client and case from the session and delegates; the company and
        /// lawyer ids read here are not passed on, since the overload takes them from the billing
        /// information itself.
        /// </summary>
        private DebetConceptInvoice CreateDisbursementsOnlyInvoice()
        {
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var companyId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CompanyId, Guid.Empty);
            var employeeId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.LawyerId, Guid.Empty);

            return CreateDisbursementsOnlyInvoice(clientWithCase);
        }

        /// <summary>
        /// Builds an invoice listing only billable disbursements from 1 January 2000 up to the
        /// invoice date. With no case chosen, the case info comes from every case that had billable
        /// disbursements; otherwise from the one case.
        /// </summary>
        private DebetConceptInvoice CreateDisbursementsOnlyInvoice(ClientBillingInformation clientWithCase)
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();

            Client client = clientWithCase.Client;
            invoice.ClientId = client.Id;
            Case useCase = clientWithCase.Case;
            // A null case becomes Guid.Empty, meaning the invoice covers the client rather than
            // one case.
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;
            invoice.Date = _invoiceDate;

            invoice.NoVat = client.NoVat;
            invoice.OutsideEU = client.OutsideEU;
            invoice.Language = client.Language;
            invoice.IntroducingSentence
                = Configuration.Instance.GetSettingAsLanguageString("IntroductionDisbursementsOnly", invoice.Language);
            invoice.ClosingSentence
                = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", invoice.Language);

            invoice.CompanyId = clientWithCase.CompanyId;
            invoice.EmployeeId = clientWithCase.LawyerId;
            // Besides the disbursement ids, the out parameter returns the set of cases those
            // disbursements belong to, used below to fill the case names and numbers when no
            // single case was chosen.
            ICollection<Guid> caseIds 
                = InvoiceLogic.GetBillableDisbursements(clientWithCase.Client, clientWithCase.Case, 
                                                        clientWithCase.CompanyId, clientWithCase.LawyerId,
                                                        new DateTime(2000, 1, 1), _invoiceDate, 
                                                        out Set<Guid> billableCases);

            invoice.AddDisbursements(caseIds);
            SetRetainerSettlement(invoice);

            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // The case list is read by the ids of the billed cases, so an invoice with no
            // disbursements gets an empty CaseIds filter and its case info depends on what
            // ReadList returns for that.
            if (useCase == null)
            {
                var filter = new CaseFilter
                {
                    CaseIds = billableCases
                };
                var cases = new CaseList();
                cases.ReadList(filter);

                AddCaseInfoToInvoice(invoice, cases);
            }
            else
            {
                AddCaseInfoToInvoice(invoice, clientWithCase.Case);
            }

            return invoice;
        }

        /// <summary>
        /// Works out the fixed price excluding VAT and office costs from the session, then calls
        /// the full overload. An explicit AmountExclVat wins; only when it is zero is the price
        /// derived from AmountInclVat.
        /// </summary>
        private DebetConceptInvoice CreateFixedPriceInvoice(DateTime startDate, DateTime endDate)
        {
            ClientBillingInformation clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            // NoVat clients always get rate 0, whatever the session says; otherwise a session
            // VatPercentage overrides the run's default.
            var vatPercentage = clientWithCase.Client.NoVat ? 0 : _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            decimal fixedPrice =_session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountExclVat, decimal.Zero);
            // Example: AmountInclVat 1270.50, VAT 0.21 and office costs 0.05 gives 1270.50 / (1.21
            // × 1.05) = 1270.50 / 1.2705 = 1000. With both AmountExclVat and AmountInclVat
            // missing, the price stays 0.
            if (fixedPrice == decimal.Zero)
            {
                decimal officeCosts = 0;
                officeCosts = clientWithCase.Case.FeePolicy.GetOfficeCosts(_invoiceDate);
                fixedPrice = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountInclVat, decimal.Zero);
                // VAT and office costs are removed as two multiplied factors, matching how the
                // fixed amount line applies them again on top of the net price.
                fixedPrice /= (decimal.One + vatPercentage) * (decimal.One + officeCosts);
            }
            return CreateFixedPriceInvoice(fixedPrice,
                                           clientWithCase, _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, false),
                                           _showNonPaidInvoices, vatPercentage,
                                           startDate, endDate);
        }

        /// <summary>
        /// Full fixed-price builder used by the wizard, period billing and subscriptions. The case
        /// and its FeePolicy are dereferenced, so a case is required here. Activities come from
        /// startDate to endDate, while disbursements run from 1 January 2000 to the invoice date.
        /// </summary>
        private DebetConceptInvoice CreateFixedPriceInvoice(decimal fixedPrice,
                                                           ClientBillingInformation clientWithCase,
                                                           bool printDisbursements, bool showNonPaidInvoices,
                                                           decimal vatPercentage,
                                                           DateTime startDate, DateTime endDate)
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();

            Case useCase = clientWithCase.Case;
            Client client = clientWithCase.Client;

            invoice.Date = _invoiceDate;

            invoice.ClientId = client.Id;
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;

            invoice.Language = client.Language;
            invoice.NoVat = client.NoVat;
            invoice.OutsideEU = client.OutsideEU;
            // The introduction text depends on the fee policy type: subscriptions get their own
            // text, every other policy the fixed-fee one.
            invoice.IntroducingSentence = useCase.FeePolicy.Type.IsSubscription ? Configuration.Instance.GetSettingAsLanguageString("IntroductionSubscription", invoice.Language)
                                                                                : Configuration.Instance.GetSettingAsLanguageString("IntroductionFixedFee", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", invoice.Language);

            invoice.CaseNumbers = useCase.Number;
            invoice.Concerning = useCase.Name;
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;
            // Reads the client's reference for this case from the cache reloaded in the
            // constructor.
            invoice.YourReference = YourReferencesCache.Instance.GetReference(useCase.Id, client.Id);

            decimal officeCosts = 0;
            officeCosts = useCase.FeePolicy.GetOfficeCosts(_invoiceDate);
            // The fixed price is added as a turnover line with the office-cost rate valid on the
            // invoice date and the given VAT rate.
            invoice.AddFixedAmount(useCase.Id, TurnoverType.Turnover, "[%t.+salary%]", fixedPrice, vatPercentage, officeCosts);

            // Activities in the period are listed on the invoice as well, alongside the fixed
            // amount line; the disbursement set returned through out is not used.
            ICollection<Guid> useActivities = InvoiceLogic.GetBillableActivities(client, useCase, useCase.CompanyId, useCase.EmployeeId,
                                                                         startDate, endDate, out Set<Guid> useDisbursements);
            invoice.AddActivities(useActivities);

            if (showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // Disbursements are gathered from 1 January 2000 regardless of the billing period, so
            // everything billable up to the invoice date is included.
            if (printDisbursements)
            {
                ICollection<Guid> useDisbursementsSet = InvoiceLogic.GetBillableDisbursements(client, useCase, useCase.CompanyId, useCase.EmployeeId, new DateTime(2000, 1, 1), _invoiceDate);
                invoice.AddDisbursements(useDisbursementsSet);
            }

            // Called last, after all lines and reminders are in place, so the default settleable
            // retainers are chosen for the finished invoice.
            SetRetainerSettlement(invoice);

            return invoice;
        }

        /// <summary>
        /// Credits a typed amount rather than copying an existing invoice. When an InvoiceId is in
        /// the session, the credit takes that invoice's case numbers, subject and case, and points
        /// its line at it; otherwise the case stays empty.
        /// </summary>
        private CreditConceptInvoice CreateFixedAmountCreditInvoice()
        {
            var invoice = new CreditConceptInvoice();
            var amount = decimal.Zero;
            var vatPercentage = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            var officeCosts = Decimal.Zero;
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var invoiceId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.InvoiceId, Guid.Empty);
            var companyId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CompanyId, Guid.Empty);
            var employeeId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.LawyerId, Guid.Empty);

            FinalInvoice invoiceToCreditFor = null;
            // Guid.Empty means no invoice was picked, so nothing is loaded and the credit stands
            // alone.
            if (invoiceId != Guid.Empty)
            {
                invoiceToCreditFor = new FinalInvoice(invoiceId);
            }

            invoice.Date = _invoiceDate;

            // Office costs are included only when the retainer charge setting equals OwnVatBtw;
            // the rate comes from the chosen case's fee policy or, without a case, from
            // Guid.Empty.
            if (Configuration.Instance.GetSettingAsInteger("InvoiceRetainerCharge", 1) == (int)InvoiceRetainerVat.OwnVatBtw)
            {
                officeCosts = OfficeCosts.Instance.GetPercentage(_invoiceDate,
                                                                 clientWithCase.Case?.FeePolicyId ?? Guid.Empty);
            }

            Client client = clientWithCase.Client;
            invoice.ClientId = client.Id;
            invoice.CompanyId = companyId;
            invoice.EmployeeId = employeeId;
            invoice.Language = client.Language;
            invoice.NoVat = client.NoVat;
            invoice.OutsideEU = client.OutsideEU;
            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionCredit", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingCreditInvoice", invoice.Language);

            // Copies text only, so the credit shows the same case numbers and subject as the
            // invoice it credits.
            if (invoiceToCreditFor != null)
            {
                invoice.CaseNumbers = invoiceToCreditFor.CaseNumbers;
                invoice.Concerning = invoiceToCreditFor.Concerning;
            }

            // NoVat clients always use AmountWithoutVat at rate 0, ahead of the Level3 choice. The
            // Level3 branches follow only for clients that pay VAT.
            if (client.NoVat)
            {
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountWithoutVat, decimal.Zero);
                vatPercentage = 0;
            }
            else if (_session.Level3 == InvoiceWizardSession.Creditkind)
            {
                // Example: 1270.50 inclusive with office costs 0.05 and VAT 0.21 gives 1270.50 /
                // 1.05 / 1.21 = 1000 net before negation.
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountInclVat, decimal.Zero) / (decimal.One + officeCosts) / (decimal.One + vatPercentage);
            }
            else if (_session.Level3 == InvoiceWizardSession.CreditkindWithoutVat)
            {
                // The without-VAT credit kind clears both VAT and office costs, so the typed
                // amount is the whole line.
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountWithoutVat, decimal.Zero);
                vatPercentage = 0;
                officeCosts = 0;
            }
            else
            {
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountExclVat, decimal.Zero);
            }
            // The amount is negated here, so a typed positive 1000 becomes a line of -1000; a zero
            // amount still creates a zero line.
            amount = decimal.Negate(amount);

            // The line links back to the credited invoice through DebetInvoiceId; with no invoice
            // chosen this is Guid.Empty, like its CaseId.
            var fixedTurnover = new FixedTurnover
            {
                CaseId = invoiceToCreditFor != null ? invoiceToCreditFor.CaseId : Guid.Empty,
                Type = TurnoverType.Turnover,
                Description = "[%t.+amount%]",
                Amount = amount,
                VatPercentage = vatPercentage,
                OfficeCostsPercentage = officeCosts,
                InvoiceId = invoice.Id,
                DebetInvoiceId = invoiceId
            };
            invoice.AddFixedTurnover(fixedTurnover);

            return invoice;
        }

        /// <summary>
        /// Builds an insolvency invoice from up to four fixed amounts. Unlike most builders it
        /// throws UriosException when no case or no client is chosen, checking the case first. The
        /// addressee is chosen by configuration, not taken from the client alone.
        /// </summary>
        private DebetConceptInvoice CreateInsolvencyInvoice()
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();

            decimal turnOverfixedAmount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.FixedPrice, decimal.Zero);
            decimal turnOverDisbursementsAmount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.DisbursementsAmount, decimal.Zero);

            decimal turnOverFixedAmountOldVat = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.FixedPriceOldVat, decimal.Zero);
            decimal turnOverDisbursementsOldVatAmount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.DisbursementsAmountOldVat, decimal.Zero);

            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);

            var printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, false);

            // The retainer request id is read with no default, so its value when the key is absent
            // depends on GetTypedValue.
            invoice.RecofaRetainerRequestId = _session.GetTypedValue<Guid>(InvoiceWizardSession.SessionKeys.RecofaRetainerRequestId);

            Case useCase = clientWithCase.Case;
            Client client = clientWithCase.Client;

            if (useCase == null)
            {
                throw new UriosException("Geen dossier gekozen.");
            }

            if (client == null)
            {
                throw new UriosException("Geen relatie gekozen.");
            }

            invoice.Date = _invoiceDate;

            invoice.ClientId = client.Id;
            invoice.CaseId = useCase.Id;

            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionInsolvency", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingInsolvency", invoice.Language);

            invoice.CaseNumbers = useCase.Number;
            invoice.Concerning = useCase.Name;
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;

            // Each of the four amounts adds a line only when non-zero. The two keys named OldVat
            // are billed at 0.19, the other two at 0.21; none of them carries office costs, and
            // the run's VAT rate is not used.
            if (turnOverfixedAmount != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.FixedAmount, "Honorarium curator",
                                       turnOverfixedAmount, 0.21m, 0);
            }
            if (turnOverDisbursementsAmount != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.FixedAmount, "Verschotten",
                                       turnOverDisbursementsAmount, 0.21m, 0);
            }
            if (turnOverFixedAmountOldVat != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.FixedAmount, "Honorarium curator",
                                       turnOverFixedAmountOldVat, 0.19m, 0);
            }
            if (turnOverDisbursementsOldVatAmount != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.FixedAmount, "Verschotten",
                                       turnOverDisbursementsOldVatAmount, 0.19m, 0);
            }

            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // Disbursements here are fetched with no date range arguments, unlike the builders
            // that pass 1 January 2000 to the invoice date.
            if (printDisbursements)
            {
                ICollection<Guid> disbursementOfCases = InvoiceLogic.GetBillableDisbursements(client, useCase, useCase.CompanyId, useCase.EmployeeId);
                invoice.AddDisbursements(disbursementOfCases);
            }

            // Court addressee: the court of the case is tried in the court dictionary first, then
            // the configured office court, and a generic court address is used when neither is
            // found.
            switch (Configuration.Instance.GetInsolvencyAssetsAddressee)
            {
                case InsolvencyAssetsAddressee.CourtOfSector:
                    {
                        string selectedCase = useCase.Court;
                        string officeCourt = Configuration.Instance.GetSettingAsString("OfficeCourt");

                        // TryGetValue on the second lookup overwrites the out variable, so the
                        // client found by whichever lookup succeeds is used.
                        if(GlobalConstants.CourtsClientsDictionary.TryGetValue(selectedCase, out Client chosenOrDefaultClient) || GlobalConstants.CourtsClientsDictionary.TryGetValue(officeCourt, out chosenOrDefaultClient))
                        {
                            invoice.Address = $"{chosenOrDefaultClient.AddressHead}{Environment.NewLine}Insolventiekamer{Environment.NewLine}{chosenOrDefaultClient.FormattedAddress}";
                        }
                        else
                        {
                            invoice.Address = $"Rechtbank{Environment.NewLine}Insolventiekamer";
                        }
                        break;
                    }
                // Office addressee: the case employee's name, then the office address; postcode
                // and town are joined with two spaces and trimmed, so a missing postcode or town
                // leaves no stray spaces at the ends.
                case InsolvencyAssetsAddressee.Office:
                    {
                        invoice.Address = $"{useCase.Employee.FullName} q.q.{Environment.NewLine}{Configuration.Instance.GetSettingAsString("OfficeAddress")}{Environment.NewLine}{$"{Configuration.Instance.GetSettingAsString("OfficePostcode")}  {Configuration.Instance.GetSettingAsString("OfficeTown")}".Trim()}";
                        break;
                    }
                // Any other setting addresses the invoice to the client itself.
                default:
                    {
                        invoice.Address = $"{client.AddressHead}{Environment.NewLine}{client.FormattedAddress}";
                        break;
                    }
            }

            return invoice;
        }

        /// <summary>
        /// Bills one fixed amount under the SalaryTrialSolicitor turnover type at the run's default
        /// VAT rate without office costs; a missing FixedPrice gives a zero line. The case is
        /// dereferenced, so a case is required.
        /// </summary>
        private DebetConceptInvoice CreateProcureursInvoice()
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();

            decimal fixedPrice = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.FixedPrice, decimal.Zero);

            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);

            var printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, false);

            Case useCase = clientWithCase.Case;

            invoice.ClientId = clientWithCase.Client.Id;
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;
            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionProcureursnota", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", invoice.Language);

            invoice.CaseNumbers = useCase.Number;
            invoice.Concerning = useCase.Name;
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;

            // The run's default rate is used here; no session VatPercentage override and no NoVat
            // check apply to this line.
            invoice.AddFixedAmount(useCase.Id, TurnoverType.SalaryTrialSolicitor, "[%t.+salarytrialsolicitor%]", fixedPrice, _vatPercentage, 0);

            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            if (printDisbursements)
            {
                ICollection<Guid> disbursementOfCases = InvoiceLogic.GetBillableDisbursements(invoice.Client, useCase, useCase.CompanyId, useCase.EmployeeId);
                invoice.AddDisbursements(disbursementOfCases);
            }

            SetRetainerSettlement(invoice);

            return invoice;
        }

        /// <summary>
        /// Bills a succession fee and, when the session holds a client contribution, subtracts it
        /// as a second line. The net fee comes from SuccessionFeeExclVat, or when that is zero from
        /// SuccessionFeeInclVat.
        /// </summary>
        private DebetConceptInvoice CreateSuccessionFeeInvoice()
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();

            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var useCase = clientWithCase.Case;

            var vatPercentage = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            var fixedPrice = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.SuccessionFeeExclVat, decimal.Zero);
            // Example: SuccessionFeeInclVat 1210 with rate 0.21 gives 1210 / 1.21 = 1000 net.
            if (fixedPrice == decimal.Zero)
            {
                fixedPrice = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.SuccessionFeeInclVat, decimal.Zero);
                fixedPrice /= (decimal.One + vatPercentage);
            }

            invoice.ClientId = clientWithCase.Client.Id;
            invoice.CaseId = useCase.Id;

            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionFixedFee", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", invoice.Language);

            invoice.CaseNumbers = useCase.Number;
            invoice.Concerning = useCase.Name;
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;

            // The fee line uses the run's default rate _vatPercentage, while the net fee above and
            // the deduction below use the session's vatPercentage.
            invoice.AddFixedAmount(useCase.Id, TurnoverType.SuccessionFee, "[%t.+successioninvoice%]", fixedPrice, _vatPercentage, 0);


            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // The contribution is negated so it reduces the total; a stored 121 becomes -121.
            decimal selfEarning = decimal.Negate(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.ClientContribution, decimal.Zero));
            if (selfEarning != decimal.Zero)
            {
                var invoicetype = Configuration.Instance.GetSettingAsInteger("InvoiceProDeoCharge", (int)InvoiceProDeoVat.WithVat);
                var councilsCaseNumber = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, string.Empty);
                // With the WithVat setting, -121 at rate 0.21 becomes a net line of -100 at that
                // rate; otherwise the full -121 is deducted with no VAT.
                if (invoicetype == (int)InvoiceProDeoVat.WithVat)
                {
                    var amountWithoutVat = selfEarning / (decimal.One + vatPercentage);
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyClientOwnContribution, "[%t.+deductclientowncontribution%] " + councilsCaseNumber, amountWithoutVat, vatPercentage, 0);
                }
                else
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyClientOwnContribution, "[%t.+deductclientowncontribution%] " + councilsCaseNumber, selfEarning, 0, 0);
                }
            }

            return invoice;
        }

        /// <summary>
        /// Builds a retainer or subscription advance invoice for one client, with or without a
        /// chosen case. When no case is chosen, the client's open cases for the company and lawyer
        /// are read and used both for the office-cost rate and for the case info.
        /// </summary>
        private ConceptInvoice CreateRetainerInvoice()
        {
            var invoice = new DebetConceptInvoice();
            var amount = decimal.Zero;
            var vatPercentage = _vatPercentage;
            var officeCosts = 0m;
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var companyId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CompanyId, Guid.Empty);
            var employeeId = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.LawyerId, Guid.Empty);
            var printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, false);
            var invoicetype = Configuration.Instance.GetSettingAsInteger("InvoiceRetainerCharge", 1);
            var client = clientWithCase.Client;
            invoice.ClientId = client.Id;
            var axcase = clientWithCase.Case;
            invoice.CaseId = axcase == null ? Guid.Empty : axcase.Id;

            // Cases are read only when none was chosen, filtered to this client, company and
            // lawyer and not archived; with a chosen case, cases stays null.
            CaseList cases = null;
            if (clientWithCase.Case == null)
            {
                CaseFilter caseFilter = new CaseFilter
                {
                    ClientId = client.Id,
                    CompanyId = companyId,
                    EmployeeId = employeeId,
                    NotArchived = true
                };
                cases = new CaseList();
                cases.ReadList(caseFilter);
            }

            // Office costs apply only when the retainer charge setting equals OwnVatBtw. A chosen
            // case with a fee policy decides the rate; otherwise the open cases decide it when
            // they all agree.
            if (invoicetype == (int)InvoiceRetainerVat.OwnVatBtw)
            {
                if (axcase != null && axcase.FeePolicy != null)
                {
                    officeCosts = axcase.FeePolicy.GetOfficeCosts(_invoiceDate);
                }
                else if (cases != null)
                {
                    // Example: three cases whose policies give 0.05, 0.05 and 0.05 collapse to one
                    // distinct value and 0.05 is used; rates 0.05 and 0.03 give two values, so the
                    // default rate for Guid.Empty is used instead. No cases also gives zero values
                    // and the default.
                    IEnumerable<decimal> d = cases.Select(c => 
                        OfficeCosts.Instance.GetPercentage(_invoiceDate, c.FeePolicyId)).Distinct();
                    if (d.Count() == 1)
                    {
                        officeCosts = d.First();
                    }
                    else
                    {
                        officeCosts = OfficeCosts.Instance.GetPercentage(_invoiceDate, Guid.Empty);
                    }
                }
                else
                {
                    officeCosts = OfficeCosts.Instance.GetPercentage(_invoiceDate, Guid.Empty);
                }
            }

            invoice.CompanyId = companyId;
            invoice.EmployeeId = employeeId;
            invoice.Language = client.Language;
            invoice.NoVat = client.NoVat;
            invoice.OutsideEU = client.OutsideEU;
            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionRetainer", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingRetainerInvoice", invoice.Language);

            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // NoVat clients use AmountWithoutVat at rate 0 first; the Level4 branches below apply
            // only to clients that pay VAT.
            if (client.NoVat)
            {
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountWithoutVat, decimal.Zero);
                vatPercentage = 0;
            }
            else if (_session.Level4 == InvoiceWizardSession.InvoicereasonRetainer)
            {
                // A plain retainer is entered including VAT and office costs. Example: 1270.50 /
                // 1.05 / 1.21 = 1000 net, using the run's default VAT rate as divisor.
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountInclVat, decimal.Zero) / (decimal.One + officeCosts) / (decimal.One + _vatPercentage);
            }
            else if (_session.Level4 == InvoiceWizardSession.InvoicereasonRetainerSubscription)
            {
                // The retainer-subscription reason bills AmountWithoutVat with neither VAT nor
                // office costs.
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountWithoutVat, decimal.Zero);
                vatPercentage = 0;
                officeCosts = 0;
            }
            else
            {
                amount = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.AmountExclVat, decimal.Zero);
            }

            // Without a chosen case the retainer line is booked on Guid.Empty, not spread over the
            // open cases.
            Guid selectedCaseId = clientWithCase.Case == null ? Guid.Empty : clientWithCase.Case.Id;
            invoice.AddFixedAmount(selectedCaseId, TurnoverType.Retainer, "[%t.+retainer%]", amount, vatPercentage, officeCosts);

            if (printDisbursements)
            {
                ICollection<Guid> disbursementOfCases = InvoiceLogic.GetBillableDisbursements(client, 
                                                                                      clientWithCase.Case, 
                                                                                      companyId, employeeId,  
                                                                                      new DateTime(2000, 1, 1),
                                                                                      _invoiceDate, 
                                                                                      out Set<Guid> _);  
                invoice.AddDisbursements(disbursementOfCases);
            }

            // Case info comes from the open cases read above when no case was chosen, otherwise
            // from the one case.
            if (clientWithCase.Case == null)
            {
                AddCaseInfoToInvoice(invoice, cases);
            }
            else
            {
                AddCaseInfoToInvoice(invoice, clientWithCase.Case);
            }
            
            return invoice;
        }

        /// <summary>
        /// Bills the client's own contribution in a pro deo case; CreateClientInvoice calls it only
        /// when that contribution is positive. The case is dereferenced, so a case is required, and
        /// disbursements default to printed.
        /// </summary>
        private DebetConceptInvoice CreateInvoiceClientContribution()
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();
            var invoicetype = Configuration.Instance.GetSettingAsInteger("InvoiceProDeoCharge", (int)InvoiceProDeoVat.WithVat);
            decimal selfEarning = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ClientContribution, decimal.Zero);
            var vatPercentage = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            var councilsCaseNumber = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, string.Empty);
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, true);
            var useCase = clientWithCase.Case;
            invoice.ClientId = clientWithCase.Client.Id;
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;
            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionEigenBijdrage", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", invoice.Language);
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;
            AddCaseInfoToInvoice(invoice, useCase);
            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }
            // With the WithVat setting the stored amount includes VAT: 121 at rate 0.21 gives a
            // net line of 100 at 0.21. Otherwise the full 121 is billed at rate 0.
            if (invoicetype == (int)InvoiceProDeoVat.WithVat)
            {
                var amountWithout = selfEarning / (decimal.One + vatPercentage);
                invoice.AddFixedAmount(useCase.Id, TurnoverType.OwnContribution, "[%t.+owncontribution%] " + councilsCaseNumber, amountWithout, vatPercentage, 0);
            }
            else
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.OwnContribution, "[%t.+owncontribution%] " + councilsCaseNumber, selfEarning, 0, 0);
            }

            if (printDisbursements)
            {
                ICollection<Guid> disbursementOfCases = InvoiceLogic.GetBillableDisbursements(invoice.Client, useCase, useCase.CompanyId, useCase.EmployeeId);
                invoice.AddDisbursements(disbursementOfCases);
            }

            SetRetainerSettlement(invoice);

            return invoice;
        }

        /// <summary>
        /// Itemised invoice to the legal aid board: a basic amount, optional travel time, fixed
        /// expense and travel allowances, minus the client's contribution and any litigation cost
        /// compensation. The invoice is addressed to the board and its texts are always in Dutch.
        /// </summary>
        private DebetConceptInvoice CreateSpecifiedInvoiceToLegalAidBoard()
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();
            InvoiceProDeoVat proDeoVatType = (InvoiceProDeoVat)Configuration.Instance.GetSettingAsInteger("InvoiceProDeoCharge", (int)InvoiceProDeoVat.WithVat);
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var useCase = clientWithCase.Case;

            invoice.ClientId = UriosCommon.BusinessLayer.ClientLogic.LegalAidBoardId; 
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;

            invoice.Address = ClientLogic.LegalAidBoard.FullAddress;

            invoice.CaseNumbers = useCase.Number;
            invoice.Concerning = useCase.Name;
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;

            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionRaadVoorRechtsbijstand", Language.nl_nl);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", Language.nl_nl);

            // Each session amount is rounded to cents, midpoint away from zero, before any line is
            // built; the basic amount line is added even when zero, the allowances only when
            // non-zero.
            decimal basicAmount = decimal.Round(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.RvRBasicAmount, decimal.Zero), 2, MidpointRounding.AwayFromZero);
            decimal allowanceTravelTime = decimal.Round(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.RvRTravelTimeAllowance, decimal.Zero), 2, MidpointRounding.AwayFromZero);
            decimal allowanceFixedCost = decimal.Round(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.RvRFixedExpenseAllowance, decimal.Zero), 2, MidpointRounding.AwayFromZero);
            decimal allowanceTravelCost = decimal.Round(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.RvRTravelAllowance, decimal.Zero), 2, MidpointRounding.AwayFromZero);
            decimal vatPercentage = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            decimal lawsuitsCompensation = decimal.Negate(decimal.Round(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.SubtractCompensationLitigationCosts, decimal.Zero), 2, MidpointRounding.AwayFromZero));
            // Both deductions are negated so they lower the total; the contribution is not rounded
            // here, while the compensation above is.
            decimal clientEarning = decimal.Negate(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.ClientContribution, decimal.Zero));
            string councilFileNumber = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, string.Empty);
            invoice.AddFixedAmount(useCase.Id, TurnoverType.BasisBedrag, "[%t.+basisbedrag%] " + councilFileNumber, basicAmount, vatPercentage, 0);

            if (allowanceTravelTime != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.TravelTimeAllowance, "[%t.+traveltimeallowance%]", allowanceTravelTime, vatPercentage, 0);
            }

            if (allowanceFixedCost != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.FixedExpenseAllowance, "[%t.+fixedexpenseallowance%]", allowanceFixedCost, vatPercentage, 0);
            }

            if (allowanceTravelCost != decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.TravelAllowance, "[%t.+travelallowance%]", allowanceTravelCost, vatPercentage, 0);
            }

            // Without VAT the contribution is deducted in full at rate 0. With VAT the net part is
            // rounded to cents and the rate is then recomputed so that net times one plus the rate
            // gives back the exact gross.
            if (clientEarning != decimal.Zero)
            {
                if (proDeoVatType == InvoiceProDeoVat.WithoutVat)
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyClientOwnContribution, "[%t.+deductclientowncontribution%]",
                                           clientEarning,
                                           decimal.Zero, 0);
                }
                else
                {   // We bepalen de btw uit het bedrag inclusief btw!
                    // Example: contribution -100 at 0.21 gives -100 / 1.21 = -82.6446..., rounded
                    // to -82.64.
                    var amountwithouttax = decimal.Round((clientEarning / (decimal.One + vatPercentage)), 2);
                    // Continuing: (-100 - -82.64) / -82.64 = 0.210067..., so -82.64 × 1.210067...
                    // = -100.00 with no cent lost to rounding. A contribution small enough to
                    // round to a net of 0 would make this a division by zero.
                    var vatRate = decimal.Divide((clientEarning - amountwithouttax), amountwithouttax);

                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyClientOwnContribution, "[%t.+deductclientowncontribution%]",
                                           amountwithouttax,
                                           vatRate, 0);
                }
            }

            // Same two ways as the contribution above, applied to the litigation cost
            // compensation.
            if (lawsuitsCompensation != decimal.Zero)
            {
                if (proDeoVatType == InvoiceProDeoVat.WithoutVat)
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyLegalCost, "[%t.+deductlegalcost%]",
                                           lawsuitsCompensation,
                                           decimal.Zero, 0);
                }
                else
                {   // We bepalen de btw uit het bedrag inclusief btw!
                    var amountwithouttax = decimal.Round((lawsuitsCompensation / (decimal.One + vatPercentage)), 2);
                    var vatRate = decimal.Divide((lawsuitsCompensation - amountwithouttax), amountwithouttax);

                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyLegalCost, "[%t.+deductlegalcost%]",
                                           amountwithouttax,
                                           vatRate, 0);
                }
            }
            
            return invoice;
        }

        /// <summary>
        /// Lump-sum invoice to the legal aid board from TotalPaymentProDeoCase, which is treated as
        /// including VAT. Without deductions it is a single line; with deductions the VAT setting
        /// decides whether the rate is balanced across all lines or the deductions carry no VAT.
        /// </summary>
        private DebetConceptInvoice CreateInvoiceToLegalAidBoard()
        {
            DebetConceptInvoice invoice = new DebetConceptInvoice();
            InvoiceProDeoVat proDeoVatType = (InvoiceProDeoVat)Configuration.Instance.GetSettingAsInteger("InvoiceProDeoCharge", (int)InvoiceProDeoVat.WithVat);
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var useCase = clientWithCase.Case;

            invoice.ClientId = UriosCommon.BusinessLayer.ClientLogic.LegalAidBoardId;
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;

            invoice.Address = ClientLogic.LegalAidBoard.FullAddress;

            invoice.CaseNumbers = useCase.Number;
            invoice.Concerning = useCase.Name;
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;

            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionRaadVoorRechtsbijstand", Language.nl_nl);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", Language.nl_nl);

            // Both deductions are negated, so a stored contribution of 100 becomes -100.
            decimal clientEarning = decimal.Negate(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.ClientContribution, decimal.Zero));
            decimal vatPercentage = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            decimal totalPaymentProDeoCase = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.TotalPaymentProDeoCase, decimal.Zero);
            decimal lawsuitsCompensation = decimal.Negate(_session.GetTypedValue(InvoiceWizardSession.SessionKeys.SubtractCompensationLitigationCosts, decimal.Zero));
            //Round here to avoid discrepancies based on .01 euros
            totalPaymentProDeoCase = decimal.Round(totalPaymentProDeoCase, 2, MidpointRounding.AwayFromZero);
            lawsuitsCompensation = decimal.Round(lawsuitsCompensation, 2, MidpointRounding.AwayFromZero);
            // Net amount of the board's payment: 1210 at 0.21 gives 1000. It stays unrounded for
            // the no-deduction case below.
            decimal amountWithoutVat = totalPaymentProDeoCase / (decimal.One + vatPercentage);
            var councilFileNumber = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, string.Empty);
            // With no deductions the single line uses the unrounded net amount and the plain VAT
            // rate.
            if (clientEarning == decimal.Zero && lawsuitsCompensation == decimal.Zero)
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.CouncilLegalAidContribution,
                                       "[%t.+contributioncouncil%] " + councilFileNumber, amountWithoutVat, vatPercentage, 0);
            }
            else if (proDeoVatType == InvoiceProDeoVat.WithVat)
            {
                // WithVat setting: every part is converted to a rounded net amount, then one
                // common rate is chosen so that net total plus VAT matches the gross total
                // exactly. Example: payment 1000 and contribution -100 at 0.21 give nets 826.45
                // and -82.64, net total 743.81, gross 900.
                decimal clientEarningWithoutVat = decimal.Round((clientEarning / (decimal.One + vatPercentage)), 2);
                decimal lawsuitsCompensationWithoutVat = decimal.Round((lawsuitsCompensation / (decimal.One + vatPercentage)), 2);
                // We kijken wat het btw bedrag is per bedrag
                amountWithoutVat = decimal.Round(amountWithoutVat, 2);
                decimal correctTotalWithoutVat = amountWithoutVat + clientEarningWithoutVat + lawsuitsCompensationWithoutVat;
                decimal correctTotalInclVat = totalPaymentProDeoCase + clientEarning + lawsuitsCompensation;
                // When the gross total nets to zero but the rounded nets do not, the difference is
                // taken off the board's line, so the nets also sum to zero and the rate below
                // falls back to vatPercentage.
                if(correctTotalInclVat == decimal.Zero && correctTotalWithoutVat != decimal.Zero)
                {
                    amountWithoutVat -= correctTotalWithoutVat;
                    correctTotalWithoutVat = decimal.Zero;
                }
                decimal vatOfTotalPaymentForCase = correctTotalInclVat - correctTotalWithoutVat;
                // Continuing the example: (900 - 743.81) / 743.81 = 156.19 / 743.81 ≈ 0.209987,
                // used for all lines so their VAT adds up to exactly 156.19.
                decimal correctVatRate = correctTotalWithoutVat != 0 ? decimal.Divide(vatOfTotalPaymentForCase, correctTotalWithoutVat) : vatPercentage;

                invoice.AddFixedAmount(useCase.Id, TurnoverType.CouncilLegalAidContribution, "[%t.+contributioncouncil%] " + councilFileNumber, amountWithoutVat,
                                       correctVatRate, 0);
                if (clientEarningWithoutVat != decimal.Zero)
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyClientOwnContribution, "[%t.+deductclientowncontribution%]", clientEarningWithoutVat,
                                           correctVatRate, 0);
                }

                if (lawsuitsCompensationWithoutVat != decimal.Zero)
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyLegalCost, "[%t.+deductlegalcost%]", lawsuitsCompensationWithoutVat,
                                           correctVatRate, 0);
                }
            }
            else
            {
                // Without-VAT setting: the board's payment keeps its VAT rate, while the
                // contribution and compensation are deducted in full at rate 0.
                invoice.AddFixedAmount(useCase.Id, TurnoverType.CouncilLegalAidContribution, "[%t.+contributioncouncil%] " + councilFileNumber, amountWithoutVat,
                                       vatPercentage, 0);

                if (clientEarning != decimal.Zero)
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyClientOwnContribution, "[%t.+deductclientowncontribution%]", clientEarning,
                                           decimal.Zero, 0);
                }

                if (lawsuitsCompensation != decimal.Zero)
                {
                    invoice.AddFixedAmount(useCase.Id, TurnoverType.ApplyLegalCost, "[%t.+deductlegalcost%]", lawsuitsCompensation,
                                           decimal.Zero, 0);
                }
            }

            return invoice;
        }

        /// <summary>
        /// Bills the litigation costs to the client of the stored relationship rather than to the
        /// case's client; CreateClientInvoice calls it only when such a relationship exists. The
        /// case is dereferenced, so a case is required.
        /// </summary>
        private DebetConceptInvoice CreateInvoiceOfLegalCost()
        {
            var clientRelationship = _session.GetTypedValue<IClientRelationship>(InvoiceWizardSession.SessionKeys.ClientRelationship, null);
            DebetConceptInvoice invoice = new DebetConceptInvoice();
            var invoicetype = Configuration.Instance.GetSettingAsInteger("InvoiceProDeoCharge", (int)InvoiceProDeoVat.WithVat);
            decimal compensationLawsuit = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.LitigationCosts, decimal.Zero);
            var vatPercentage = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.VatPercentage, _vatPercentage);
            var councilFileNumber = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.CouncilsCaseNumber, string.Empty);
            var clientWithCase = _session.GetTypedValue<ClientBillingInformation>(InvoiceWizardSession.SessionKeys.ClientWithCase);
            var printDisbursements = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, true);
            var useCase = clientWithCase.Case;
            // The invoice client comes from the relationship, so the reminders and references
            // added below are looked up for that client.
            invoice.ClientId = clientRelationship.Relationship.ClientId;
            invoice.CaseId = useCase == null ? Guid.Empty : useCase.Id;

            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", invoice.Language);
            invoice.CompanyId = useCase.CompanyId;
            invoice.EmployeeId = useCase.EmployeeId;
            AddCaseInfoToInvoice(invoice, useCase);
            if (_showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // With the WithVat setting LitigationCosts is treated as including VAT: 121 at 0.21
            // gives a net line of 100; otherwise the full amount is billed at rate 0.
            if (invoicetype == (int)InvoiceProDeoVat.WithVat)
            {
                var amountWithout = compensationLawsuit / (decimal.One + vatPercentage);
                invoice.AddFixedAmount(useCase.Id, TurnoverType.PayClientLegalCost, "[%t.+legalcost%] " + councilFileNumber, amountWithout, vatPercentage, 0);
            }
            else
            {
                invoice.AddFixedAmount(useCase.Id, TurnoverType.PayClientLegalCost, "[%t.+legalcost%] " + councilFileNumber, compensationLawsuit, 0, 0);
            }

            return invoice;
        }

        /// <summary>
        /// Hour-based invoice for one client, optionally for one case: billable activities in the
        /// period, optional disbursements, case info, retainer settings and a reduction line. The
        /// reduction is either typed in the session or computed from the cases' reduction rates.
        /// </summary>
        private DebetConceptInvoice CreateHourFeeInvoice(ClientBillingInformation clientWithCase, DateTime startDate, DateTime endDate, bool printDisbursements, bool showNonPaidInvoices)
        {
            Client client = clientWithCase.Client;
            Case useCase = clientWithCase.Case;

            DebetConceptInvoice invoice = new DebetConceptInvoice();

            // The whole client object is assigned here rather than only its id as in other
            // builders.
            invoice.Client = client;

            if (useCase != null)
            {
                invoice.CaseId = useCase.Id;
            }
           
            invoice.Language = client.Language;
            invoice.CompanyId = clientWithCase.CompanyId;
            invoice.EmployeeId = clientWithCase.LawyerId;
            invoice.NoVat = client.NoVat;
            invoice.OutsideEU = client.OutsideEU;
            
            // Besides the activity ids, the out set collects the cases those activities belong to;
            // it is later used to find case info when no single case is chosen.
            ICollection<Guid> activitiesOfCase
                = InvoiceLogic.GetBillableActivities(client, useCase, clientWithCase.CompanyId, clientWithCase.LawyerId,
                                                     startDate, endDate,
                                                     out Set<Guid> disbursementsOfCase);

            invoice.AddActivities(activitiesOfCase);

            // Disbursements use the same period as the activities, and their cases are merged into
            // the same set so case info covers both.
            if (printDisbursements)
            {
                ICollection<Guid> useDisbursementsSet
                    = InvoiceLogic.GetBillableDisbursements(client, useCase,
                                                            clientWithCase.CompanyId, clientWithCase.LawyerId,
                                                            startDate, endDate,
                                                            out Set<Guid> useCases);
                invoice.AddDisbursements(useDisbursementsSet);
                disbursementsOfCase.AddRange(useCases);
            }

            if (showNonPaidInvoices)
            {
                AddRemindInvoices(invoice);
            }

            // The introduction text follows the content: hour-based when there are activities,
            // disbursements-only when there are none but disbursements were requested; with
            // neither, it stays unset.
            if (activitiesOfCase.Count > 0)
            {
                invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionHourBasedFee", client.Language);
            }
            else if (printDisbursements)
            {
                invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionDisbursementsOnly", client.Language);
            }
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingDefaultInvoice", client.Language);

            Dictionary<Guid,decimal> reductionRateCollection = new Dictionary<Guid, decimal>();

            // Without a chosen case, the cases found through activities and disbursements supply
            // case info and one reduction rate each; with a case, only its own rate is used.
            if (useCase == null)
            {
                CaseFilter caseFilter = new CaseFilter
                {
                    CaseIds = disbursementsOfCase
                };
                CaseList cases = new CaseList();
                cases.ReadList(caseFilter);

                AddCaseInfoToInvoice(invoice, cases);
                foreach (var c in cases)
                {
                    reductionRateCollection.Add(c.Id, c.FeePolicy.ReductionRate);
                }                
            }
            else
            {
                AddCaseInfoToInvoice(invoice, useCase);
                reductionRateCollection.Add(useCase.Id, useCase.FeePolicy.ReductionRate);
            }
            // Called before the reduction line is added, unlike the other builders where it comes
            // last.
            SetRetainerSettlement(invoice);

            // Kijk of er handmatig een reductie wordt toegepast
            decimal reduction = decimal.Zero;
            // The presence of the Reduction key, not its value, marks a manual reduction; a stored
            // 0 therefore switches the automatic calculation off.
            if (_session.ContainsKey(InvoiceWizardSession.SessionKeys.Reduction))
            {
                reduction = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.Reduction, decimal.Zero);
            }
            else if(activitiesOfCase.Any() && reductionRateCollection.Any(p => p.Value != decimal.Zero))
            { // Zo niet dan staat het op automatisch
                // Daarvoor moeten de brutosalarissen opgevraagd worden
                foreach (var item in reductionRateCollection.Where(p => p.Value != decimal.Zero))
                {
                    // Automatic reduction: for each case with a non-zero rate, the rate times the
                    // amount CalculateNetSalary returns for that case and period. Example: rate
                    // 0.10 on 2000 plus rate 0.05 on 1000 gives 200 + 50 = 250.
                    var grossSalary = InvoiceLogic.CalculateNetSalary(startDate, endDate, clientWithCase.LawyerId, clientWithCase.CompanyId, clientWithCase.ClientId, item.Key, false);
                    reduction += item.Value * grossSalary;
                }
            }

            //Reductie rekenen
            if (reduction != decimal.Zero)
            {
                // A positive reduction gets the reduction text and a negative one the mutation
                // text; the line amount is the negated reduction, so 250 becomes -250.
                string text = reduction > decimal.Zero ? "[%t.+reduction%]" : "[%t.+mutation%]";

                // The VAT rate is taken for the period end, not the invoice date, and is zero for
                // NoVat clients.
                var vat = clientWithCase.Client.NoVat ? decimal.Zero : Vat.GetDefaultRate(endDate);

                decimal officeCosts = 0;
                // Office costs for the reduction are copied from one of the invoice's activities,
                // and only when office costs are switched on.
                if (OfficeCosts.Instance.OfficeCostsEnabled)
                {
                    officeCosts = InvoiceLogic.GetOfficeCostsOfRandomActivity(invoice);
                }

                // Booked on Guid.Empty, so the reduction is not tied to any single case.
                invoice.AddFixedAmount(Guid.Empty, TurnoverType.Mutation, text, decimal.Negate(reduction), vat, officeCosts);
            }

            return invoice;
        }

        /// <summary>
        /// Static because it needs no run state: the credit is built from the stored final invoice,
        /// and only its opening and closing texts are set here, in the credited invoice's language.
        /// </summary>
        private static CreditConceptInvoice CreateCreditInvoice(Guid invoiceId)
        {
            FinalInvoice finalInv = new FinalInvoice(invoiceId);
            CreditConceptInvoice invoice = finalInv.CreateCreditConceptInvoice();

            invoice.IntroducingSentence = Configuration.Instance.GetSettingAsLanguageString("IntroductionCredit", invoice.Language);
            invoice.ClosingSentence = Configuration.Instance.GetSettingAsLanguageString("ClosingCreditInvoice", invoice.Language);

            return invoice;
        }

        /// <summary>
        /// Adds info for each case, then caps long lists: with more than five cases the subject
        /// becomes a generic text and only the first five comma-separated case numbers are kept,
        /// followed by an ellipsis.
        /// </summary>
        private static void AddCaseInfoToInvoice(Invoice invoice, IEnumerable<Case> cases)
        {
            foreach (Case c in cases)
            {
                AddCaseInfoToInvoice(invoice, c);
            }
            // Count() enumerates the cases a second time after the loop above.
            if (cases.Count() > 5)
            {
                invoice.Concerning = "[%t.variouscases%]";
                invoice.CaseNumbers = $"{StringTools.JoinSkipEmpty(invoice.CaseNumbers.Split(',').Take(5), ",")}, ...";
            }
        }

        /// <summary>
        /// Appends the case's name, number and the client's reference to the invoice, each
        /// comma-separated and skipped when empty or already present. Presence is a substring test
        /// on the text so far, so a value already contained inside another is not appended again.
        /// </summary>
        private static void AddCaseInfoToInvoice(Invoice invoice, Case c)
        {
            // Concerning and CaseNumbers are used with Contains before any null check, so they
            // must already hold a string, possibly empty.
            if (!string.IsNullOrEmpty(c.Name) && !invoice.Concerning.Contains(c.Name))
            {
                if (string.IsNullOrEmpty(invoice.Concerning))
                {
                    invoice.Concerning = c.Name;
                }
                else
                {
                    invoice.Concerning += $", {c.Name}";
                }
            }
            
            if (!string.IsNullOrEmpty(c.Number) && !invoice.CaseNumbers.Contains(c.Number))
            {
                if (string.IsNullOrEmpty(invoice.CaseNumbers))
                {
                    invoice.CaseNumbers = c.Number;
                }
                else
                {
                    invoice.CaseNumbers += $", {c.Number}";
                }
            }

            // Any NullReferenceException while looking up or appending the reference is swallowed,
            // leaving YourReference as it was; the name and number added above are kept.
            try
            {
                var caseReference = YourReferencesCache.Instance.GetReference(c.Id, invoice.ClientId);
                if (!string.IsNullOrEmpty(caseReference) && !invoice.YourReference.Contains(caseReference))
                {
                    if (string.IsNullOrEmpty(invoice.YourReference))
                    {
                        invoice.YourReference = caseReference;
                    }
                    else
                    {
                        invoice.YourReference += $", {caseReference}";
                    }
                }
            }
            catch (NullReferenceException)
            {
            }
        }

        /// <summary>
        /// Copies the session's ApplyRetainer choice, Automatic when unset, onto the invoice. Only
        /// debet invoices go on to show the settlement choice and pick default settleable
        /// retainers.
        /// </summary>
        private void SetRetainerSettlement(DebetConceptInvoice invoice)
        {
            invoice.RetainerSettlement = _session.GetTypedValue(InvoiceWizardSession.SessionKeys.ApplyRetainer, RetainerSettlement.Automatic);

            // The setting is stored before this check, so an invoice that is not debet still
            // carries it but gets no retainers selected.
            if (!invoice.IsDebet)
            {
                return;
            }

            // The settlement section is shown only in Automatic mode.
            invoice.ShowRetainerSettlement = invoice.RetainerSettlement == RetainerSettlement.Automatic;

            invoice.SetDefaultSettleableRetainers();
        }

        /// <summary>
        /// Lists the client's unpaid, non-concept final invoices, except those the filter excludes
        /// by office-cost lines, as reminders on the invoice. It filters on the invoice's ClientId
        /// as it stands at call time.
        /// </summary>
        private void AddRemindInvoices(DebetConceptInvoice invoice)
        {
            // Get unpaid invoices (exclude the ones that are logged in of office costs)
            InvoiceFilter unpaidInvoicesFilter = new InvoiceFilter()
            {
                ClientId = invoice.ClientId,
                IsPaid = NoPartialYes.No,
                IsConcept = false,
                NotInvoiceLineType = LineType.OfficeCosts
            };
            // Reads the matching invoices fresh from the database on every call.
            FinalInvoiceList list = new FinalInvoiceList();
            list.ReadList(unpaidInvoicesFilter);
            foreach (FinalInvoice item in list)
            {
                // Skips invoices already on the list, so calling this twice for the same invoice
                // adds no duplicates.
                if (!invoice.ContainsRemindInvoice(item))
                {
                    invoice.AddRemindInvoice(item);
                }
            }

        }

        /// <summary>
        /// Creates one fixed-price invoice per payable relationship of each selected subscription
        /// case, each billed its share of the case's fixed fee over the subscription period before
        /// the invoice month.
        /// </summary>
        private ICollection<ConceptInvoice> CreateSubscriptionInvoices()
        {
            ICollection<ConceptInvoice> results = new List<ConceptInvoice>();

            ICollection<Guid> caseIds = _session.GetAllValuesTyped<Guid>(InvoiceWizardSession.SessionKeys.Case);
            CaseList cases = new CaseList();
            cases.ReadList(new CaseFilter()
            {
                CaseIds = caseIds
            });
            bool printDisbursements = _session.GetTypedValue<bool>(InvoiceWizardSession.SessionKeys.Disbursements);
            foreach (Case item in cases)
            {
                // Example: if periodEnd is 31 March and the policy covers 3 months, the start is 1
                // April minus 3 months, which is 1 January.
                DateTime periodEnd = _invoiceDate.GetLastDayOfPreviousMonth();
                DateTime periodStart = periodEnd.AddDays(1).AddMonths(-1 * item.FeePolicy.Type.NumberOfMonthsInSubscription);

                foreach (IClientRelationship relationship in item.GetPayableRelationships())
                {
                    // The fee is split by the relationship's percentage: with a fee of 1000 and
                    // Percentage values 0.6 and 0.4, the two invoices bill 600 and 400.
                    decimal casePartForRelationship = item.GetBillableFixedFee() * relationship.Relationship.Percentage;
                    var billinginformation = new ClientBillingInformation(relationship.Client, item, item.EmployeeId, item.CompanyId);
                    // Each relationship's own client decides VAT, so within one case a NoVat payer
                    // gets rate 0 while another pays the default rate.
                    decimal vatPercentage = billinginformation.Client.NoVat ? 0 : _vatPercentage;

                    results.Add(CreateFixedPriceInvoice(casePartForRelationship,
                                                                   billinginformation,
                                                                   printDisbursements, _showNonPaidInvoices,
                                                                   vatPercentage,
                                                                   periodStart, periodEnd));
                }
            }


            return results;
        }
        #region YourReferences Cache
        /// <summary>
        /// Per run cache of client references, keyed by case id and client id; the single Instance
        /// is shared by all generators, and each generator's constructor reloads it through Clear.
        /// </summary>
        private class YourReferencesCache
        {
            /// <summary>
            /// Replaced by a new dictionary on each Clear, so stale entries from an earlier run
            /// never survive a reload.
            /// </summary>
            private IMatrixDictionary<Guid, Guid, string> _cacheYourReferences;

            /// <summary>
            /// The private constructor leaves the dictionary unset, so GetReference is usable only
            /// after Clear has run.
            /// </summary>
            public static YourReferencesCache Instance { get; } = new YourReferencesCache();

            private YourReferencesCache()
            {

            }

            /// <summary>
            /// Reloads every non-deleted CaseForClient row with a non-empty reference; the data
            /// command is disposed by the using block even if a read fails.
            /// </summary>
            public void Clear()
            {
                _cacheYourReferences = new MatrixDictionary<Guid, Guid, string>();
                using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
                {
                    select.TableName = "CaseForClient";
                    select.AddField("CaseForClientCaseGUID");
                    select.AddField("CaseForClientClientGUID");
                    select.AddField("CaseForClientYourReference");

                    // Filtering in the query keeps rows without a reference out of the cache
                    // entirely.
                    select.Where.AddWhere("CaseForClientIsDeleted", false);
                    select.Where.AddWhereIsNotNullOrEmpty("CaseForClientYourReference");

                    select.Execute();

                    while (select.Read())
                    {
                        _cacheYourReferences.Put(select.GetGuid("CaseForClientCaseGUID"),
                                                 select.GetGuid("CaseForClientClientGUID"),
                                                 select.GetString("CaseForClientYourReference"));
                    }
                }
            }

            /// <summary>
            /// Looks up the reference for the case and client pair; what a missing pair returns is
            /// decided by the dictionary's Get.
            /// </summary>
            public string GetReference(Guid caseId, Guid clientId)
            {
                return _cacheYourReferences.Get(caseId, clientId);
            }
        }
        #endregion      // YourReferences Cache
    }
}
