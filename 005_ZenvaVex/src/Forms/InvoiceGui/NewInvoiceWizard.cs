/*
 * Runs a multi-step wizard for creating invoices and ends in a print preview. Each time the user
 * confirms a panel or presses Previous, SetNextPanel reads the choice levels stored in the shared
 * session. It then either builds the next input panel or, once the route has its last choice,
 * closes the wizard and opens the preview. The preview is fed by loading or generating concept
 * invoices, turning each one into a final invoice and rendering printable pages. The concept,
 * final and printable lists are then kept in step by id while the user edits, deletes, toggles
 * specifications, saves or prints.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZenvaVex.Commands;
using ZenvaVex.Forms.PrintPreviewGui;
using Norlania.Library.DataTypes;
using Norlania.Library.Printing;
using UriosCommon;
using UriosCommon.BusinessLayer;
using static UriosCommon.BusinessLayer.Configuration;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.DatabaseLayer.Enumerations;
using IxdeRel.Reports;
using WPFExtensions.Forms.FlowDocumentGui;
using Norlania.DataAccess.DataCommands;

namespace ZenvaVex.Forms.InvoiceGui
{
	class NewInvoiceWizard : PathWizard
	{
		#region Protected fields
		/// <summary>
		/// Preview window created by ShowPrintPreview; the preview event handlers read its current
		/// page, specification checkbox and invoice number.
		/// </summary>
		protected PrintPreviewForm _previewForm;
		/// <summary>
		/// Concept invoices for the chosen route, either loaded from stored ids or newly generated;
		/// edit, delete and memo handling look them up by id.
		/// </summary>
		protected ICollection<ConceptInvoice> _conceptInvoices;
		/// <summary>
		/// Final invoices built from the concepts in the same order by GenerateFinalInvoices, then
		/// replaced or removed by id as the user edits or deletes.
		/// </summary>
		protected IList<FinalInvoice> _finalInvoices;
		protected string _firstNumber; // When using a declaration number generating for a whole series, the first number should be reset when set.
		#endregion

		/// <summary>
		/// Pages shown in the preview; an invoice page may be directly followed by a specification
		/// page with the same SourceId.
		/// </summary>
		private IList<PrintableDocument> _printableInvoices;
		/// <summary>
		/// Id handed to the one-client or one-case panel when that route is opened.
		/// </summary>
		private Guid _objectId;

		/// <summary>
		/// Leaves the session unset; StartWizard then creates an empty one so the wizard begins at
		/// the start panel.
		/// </summary>
		public NewInvoiceWizard()
		{
		}

		/// <summary>
		/// Records the button id as the first step on the route, so StartWizard opens the wizard
		/// past the start panel; the object id is kept for the client or case panel.
		/// </summary>
		public NewInvoiceWizard(uint buttonId, Guid objectId)
		{
			_session = new InvoiceWizardSession();
			_session.AddToRoute(buttonId);
			this._objectId = objectId;
		}

		#region IWizard Members

		public override void StartWizard()
		{
			// When the template check fails, the wizard is never shown.
			if (!InvoiceCommands.CheckTemplateFiles())
				return;

			if (this._session == null)
				this._session = new InvoiceWizardSession();
			this._wizardForm.Caption = "Nieuwe declaratie(s) maken";
			this._wizardForm.Name = "formCreateNewInvoices";
			this._wizardForm.CaptionColor = Global.InvoiceDarkColor;
			// Previous is handled here rather than through the panels, so going back always
			// rebuilds from the session.
			this._wizardForm.PreviousClicked += new EventHandler(OnWizardPreviousClicked);
			// The first panel must be set before the form is shown, since SetNextPanel also sets
			// the Previous button state.
			this.SetNextPanel();
			GuiMethods.ShowForm(this._wizardForm);
		}
		#endregion

		/// <summary>
		/// Removes the latest recorded choice from the session, then rebuilds the panel from the
		/// levels that remain.
		/// </summary>
		private void OnWizardPreviousClicked(object sender, EventArgs e)
		{
			_session.WithdrawOneStep();
			this.SetNextPanel();
		}

		/// <summary>
		/// Rebuilds the current panel from the session's Level1 choice by dispatching to the method
		/// for that route. The OK handler is detached from the old panel first so clicks on it no
		/// longer advance the wizard. When a route ends in ShowPrintPreview no new panel is
		/// created, so the assignments at the end reattach the handler to the panel that was
		/// already current.
		/// </summary>
		protected override void SetNextPanel()
		{
			// Unregister status changed event.
			if (this._panel != null)
				this._panel.OkClicked -= this._okClickedHandler;
			// Previous is only possible once a level-1 choice exists, so a Level1 value of 0
			// disables it.
			this._wizardForm.PreviousButtonEnabled = (this._session.Level1 != 0);
			switch ((InvoiceWizardSession.Choice1)this._session.Level1)
			{
				case InvoiceWizardSession.Choice1.ChooseNone:
					this._panel = new StartPanel();
					break;
				case InvoiceWizardSession.Choice1.ClientInvoice:
					this.SetPanelLevel2ChoiceClientInvoice();
					break;
				case InvoiceWizardSession.Choice1.Period:
					this.SetPanelLevel2ChoicePeriodeInvoice();
					break;
				case InvoiceWizardSession.Choice1.Subscription:
					this.SetPanelLevel2ChoiceSubscriptions();
					break;
				case InvoiceWizardSession.Choice1.AllConcept:
					this.SetPanelLevel2ChoiceConceptInvoices();
					break;
				case InvoiceWizardSession.Choice1.AllCredit:
					this.SetPanelLevel2ChoiceCreditInvoices();
					break;
				case InvoiceWizardSession.Choice1.AllCreditAmount:
					this.SetPanelLevel2ChoiceCreditAmountInvoices();
					break;
				case InvoiceWizardSession.Choice1.Case:
					this.SetPanelLevel2ChoiceCaseInvoice();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 1.\nlevel1 == " + this._session.Level1.ToString();
					// The exception carries a developer message and a separate message meant for
					// the user.
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 1.");
			}
			// The panel gets the same session object so the choices it records are seen by the
			// next call to SetNextPanel.
			this._panel.Session = this._session;
			this._wizardForm.CurrentPanel = this._panel;
			this._panel.OkClicked += this._okClickedHandler;
		}

		#region Methods for Sub Path (1)
		/// <summary>
		/// Period route in three steps: with no Level2 choice the period panel is shown; with no
		/// Level3 choice the billable amounts per client are computed and listed; after that the
		/// preview opens. The hourglass is released in the finally block even when a step throws.
		/// </summary>
		private void SetPanelLevel2ChoicePeriodeInvoice()
		{
			MainForm.Instance.SetHourglass();
			try
			{
				// Sanity check
				if (this._session.Level1 != (uint)InvoiceWizardSession.Choice1.Period)
				{
					string devMessage = "Invalid route. level1 should be CHOICE1_PERIOD_INVOICE.\nlevel1 == " + this._session.Level1.ToString();
					throw new UriosException(devMessage, "Ongeldig pad/keuze.");
				}

				if (this._session.Level2 == 0)
				{
					this._panel = new PeriodPanel();
				}
				// when no level3 choice is made yet, overview of clients is shown
				else if (this._session.Level3 == 0)
				{
					this._wizardForm.WindowState = FormWindowState.Maximized;
					// Missing period keys fall back to today, so an unset period covers a single
					// day.
					DateTime start = this._session.GetTypedValue(InvoiceWizardSession.SessionKeys.PeriodStart, DateTime.Today);
					DateTime end = this._session.GetTypedValue(InvoiceWizardSession.SessionKeys.PeriodEnd, DateTime.Today);
					Decimal minimumAmount = this._session.GetTypedValue(InvoiceWizardSession.SessionKeys.MinimumAmount, 0.0m);
					CompanyStructure structure = Configuration.Instance.GetCompanyStructure();

					this._panel = new ChooseClientPanel();
					// A missing disbursement flag counts as true.
					bool disbursement = this._session.GetTypedValue(InvoiceWizardSession.SessionKeys.Disbursements, true);
					// The flag is true for every retainer setting except NoSettlement, and a
					// missing key counts as Settle, so it is also true.
					bool retainer = this._session.GetTypedValue(InvoiceWizardSession.SessionKeys.ApplyRetainer, RetainerSettlement.Settle) != RetainerSettlement.NoSettlement;
					IDictionary<ClientBillingInformation, Decimal> list = new Dictionary<ClientBillingInformation, Decimal>();
					// With administrative entities the amounts are computed per chosen company,
					// with a lawyer group per chosen lawyer, and otherwise once for everything;
					// AddRange merges the per-id results into one dictionary.
					if (structure == CompanyStructure.AdministrativeEntity)
					{
						foreach (Guid companyId in this._session.GetTypedValue<List<Guid>>(InvoiceWizardSession.SessionKeys.CompanyId))
						{
							list.AddRange(InvoiceLogic.CalculateAmountsToBill(start, end, Guid.Empty, companyId, disbursement, retainer, Guid.Empty));
						}
					}
					else if (structure == CompanyStructure.LawyerGroup)
					{
						foreach (Guid lawyerId in this._session.GetTypedValue<List<Guid>>(InvoiceWizardSession.SessionKeys.LawyerId))
						{
							list.AddRange(InvoiceLogic.CalculateAmountsToBill(start, end, lawyerId, Guid.Empty, disbursement, retainer, Guid.Empty));
						}
					}
					else
						list = InvoiceLogic.CalculateAmountsToBill(start, end, Guid.Empty, Guid.Empty, disbursement, retainer, Guid.Empty);

					// Only amounts strictly above the minimum are listed: with a minimum of 100, a
					// client owing exactly 100 is left out, and with the default 0, clients owing
					// 0 are left out.
					this.AddClientsToGrid(list.Where(pair => pair.Value > minimumAmount));
				}
				else
				{
					ShowPrintPreview();
				}
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}

		/// <summary>
		/// Subscriptions route in two steps: the subscription panel while Level2 is 0, then the
		/// preview.
		/// </summary>
		private void SetPanelLevel2ChoiceSubscriptions()
		{
			MainForm.Instance.SetHourglass();
			try
			{
				// Sanity check
				if (this._session.Level1 != (uint)InvoiceWizardSession.Choice1.Subscription)
				{
					string devMessage = "Invalid route. level1 should be CHOICE1_SUBSCRIPTIONS.\nlevel1 == " + this._session.Level1.ToString();
					throw new UriosException(devMessage, "Ongeldig pad/keuze.");
				}

				if (this._session.Level2 == 0)
				{
					this._panel = new SubscriptionPanel();
				}
				else
				{
					ShowPrintPreview();
				}
			}
			finally
			{
				MainForm.Instance.ReleaseHourglass();
			}
		}

		/// <summary>
		/// Fills the client grid in three passes. It collects case names and numbers per client,
		/// collects sender codes per company or lawyer when there is more than one sender, and then
		/// adds one row per billing entry. Case data comes from the ClientsWithCaseNamesAndNumbers
		/// view when the database has it, and otherwise from a join on Cases and CaseForClient.
		/// </summary>
		private void AddClientsToGrid(IEnumerable<KeyValuePair<ClientBillingInformation, decimal>> list)
		{
			bool viewExists = Tools.ViewExists("ClientsWithCaseNamesAndNumbers");
			Dictionary<Guid, Tuple<string, string>> caseNamesAndNumbers = new Dictionary<Guid, Tuple<string, string>>();
			var clientIds = list.Select(pair => pair.Key.ClientId);
			if (viewExists)
			{
				using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
				{
					command.TableName = "ClientsWithCaseNamesAndNumbers";
					command.AddField("ClientGUID");
					command.AddField("CaseNames");
					command.AddField("CaseNumbers");
					// The view is expected to return one row per client, since a repeated
					// ClientGUID would make the dictionary Add throw.
					command.Where.AddWhere("ClientGUID", clientIds);
					command.Execute();
					while (command.Read())
					{
						caseNamesAndNumbers.Add(command.GetGuid("ClientGUID"), new Tuple<string, string>(command.GetString("CaseNames"), command.GetString("CaseNumbers")));
					}
				}
			}
			else
			{
				using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
				{
					// The fallback join lists only invoiceable cases that are not billed
					// separately, ordered by client so that all rows of one client come one after
					// another.
					command.TableName = "Cases, CaseForClient";
					command.AddField("CaseForClientClientGUID");
					command.AddField("CasesName");
					command.AddField("CasesNumber");
					command.Where.AddWhere("CaseForClientCaseGUID=CasesGUID");
					command.Where.AddWhere("CasesPhase", (int)CasePhase.Invoiceable, DbFieldComparer.Equals);
					command.Where.AddWhere("CasesBillSeparately", false);
					command.Where.AddWhere("CaseForClientClientGUID", clientIds);
					command.AddOrderByField("CaseForClientClientGUID");
					command.Execute();

					// Works as a control break: names and numbers build up as comma-separated
					// lists until the client id changes, and then the finished lists are stored
					// and reset. For example, rows (A,X,1), (A,Y,2), (B,Z,3) give A → "X, Y" / "1,
					// 2" and B → "Z" / "3". Because lastClientGuid starts as Guid.Empty, the first
					// row also stores an empty entry under Guid.Empty.
					Guid lastClientGuid = Guid.Empty;
					string caseNames = string.Empty, caseNumbers = string.Empty, separator = string.Empty;
					while (command.Read())
					{
						Guid guid = command.GetGuid("CaseForClientClientGUID");
						if (guid != lastClientGuid)
						{
							caseNamesAndNumbers.Add(lastClientGuid, new Tuple<string, string>(caseNames, caseNumbers));
							caseNames = string.Empty;
							caseNumbers = string.Empty;
							separator = string.Empty;
						}

						caseNames = caseNames + separator + command.GetString("CasesName");
						caseNumbers = caseNumbers + separator + command.GetString("CasesNumber");
						// The separator is empty before a client's first case, so the lists never
						// start with a comma.
						separator = ", ";

						lastClientGuid = guid;
					}
					// Stores the lists of the last client, which no id change in the loop reaches.
					caseNamesAndNumbers.Add(lastClientGuid, new Tuple<string, string>(caseNames, caseNumbers));
				}
			}

			// Maps a sender id to its display code; it is filled only when the company structure
			// is not SingleCompany.
			Dictionary<Guid, string> companies = new Dictionary<Guid, string>();
			CompanyStructure structure = Configuration.Instance.GetCompanyStructure();
			bool multipleCompanies = structure != CompanyStructure.SingleCompany;
			bool findCompanies = structure == CompanyStructure.AdministrativeEntity;
			if (multipleCompanies)
			{
				using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
				{
					// Under AdministrativeEntity the senders are companies, otherwise lawyers;
					// both queries alias their columns to Sender* so one read loop serves both.
					if (findCompanies)
					{
						command.TableName = "Companies";
						command.AddFieldAs("CompaniesGUID", "SenderGUID");
						command.AddFieldAs("CompaniesCompanyName", "SenderName");
						command.AddFieldAs("CompaniesCompanyCode", "SenderCode");
						command.Where.AddWhere("CompaniesGUID", list.Select(item => item.Key.CompanyId));
					}
					else // Individual lawyers
					{
						command.TableName = "Lawyers";
						command.AddFieldAs("LawyersGUID", "SenderGUID");
						command.AddFieldAs("LawyersName", "SenderName");
						command.AddFieldAs("LawyersCode", "SenderCode");
						command.Where.AddWhere("LawyersGUID", list.Select(item => item.Key.LawyerId));
					}
					command.Execute();
					while (command.Read())
					{
						Guid senderGuid = command.GetGuid("SenderGUID");
						string senderCode = command.GetString("SenderCode");
						// The name is shown instead when the code is blank.
						if (string.IsNullOrWhiteSpace(senderCode))
							senderCode = command.GetString("SenderName");
						companies.Add(senderGuid, senderCode);
					}
				}
			}

			foreach (KeyValuePair<ClientBillingInformation, decimal> keyValuePair in list)
			{
				Client client = keyValuePair.Key.Client;
				Case cas = keyValuePair.Key.Case;

				decimal feeAmount = keyValuePair.Value;
				string caseNaam = string.Empty;
				string caseNummer = string.Empty;
				string senderName = string.Empty;
				// A case on the billing entry takes precedence; otherwise the aggregated
				// invoiceable cases of the client are used; otherwise both stay empty.
				if (cas != null)
				{
					caseNaam = cas.Name;
					caseNummer = cas.Number;
				}
				else if (caseNamesAndNumbers.ContainsKey(client.Id))
				{
					caseNaam = caseNamesAndNumbers[client.Id].Item1;
					caseNummer = caseNamesAndNumbers[client.Id].Item2;
				}

				if (multipleCompanies)
				{
					// The dictionary indexer throws KeyNotFoundException when a sender id was not
					// returned by the sender query.
					senderName = companies[keyValuePair.Key.SenderId];
				}

				((ChooseClientPanel)this._panel).AddClient(keyValuePair.Key, feeAmount, caseNummer, caseNaam, senderName);
			}
		}

		/// <summary>
		/// Client route: with no invoice type chosen yet, the client panel is shown with the passed
		/// object id; afterwards the shared level-3 dispatch takes over.
		/// </summary>
		private void SetPanelLevel2ChoiceClientInvoice()
		{
			if (this._session.Level3 == 0)
			{
				this._panel = new OneClientPanel(_objectId);
			}
			else
			{
				this.SetPanelLevel2ClientAndCase();
			}
		}

		/// <summary>
		/// Same as the client route, but starts from a case panel seeded with the object id.
		/// </summary>
		private void SetPanelLevel2ChoiceCaseInvoice()
		{
			if (this._session.Level3 == 0)
			{
				this._panel = new OneCasePanel(_objectId);
			}
			else
			{
				this.SetPanelLevel2ClientAndCase();
			}
		}

		/// <summary>
		/// Dispatches on the invoice type (Level3) to the level-4 method for that type; both
		/// fixed-price variants share one method. Unknown types throw.
		/// </summary>
		private void SetPanelLevel2ClientAndCase()
		{
			switch ((InvoiceWizardSession.Choice3)this._session.Level3)
			{
				case InvoiceWizardSession.Choice3.FixedPriceFirst:
					this.SetPanelLevel4ChoiceFixedPrice();
					break;
				case InvoiceWizardSession.Choice3.ProDeoCase:
					this.SetPanelLevel4ChoiceProDeoCase();
					break;
				case InvoiceWizardSession.Choice3.FixedPriceInterim:
					SetPanelLevel4ChoiceFixedPrice();
					break;
				case InvoiceWizardSession.Choice3.InsolvencyPanel:
					SetPanelLevel4ChoiceInsolvencyPanel();
					break;
				case InvoiceWizardSession.Choice3.HourFee:
					SetPanelLevel4ChoiceHourFee();
					break;
				case InvoiceWizardSession.Choice3.Retainer:
					SetPanelLevel4ChoiceRetainer();
					break;
				case InvoiceWizardSession.Choice3.DisbursementsOnly:
					SetPanelLevel4ChoiceDisbursementsOnly();
					break;
				case InvoiceWizardSession.Choice3.SuccessionFee:
					SetPanelLevel4ChoiceSuccessionFee();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 3.\nlevel3 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 3.");
			}
		}

		#endregion

		#region Methods for Sub Path (2)
		/// <summary>
		/// Client-invoice dispatch that also shows the invoice type panel while Level3 is
		/// ChooseNone; it first checks that Level1 is ClientInvoice and has no succession fee case.
		/// </summary>
		private void SetPanelLevel3ChoiceClientInvoice()
		{
			// Sanity check
			if (this._session.Level1 != (uint)InvoiceWizardSession.Choice1.ClientInvoice)
			{
				string devMessage = "Invalid route. level1 should be CHOICE1_CLIENT_INVOICE.\nlevel1 == " + this._session.Level1.ToString();
				throw new UriosException(devMessage, "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice3)this._session.Level3)
			{
				case InvoiceWizardSession.Choice3.ChooseNone:
					this._panel = new InvoiceTypePanel();
					break;
				case InvoiceWizardSession.Choice3.FixedPriceFirst:
					this.SetPanelLevel4ChoiceFixedPrice();
					break;
				case InvoiceWizardSession.Choice3.ProDeoCase:
					this.SetPanelLevel4ChoiceProDeoCase();
					break;
				case InvoiceWizardSession.Choice3.FixedPriceInterim:
					SetPanelLevel4ChoiceFixedPrice();
					break;
				case InvoiceWizardSession.Choice3.InsolvencyPanel:
					SetPanelLevel4ChoiceInsolvencyPanel();
					break;
				case InvoiceWizardSession.Choice3.HourFee:
					this.SetPanelLevel4ChoiceHourFee();
					break;
				case InvoiceWizardSession.Choice3.Retainer:
					this.SetPanelLevel4ChoiceRetainer();
					break;
				case InvoiceWizardSession.Choice3.DisbursementsOnly:
					this.SetPanelLevel4ChoiceDisbursementsOnly();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 3.\nlevel3 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 3.");
			}
		}

		/// <summary>
		/// All concepts route: ChooseNone shows the concept panel and PrintAll goes to the preview;
		/// any other Level2 value leaves the current panel unchanged.
		/// </summary>
		private void SetPanelLevel2ChoiceConceptInvoices()
		{
			// Sanity check
			if (this._session.Level1 != (uint)InvoiceWizardSession.Choice1.AllConcept)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice2)this._session.Level2)
			{
				case InvoiceWizardSession.Choice2.ChooseNone:
					this._panel = new ConceptPanel();
					break;
				case InvoiceWizardSession.Choice2.PrintAll:
					this.ShowPrintPreview();
					break;
			}
		}
		#endregion

		#region Methods for Sub Path (3)
		/// <summary>
		/// All credit route: ChooseNone shows the credit panel and PrintAllCredit goes to the
		/// preview; other Level2 values leave the current panel unchanged.
		/// </summary>
		private void SetPanelLevel2ChoiceCreditInvoices()
		{
			// Sanity check
			if (this._session.Level1 != (uint)InvoiceWizardSession.Choice1.AllCredit)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice2)this._session.Level2)
			{
				case InvoiceWizardSession.Choice2.ChooseNone:
					this._panel = new CreditPanel();
					break;
				case InvoiceWizardSession.Choice2.PrintAllCredit:
					this.ShowPrintPreview();
					break;
			}
		}

		/// <summary>
		/// The credit amount route branches on Level3 rather than Level2; all three credit kinds go
		/// straight to the preview.
		/// </summary>
		private void SetPanelLevel2ChoiceCreditAmountInvoices()
		{
			// Sanity check
			if (this._session.Level1 != (uint)InvoiceWizardSession.Choice1.AllCreditAmount)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice3)this._session.Level3)
			{
				case InvoiceWizardSession.Choice3.ChooseNone:
					this._panel = new CreditAmountPanel();
					break;
				case InvoiceWizardSession.Choice3.CreditFee:
				case InvoiceWizardSession.Choice3.CreditDisbursements:
				case InvoiceWizardSession.Choice3.CreditFeeAndDisbursements:
					this.ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 4.");
			}
		}
		#endregion
		#region Methods for sub paths (4)
		/// <summary>
		/// Retainer invoices: the retainer panel comes first, then the minimum, maximum or deposit
		/// choice opens the preview.
		/// </summary>
		private void SetPanelLevel4ChoiceRetainer()
		{
			// Sanity check
			if (this._session.Level3 != (uint)InvoiceWizardSession.Choice3.Retainer)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					this._panel = new RetainerPanel();
					break;
				case InvoiceWizardSession.Choice4.Min:
				case InvoiceWizardSession.Choice4.RetainerMax:
				case InvoiceWizardSession.Choice4.Deposit:
					this.ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 4.");
			}
		}

		/// <summary>
		/// Disbursement-only invoices: the panel comes first, then the preview. Unlike the other
		/// level-4 methods, this one has no Level3 route check.
		/// </summary>
		private void SetPanelLevel4ChoiceDisbursementsOnly()
		{
			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					this._panel = new DisbursementsOnlyPanel();
					break;
				case InvoiceWizardSession.Choice4.DisbursementsOnly:
					this.ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 4.");
			}
		}

		/// <summary>
		/// Pro deo cases: the panel comes first, then either maximum choice opens the preview.
		/// </summary>
		private void SetPanelLevel4ChoiceProDeoCase()
		{
			// Sanity check
			if (this._session.Level3 != (uint)InvoiceWizardSession.Choice3.ProDeoCase)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					this._panel = new ProDeoPanel();
					break;
				case InvoiceWizardSession.Choice4.Max:
				case InvoiceWizardSession.Choice4.MaxAdjusted:
					this.ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level4.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 4.");
			}
		}

		/// <summary>
		/// Hourly fee invoices: the hour fee panel comes first, then any of the three fee choices
		/// opens the preview.
		/// </summary>
		private void SetPanelLevel4ChoiceHourFee()
		{
			// Sanity check
			if (this._session.Level3 != (uint)InvoiceWizardSession.Choice3.HourFee)
			{
				throw new UriosException("Invalid route.",
					"Ongeldig pad, ongeldige combinatie van keuzes in Declaratie wizard.");
			}

			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					_panel = new HourFeePanel();
					break;
				case InvoiceWizardSession.Choice4.Am:
				case InvoiceWizardSession.Choice4.HourFee:
				case InvoiceWizardSession.Choice4.PrepartionTime:
					ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level4.ToString();
					throw new UriosException(devMessage, "Onbekende keuze in Declaratie wizard op stap 4.");
			}
		}

		/// <summary>
		/// Accepts both the first and the interim fixed-price route, since both dispatch here.
		/// </summary>
		private void SetPanelLevel4ChoiceFixedPrice()
		{
			// Sanity check
			if (this._session.Level3 != (uint)InvoiceWizardSession.Choice3.FixedPriceFirst &&
				this._session.Level3 != (uint)InvoiceWizardSession.Choice3.FixedPriceInterim)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					this._panel = new FixedPricePanel();
					break;
				case InvoiceWizardSession.Choice4.Am:
				case InvoiceWizardSession.Choice4.PrepartionTime:
				case InvoiceWizardSession.Choice4.Other:
				case InvoiceWizardSession.Choice4.Advisory:
					ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Ongeldige keuze in stap 4.");
			}
		}

		/// <summary>
		/// Insolvency invoices: the assets panel comes first, then the preview. There is no Level3
		/// route check here.
		/// </summary>
		private void SetPanelLevel4ChoiceInsolvencyPanel()
		{
			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					this._panel = new InsolvencyAssetsPanel();
					break;
				case InvoiceWizardSession.Choice4.InsolvencyAssets:
					this.ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level3.ToString();
					throw new UriosException(devMessage, "Ongeldige keuze in stap 4.");
			}
		}
		#endregion

		#region General methods
		/// <summary>
		/// Succession fee invoices: the panel comes first, then the preview.
		/// </summary>
		private void SetPanelLevel4ChoiceSuccessionFee()
		{
			// Sanity check
			if (this._session.Level3 != (uint)InvoiceWizardSession.Choice3.SuccessionFee)
			{
				throw new UriosException("Invalid route.", "Ongeldig pad/keuze.");
			}

			switch ((InvoiceWizardSession.Choice4)this._session.Level4)
			{
				case InvoiceWizardSession.Choice4.ChooseNone:
					this._panel = new SuccessionFeePanel();
					break;
				case InvoiceWizardSession.Choice4.SuccessionFee:
					this.ShowPrintPreview();
					break;
				default:
					// Configuration error:
					string devMessage = "Unknown choice at level 4.\nlevel4 == " + this._session.Level4.ToString();
					throw new UriosException(devMessage, "Ongeldige keuze in stap 4.");
			}
		}

		/// <summary>
		/// Show the preview form with the declarations in it. Also provide printing options. 
		/// </summary>
		private void ShowPrintPreview()
		{
			// The wizard closes before generation starts, so any failure below ends the whole flow
			// with at most a message box. When GenerateConceptInvoices returns false, the method
			// returns without a message or a preview.
			this._wizardForm.Close();

			try
			{
				// create concept and final invoices:
				if (!GenerateConceptInvoices())
					return;

				// Final invoices are built from the concepts just created, so this must follow
				// GenerateConceptInvoices.
				this.GenerateFinalInvoices();

				this._previewForm = new PrintPreviewForm(this._printableInvoices);
				// Delete is offered only when there is more than one concept, so the last document
				// cannot be removed from the preview.
				this._previewForm.IsDeleteDocumentVisible = this._conceptInvoices.Count > 1;
				this._previewForm.IsShowMemoButtonVisible = this.IsShowMemo;

				// create the preview form and set all events:
				this._previewForm.PageChanged += new EventHandler(this.OnPageChanged);
				// Both print buttons share one handler, which tells them apart by the clicked
				// button's Tag.
				this._previewForm.PrintFinalVersionClicked += new EventHandler(this.OnPrintAndEmailFinalVersionClicked);
				this._previewForm.PrintClicked += new EventHandler(this.OnPrintAndEmailFinalVersionClicked);
				this._previewForm.EditDocumentClicked += new EventHandler(this.OnEditDocumentClicked);
				this._previewForm.DeleteDocumentClicked += new EventHandler(this.OnDeleteDocumentClicked);
				this._previewForm.SaveAsConceptClicked += new EventHandler(this.OnSaveAsConceptClicked);
				this._previewForm.ShowMemosClicked += this.OnShowMemosClicked;

				this._previewForm.IsSpecificationCheckVisible = true;
				this._previewForm.IsDoNotRemindCheckVisible = false;
				this._previewForm.SpecificationCheckedChanged += new EventHandler(this.OnSpecificationCheckedChanged);

				// Adding support for settings a fixed invoice number...
				if ((Configuration.Instance.InvoiceNumberMethod == Configuration.NumberMethod.NR)
						&& (this._finalInvoices != null && this._finalInvoices.Count > 0))
				{
					// With NR numbering and at least one final invoice, the preview proposes a
					// number generated from the first final invoice's date, employee and company,
					// and lets the user override it.
					this._previewForm.IsInvoiceNumberVisible = true;
					this._previewForm.InvoiceNumberClicked += new EventHandler(this.OnInvoiceNumberClicked);
					FinalInvoice finalInvoice = this._finalInvoices[0];
					var newInvoiceNumber = NumberGenerator.Instance.GenerateNewInvoiceNumber(finalInvoice.Date, finalInvoice.EmployeeId, finalInvoice.CompanyId);
					this._previewForm.InvoiceNumber = newInvoiceNumber;
				}
				else
				{
					this._previewForm.IsInvoiceNumberVisible = false;
				}
			}
			catch (UriosException ux)
			{
				MessageBox.Show(ux.UserMessage);
				return;
			}
			catch (NotImplementedException)
			{
				MessageBox.Show("De keuze die gemaakt is in deze wizard is nog niet geïmplementeerd.");
				return;
			}
			// Reached only when generation and setup finished without an exception.
			GuiMethods.ShowForm(this._previewForm);
		}

		/// <summary>
		/// Stores the typed number in _firstNumber only when the dialog returns OK and the value
		/// differs from the shown number. Once it is set, UpdateFinalInvoice stops proposing new
		/// numbers, and PrintInvoices receives it.
		/// </summary>
		private void OnInvoiceNumberClicked(object sender, EventArgs e)
		{
			Norlania.GUI.InputBox inputBox = new Norlania.GUI.InputBox();
			inputBox.Value = this._previewForm.InvoiceNumber;
			inputBox.Text = "Declaratienummer wijzigen";
			inputBox.Question = "Hiermee past u het declaratienummer aan. Normaal gesproken is het getoonde nummer correct. " +
					"Enkel bij het eerste gebruik, het wijzigen van de nummering of het bewust creëren van gaten heeft u dit scherm nodig.";

			DialogResult result = inputBox.ShowDialog();
			if (result == DialogResult.OK && this._previewForm.InvoiceNumber != (string)inputBox.Value)
			{
				_firstNumber = (string) inputBox.Value;
				this._previewForm.InvoiceNumber = this._firstNumber;
			}
		}

		/// <summary>
		/// Rebuilds every page from the final invoices, because the checkbox adds or drops the
		/// specification page of each invoice.
		/// </summary>
		private void OnSpecificationCheckedChanged(object sender, EventArgs e)
		{
			// there are now more or less documents (invoices + specifications).
			this._printableInvoices = this.GeneratePrintableInvoices();
			this._previewForm.SetPrintableDocuments(this._printableInvoices);
			this._previewForm.RefreshPreview();
		}

		/// <summary>
		/// Update memo-box
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPageChanged(object sender, EventArgs e)
		{
			// Guid.Empty as the current source means the page belongs to no invoice. When no
			// concept matches, the null-conditionals pass null for both memos.
			Invoice invoice;
			if (this._previewForm.CurrentSourceId.Equals(Guid.Empty))
				return;
			invoice = this.GetInvoiceReference(this._previewForm.CurrentSourceId);
			this._previewForm.SetMemoText(invoice?.Client?.Memo, invoice?.Memo);
		}

		private void OnShowMemosClicked(object sender, EventArgs e)
		{
			// One entry per client whose memo is not empty, taking the Client object of that
			// client's first concept.
			var clients = _conceptInvoices.Where(invoice => invoice.Client != null && !string.IsNullOrEmpty(invoice.Client.Memo))
				.GroupBy(invoice => invoice.ClientId).Select(invoiceGroup => invoiceGroup.First().Client).ToList();
			ClientMemosReport report = new ClientMemosReport {Clients = clients};
			new ViewDocumentWindow(report).ShowReport();
		}

		/// <summary>
		/// True when at least one concept has a client with a memo that is not blank; null concepts
		/// or clients count as having no memo.
		/// </summary>
		private bool IsShowMemo => _conceptInvoices.Any(conceptInvoice => !string.IsNullOrWhiteSpace(conceptInvoice?.Client?.Memo));

		private IList<PrintableDocument> GeneratePrintableInvoices()
		{
			// Whether specifications are included follows the preview checkbox at the moment of
			// the call.
			return InvoiceCommands.GeneratePrintableInvoices(this._finalInvoices, this._previewForm.IsSpecificationChecked);
		}

		#endregion

		#region Generation invoice and specification
		private bool GenerateConceptInvoices()
		{
			// For the all-concepts route the concepts already exist and are loaded by the invoice
			// ids stored in the session; every other route generates new concepts from the session
			// choices.
			if (this._session.Level1 == (uint)InvoiceWizardSession.Choice1.AllConcept)
			{
				this._conceptInvoices = new List<ConceptInvoice>();
				foreach (object invoiceId in _session.GetAllValues(InvoiceWizardSession.SessionKeys.InvoiceId))
					this._conceptInvoices.Add((ConceptInvoice) Invoice.CreateInstance((Guid) invoiceId));
			}
			else
			{
				InvoiceGenerator invoiceGenerator = new InvoiceGenerator((InvoiceWizardSession)this._session);
				this._conceptInvoices = invoiceGenerator.CreateInvoices();
			}
			
			// The result of the letter date check decides whether the preview goes on.
			return this.CheckLetterDates(this._conceptInvoices.CopyTo<IEditableLetter, ConceptInvoice>());
		}

		/// <summary>
		/// Generate a list of final invoices.
		/// </summary>
		/// <remarks>
		/// Depending on the number of ConceptInvoices this operation can take some time. To show the user that the procedure is still running a dialog is used.
		/// </remarks>
		private void GenerateFinalInvoices()
		{
			// The capacity is preset to the concept count, since exactly one final invoice is made
			// per concept.
			this._finalInvoices = new List<FinalInvoice>(this._conceptInvoices.Count);
			Norlania.GUI.OnTopProgressMessage dialog = new Norlania.GUI.OnTopProgressMessage();
			try
			{
				dialog.Show();

				int count = 0;
				int total = this._conceptInvoices.Count;
				foreach (ConceptInvoice convert in this._conceptInvoices)
				{
					count++;
					// Shows progress such as "Declaratie 3 van 10" while the final invoices are
					// created.
					dialog.Text = "Bezig met genereren van declaraties." + Environment.NewLine + "Declaratie " + count + " van " + total + ".";
					this._finalInvoices.Add(Invoice.CreateFinalInvoice(convert));
				}
			}
			finally
			{
				// The progress dialog closes even when creating a final invoice throws.
				dialog.Close();
			}
		}
		#endregion

		#region Events from Panels
		/// <summary>
		/// Saves every concept inside one database transaction and commits only after the last Save
		/// succeeds. On failure the exception is rethrown after rollback, so the confirmation
		/// message is not shown. The message is singular for exactly one concept and plural
		/// otherwise.
		/// </summary>
		private void OnSaveAsConceptClicked(object sender, EventArgs e)
		{
			MainForm.Instance.SetHourglass();
			DataCommandFactory.Instance.BeginTransaction();

			Norlania.GUI.OnTopProgressMessage dialog = new Norlania.GUI.OnTopProgressMessage();
			string message;
			try
			{
				dialog.Show();
				int count = 0;
				int total = this._conceptInvoices.Count;
				foreach (ConceptInvoice invoice in this._conceptInvoices)
				{
					invoice.Save();
					count++;
					dialog.Text = "Bezig met opslaan van concepten." + Environment.NewLine + "Declaratie " + count + " van " + total + ".";
				}
				DataCommandFactory.Instance.CommitTransaction();
			}
			catch
			{
				// When Save throws partway through, none of the concepts stay saved.
				DataCommandFactory.Instance.RollbackTransaction();
				throw;
			}
			finally
			{
				dialog.Close();
				MainForm.Instance.ReleaseHourglass();
			}
			if (this._conceptInvoices.Count == 1)
				message = "De declaratie is opgeslagen als concept.";
			else
				message = "De declaraties zijn opgeslagen als concept.";
			MessageBox.Show(message);
		}

		/// <summary>
		/// Edit the concept invoice currently shown in the preview.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnEditDocumentClicked(object sender, EventArgs e)
		{
			// Any exception during editing is shown with its message and stack trace instead of
			// propagating to the preview form.
			try
			{
				if (this._previewForm.CurrentSourceId.Equals(Guid.Empty))
					return;

				ConceptInvoice invoice = GetInvoiceReference(_previewForm.CurrentSourceId);
				var clientLetterForm = new Edit.EditInvoice {Invoice = invoice};
				// EditInvoice.Show shows the edit form modally, so the final invoice below is
				// rebuilt from the concept after the user's edits.
				clientLetterForm.Show();
				// The final invoice and its pages are rebuilt from the concept so the preview
				// shows the edits.
				this.UpdateFinalInvoice(Invoice.CreateFinalInvoice(invoice));
			}
			catch(Exception ex)
			{
				MessageBox.Show("Er is een probleem opgetreden tijdens het bewerken van deze declaratie." + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
			}
		}

		/// <summary>
		/// Delete an invoice / specification based on the CurrentSourceId.
		/// </summary>
		/// <remarks>
		/// In the preview form, there are at most two invoices that match the selected id. They represent the invoice and the specification generated from the concept.
		/// </remarks>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnDeleteDocumentClicked(object sender, EventArgs e)
		{
			// Removes the final invoice, the concept and up to two pages that share the current
			// source id. This relies on a final invoice, its concept and its pages all carrying
			// the same id. The first matching page is taken as the invoice and the second as its
			// specification.
			try
			{
				if (this._previewForm.CurrentSourceId.Equals(Guid.Empty))
					return;

				// Remove the final invoice:
				FinalInvoice finalToRemove = null;
				Guid sourceId = this._previewForm.CurrentSourceId;
				foreach (FinalInvoice finalInvoice in this._finalInvoices)
				{
					if (finalInvoice.Id == sourceId)
					{
						finalToRemove = finalInvoice;
						break;
					}
				}

				if (finalToRemove != null)
					this._finalInvoices.Remove(finalToRemove);

				// Remove the concept invoice.
				ConceptInvoice conceptToRemove = null;
				foreach (ConceptInvoice concept in this._conceptInvoices)
				{
					if (concept.Id == this._previewForm.CurrentSourceId)
					{
						conceptToRemove = concept;
						break;
					}
				}
				if (conceptToRemove != null)
					this._conceptInvoices.Remove(conceptToRemove);

				// remove printables
				PrintableDocument printable = null;
				PrintableDocument printableSpec = null;
				// All pages are scanned before anything is removed, so the list is never changed
				// while it is being enumerated.
				foreach (PrintableDocument docu in this._printableInvoices)
				{
					if (docu.SourceId == sourceId)
					{
						if (printable == null)
							printable = docu;
						else
							printableSpec = docu;
					}
				}
				if (printable != null)
					this._printableInvoices.Remove(printable);
				if (printableSpec != null)
					this._printableInvoices.Remove(printableSpec);

				// The preview gets the shortened page list and redraws.
				this._previewForm.SetPrintableDocuments(this._printableInvoices);
				this._previewForm.RefreshPreview();
			}
			catch (Exception ex)
			{
				MessageBox.Show("Er is een probleem opgetreden tijdens het verwijderen van deze conceptdeclaratie." + Environment.NewLine + ex.Message +
						Environment.NewLine + ex.StackTrace);
			}
		}
		#endregion

		/// <summary>
		/// Linear search by id; returns null when no concept has that id.
		/// </summary>
		private ConceptInvoice GetInvoiceReference(Guid invoiceId)
		{
			foreach (ConceptInvoice invoice in this._conceptInvoices)
			{
				if (invoice.Id == invoiceId)
					return invoice;
			}
			return null;
		}

		/// <summary>
		/// Puts an edited final invoice back in place. It replaces the final invoice and its
		/// invoice page, then keeps the specification page in line with the checkbox. With the
		/// checkbox on, the specification is replaced or inserted right after the invoice page, or
		/// a stale one is removed when the invoice no longer has activities or disbursements.
		/// Finally it proposes a new number unless the user entered one.
		/// </summary>
		private void UpdateFinalInvoice(FinalInvoice newInvoice)
		{
			// update the invoice
			for (int i = 0; i < this._finalInvoices.Count; i++ )
			{
				if (this._finalInvoices[i].Id == newInvoice.Id)
				{
					this._finalInvoices[i] = newInvoice;
					break;
				}
			}

			// Update & recreate the printable
			PrintableDocument printableInvoice = Commands.InvoiceCommands.GeneratePrintableInvoice(newInvoice);

			for (int i = 0; i < this._printableInvoices.Count; i++ )
			{
				if (this._printableInvoices[i].SourceId == newInvoice.Id)
				{
					this._printableInvoices[i] = printableInvoice;
					break;
				}
			}

			// If the specification should be shown...
			if (this._previewForm.IsSpecificationChecked)
			{
				// and there are any activities, expenses or purchases on the invoice, create the specification
				if (newInvoice.ActivityIds.Count > 0 || newInvoice.DisbursementIds.Count > 0)
				{
					PrintableDocument printableSpec = InvoiceCommands.GeneratePrintableSpecification(newInvoice);

					for (int i = 0; i < this._printableInvoices.Count; i++)
					{
						if (this._printableInvoices[i].SourceId == newInvoice.Id)
						{
							// Moves to the page directly after the invoice page, where its
							// specification belongs.
							i++;
							if (i >= this._printableInvoices.Count)
							{
								// there is no more pages, so we should add at the end.
								this._printableInvoices.Add(printableSpec);
							}

							if (this._printableInvoices[i].SourceId != newInvoice.Id)
							{
								// there is a page, but it is a different source, so we have to insert directly after the invoice. This only happens
								// when a specification page is not found.
								this._printableInvoices.Insert(i, printableSpec);
							}
							else
							{
								// normal situation, next page has the same id as the invoice.
								this._printableInvoices[i] = printableSpec;
							}
							break;
						}
					}
				}
			}

			// If no activities or purchases are on the invoice, and it should be checked if a specification is present, remove it:
			if (this._previewForm.IsSpecificationChecked && newInvoice.ActivityIds.Count == 0 && newInvoice.DisbursementIds.Count == 0)
			{
				// The specification checkbox is on, but the invoice now has nothing to specify, so
				// the page after the invoice page is checked for a leftover specification.
				for (int i = 0; i < this._printableInvoices.Count; i++)
				{
					if (this._printableInvoices[i].SourceId == newInvoice.Id)
					{
						// Moves to the page directly after the invoice page.
						i++;
						if (i >=  this._printableInvoices.Count || this._printableInvoices[i].SourceId != newInvoice.Id)
							break; // normal situation -> this page does not belong to this invoice, and is alone
						// There is a page which has the same source id, this must be the specification ->remove
						this._printableInvoices.RemoveAt(i);
						break;
					}
				}
			}

			// The preview gets the updated page list before the number is refreshed and the
			// preview redrawn.
			this._previewForm.SetPrintableDocuments(this._printableInvoices);

			// Without a user-entered number, the proposal is regenerated from the edited invoice's
			// date, employee and company.
			if (String.IsNullOrEmpty(this._firstNumber))
			{
				this._previewForm.InvoiceNumber = NumberGenerator.Instance.GenerateNewInvoiceNumber(
					newInvoice.Date, newInvoice.EmployeeId, newInvoice.CompanyId);
			}

			this._previewForm.RefreshPreview();
		}

		private void OnPrintAndEmailFinalVersionClicked(object sender, EventArgs e)
		{
			var button = sender as Button;
			// The button's Tag holds a bool: true makes the invoices final and merges or mails
			// them, false prints concepts; the dialog title follows this.
			bool mergeAndEmail = (bool)button.Tag;

			var dialog = new MakingFinalForm(mergeAndEmail, false, mergeAndEmail ? "Definitief maken" : "Concept afdrukken", false);
			dialog.IsSpecificationChecked = this._previewForm.IsSpecificationChecked;
			// Cancel stops here; any other result passes the user's number, which may be null,
			// together with all three lists and the preview to PrintInvoices.
			if (DialogResult.Cancel != dialog.ShowDialog())
			{
				InvoiceCommands.PrintInvoices(mergeAndEmail, dialog, this._firstNumber, this._conceptInvoices, this._finalInvoices, _previewForm);
			}
		}
	}
}
