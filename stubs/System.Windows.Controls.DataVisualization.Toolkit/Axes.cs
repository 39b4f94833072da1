// Stand-in for the WPF Toolkit charts (System.Windows.Controls.DataVisualization.Charting): chart axes.
namespace System.Windows.Controls.DataVisualization.Charting
{
    public enum AxisOrientation { None, X, Y }

    public interface IAxis
    {
        AxisOrientation Orientation { get; set; }
        object Title { get; set; }
    }

    /// <summary>The value axis; unset bounds and interval are worked out from the data.</summary>
    public class LinearAxis : IAxis
    {
        public AxisOrientation Orientation { get; set; } = AxisOrientation.Y;
        public object Title { get; set; }
        public double? Minimum { get; set; }
        public double? Maximum { get; set; }
        public double? Interval { get; set; }
        public bool ShowGridLines { get; set; } = true;
    }

    /// <summary>The axis of the independent values (the categories).</summary>
    public class CategoryAxis : IAxis
    {
        public AxisOrientation Orientation { get; set; } = AxisOrientation.X;
        public object Title { get; set; }
    }
}
