// Stand-in for the WPF Toolkit charts (System.Windows.Controls.DataVisualization.Charting): the chart control with title, plot and legend.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.DataVisualization;
using System.Windows.Media;
using System.Windows.Shapes;

namespace System.Windows.Controls.DataVisualization
{
    /// <summary>The chart's heading.</summary>
    public class Title : ContentControl
    {
    }

    /// <summary>The list of colours and their series (or, for a pie, categories) beside the plot.</summary>
    public class Legend : HeaderedItemsControl
    {
    }
}

namespace System.Windows.Controls.DataVisualization.Charting
{
    /// <summary>
    /// Shows its Series: column and stacked column series as columns per category (side by side
    /// for several series), or the first pie series as a pie. The legend follows LegendStyle, so
    /// a style that collapses it hides it.
    /// </summary>
    public class Chart : ContentControl
    {
        public static readonly DependencyProperty TitleProperty =
            DependencyProperty.Register(nameof(Title), typeof(object), typeof(Chart), new PropertyMetadata(null, (d, e) => ((Chart)d).OnTitleChanged()));

        public static readonly DependencyProperty LegendTitleProperty =
            DependencyProperty.Register(nameof(LegendTitle), typeof(object), typeof(Chart), new PropertyMetadata(null, (d, e) => ((Chart)d)._legend.Header = e.NewValue));

        public static readonly DependencyProperty LegendStyleProperty =
            DependencyProperty.Register(nameof(LegendStyle), typeof(Style), typeof(Chart), new PropertyMetadata(null, (d, e) => ((Chart)d)._legend.Style = (Style)e.NewValue));

        internal static readonly Brush[] Palette = new[] { "#4F81BD", "#C0504D", "#9BBB59", "#8064A2", "#4BACC6", "#F79646", "#2C4D75", "#772C2A", "#5F7530", "#4D3B62" }
            .Select(color => (Brush)new BrushConverter().ConvertFromInvariantString(color)).Select(brush => { brush.Freeze(); return brush; }).ToArray();

        private readonly Title _title = new Title { HorizontalAlignment = HorizontalAlignment.Center, FontSize = 16, Margin = new Thickness(0, 0, 0, 6), Visibility = Visibility.Collapsed };
        private readonly Legend _legend = new Legend { VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 0, 0) };
        private readonly PlotArea _plotArea;
        private string _legendSignature;

        public Chart()
        {
            _plotArea = new PlotArea(this);
            Series.CollectionChanged += (sender, e) => Refresh();
            Axes.CollectionChanged += (sender, e) => Refresh();
            var layout = new DockPanel { LastChildFill = true, Margin = new Thickness(8) };
            DockPanel.SetDock(_title, Dock.Top);
            DockPanel.SetDock(_legend, Dock.Right);
            layout.Children.Add(_title);
            layout.Children.Add(_legend);
            layout.Children.Add(_plotArea);
            Content = layout;
        }

        public object Title
        {
            get => GetValue(TitleProperty);
            set => SetValue(TitleProperty, value);
        }

        public object LegendTitle
        {
            get => GetValue(LegendTitleProperty);
            set => SetValue(LegendTitleProperty, value);
        }

        public Style LegendStyle
        {
            get => (Style)GetValue(LegendStyleProperty);
            set => SetValue(LegendStyleProperty, value);
        }

        public ObservableCollection<ISeries> Series { get; } = new ObservableCollection<ISeries>();

        public ObservableCollection<IAxis> Axes { get; } = new ObservableCollection<IAxis>();

        /// <summary>Draws again from the current data, for instance after items were added to an ItemsSource.</summary>
        public void Refresh()
        {
            InvalidateMeasure();
            _plotArea.InvalidateVisual();
        }

        /// <summary>The first pie series, if the chart is a pie chart.</summary>
        internal PieSeries Pie => Series.OfType<PieSeries>().FirstOrDefault();

        /// <summary>The column stacks per category: one per column series, one per stacked column series.</summary>
        internal List<List<SeriesDefinition>> ColumnStacks =>
            Series.Where(s => !(s is PieSeries))
                  .Select(s => s is StackedColumnSeries stacked ? stacked.SeriesDefinitions.ToList() : new List<SeriesDefinition> { (SeriesDefinition)s })
                  .Where(stack => stack.Count > 0)
                  .ToList();

        /// <summary>Every definition of the column stacks in colour order.</summary>
        internal List<SeriesDefinition> ColumnDefinitions => ColumnStacks.SelectMany(stack => stack).ToList();

        internal static Brush BrushAt(int index) => Palette[index % Palette.Length];

        protected override Size MeasureOverride(Size constraint)
        {
            UpdateLegend();
            return base.MeasureOverride(constraint);
        }

        private void OnTitleChanged()
        {
            _title.Content = Title;
            _title.Visibility = Title == null ? Visibility.Collapsed : Visibility.Visible;
        }

        private void UpdateLegend()
        {
            List<string> entries = Pie != null
                ? Pie.GetDataPoints().Where(p => p.Value > 0).Select(p => Convert.ToString(p.Key)).ToList()
                : ColumnDefinitions.Select(d => Convert.ToString(d.Title)).ToList();
            string signature = string.Join("\u0001", entries);
            if (signature == _legendSignature) return;
            _legendSignature = signature;
            _legend.Items.Clear();
            for (int i = 0; i < entries.Count; i++)
            {
                var entry = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 1, 0, 1) };
                entry.Children.Add(new Rectangle { Width = 10, Height = 10, Fill = BrushAt(i), Margin = new Thickness(0, 0, 4, 0), VerticalAlignment = VerticalAlignment.Center });
                entry.Children.Add(new TextBlock { Text = entries[i] });
                _legend.Items.Add(entry);
            }
            if (entries.Count == 0) _legend.Visibility = Visibility.Collapsed;
            else _legend.ClearValue(VisibilityProperty);
        }
    }
}
