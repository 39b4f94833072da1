using System.Windows.Documents;

namespace IxdeRel.WpfDocument
{
    /// <summary>The line and weight helpers of Elements, called on the row or cell itself.</summary>
    public static class TableExtensions
    {
        public static void SetTopLine(this TableRow tableRow) => Elements.SetTopLine(tableRow);

        public static void SetTopLine(this TableCell cell) => Elements.SetTopLine(cell);

        public static void SetBottomLine(this TableRow tableRow) => Elements.SetBottomLine(tableRow);

        public static void SetBottomLine(this TableCell cell) => Elements.SetBottomLine(cell);

        public static void SetRowFontBold(this TableRow tableRow) => Elements.SetRowFontBold(tableRow);
    }
}
