// Stand-in for the WPF Toolkit charts (System.Windows.Controls.DataVisualization.Charting): draws the columns or pie of a chart.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Media;

namespace System.Windows.Controls.DataVisualization.Charting
{
    internal sealed class PlotArea : FrameworkElement
    {
        private const double FontSize = 11;
        private static readonly Pen AxisPen = Freeze(new Pen(Brushes.Gray, 1));
        private static readonly Pen GridPen = Freeze(new Pen(Brushes.Gainsboro, 1));
        private static readonly Pen SlicePen = Freeze(new Pen(Brushes.White, 1));
        private readonly Chart _chart;

        public PlotArea(Chart chart)
        {
            _chart = chart;
            ClipToBounds = true;
        }

        protected override Size MeasureOverride(Size availableSize) =>
            new Size(double.IsInfinity(availableSize.Width) ? 480 : availableSize.Width, double.IsInfinity(availableSize.Height) ? 300 : availableSize.Height);

        /// <summary>
        /// Columns and slices are drawn directly onto the drawing context, so they are not data
        /// point elements with their own tooltips or load animations, as the toolkit's are.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (RenderSize.Width < 20 || RenderSize.Height < 20) return;
            if (_chart.Pie != null) DrawPie(dc, _chart.Pie);
            else DrawColumns(dc);
        }

        private void DrawPie(DrawingContext dc, PieSeries pie)
        {
            var points = pie.GetDataPoints().Where(p => p.Value > 0).ToList();
            double total = points.Sum(p => p.Value);
            var center = new Point(RenderSize.Width / 2, RenderSize.Height / 2);
            double radius = Math.Min(RenderSize.Width, RenderSize.Height) / 2 - 4;
            double start = -90;
            for (int i = 0; i < points.Count; i++)
            {
                double sweep = points[i].Value / total * 360;
                if (sweep >= 359.999)
                {
                    dc.DrawEllipse(Chart.BrushAt(i), SlicePen, center, radius, radius);
                }
                else
                {
                    var figure = new PathFigure { StartPoint = center, IsClosed = true };
                    figure.Segments.Add(new LineSegment(PointAt(center, radius, start), true));
                    figure.Segments.Add(new ArcSegment(PointAt(center, radius, start + sweep), new Size(radius, radius), 0, sweep > 180, SweepDirection.Clockwise, true));
                    dc.DrawGeometry(Chart.BrushAt(i), SlicePen, new PathGeometry(new[] { figure }));
                }
                if (sweep >= 15)
                {
                    // Slices of at least 15 degrees get a percentage label drawn on them, while
                    // the toolkit's pie series shows no labels on its slices by default.
                    FormattedText label = Text((points[i].Value / total).ToString("P0", CultureInfo.CurrentCulture), Brushes.White);
                    Point middle = PointAt(center, radius * 0.65, start + sweep / 2);
                    dc.DrawText(label, new Point(middle.X - label.Width / 2, middle.Y - label.Height / 2));
                }
                start += sweep;
            }
        }

        private void DrawColumns(DrawingContext dc)
        {
            var stacks = _chart.ColumnStacks;
            if (stacks.Count == 0) return;
            var data = stacks.Select(stack => stack.Select(definition => definition.GetDataPoints()).ToList()).ToList();
            var categories = data.SelectMany(stack => stack.SelectMany(points => points.Select(p => p.Key))).Distinct().ToList();
            if (categories.Count == 0) return;
            Func<IList<KeyValuePair<object, double>>, object, double> valueAt = (points, category) => points.Where(p => Equals(p.Key, category)).Sum(p => p.Value);
            var sums = data.SelectMany(stack => categories.Select(c => stack.Select(points => valueAt(points, c)).ToList())).ToList();

            LinearAxis axis = _chart.Axes.OfType<LinearAxis>().FirstOrDefault(a => a.Orientation != AxisOrientation.X);
            double dataMin = Math.Min(0, sums.Min(values => values.Where(v => v < 0).Sum()));
            double dataMax = Math.Max(0, sums.Max(values => values.Where(v => v > 0).Sum()));
            if (dataMax == dataMin) dataMax = dataMin + 1;
            double interval = axis?.Interval > 0 ? axis.Interval.Value : NiceStep((dataMax - dataMin) / 5);
            double min = axis?.Minimum ?? Math.Floor(dataMin / interval) * interval;
            double max = Math.Max(axis?.Maximum ?? Math.Ceiling(dataMax / interval) * interval, min + interval);

            var tickLabels = new List<KeyValuePair<double, FormattedText>>();
            for (double value = min; value <= max + interval / 1000; value += interval)
            {
                tickLabels.Add(new KeyValuePair<double, FormattedText>(value, Text(value.ToString("#,##0.##", CultureInfo.CurrentCulture))));
            }
            FormattedText yTitle = axis?.Title == null ? null : Text(Convert.ToString(axis.Title));
            CategoryAxis categoryAxis = _chart.Axes.OfType<CategoryAxis>().FirstOrDefault();
            FormattedText xTitle = categoryAxis?.Title == null ? null : Text(Convert.ToString(categoryAxis.Title));
            var categoryLabels = categories.Select(c => Text(Convert.ToString(c, CultureInfo.CurrentCulture))).ToList();

            double left = tickLabels.Max(t => t.Value.Width) + 6 + (yTitle == null ? 0 : yTitle.Height + 4);
            double plotWidth = RenderSize.Width - left - 6;
            double slot = plotWidth / categories.Count;
            bool rotate = categoryLabels.Any(l => l.Width > slot - 4);
            double labelHeight = rotate ? categoryLabels.Max(l => l.Width) * 0.71 + FontSize : FontSize * 1.5;
            double bottom = labelHeight + 4 + (xTitle == null ? 0 : xTitle.Height + 4);
            var plot = new Rect(left, FontSize, Math.Max(plotWidth, 1), Math.Max(RenderSize.Height - FontSize - bottom, 1));
            Func<double, double> y = v => plot.Bottom - (Math.Max(min, Math.Min(max, v)) - min) / (max - min) * plot.Height;

            foreach (var tick in tickLabels)
            {
                if (axis?.ShowGridLines ?? true) dc.DrawLine(GridPen, new Point(plot.Left, y(tick.Key)), new Point(plot.Right, y(tick.Key)));
                dc.DrawText(tick.Value, new Point(plot.Left - 4 - tick.Value.Width, y(tick.Key) - tick.Value.Height / 2));
            }

            double barWidth = slot * 0.8 / stacks.Count;
            int sumIndex = 0;
            for (int s = 0, colorOffset = 0; s < stacks.Count; colorOffset += stacks[s].Count, s++)
            {
                for (int c = 0; c < categories.Count; c++, sumIndex++)
                {
                    double x = plot.Left + c * slot + slot * 0.1 + s * barWidth;
                    double positive = 0, negative = 0;
                    for (int d = 0; d < sums[sumIndex].Count; d++)
                    {
                        double value = sums[sumIndex][d];
                        double from = value >= 0 ? positive : negative;
                        double to = from + value;
                        if (value >= 0) positive = to; else negative = to;
                        double top = Math.Min(y(from), y(to));
                        dc.DrawRectangle(Chart.BrushAt(colorOffset + d), null, new Rect(x, top, Math.Max(barWidth - 1, 1), Math.Abs(y(to) - y(from))));
                    }
                }
            }

            dc.DrawLine(AxisPen, new Point(plot.Left, plot.Top), new Point(plot.Left, plot.Bottom));
            dc.DrawLine(AxisPen, new Point(plot.Left, y(0)), new Point(plot.Right, y(0)));
            for (int c = 0; c < categories.Count; c++)
            {
                FormattedText label = categoryLabels[c];
                double center = plot.Left + (c + 0.5) * slot;
                if (rotate)
                {
                    dc.PushTransform(new RotateTransform(-45, center, plot.Bottom + 4));
                    dc.DrawText(label, new Point(center - label.Width, plot.Bottom + 4));
                    dc.Pop();
                }
                else
                {
                    dc.DrawText(label, new Point(center - label.Width / 2, plot.Bottom + 4));
                }
            }
            if (xTitle != null) dc.DrawText(xTitle, new Point(plot.Left + (plot.Width - xTitle.Width) / 2, RenderSize.Height - xTitle.Height));
            if (yTitle != null)
            {
                var origin = new Point(0, plot.Top + (plot.Height + yTitle.Width) / 2);
                dc.PushTransform(new RotateTransform(-90, origin.X, origin.Y));
                dc.DrawText(yTitle, origin);
                dc.Pop();
            }
        }

        private FormattedText Text(string text, Brush brush = null) =>
            new FormattedText(text ?? string.Empty, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                new Typeface(_chart.FontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal), FontSize, brush ?? Brushes.Black,
                VisualTreeHelper.GetDpi(this).PixelsPerDip);

        private static Point PointAt(Point center, double radius, double degrees)
        {
            double radians = degrees * Math.PI / 180;
            return new Point(center.X + radius * Math.Cos(radians), center.Y + radius * Math.Sin(radians));
        }

        /// <summary>1, 2 or 5 times a power of ten, at least raw.</summary>
        private static double NiceStep(double raw)
        {
            double power = Math.Pow(10, Math.Floor(Math.Log10(raw)));
            double fraction = raw / power;
            return (fraction <= 1 ? 1 : fraction <= 2 ? 2 : fraction <= 5 ? 5 : 10) * power;
        }

        private static Pen Freeze(Pen pen)
        {
            pen.Freeze();
            return pen;
        }
    }
}
