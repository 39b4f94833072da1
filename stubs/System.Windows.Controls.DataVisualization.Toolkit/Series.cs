// Stand-in for the WPF Toolkit charts (System.Windows.Controls.DataVisualization.Charting): series and their data points.
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace System.Windows.Controls.DataVisualization.Charting
{
    public interface ISeries
    {
        object Title { get; set; }
    }

    /// <summary>
    /// Items plus how to read each item's independent value (category) and dependent value
    /// (number): a binding, else a property path, else the item itself.
    /// </summary>
    public class SeriesDefinition : ISeries
    {
        public object Title { get; set; }
        public IEnumerable ItemsSource { get; set; }
        public BindingBase IndependentValueBinding { get; set; }
        public BindingBase DependentValueBinding { get; set; }
        public string IndependentValuePath { get; set; }
        public string DependentValuePath { get; set; }

        /// <summary>The items as (independent value, dependent value) pairs.</summary>
        public IList<KeyValuePair<object, double>> GetDataPoints()
        {
            if (ItemsSource == null) return new List<KeyValuePair<object, double>>();
            return ItemsSource.Cast<object>()
                              .Select(item => new KeyValuePair<object, double>(Evaluate(IndependentValueBinding, IndependentValuePath, item),
                                                                               ToDouble(Evaluate(DependentValueBinding, DependentValuePath, item))))
                              .ToList();
        }

        private static object Evaluate(BindingBase binding, string path, object item)
        {
            Binding source = binding as Binding;
            if (source == null && path == null) return item;
            var evaluated = new Binding
            {
                Source = item,
                Path = source?.Path ?? new PropertyPath(path),
                Converter = source?.Converter,
                ConverterParameter = source?.ConverterParameter,
                ConverterCulture = source?.ConverterCulture,
                Mode = BindingMode.OneTime,
            };
            var target = new ValueHolder();
            BindingOperations.SetBinding(target, ValueHolder.ValueProperty, evaluated);
            object value = target.GetValue(ValueHolder.ValueProperty);
            BindingOperations.ClearBinding(target, ValueHolder.ValueProperty);
            return value;
        }

        private static double ToDouble(object value)
        {
            if (value == null || value == DependencyProperty.UnsetValue) return 0d;
            return value is IConvertible convertible ? convertible.ToDouble(CultureInfo.InvariantCulture) : 0d;
        }

        private sealed class ValueHolder : DependencyObject
        {
            public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(ValueHolder));
        }
    }

    /// <summary>A series drawn from one item list.</summary>
    public abstract class DataPointSeries : SeriesDefinition
    {
    }

    /// <summary>One column per category; several column series stand side by side.</summary>
    public class ColumnSeries : DataPointSeries
    {
    }

    /// <summary>One slice per category.</summary>
    public class PieSeries : DataPointSeries
    {
    }

    /// <summary>One column per category, made of a stacked part for every series definition.</summary>
    public class StackedColumnSeries : ISeries
    {
        public object Title { get; set; }
        public Collection<SeriesDefinition> SeriesDefinitions { get; } = new Collection<SeriesDefinition>();
    }
}
