/*
 * Builds a panel showing outstanding invoice money grouped by invoice age, plus the count and
 * amount due for first, second and last reminders, optionally for one sender. The constructor lays
 * out two tables of labels and reminder buttons, loads data once through UpdateData, then reruns
 * UpdateData on every invoice or reminder change event. UpdateData starts two background workers:
 * one queries per-date open totals into an OpenSaldo and slices it into age columns, the other
 * asks ReminderLogic for three stage summaries; only their completion handlers write label text.
 * Nested list types supply the sums, counts and date filtering.
 */
using Norlania.DataAccess.DataCommands;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using static UriosCommon.BusinessLayer.ReminderLogic;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace ZenvaVex.TodayContainers
{
    class OpenInvoices : UriosControl
    {
        /// <summary>
        /// May be null; then the saldo query adds no sender condition and the title gets no name,
        /// while the same value, null included, goes to ReminderLogic and to the wizard.
        /// </summary>
        private ILetterSender _sender;

        /// <summary>
        /// Count and amount labels for the five age columns start empty and get text only when the
        /// saldo worker completes successfully.
        /// </summary>
        private Label _labelNumberOfInvoicesLast14days = new Label();
        private Label _labelNumberOfInvoicesMoreThan14days = new Label();
        private Label _labelNumberOfInvoicesMoreThan30days = new Label();
        private Label _labelNumberOfInvoicesMoreThan60days = new Label();
        private Label _labelNumberOfInvoicesMoreThan1year = new Label();

        private Label _labelAmountOfInvoicesLast14days = new Label();
        private Label _labelAmountOfInvoicesMoreThan14days = new Label();
        private Label _labelAmountOfInvoicesMoreThan30days = new Label();
        private Label _labelAmountOfInvoicesMoreThan60days = new Label();
        private Label _labelAmountOfInvoicesMoreThan1year = new Label();
        
        /// <summary>
        /// Count and amount labels per reminder stage, filled from the second worker's list in
        /// first, second, last order.
        /// </summary>
        private Label _labelNumberOfInvoicesForFirstReminder = new Label();
        private Label _labelNumberOfInvoicesForSecondReminder = new Label();
        private Label _labelNumberOfInvoicesForLastReminder = new Label();

        private Label _labelAmountOfInvoicesForFirstReminder = new Label();
        private Label _labelAmountOfInvoicesForSecondReminder = new Label();
        private Label _labelAmountOfInvoicesForLastReminder = new Label();

        public OpenInvoices(ILetterSender sender)
        {
            _sender = sender;
            Label labelTop = new Label
            {
                Text = "Openstaand saldo",
                Font = new Font(Font.FontFamily, 14),
                Left = 0,
                Top = 0,
                AutoSize = true
            };
            // With a sender, the title becomes the caption, a space and the sender's FullName.
            if (sender != null)
            {
                labelTop.Text += " " + sender.FullName;
            }

            Controls.Add(labelTop);

            // Five fixed columns of _x100 each: row 0 holds the age headers, row 1 the counts and
            // row 2 the amounts. Width comes from ClientSize at construction, and the left-right
            // anchor lets the table stretch with the control afterwards.
            var gridLayoutTop = new TableLayoutPanel
            {
                ColumnCount = 5,
                RowCount = 4,
                Top = _x50,
                Width = ClientSize.Width,
                Height = _x100,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            for (int i = 0; i < gridLayoutTop.ColumnCount; i++)
            {
                gridLayoutTop.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = _x100 });
            }

            int row = 0;

            // These headers line up with the day ranges passed to WithinDays in UpdateData: 0-14,
            // 15-30, 31-60, 61-365 and 366-3650.
            gridLayoutTop.Controls.Add(new Label { Text = "≤ 14 dagen" }, 0, row);
            gridLayoutTop.Controls.Add(new Label { Text = "15 - 30" }, 1, row);
            gridLayoutTop.Controls.Add(new Label { Text = "31 - 60" }, 2, row);
            gridLayoutTop.Controls.Add(new Label { Text = "> 60 dagen" }, 3, row);
            gridLayoutTop.Controls.Add(new Label { Text = "> 1 jaar" }, 4, row);

            row++;

            gridLayoutTop.Controls.Add(_labelNumberOfInvoicesLast14days, 0, row);
            gridLayoutTop.Controls.Add(_labelNumberOfInvoicesMoreThan14days, 1, row);
            gridLayoutTop.Controls.Add(_labelNumberOfInvoicesMoreThan30days, 2, row);
            gridLayoutTop.Controls.Add(_labelNumberOfInvoicesMoreThan60days, 3, row);
            gridLayoutTop.Controls.Add(_labelNumberOfInvoicesMoreThan1year, 4, row);

            row++;

            gridLayoutTop.Controls.Add(_labelAmountOfInvoicesLast14days, 0, row);
            gridLayoutTop.Controls.Add(_labelAmountOfInvoicesMoreThan14days, 1, row);
            gridLayoutTop.Controls.Add(_labelAmountOfInvoicesMoreThan30days, 2, row);
            gridLayoutTop.Controls.Add(_labelAmountOfInvoicesMoreThan60days, 3, row);
            gridLayoutTop.Controls.Add(_labelAmountOfInvoicesMoreThan1year, 4, row);

            Controls.Add(gridLayoutTop);

            // Its Top is computed from gridLayoutTop.Bottom, so it has to be created after that
            // table has its Top and Height.
            Label labelBottom = new Label
            {
                Text = "Te herinneren",
                Font = new Font(Font.FontFamily, 14),
                Left = 0,
                Top = gridLayoutTop.Bottom + _y5,
                AutoSize = true
            };
            Controls.Add(labelBottom);


            // Four columns: captions, counts, amounts and buttons. Each ColumnStyle is added just
            // before the controls of its column. Styles apply in the order they were added, so
            // column 0 gets width _x200 and the other three get _x100.
            var gridLayoutBottom = new TableLayoutPanel
            {
                ColumnCount = 4,
                RowCount = 4,
                Top = labelBottom.Bottom + _y5,
                Width = ClientSize.Width,
                Height = _x100,
                Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right
            };
            gridLayoutBottom.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = _x200 });
            gridLayoutBottom.Controls.Add(new Label { Text = "Open voor eerste herinnering", AutoSize = true }, 0, 0);
            gridLayoutBottom.Controls.Add(new Label { Text = "Open voor tweede herinnering", AutoSize = true }, 0, 1);
            gridLayoutBottom.Controls.Add(new Label { Text = "Open voor laatste herinnering", AutoSize = true }, 0, 2);

            gridLayoutBottom.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = _x100 });
            gridLayoutBottom.Controls.Add(_labelNumberOfInvoicesForFirstReminder, 1, 0);
            gridLayoutBottom.Controls.Add(_labelNumberOfInvoicesForSecondReminder, 1, 1);
            gridLayoutBottom.Controls.Add(_labelNumberOfInvoicesForLastReminder, 1, 2);

            gridLayoutBottom.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = _x100 });
            gridLayoutBottom.Controls.Add(_labelAmountOfInvoicesForFirstReminder, 2, 0);
            gridLayoutBottom.Controls.Add(_labelAmountOfInvoicesForSecondReminder, 2, 1);
            gridLayoutBottom.Controls.Add(_labelAmountOfInvoicesForLastReminder, 2, 2);

            // The 0, 0 position given to CreateButton does not matter; the table cell decides
            // where each button ends up.
            var buttonCreateFirstReminders = Forms.GuiMethods.CreateButton("Maak eerste", 0, 0);
            buttonCreateFirstReminders.BackColor = Global.ReminderDarkColor;
            var buttonCreateSecondReminders = Forms.GuiMethods.CreateButton("Maak tweede", 0, 0);
            buttonCreateSecondReminders.BackColor = Global.ReminderDarkColor;
            var buttonCreateLastReminders = Forms.GuiMethods.CreateButton("Maak laatste", 0, 0);
            buttonCreateLastReminders.BackColor = Global.ReminderDarkColor;
            gridLayoutBottom.ColumnStyles.Add(new ColumnStyle { SizeType = SizeType.Absolute, Width = _x100 });
            gridLayoutBottom.Controls.Add(buttonCreateFirstReminders, 3, 0);
            gridLayoutBottom.Controls.Add(buttonCreateSecondReminders, 3, 1);
            gridLayoutBottom.Controls.Add(buttonCreateLastReminders, 3, 2);

            buttonCreateFirstReminders.Click += OnButtonCreateFirstRemindersClick;
            buttonCreateSecondReminders.Click += OnButtonCreateSecondRemindersClick;
            buttonCreateLastReminders.Click += OnButtonCreateLastRemindersClick;

            var noPadding = new Padding(0);
            // Walks every child of the bottom table, captions and value labels alike. Labels fill
            // their cell and align middle-left; buttons lose margin and padding so they sit flush
            // in their cell.
            foreach (var control in gridLayoutBottom.Controls)
            {
                if (control is Label)
                {
                    (control as Label).Dock = DockStyle.Fill;
                    (control as Label).TextAlign = ContentAlignment.MiddleLeft;
                }
                else if (control is Button)
                {
                    (control as Button).Margin = noPadding;
                    (control as Button).Padding = noPadding;
                }
            }

            Controls.Add(gridLayoutBottom);

            // The control's height ends exactly at the bottom table.
            Height = gridLayoutBottom.Bottom;

            // The first load starts before the change handlers are attached; after that, each
            // invoice or reminder change triggers a full reload.
            UpdateData();

            DataChangedEventListener.Instance.InvoiceChanged += OnDataChanged;
            DataChangedEventListener.Instance.ReminderChanged += OnDataChanged;
        }

        /// <summary>
        /// Ignores the event details and reloads both tables in full.
        /// </summary>
        private void OnDataChanged(object sender, Norlania.DataAccess.AbstractClasses.DataChangedEventArgs e)
        {
            UpdateData();
        }

        /// <summary>
        /// Starts two independent BackgroundWorkers, one per table, and returns at once; neither
        /// waits for the other. BackgroundWorker raises RunWorkerCompleted on the starting thread's
        /// synchronization context, which is why label text is set there and not in DoWork.
        /// </summary>
        public void UpdateData()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += (object sender, DoWorkEventArgs e) =>
            {
                e.Result = GetOpenSaldoData();
            };
            worker.RunWorkerCompleted += (object sender, RunWorkerCompletedEventArgs e) =>
            {
                // On a query exception or a result of another type, the labels keep their previous
                // text, which is empty on the first load.
                if (e.Error != null || !(e.Result is OpenSaldo openSaldoData))
                    return;

                // WithinDays(a, b) keeps dates from today minus b through today minus a, both ends
                // included. For example, WithinDays(15, 30) covers 30 days back through 15 days
                // back. Dates after today or more than 3650 days back fall in no column.
                var openSaldoLast14days = openSaldoData.WithinDays(0, 14);
                var openSaldoMoreThan14Days = openSaldoData.WithinDays(15, 30);
                var openSaldoMoreThan30Days = openSaldoData.WithinDays(31, 60);
                var openSaldoMoreThan60Days = openSaldoData.WithinDays(61, 365);
                var openSaldoMoreThan1Year = openSaldoData.WithinDays(366, 3650);

                _labelNumberOfInvoicesLast14days.Text = openSaldoLast14days.FormattedNumberOfInvoices;
                _labelNumberOfInvoicesMoreThan14days.Text = openSaldoMoreThan14Days.FormattedNumberOfInvoices;
                _labelNumberOfInvoicesMoreThan30days.Text = openSaldoMoreThan30Days.FormattedNumberOfInvoices;
                _labelNumberOfInvoicesMoreThan60days.Text = openSaldoMoreThan60Days.FormattedNumberOfInvoices;
                _labelNumberOfInvoicesMoreThan1year.Text = openSaldoMoreThan1Year.FormattedNumberOfInvoices;

                _labelAmountOfInvoicesLast14days.Text = openSaldoLast14days.FormattedTotalAmount;
                _labelAmountOfInvoicesMoreThan14days.Text = openSaldoMoreThan14Days.FormattedTotalAmount;
                _labelAmountOfInvoicesMoreThan30days.Text = openSaldoMoreThan30Days.FormattedTotalAmount;
                _labelAmountOfInvoicesMoreThan60days.Text = openSaldoMoreThan60Days.FormattedTotalAmount;
                _labelAmountOfInvoicesMoreThan1year.Text = openSaldoMoreThan1Year.FormattedTotalAmount;
            };
            worker.RunWorkerAsync();

            BackgroundWorker workerRemindersToCreate = new BackgroundWorker();
            workerRemindersToCreate.DoWork += (sender, e) =>
            {
                // The summaries are added in first, second, last order, and the completion handler
                // reads them by index 0, 1 and 2, so the two must stay in step.
                var summaries = new List<AmountToRemindSummary>();
                // Gets the same _sender, possibly null, and today's date as its reference day.
                ReminderLogic reminderLogic = new ReminderLogic(_sender, DateTime.Today);
                summaries.Add(reminderLogic.GetSummaryForFirstReminder());
                summaries.Add(reminderLogic.GetSummaryForSecondReminder());
                summaries.Add(reminderLogic.GetSummaryForLastReminder());
                e.Result = summaries;
            };
            workerRemindersToCreate.RunWorkerCompleted += (sender, e) =>
            {
                // Same rule as the saldo worker: an error or an unexpected result leaves the
                // reminder labels unchanged.
                if (e.Error != null || !(e.Result is List<AmountToRemindSummary> reminders)) return;

                _labelNumberOfInvoicesForFirstReminder.Text = reminders[0].FormattedNumberOfInvoices;
                _labelNumberOfInvoicesForSecondReminder.Text = reminders[1].FormattedNumberOfInvoices;
                _labelNumberOfInvoicesForLastReminder.Text = reminders[2].FormattedNumberOfInvoices;
                _labelAmountOfInvoicesForFirstReminder.Text = reminders[0].FormattedTotalAmount;
                _labelAmountOfInvoicesForSecondReminder.Text = reminders[1].FormattedTotalAmount;
                _labelAmountOfInvoicesForLastReminder.Text = reminders[2].FormattedTotalAmount;
            };
            workerRemindersToCreate.RunWorkerAsync();
        }

        /// <summary>
        /// These handlers pass _sender.Id to the wizard; without a sender, Guid.Empty stands for the
        /// office.
        /// </summary>
        private void OnButtonCreateLastRemindersClick(object sender, EventArgs e)
        {
            // Each click builds a new wizard and runs only the stage of its own button; this
            // control keeps no reference to the wizard.
            new Forms.ReminderGui.NewReminderWizard{ CheckSenderId = _sender?.Id ?? Guid.Empty}.CreateLastReminders();
        }
        private void OnButtonCreateSecondRemindersClick(object sender, EventArgs e)
        {
            new Forms.ReminderGui.NewReminderWizard { CheckSenderId = _sender?.Id ?? Guid.Empty }.CreateSecondReminders();
        }
        private void OnButtonCreateFirstRemindersClick(object sender, EventArgs e)
        {
            new Forms.ReminderGui.NewReminderWizard { CheckSenderId = _sender?.Id ?? Guid.Empty }.CreateFirstReminders();
        }

        public override void OnFirstPaint(PaintEventArgs e)
        {
            base.OnFirstPaint(e);
        }

        #region Support Methods

        /// <summary>
        /// Sums outstanding money per invoice date. Only invoices with InvoicesIsPaid below 1 that
        /// are neither deleted nor concepts are included. The count and the two sums come back
        /// under the names CountOfInvoicesGUID, SumOfInvoicesTotal and SumOfInvoicesAmountPaid,
        /// which the read loop uses.
        /// </summary>
        private OpenSaldo GetOpenSaldoData()
        {
            var openSaldo = new OpenSaldo();
            using (var cmd = Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.Distinct = true;
                cmd.AddField("InvoicesDate");
                cmd.AddGroupByFields();
                cmd.AddCount("InvoicesGUID");
                cmd.AddSum("InvoicesTotal");
                cmd.AddSum("InvoicesAmountPaid");
                cmd.Where.AddWhere("InvoicesIsPaid", 1, DbFieldComparer.LessThan);
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                // An Employee sender filters on the employee column and a Company sender on the
                // company column. Any other sender type, like null, adds no sender condition.
                if (_sender != null)
                {
                    if (_sender is Employee)
                    {
                        cmd.Where.AddWhere("InvoicesEmployeeGUID", _sender.Id);
                    }
                    else if (_sender is Company)
                    {
                        cmd.Where.AddWhere("InvoicesCompanyGUID", _sender.Id);
                    }
                }
                cmd.Execute();
                while (cmd.Read())
                {
                    // Amount is what is still open for that date: a summed total of 500 with 200
                    // paid gives 300.
                    openSaldo.Add(new OpenSaldoByDate
                    {
                        Date = cmd.GetDateTime("InvoicesDate"),
                        Amount = cmd.GetDecimal("SumOfInvoicesTotal") - cmd.GetDecimal("SumOfInvoicesAmountPaid"),
                        NumberOfInvoices = cmd.GetInteger("CountOfInvoicesGUID"),
                    });
                }
            }
            return openSaldo;
        }

        /// <summary>
        /// First day of the month five months before the current one, so the range spans the
        /// current month and the five months before it.
        /// </summary>
        private DateTime StartDateChart => new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-5);

        /// <summary>
        /// Reads invoices from StartDateChart on, left-joined to their payments, and turns each row
        /// into a TurnoverByDateAndReminderType. A row with PaymentsType null counts the full
        /// invoice total and sets no PaymentPhase. Any other row counts the summed payment amount,
        /// as Uncollectable when PaymentsType is 3 and as Paid otherwise.
        /// </summary>
        private PaidAndReminded GetPaidAndRemindedSaldo()
        {
            var paidAndReminded = new PaidAndReminded();
            using (var cmd = Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.AddField("InvoicesDate");
                cmd.AddField("InvoicesGUID");
                // Ordering by GUID puts all rows of one invoice next to each other, which the
                // per-invoice counting in the read loop relies on.
                cmd.AddOrderByField("InvoicesGUID");
                cmd.AddField("InvoicesTotal");
                cmd.AddField("InvoicesAmountPaid");
                cmd.AddField("InvoicesLastReminderType");
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                cmd.Where.AddWhere("InvoicesDate", StartDateChart, DbFieldComparer.GreaterOrEqual);
                cmd.AddLeftJoin("Payments", "InvoicesGUID", "PaymentsInvoiceGUID", false);
                cmd.AddSum("PaymentsAmount");
                cmd.AddField("PaymentsType");

                cmd.Execute();
                // Holds the previous row's GUID. Only the first row of an invoice gets
                // NumberOfInvoices 1; later rows of the same invoice get 0. With two payment rows
                // for one invoice the counts are 1 and 0, so the invoice counts once while both
                // amounts are kept.
                Guid invoiceGUID = Guid.Empty;
                while (cmd.Read())
                {
                    var guid = cmd.GetGuid("InvoicesGUID");
                    var itemByDate = new TurnoverByDateAndReminderType
                    {
                        Date = cmd.GetDateTime("InvoicesDate"),
                        NumberOfInvoices = invoiceGUID == guid ? 0 : 1
                    };
                    if (cmd.IsNull("PaymentsType"))
                    {
                        itemByDate.Amount = cmd.GetDecimal("InvoicesTotal");
                    }
                    else
                    {
                        itemByDate.Amount = cmd.GetDecimal("SumOfPaymentsAmount");
                        itemByDate.PaymentPhase = cmd.GetInteger("PaymentsType") == 3 ? PaymentPhase.Uncollectable : PaymentPhase.Paid;
                    }
                    paidAndReminded.Add(itemByDate);

                    invoiceGUID = guid;
                }
            }
            return paidAndReminded;
        }

        /// <summary>
        /// Loads one entry per unpaid, non-deleted, non-concept invoice, with the amount still to
        /// receive (total minus paid) and its last reminder type and date. Unlike GetOpenSaldoData,
        /// it adds no sender condition.
        /// </summary>
        private InvoicesToRemind GetInvoicesToRemind()
        {
            var invoicesToRemind = new InvoicesToRemind();
            using (var cmd = Norlania.DataAccess.DataCommands.DataCommandFactory.Instance.GetSelectDataCommand())
            {
                cmd.TableName = "Invoices";
                cmd.Distinct = true;
                cmd.AddField("InvoicesGUID");
                cmd.AddField("InvoicesDate");
                cmd.AddField("InvoicesTotal");
                cmd.AddField("InvoicesAmountPaid");
                cmd.AddField("InvoicesLastReminderType");
                cmd.AddField("InvoicesLastReminderDate");
                cmd.Where.AddWhere("InvoicesIsPaid", 1, DbFieldComparer.LessThan);
                cmd.Where.AddWhere("InvoicesIsDeleted", false);
                cmd.Where.AddWhere("InvoicesIsConcept", false);
                cmd.Execute();
                while (cmd.Read())
                {
                    invoicesToRemind.Add(new InvoiceToRemind
                    {
                        InvoiceId = cmd.GetGuid("InvoicesGUID"),
                        Date = cmd.GetDateTime("InvoicesDate"),
                        AmountToReceive = cmd.GetDecimal("InvoicesTotal") - cmd.GetDecimal("InvoicesAmountPaid"),
                        LastReminderType = ReminderType.GetByDbValue(cmd.GetInteger("InvoicesLastReminderType")),
                        LastReminderDate = cmd.GetDateTime("InvoicesLastReminderDate"),
                    });
                }
            }
            return invoicesToRemind;
        }

        #endregion

        #region Inner Classes

        /// <summary>
        /// One row from GetOpenSaldoData: a date with its invoice count and open amount.
        /// </summary>
        class OpenSaldoByDate : IInvoiceDataByDate
        {
            public DateTime Date { get; set; }
            public int NumberOfInvoices { get; set; }
            public decimal Amount { get; set; }
        }

        /// <summary>
        /// A named phase with a color and a display label. GetTotalByPaymentPhase matches phases
        /// with ==, which for this class compares references, so a row matches a phase only when it
        /// holds that same static instance.
        /// </summary>
        class PaymentPhase
        {
            public static readonly PaymentPhase Paid = new PaymentPhase { DrawingColor = Color.Green, Label = "voldaan" };
            public static PaymentPhase Uncollectable = new PaymentPhase { DrawingColor = Color.Black, Label = "oninbaar" };
            public static PaymentPhase NotPaidWithinTerm = new PaymentPhase { DrawingColor = Color.YellowGreen, Label = "binnen betalingstermijn" };
            public static PaymentPhase DueAndNotReminded = new PaymentPhase { DrawingColor = Color.Yellow, Label = "nog geen herinnering verzonden" };
            public static PaymentPhase FirstReminderSent = new PaymentPhase { DrawingColor = Color.Orange, Label = "eerste herinnering verzonden" };
            public static PaymentPhase SecondReminderSent = new PaymentPhase { DrawingColor = Color.OrangeRed, Label = "tweede herinnering verzonden" };
            public static PaymentPhase LastReminderSent = new PaymentPhase { DrawingColor = Color.Red, Label = "laatste herinnering verzonden" };

            /// <summary>
            /// Yields all seven phases with Paid first and Uncollectable last, an order that
            /// differs from the field order.
            /// </summary>
            public static IEnumerable<OpenInvoices.PaymentPhase> All
            {
                get
                {
                    yield return Paid;
                    yield return NotPaidWithinTerm;
                    yield return DueAndNotReminded;
                    yield return FirstReminderSent;
                    yield return SecondReminderSent;
                    yield return LastReminderSent;
                    yield return Uncollectable;
                }
            }

            /// <summary>
            /// Maps reminder types 1, 2 and 3 to the matching sent-reminder phases; any other
            /// value, 0 included, throws ArgumentOutOfRangeException.
            /// </summary>
            public static PaymentPhase GetFromLastReminderType(int lastReminderType)
            {
                if (lastReminderType == 1) return FirstReminderSent;
                if (lastReminderType == 2) return SecondReminderSent;
                if (lastReminderType == 3) return LastReminderSent;
                throw new ArgumentOutOfRangeException(nameof(lastReminderType));
            }

            /// <summary>
            /// Stays "(onbekend)" for any instance built without a Label.
            /// </summary>
            public string Label { get; private set; } = "(onbekend)";
            public Color DrawingColor { get; private set; }
            /// <summary>
            /// Copies alpha, red, green and blue into a WPF color.
            /// </summary>
            public System.Windows.Media.Color MediaColor => System.Windows.Media.Color.FromArgb(DrawingColor.A, DrawingColor.R, DrawingColor.G, DrawingColor.B);
            /// <summary>
            /// Each read creates a new GDI+ brush; nothing here caches or disposes it, so whoever
            /// reads it holds it.
            /// </summary>
            public Brush DrawingBrush => new SolidBrush(DrawingColor);
            public System.Windows.Media.Brush MediaBrush => new System.Windows.Media.SolidColorBrush(MediaColor);
        }

        /// <summary>
        /// One joined invoice/payment row; PaymentPhase stays null for rows without a payment.
        /// </summary>
        class TurnoverByDateAndReminderType : IInvoiceDataByDate
        {
            public DateTime Date { get; set; }
            public int NumberOfInvoices { get; set; }
            public decimal Amount { get; set; }
            public PaymentPhase PaymentPhase { get; set; }
        }

        /// <summary>
        /// TList names the derived list type, so Within and WithinDays return that type; filtering
        /// an OpenSaldo yields an OpenSaldo. The IInvoiceDataByDate constraint lets the sums and
        /// the date filter reach Amount, NumberOfInvoices and Date.
        /// </summary>
        class InvoiceDataList<TList, TData> : List<TData>
            where TList : List<TData>, new()
            where TData : IInvoiceDataByDate
        {
            public decimal TotalAmount => this.Sum(saldo => saldo.Amount);
            public string FormattedTotalAmount => UriosCommon.GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(TotalAmount);
            /// <summary>
            /// Sums the per-row counts, not the number of rows, since one row can stand for several
            /// invoices or for none.
            /// </summary>
            public int NumberOfInvoices => this.Sum(saldo => saldo.NumberOfInvoices);
            public string FormattedNumberOfInvoices
            {
                get
                {
                    int numberOfInvoices = NumberOfInvoices;
                    // Singular only for exactly 1; an empty list gives "0 declaraties" and a
                    // TotalAmount of 0.
                    return numberOfInvoices == 1 ? "1 declaratie" : $"{numberOfInvoices} declaraties";
                }
            }

            /// <summary>
            /// Builds a new list of the entries with start &lt;= Date &lt;= end and leaves this
            /// list as it is.
            /// </summary>
            public TList Within(DateTime start, DateTime end)
            {
                var newList = new TList();
                newList.AddRange(this.Where(saldo => saldo.Date >= start && saldo.Date <= end));
                return newList;
            }

            public TList WithinDays(int start, int end) => Within(DateTime.Today.AddDays(-end), DateTime.Today.AddDays(-start));
        }

        class InvoiceToRemind
        {
            public Guid InvoiceId;
            public DateTime Date;
            public decimal AmountToReceive;
            public ReminderType LastReminderType;
            public DateTime LastReminderDate;
        }

        /// <summary>
        /// Here each entry is one invoice, so NumberOfInvoices is simply the entry count.
        /// </summary>
        class InvoicesToRemind : List<InvoiceToRemind>
        {
            /// <summary>
            /// Returns a new list of the invoices whose LastReminderType equals the argument under
            /// ==.
            /// </summary>
            public InvoicesToRemind ByLastReminderType(ReminderType lastReminderType)
            {
                var newList = new InvoicesToRemind();
                newList.AddRange(this.Where(invoice => invoice.LastReminderType == lastReminderType));
                return newList;
            }

            public int NumberOfInvoices => this.Count();
            public string FormattedNumberOfInvoices
            {
                get
                {
                    int numberOfInvoices = NumberOfInvoices;
                    return numberOfInvoices == 1 ? "1 declaratie" : $"{numberOfInvoices} declaraties";
                }
            }
            public decimal TotalAmount => this.Sum(saldo => saldo.AmountToReceive);
            public string FormattedTotalAmount => UriosCommon.GlobalMethods.MoneyToPrintableStringWithCurrencySymbol(TotalAmount);
        }

        /// <summary>
        /// Has no body of its own: it exists to be the TList of its own base.
        /// </summary>
        class OpenSaldo : InvoiceDataList<OpenSaldo, OpenSaldoByDate>
        {
        }

        class PaidAndReminded : InvoiceDataList<PaidAndReminded, TurnoverByDateAndReminderType>
        {
            /// <summary>
            /// Sums the amounts of rows holding the given phase instance; rows with a null phase
            /// match no phase.
            /// </summary>
            public decimal GetTotalByPaymentPhase(PaymentPhase paymentPhase) => this.Where(invoice => invoice.PaymentPhase == paymentPhase).Sum(invoice => invoice.Amount);
        }

        /// <summary>
        /// The common shape of the per-date rows that InvoiceDataList sums and filters.
        /// </summary>
        private interface IInvoiceDataByDate
        {
            DateTime Date { get; set; }
            int NumberOfInvoices { get; set; }
            decimal Amount { get; set; }
        }

        #endregion
    }
}
