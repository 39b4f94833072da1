/*
 * Extension helpers for Guids held as objects, running totals in dictionaries, showing and hiding
 * TableLayoutPanel rows, and reading a Json.NET property that may hold one value or an array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Norlania.Library.DataTypes
{
    public static class GuidTools
    {
        /// <summary>True for null, Guid.Empty and anything that is not a Guid (e.g. an empty Tag).</summary>
        public static bool IsNullOrEmpty(this object value)
        {
            if (value is Guid id) return id == Guid.Empty;
            // Any value that is neither a Guid nor a string, null included, counts as empty, as
            // does a string that does not parse.
            return !(value is string text) || !Guid.TryParse(text, out id) || id == Guid.Empty;
        }
    }

    public static class DictionaryTools
    {
        public static void AddToSum<TKey>(this IDictionary<TKey, decimal> sums, TKey key, decimal amount)
        {
            // A missing key leaves sum at zero, so adding 5 then 3 under one key stores 8.
            sums.TryGetValue(key, out decimal sum);
            sums[key] = sum + amount;
        }

        public static void AddToSum<TKey>(this IDictionary<TKey, int> sums, TKey key, int amount)
        {
            sums.TryGetValue(key, out int sum);
            sums[key] = sum + amount;
        }

        /// <summary>Copies the pairs in; a key that is already there gets the new value.</summary>
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> target, IEnumerable<KeyValuePair<TKey, TValue>> pairs)
        {
            // Duplicate keys within pairs overwrite as well, so the last one wins.
            foreach (var pair in pairs) target[pair.Key] = pair.Value;
        }
    }

    public static class LayoutTools
    {
        public static void ShowRow(TableLayoutPanel panel, int row, int height)
        {
            SetRow(panel, row, new RowStyle(SizeType.Absolute, height), true);
        }

        public static void HideRow(TableLayoutPanel panel, int row)
        {
            SetRow(panel, row, new RowStyle(SizeType.Absolute, 0), false);
        }

        private static void SetRow(TableLayoutPanel panel, int row, RowStyle style, bool visible)
        {
            panel.SuspendLayout();
            while (panel.RowStyles.Count <= row) panel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            panel.RowStyles[row] = style;
            // Only controls whose GetRow equals row are toggled, so one spanning in from an
            // earlier row keeps its visibility.
            foreach (Control control in panel.Controls)
                if (panel.GetRow(control) == row) control.Visible = visible;
            panel.ResumeLayout();
        }
    }

    public static class JsonTools
    {
        /// <summary>The value of the property, or the first element when it holds an array (as Solr returns fields).</summary>
        public static T GetFirstValue<T>(JToken token, string propertyName)
        {
            JToken value = token?[propertyName];
            // An empty array yields null here, which like a JSON null gives default(T).
            if (value is JArray array) value = array.FirstOrDefault();
            return value == null || value.Type == JTokenType.Null ? default(T) : value.ToObject<T>();
        }
    }
}
