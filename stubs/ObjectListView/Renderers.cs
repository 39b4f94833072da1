// Stand-in for ObjectListView (BrightIdeasSoftware): cell renderers, including the title-plus-description renderer.
using System.Drawing;
using System.Windows.Forms;

namespace BrightIdeasSoftware
{
    public interface IRenderer
    {
        void Render(Graphics g, Rectangle bounds, OLVColumn column, object rowObject, bool isSelected, Font listFont);
    }

    /// <summary>Draws the column's text, word-wrapped when the column asks for it.</summary>
    public class BaseRenderer : IRenderer
    {
        /// <summary>
        /// Only the text is drawn. ObjectListView's BaseRenderer also draws the cell's image and
        /// check box when the row has them.
        /// </summary>
        public virtual void Render(Graphics g, Rectangle bounds, OLVColumn column, object rowObject, bool isSelected, Font listFont)
        {
            var flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | AlignmentFlags(column.TextAlign);
            flags |= column.WordWrap ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter;
            TextRenderer.DrawText(g, column.GetStringValue(rowObject), listFont, Rectangle.Inflate(bounds, -2, -1), TextColor(isSelected), flags);
        }

        protected static Color TextColor(bool isSelected) => isSelected ? SystemColors.HighlightText : SystemColors.WindowText;

        protected static TextFormatFlags AlignmentFlags(HorizontalAlignment alignment)
        {
            switch (alignment)
            {
                case HorizontalAlignment.Right: return TextFormatFlags.Right;
                case HorizontalAlignment.Center: return TextFormatFlags.HorizontalCenter;
                default: return TextFormatFlags.Left;
            }
        }
    }

    /// <summary>
    /// Shows the column's value as a title and, under it, the value of DescriptionAspectName of the
    /// same row object in a second font.
    /// </summary>
    public class DescribedTaskRenderer : BaseRenderer
    {
        public Font TitleFont { get; set; }
        public Font DescriptionFont { get; set; }
        public string DescriptionAspectName { get; set; }

        public string GetDescription(object rowObject)
        {
            if (rowObject == null || string.IsNullOrEmpty(DescriptionAspectName)) return string.Empty;
            return OLVColumn.GetAspectByName(rowObject, DescriptionAspectName)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// Only the title and the description are drawn here. ObjectListView's
        /// DescribedTaskRenderer also draws the row's image beside them.
        /// </summary>
        public override void Render(Graphics g, Rectangle bounds, OLVColumn column, object rowObject, bool isSelected, Font listFont)
        {
            Font titleFont = TitleFont ?? listFont;
            Font descriptionFont = DescriptionFont ?? listFont;
            Rectangle inner = Rectangle.Inflate(bounds, -2, -1);
            var flags = TextFormatFlags.NoPrefix | TextFormatFlags.EndEllipsis | AlignmentFlags(column.TextAlign);
            if (column.WordWrap) flags |= TextFormatFlags.WordBreak;
            Color color = TextColor(isSelected);

            string title = column.GetStringValue(rowObject);
            Size titleSize = TextRenderer.MeasureText(g, title, titleFont, new Size(inner.Width, int.MaxValue), flags);
            int titleHeight = title.Length == 0 ? 0 : System.Math.Min(titleSize.Height, inner.Height);
            TextRenderer.DrawText(g, title, titleFont, new Rectangle(inner.X, inner.Y, inner.Width, titleHeight), color, flags);

            var descriptionBounds = new Rectangle(inner.X, inner.Y + titleHeight, inner.Width, inner.Height - titleHeight);
            if (descriptionBounds.Height > 0)
            {
                TextRenderer.DrawText(g, GetDescription(rowObject), descriptionFont, descriptionBounds,
                    isSelected ? color : SystemColors.GrayText, flags);
            }
        }
    }
}
