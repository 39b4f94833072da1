/*
 * Shows every phase by name in a single filling column and reloads the whole list from the
 * database whenever a phase changes, until the grid is disposed.
 */
using Norlania.BusinessLogic;
using Norlania.DataAccess.AbstractClasses;
using Norlania.GUI;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;




namespace ZenvaVex.GridControls
{
  internal class PhaseGrid : UriosGrid
  {
    #region constructors

    /// <summary>
    /// Initializes a new instance of <see cref="PhaseGrid"/>.
    /// </summary>
    public PhaseGrid()
    {
      base.HeaderBackColor = Global.NeutralColor;

      _columnName = base.AddColumn("Naam", base.DpiAwareX(200));
      _columns[_columnName].WidthType = NorlaniaGridColumn.ColumnWidthType.Fill;

      // Subscribed until this grid is disposed.
      DataChangedEventListener.Instance.PhaseChanged += OnPhaseChanged;
      // Unsubscribing on Disposed stops the global listener from calling Requery on a disposed
      // grid and from keeping it referenced.
      Disposed += (sender, e) => DataChangedEventListener.Instance.PhaseChanged -= OnPhaseChanged;

      Requery();
    }

    private void OnPhaseChanged(object sender, DataChangedEventArgs e)
    {
      Requery();
    }

    #endregion

    #region public methods


    public void Requery()
    {
      MainForm.Instance.SetHourglass();

      try
      {
        // Clearing first makes each Requery a full rebuild, so repeated change events never
        // duplicate rows.
        base.Clear();

        var list = new PhaseList();
        list.ReadAll();
        foreach (var phase in list)
          base.AddRow(CreateRow(phase));
      }
      finally
      {
        // Released in finally so a failed read still releases the hourglass.
        MainForm.Instance.ReleaseHourglass();
      }
    }

    #endregion

    #region private methods

    private NorlaniaGridRow CreateRow(Phase phase)
    {
      var row = base.NewRow();
      row.Id = phase.Id;
      row.SetValue(_columnName, phase.Name);

      return row;
    }

    protected override string GenerateHeadLine(ExportEventArgs e)
    {
      return null;
    }

    protected override NorlaniaGridRow GenerateTotalRow(ExportEventArgs e)
    {
      return null;
    }
    #endregion

    #region private fields

    private readonly int _columnName;
    #endregion
  }
}
