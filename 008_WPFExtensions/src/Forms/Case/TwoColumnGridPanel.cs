/*
 * Builds a form layout as a two-column grid: an auto-width label column and a star column that
 * takes the remaining width. Subclasses fill it in InitializeRows by calling AddRow and
 * AddRowHeader, and each call appends one auto-height row at the next free index. The finished
 * grid becomes the control's content.
 */
namespace WPFExtensions.Forms.Case
{
    using System.Windows;
    using System.Windows.Controls;

    abstract class TwoColumnGridPanel : UserControl
    {
        protected Grid _grid;

        public TwoColumnGridPanel()
        {
            // The grid must exist before InitializeRows adds rows to it; InitializeRows, being
            // virtual, runs before any subclass constructor body.
            InitializeGrid();
            InitializeRows();
            base.Content = _grid;
        }

        void InitializeGrid()
        {
            if (_grid != null)
            {
                return;
            }

            _grid = new Grid();

            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
            _grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        protected abstract void InitializeRows();

        protected void AddRow(string labelText, Control control)
        {
            // The current row count is the index of the row about to be added, so rows appear in
            // call order: after two calls the next row gets index 2.
            int rowIndex = _grid.RowDefinitions.Count;

            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var label = new Label { Content = labelText, Margin = new Thickness(3) };

            control.Margin = new Thickness(3);

            Grid.SetRow(label, rowIndex);
            Grid.SetRow(control, rowIndex);

            Grid.SetColumn(label, 0);
            Grid.SetColumn(control, 1);

            _grid.Children.Add(label);
            _grid.Children.Add(control);
        }

        protected void AddRowHeader(string labelText)
        {
            int rowIndex = _grid.RowDefinitions.Count;

            _grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });

            var label = new Label { Content = labelText, FontWeight = FontWeights.Bold };

            Grid.SetRow(label, rowIndex);

            Grid.SetColumn(label, 0);
            // Spans every column, here both, so the bold header stretches across the label and
            // control columns.
            Grid.SetColumnSpan(label, _grid.ColumnDefinitions.Count);

            _grid.Children.Add(label);
        }
    }
}
