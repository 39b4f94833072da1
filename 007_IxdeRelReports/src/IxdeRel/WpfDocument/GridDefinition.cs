/*
 * Plain holder pairing a column title and field name with a width.
 */
using Norlania.Library.Converters;
using System.Windows;

namespace IxdeRel.WpfDocument
{
    public class GridDefinition
    {
        public string title;
        public string fieldName;
        public double width;
    }
}
