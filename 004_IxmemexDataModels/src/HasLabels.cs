using System.Collections.Generic;

namespace Ixmemex.DataModels
{
    /// <summary>Base of the grid lines that show labels (tags): code and colour per label.</summary>
    public abstract class HasLabels
    {
        public List<LabelCodeAndColor> Labels { get; } = new List<LabelCodeAndColor>();

        public class LabelCodeAndColor
        {
            public LabelCodeAndColor(string code, int color)
            {
                Code = code;
                Color = color;
            }

            public string Code { get; }

            /// <summary>The ARGB value stored in TagsColor.</summary>
            public int Color { get; }

            public override string ToString() => Code;
        }
    }
}
