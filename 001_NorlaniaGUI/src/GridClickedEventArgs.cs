using System;

namespace Norlania.GUI
{
  public delegate void GridClickedEventHandler(object sender, GridClickedEventArgs e);

  /// <summary>The id of the grid row that was clicked; Guid.Empty for a row without id.</summary>
  public class GridClickedEventArgs : EventArgs
  {
    public GridClickedEventArgs(Guid dataId)
    {
      DataId = dataId;
    }

    public Guid DataId { get; }
  }
}
