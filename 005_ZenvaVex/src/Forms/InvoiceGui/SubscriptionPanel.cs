/*
 * A wizard panel for subscription invoices. The user picks one or more senders, a send date and
 * whether to bill disbursements, and then ticks cases in a grid. The grid lists non-archived
 * subscription cases for the selected senders, filtered by company or by employee depending on the
 * company structure. Each row carries the case's last service-invoice date, and only cases that
 * are billable against the chosen date are shown. Changing the date or the sender ticks rebuilds
 * the grid. On OK the input is validated, then written under one route into the shared wizard
 * session, and the wizard is told to move on.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using Norlania.DataAccess;
using Norlania.DataAccess.AbstractClasses;
using Norlania.DataAccess.DataCommands;
using Norlania.GUI;
using ZenvaVex.Properties;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;
using CompanyStructure = UriosCommon.BusinessLayer.Configuration.CompanyStructure;

namespace ZenvaVex.Forms.InvoiceGui
{
	class SubscriptionPanel : InvoicePanel
	{
		const uint CreateSubscriptionInvoiceRoute = 83886080u;

		FlatTextBox _textInvoiceDate;
		CheckedListBox _checkedListBoxSender;
		CheckBox _checkBillDisbursements;
		SubscriptionsGrid _gridCases;
		CompanyStructure _structure;
        List<ILetterSender> _invoiceSenders;

        /// <summary>
        /// Reads the company structure once at construction. It decides whether sender ids filter
        /// cases by company or by employee, and which session key they are stored under.
        /// </summary>
        public SubscriptionPanel()
		{
			_structure = Configuration.Instance.GetCompanyStructure();
		}

		protected override void OnCreateControl()
		{
			base.OnCreateControl();

            _enterKeyList = new EnterControlList();

			int startPosY = 0;

            _invoiceSenders = ZenvaVex.MainForm.Instance.GetInvoiceSenders();

			// The sender list appears only when there is more than one sender. Otherwise
			// _checkedListBoxSender stays null, and GetSelectedSenderIds and ValidateUserInput
			// take that to mean all senders.
			if (_invoiceSenders.Count > 1)
			{
				Label labelCompany = GuiMethods.CreateLabel("Advocaat / Onderneming", 0, startPosY);

				_checkedListBoxSender = 
					new CheckedListBox 
					{ 
						Left = _x200, 
						Top = startPosY, 
						CheckOnClick = true 
					};
				
				_checkedListBoxSender.ItemCheck += new ItemCheckEventHandler(OnCompanyOrLawyerSelectionChanged);

				Controls.Add(labelCompany);
				Controls.Add(_checkedListBoxSender);

                _enterKeyList.Add(_checkedListBoxSender);

                foreach (var sender in _invoiceSenders)
                {
                    _checkedListBoxSender.Items.Add(sender);
                }
                
				// Called after the items are added because it measures the first item's height.
				SetCheckedListBoxSize(_checkedListBoxSender, _invoiceSenders.Count);
	
				startPosY += _checkedListBoxSender.Height + _y5;

                // The default sender is the logged-in employee's Id, or the DefEmployee setting,
                // or else Guid.Empty. The first item with that Id is checked and scrolled into
                // view, which also queues a grid refresh through ItemCheck.
                var defaultSenderId = ZenvaVex.MainForm.Instance.Employee?.Id ?? Configuration.Instance.GetSettingAsGUID($"DefEmployee", Guid.Empty);

                for (int i = 0; i < _checkedListBoxSender.Items.Count; i++)
				{
					if (((ILetterSender)_checkedListBoxSender.Items[i]).Id == defaultSenderId)
					{
						_checkedListBoxSender.SetItemChecked(i, true);
						_checkedListBoxSender.TopIndex = i;

						break;
					}
				}	
			}

			Label labelInvoiceDate = GuiMethods.CreateLabel("Verzenddatum", 0, startPosY);
			_textInvoiceDate = GuiMethods.CreateTextBox(_x200, startPosY, _x200);
			_textInvoiceDate.Type = FlatTextBoxType.Date;
			_textInvoiceDate.DateValue = DateTime.Today;
			_textInvoiceDate.ValueChanged += new ValueChangedEventHandler(OnInvoiceDateValueChanged);

			Controls.Add(labelInvoiceDate);
			Controls.Add(_textInvoiceDate);

            _enterKeyList.Add(_textInvoiceDate);

			startPosY += _lineHeight;

			Label labelBillDisbursements = GuiMethods.CreateLabel("Verschotten declareren", 0, startPosY);
			_checkBillDisbursements = GuiMethods.CreateCheckBox("ja", _x200, startPosY, -1, -1);
			_checkBillDisbursements.Checked = true;

			Controls.Add(labelBillDisbursements);
			Controls.Add(_checkBillDisbursements);

            _enterKeyList.Add(_checkBillDisbursements);

			startPosY += _lineHeight;

			_gridCases = new SubscriptionsGrid();
			_gridCases.Top = startPosY;
			_gridCases.Width = ClientSize.Width;
			// The grid takes the remaining height, less a DPI-scaled 50 pixels kept for the OK
			// button and the two links below it.
			_gridCases.Height = ClientSize.Height - startPosY - DpiAwareY(50);
			_gridCases.Anchor = UriosControl.AllAnchorStyles();
			Controls.Add(_gridCases);

			Button buttonOk = GuiMethods.CreateButton("OK", ClientSize.Width - _x200, _gridCases.Bottom + _y5, _x200, Resources.arrow_right);
			buttonOk.BackColor = NorlaniaColors.OkGreen;
			buttonOk.Click += new EventHandler(OnNextClick);
			buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			Controls.Add(buttonOk);

            _enterKeyList.Add(buttonOk);
            
			LinkLabel linkCheckAll = new LinkLabel();
			linkCheckAll.AutoSize = true;
			linkCheckAll.Text = "alles aanvinken";
			linkCheckAll.Top = _gridCases.Bottom + _y5;
			linkCheckAll.Click += new EventHandler(OnCheckAllClick);
			linkCheckAll.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			Controls.Add(linkCheckAll);

			LinkLabel linkCheckNone = new LinkLabel();
			linkCheckNone.AutoSize = true;
			linkCheckNone.Text = "alles uitvinken";
			linkCheckNone.Top = linkCheckAll.Bottom;
			linkCheckNone.Click += new EventHandler(OnCheckNoneClick);
			linkCheckNone.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
			Controls.Add(linkCheckNone);

			// The first fill runs only after every control exists, because IsCaseBillable reads
			// _textInvoiceDate.
			UpdateCasesGrid();
		}

		void OnInvoiceDateValueChanged(object sender, ValueChangedEventArgs e)
		{
			UpdateCasesGrid();
		}

		void UpdateCasesGrid()
		{
			// Returns when called before OnCreateControl has created the grid.
			if (_gridCases == null)
				return;

			_gridCases.Clear();

			CaseList cases = new CaseList();

			CaseFilter filter = new CaseFilter
			{
				SubscriptionsOnly = true,
				NotArchived = true
			};

            // For any other structure value, no sender filter is set.
            if (_structure == CompanyStructure.Multiple)
            {
                filter.CompanyIds = GetSelectedSenderIds();
            }
            else if (_structure == CompanyStructure.Single)
            {
                filter.EmployeeIds = GetSelectedSenderIds();
            }

            cases.ReadList(filter);

			// Maps each case id to its most recent invoice that has at least one Service line.
			// Rows come newest first, so the first row per case is kept and later ones are
			// skipped.
			Dictionary<Guid, DateTime> invoiceDates = new Dictionary<Guid, DateTime>();

			using (IDbSelectCommand command = DataCommandFactory.Instance.GetSelectDataCommand())
			{
				command.TableName = "Invoices";
				command.AddField("InvoicesCaseGUID");
				command.AddField("InvoicesDate");
				command.Where.AddWhere("InvoicesCaseGUID", cases.Select(c => c.Id));
				command.Where.AddWhereIn("InvoicesGUID", "InvoiceLines", "InvoiceLinesInvoiceGUID", "InvoiceLinesType", LineType.Service);
				command.AddOrderByField("InvoicesDate", ascending: false);

				command.Execute();

				while (command.Read())
				{
					Guid id = command.GetGuid("InvoicesCaseGUID");
					DateTime invoiceDate = command.GetDateTime("InvoicesDate");

					if (!invoiceDates.ContainsKey(id))
						invoiceDates.Add(id, invoiceDate);
				}
			}

            foreach (Case @case in cases)
			{
				DateTime invoiceDate;
				
				// A case with no such invoice gets default(DateTime), whose Ticks are 0, and
				// IsCaseBillable treats that as billable.
				invoiceDates.TryGetValue(@case.Id, out invoiceDate);

				if (IsCaseBillable(@case, invoiceDate))
					_gridCases.AddCase(@case, invoiceDate);
			}
		}

		/// <summary>
		/// Billable means never invoiced, or a subscription fee policy with more than 15 days and
		/// at least NumberOfMonthsInSubscription calendar months since the last invoice. The month
		/// count ignores the day. For example, the 28th of one month and the 5th of the next give
		/// numberOfMonths 1 but only about a week, so the case is not shown.
		/// </summary>
		bool IsCaseBillable(Case c, DateTime lastInvoiceDate)
		{
			if (lastInvoiceDate.Ticks == 0)
				return true;

			if (!c.FeePolicy.Type.IsSubscription)
				return false;

			DateTime date = _textInvoiceDate.DateValue;
			
			int numberOfMonths = 12 * date.Year + date.Month - (12 * lastInvoiceDate.Year + lastInvoiceDate.Month);

			return (date - lastInvoiceDate).TotalDays > 15 && numberOfMonths >= c.FeePolicy.Type.NumberOfMonthsInSubscription;
		}

		void OnCompanyOrLawyerSelectionChanged(object sender, EventArgs e)
		{
			// ItemCheck fires before the item's check state changes, so the refresh is deferred
			// through BeginInvoke until CheckedIndices shows the new selection.
			BeginInvoke(new MethodInvoker(() => { UpdateCasesGrid(); }));
		}

		DataValidation ValidateUserInput()
		{
			DataValidation validate = new DataValidation();
		
			if (_checkedListBoxSender != null && _checkedListBoxSender.CheckedItems.Count == 0)
				validate.AddMessage("U heeft niet aangegeven voor welke advocaat/onderneming u wenst te declareren.");
			
			// An empty date (Ticks 0) gives a warning and is replaced with today before the input
			// is stored.
			if (_textInvoiceDate.DateValue.Ticks == 0)
			{
				validate.AddMessage("U heeft geen verzenddatum ingevuld. De datum van vandaag zal worden gebruikt.",
                    DataValidationEnumeration.Warning);

				_textInvoiceDate.DateValue = DateTime.Today;
			}
		
			if (!_gridCases.GetCheckedRowIds().Any())
				validate.AddMessage("U heeft geen dossier aangevinkt. Vink minimaal één dossier aan.", DataValidationEnumeration.Warning);

			return validate;
		}

		protected override void OnNextClick(object sender, EventArgs e)
		{
			// Stops here when ShowMessages returns false, and nothing is written to the session.
			if (!ValidateUserInput().ShowMessages())
				return;

            _session.AddToRoute(CreateSubscriptionInvoiceRoute);

			// The key follows the company structure. With any other structure, no sender ids are
			// stored.
			InvoiceWizardSession.SessionKeys? key = null;

			if (_structure == CompanyStructure.Multiple)
				key = InvoiceWizardSession.SessionKeys.CompanyId;
			else if (_structure == CompanyStructure.Single)
				key = InvoiceWizardSession.SessionKeys.LawyerId;

			if (key.HasValue)
			{
				List<Guid> senderSelected = GetSelectedSenderIds();

				_session.AddUserInput(CreateSubscriptionInvoiceRoute, key.Value, senderSelected);
			}

			_session.AddUserInput(CreateSubscriptionInvoiceRoute, InvoiceWizardSession.SessionKeys.InvoiceDate, _textInvoiceDate.DateValue);
			_session.AddUserInput(CreateSubscriptionInvoiceRoute, InvoiceWizardSession.SessionKeys.Disbursements, _checkBillDisbursements.Checked);

			// Each ticked case is added as its own Case entry under the same route.
			foreach (Guid caseId in _gridCases.GetCheckedRowIds())
				_session.AddUserInput(CreateSubscriptionInvoiceRoute, InvoiceWizardSession.SessionKeys.Case, caseId);

			RaiseOkClickedEvent(sender, e);
		}

		List<Guid> GetSelectedSenderIds()
		{
			List<Guid> senderSelected = new List<Guid>();

			if (_checkedListBoxSender != null)
			{
				foreach (int index in _checkedListBoxSender.CheckedIndices)
				{
					senderSelected.Add(((ILetterSender)_checkedListBoxSender.Items[index]).Id);
				}
			}
			else
			{
                // With no list box there are fewer than two senders, so all of them are returned
                // and both the filter and the session get every sender id.
                senderSelected.AddRange(_invoiceSenders.Select(s => s.Id));
			}

			return senderSelected;
		}

		void SetCheckedListBoxSize(CheckedListBox checkedListBox, int count)
		{
			// Sizes the box to show at most five items. For example, 8 senders at 16 pixels each
			// give a client height of 80, and the rest scroll.
			int itemHeight = checkedListBox.GetItemRectangle(0).Height;
			count = Math.Min(count, 5);

			int height = count * itemHeight;

			checkedListBox.ClientSize = new Size(checkedListBox.ClientSize.Width, height);
			checkedListBox.Width = _x200;
		}

		void OnCheckAllClick(object sender, EventArgs e)
		{
			// Guards against clicks arriving before the grid exists.
			if (_gridCases == null)
				return;

			_gridCases.CheckAll();
		}

		void OnCheckNoneClick(object sender, EventArgs e)
		{
			if (_gridCases == null)
				return;

			_gridCases.CheckNone();
		}
	}
}
