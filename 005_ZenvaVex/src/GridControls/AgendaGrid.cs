/*
 * Shows agenda entries in a list view whose columns depend on the chosen view, and keeps it in
 * step with data changes. The constructor stores the view, builds the columns, restores a saved
 * layout or sorts newest first, then subscribes OnDataChanged to four change events that
 * UnsubscribeEvents removes again. GetToday and GetTooLate filter the rows currently visible, and
 * activating a row opens the deadline editor for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using BrightIdeasSoftware;

using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;

using Ixmemex.DataControllers.AgendaControllers;
using Ixmemex.DataModels.AgendaModels;
using StringTools = Norlania.Library.DataTypes.StringTools;
using DateTools = Norlania.Library.DataTypes.DateTools;

using ZenvaVex.Commands;

using UriosCommon;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;




namespace ZenvaVex.GridControls
{
  internal class AgendaGrid : UriosListView
  {
    #region constructors

    public AgendaGrid(string name, EnumAgendaGridView showView = EnumAgendaGridView.ShowFullAgendaView)
    {
      base.Name = name;
      ThemeColor = Global.DeadlineColor;
      // _showView must be set before InitializeComponent, which reads it to decide which columns
      // to add.
      _showView = showView;

      _controller = new AgendaGridController();
      _controller.Config = LocalConfig.Instance;
      InitializeComponent();

      var restoreResult = RestoreListViewLayout();

      // Without a restored layout, column 0 (the start date column, added first) is sorted
      // descending so the latest entries come first.
      if (!restoreResult)
        SortColumn(0, SortOrder.Descending);

      DataChangedEventListener.Instance.DeadlineChanged += OnDataChanged;
      DataChangedEventListener.Instance.TagDeadlineChanged += OnDataChanged;
      DataChangedEventListener.Instance.CaseChanged += OnDataChanged;
      DataChangedEventListener.Instance.EmployeeChanged += OnDataChanged;
    }

    protected override void UnsubscribeEvents()
    {
      DataChangedEventListener.Instance.DeadlineChanged -= OnDataChanged;
      DataChangedEventListener.Instance.TagDeadlineChanged -= OnDataChanged;
      DataChangedEventListener.Instance.CaseChanged -= OnDataChanged;
      DataChangedEventListener.Instance.EmployeeChanged -= OnDataChanged;
    }
    #endregion

    #region private methods

    /// <summary>
    /// Case columns are left out in the case view and employee columns in the week view; the date
    /// column groups rows by the first day of their month, so all entries of one month share a
    /// group.
    /// </summary>
    private void InitializeComponent()
    {
      AddDateColumn(new OLVColumn { AspectName = "StartDateTime", GroupKeyGetter = (model => DateTools.GetFirstDayOfMonth(((AgendaGridLineDataModel)model).AgendaDate)) },
                    HorizontalAlignment.Right);
      AddTimeColumn(new OLVColumn { AspectName = "StartDateTime", Text = "Begint om", Width = base.DpiAwareX(75) });

      AddColumn(new OLVColumn
                {
                  AspectName = "AgendaExpectedDuration",
                  AspectToStringConverter = delegate(object duration) { return (int) duration == 0 ? string.Empty : GlobalMethods.FormatDuration((int)duration); },
                  Text = "Duur",
                  TextAlign = HorizontalAlignment.Right,
                  Width = base.DpiAwareX(75)
                });

      if (_showView != EnumAgendaGridView.ShowCaseAgendaView)
      {
        AddColumn(new OLVColumn { AspectName = "CaseNumber", Text = "Dossiernr", Width = base.DpiAwareX(100) });
        AddColumn(new OLVColumn { AspectName = "CaseProcedureNumber", Text = "Rolnummer", Width = base.DpiAwareX(60) });
        AddColumn(new OLVColumn { AspectName = "CaseName", Text = "Dossiernaam", Width = base.DpiAwareX(150) });
      }

      if (_showView != EnumAgendaGridView.ShowWeekAgendaView)
      {
        AddColumn(new OLVColumn { AspectName = "EmployeeCode", Text = "Mw.", ToolTipText = "Medewerker", Width = base.DpiAwareX(50) });
        AddColumn(new OLVColumn { AspectName = "EmployeeName", Text = "Medewerker", Width = base.DpiAwareX(150) });
      }

      AddColumn(new OLVColumn { AspectName = "AgendaDescription", Text = "Omschrijving", MinimumWidth = base.DpiAwareX(200), FillsFreeSpace = true, UseInitialLetterForGroup = true });
      AddColumn(new OLVColumn { AspectName = "GetAgendaType", Text = "Soort", Width = base.DpiAwareX(75) });
      AddColumn(new OLVColumn { AspectName = "GetAgendaFinish", Text = "Afgerond", Width = base.DpiAwareX(75) });
      
      AddLabelsColumn();
    }


    public IEnumerable<AgendaGridLineDataModel> GetToday()
    {
      return GetVisibleLines<AgendaGridLineDataModel>().Where(agenda => agenda.AgendaDate.Date == DateTime.Today.Date
                                                                  && agenda.AgendaIsFinish == false);
    }


    public IEnumerable<AgendaGridLineDataModel> GetTooLate()
    {
      // AgendaDate is compared with today's midnight, so anything dated before today, at any time,
      // counts as late, while an unfinished entry later today does not.
      return GetVisibleLines<AgendaGridLineDataModel>().Where(agenda => agenda.AgendaDate < DateTime.Today
                                                                  && agenda.AgendaIsFinish == false);
    }

    protected override void OnListViewItemActivate(object sender, EventArgs e)
    {
      var selectedId = GetSelectedRowId();
      if (selectedId == Guid.Empty)
        return;
      
      DeadlineCommands.EditDeadline(selectedId);
    }
    #endregion

    #region private fields

    private EnumAgendaGridView _showView;

    private IList<Deadline> _listTodayTasks = new List<Deadline>();

    private IList<Deadline> _listTooLateTasks = new List<Deadline>();

    #endregion
  }
}
