/*
 * Shows one employee's agenda items for a week as a row of day calendars, with the week number and
 * date range above them. The controls are built on the first paint. Each later refresh goes
 * through RequeryGrid. The navigation buttons replace the shared _week and requery. Choosing an
 * employee in the combo replaces _lawyer and requeries. Deadline changes reported by the global
 * listener also requery, and the subscription is removed when the tab is disposed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using Norlania.Library.DataTypes;
using Ixmemex.DataModels.AgendaModels;
using ZenvaVex.Controls;
using ZenvaVex.Forms.DeadlineGui;
using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using Ixmemex.DataControllers;
using Ixmemex.DataControllers.AgendaControllers;
using ZenvaVex.Forms;

namespace ZenvaVex.Tabs
{
    internal class WeekAgendaTab : MainTab, ITabItem
    {
        DeadlineFilter _filter;

        Dictionary<DayOfWeek, DayCalendarControl> _dayCalendars;
        Dictionary<DayOfWeek, Label> _dayLabels;
        Dictionary<DayOfWeek, Label> _dateLabels;
        Label _labelWeekNr;
        Label _labelWeekDates;
        ComboBox _comboLawyer;

        ReadDataController _controller;

        Week _week = DateTools.GetThisWeek();
        /// <summary>
        /// Starts as the main form's employee; while it is null, RequeryGrid updates only the
        /// header labels.
        /// </summary>
        Employee _lawyer = MainForm.Instance.Employee;

        public WeekAgendaTab()
        {
            BackColor = Global.WeekAgendaColor;
            TabColor = Global.WeekAgendaDarkColor;
            TabName = "WeekAgendaTab";
            ObjectName = "Deadline";
        }

        string ITabItem.Text => "Weekagenda";

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            // Runs on every paint, but InitializeComponent returns at once after its first run, so
            // the controls are created only once.
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            if (_initialized)
            {
                return;
            }

            _initialized = true;
            _filter = new DeadlineFilter();
            _dayCalendars = new Dictionary<DayOfWeek, DayCalendarControl>();
            _dayLabels = new Dictionary<DayOfWeek, Label>();
            _dateLabels = new Dictionary<DayOfWeek, Label>();
            Panel topPanel = new Panel() {Dock = DockStyle.Top, Height = _x50};
            Panel calendarPanel = new Panel(){Dock = DockStyle.Fill, AutoScroll = true};
            Controls.Add(calendarPanel);
            Controls.Add(topPanel);
            _controller = new AgendaDayControlController() { Config = LocalConfig.Instance };
            int left = 0;
            foreach (DayOfWeek day in DateTools.GetAllDaysOfWeek())
            {
                Label dayLabel = new Label() { AutoSize = true, Text = DateTools.GetFullDutchDayName(day).CapitalizeFirstLetter(), Font = UriosControl._boldFont, Left = left, Top = _y50 };
                Label dateLabel = new Label() { AutoSize = true, Left = left, Top = 3*_y25 };
                DayCalendarControl calendar = new DayCalendarControl() { Left = left, Top = _y100, ShowAllItems = true };
                calendar.AgendaItemDoubleClicked += OnDayControlAgendaItemDoubleClicked;
                _dayLabels.Add(day, dayLabel);
                _dateLabels.Add(day, dateLabel);
                _dayCalendars.Add(day, calendar);
                calendarPanel.Controls.Add(dayLabel);
                calendarPanel.Controls.Add(dateLabel);
                calendarPanel.Controls.Add(calendar);
                left = calendar.Right;
            }
            Button prevButton = GuiMethods.CreateButton("<<", 0, 0, _x75);
            prevButton.Height = _y50;
            prevButton.TextAlign = ContentAlignment.MiddleCenter;
            prevButton.Click += OnButtonPrevClick;
            topPanel.Controls.Add(prevButton);
            _labelWeekNr = new Label() { Top = 0, Left = prevButton.Right, Font = UriosControl._largerFont, Width = _x150, Height = DpiAwareY(30), TextAlign = ContentAlignment.MiddleCenter };
            topPanel.Controls.Add(_labelWeekNr);
            _labelWeekDates = new Label() { Top = _labelWeekNr.Bottom, Left = _labelWeekNr.Left, Width = _labelWeekNr.Width, Height = DpiAwareY(20), TextAlign = ContentAlignment.MiddleCenter };
            topPanel.Controls.Add(_labelWeekDates);
            Button nextButton = GuiMethods.CreateButton(">>", _labelWeekNr.Right, 0, _x75);
            nextButton.Height = _y50;
            nextButton.TextAlign = ContentAlignment.MiddleCenter;
            nextButton.Click += OnButtonNextClick;
            topPanel.Controls.Add(nextButton);
            Button thisWeekButton = GuiMethods.CreateButton("Deze week", nextButton.Right + _x25, 0, _x75);
            thisWeekButton.Height = _y50;
            thisWeekButton.TextAlign = ContentAlignment.MiddleCenter;
            thisWeekButton.Click += OnButtonThisWeekClick;
            topPanel.Controls.Add(thisWeekButton);
            Button nextWeekButton = GuiMethods.CreateButton("Volgende week", thisWeekButton.Right, 0, _x75);
            nextWeekButton.Height = _y50;
            nextWeekButton.TextAlign = ContentAlignment.MiddleCenter;
            nextWeekButton.Click += OnButtonNextWeekClick;
            topPanel.Controls.Add(nextWeekButton);
            Label labelLawyer = new Label() { Text = "Medewerker:", Left = nextWeekButton.Right + _x25, Top = _y5, AutoSize = true };
            topPanel.Controls.Add(labelLawyer);
            _comboLawyer = new ComboBox() { Top = labelLawyer.Bottom, Left = labelLawyer.Left, Width = _x200};
            topPanel.Controls.Add(_comboLawyer);
            RequeryGrid();
            DataChangedEventListener.Instance.DeadlineChanged += OnAgendaItemChanged;
            Disposed += (s, e) => DataChangedEventListener.Instance.DeadlineChanged -= OnAgendaItemChanged;
        }

        void OnAgendaItemChanged(object sender, DataChangedEventArgs e)
        {
            RequeryGrid();
        }

        /// <summary>
        /// The sender is treated as the item's data model rather than the calendar control, and its
        /// AgendaId opens a non-modal editor.
        /// </summary>
        private void OnDayControlAgendaItemDoubleClicked(object sender, EventArgs e)
        {
            var dataModel = sender as AgendaDayControlDataModel;
            var gui = new EditDeadline(dataModel.AgendaId);
            gui.Show();
        }

        void OnButtonPrevClick(object sender, EventArgs e)
        {
            _week = _week.AddWeeks(-1);
            RequeryGrid();
        }

        void OnButtonNextClick(object sender, EventArgs e)
        {
            _week = _week.AddWeeks(1);
            RequeryGrid();
        }

        /// <summary>
        /// Counts from today's week, whereas the "&gt;&gt;" button counts from the week currently
        /// shown.
        /// </summary>
        void OnButtonNextWeekClick(object sender, EventArgs e)
        {
            _week = DateTools.GetThisWeek().AddWeeks(1);
            RequeryGrid();
        }

        void OnButtonThisWeekClick(object sender, EventArgs e)
        {
            _week = DateTools.GetThisWeek();
            RequeryGrid();
        }

        protected override IDataFilter DataFilter => _filter;

        public override void RequeryGrid()
        {
            _labelWeekNr.Text = _week.ToString();
            _labelWeekDates.Text = _week.FirstDayLastDayString();
            // The combo is filled only while it is empty, so the employee list is read once and
            // the selection handler is attached once.
            if(_comboLawyer.Items.Count == 0)
            {
                var employees = new EmployeeList();
                employees.ReadActiveEmployees();
                _comboLawyer.Items.AddRange(employees.ToArray());
                _comboLawyer.Text = _lawyer?.ToString();
                _comboLawyer.SelectedValueChanged += OnComboLawyerSelectedValueChanged;
            }
            if (_lawyer == null) return;
            // One query covers the whole week; the loop below then sends, for example, every
            // Wednesday item to the Wednesday calendar.
            var agendaItems = AgendaControlMethods.GetAgendaItemsForDayCalendar(_controller, _week.FirstDay, _week.LastDay, _lawyer.Id, true);
            foreach(var day in DateTools.GetAllDaysOfWeek())
            {
                _dayCalendars[day].ShowAgendaItems(agendaItems.Where(appointment => appointment.Date.DayOfWeek == day));
                _dateLabels[day].Text = _week.GetDate(day).ToLongDutchDate(false);
            }
        }

        private void OnComboLawyerSelectedValueChanged(object sender, EventArgs e)
        {
            _lawyer = _comboLawyer.SelectedItem as Employee;
            RequeryGrid();
        }

        /// <summary>
        /// Deliberately empty: this tab does nothing on the selection timer.
        /// </summary>
        protected override void OnSelectionChangedTimerTick(object sender, EventArgs e)
        {
        }
    }
}
