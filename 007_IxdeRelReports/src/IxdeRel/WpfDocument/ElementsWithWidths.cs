using System.Collections.Generic;
using System.Windows.Documents;

namespace IxdeRel.WpfDocument
{
    public static partial class Elements
    {
        /// <summary>A table of left-aligned columns with the given widths in cm.</summary>
        public static Table CreateWpfTable(List<string[]> content, double[] cmColWidth)
        {
            return CreateWpfTable(content, null, cmColWidth);
        }
    }
}
