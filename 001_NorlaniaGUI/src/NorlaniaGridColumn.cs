using System;
using System.Collections.Generic;

namespace Norlania.GUI
{
  /// <summary>
  /// Column of a NorlaniaGrid: its caption, how its width is found, how its texts are aligned and
  /// compared when sorting.
  /// </summary>
  public class NorlaniaGridColumn
  {
    /// <summary>
    /// How the grid sizes a column. Fixed kinds keep Width; content kinds fit the widest text of
    /// header and cells; header kinds fit the caption; fill kinds share the space left over evenly,
    /// and Proportional shares it in the ratio of the columns' Width. MaxWidth caps every kind.
    /// </summary>
    public enum ColumnWidthType
    {
      Fixed,
      Border,
      Program,
      Short,
      AutoSize,
      AutoFitColumn,
      WidestValue,
      Fitted,
      DataWidthWithMargin,
      FixedWithContent,
      VariableWithContent,
      AsBody,
      AutoSpace,
      AutoHead,
      AsHeader,
      Fill,
      AutoFill,
      Stretched,
      Variable,
      Long,
      StarColumn,
      Proportional,
    }

    public NorlaniaGridColumn() : this(string.Empty)
    {
    }

    public NorlaniaGridColumn(string name) : this(name, 0)
    {
    }

    public NorlaniaGridColumn(string name, int width)
    {
      Name = name;
      Width = width;
    }

    public string Name { get; set; }

    /// <summary>Width for the fixed kinds and weight for Proportional; 0 lets the content decide.</summary>
    public int Width { get; set; }

    /// <summary>Largest width the column gets; 0 means no limit.</summary>
    public int MaxWidth { get; set; }

    public ColumnWidthType WidthType { get; set; } = ColumnWidthType.Fixed;

    public bool Visible { get; set; } = true;

    /// <summary>False right-aligns the texts, as for amounts.</summary>
    public bool AlignLeft { get; set; } = true;

    /// <summary>Shortens long file paths in the middle instead of cutting off their end.</summary>
    public bool PathShortening { get; set; }

    public IComparer<string> Comparer { get; set; } = StringComparer.CurrentCultureIgnoreCase;

    /// <summary>Width given by the last layout of the grid.</summary>
    public int ActualWidth { get; internal set; }

    internal bool IsFill => WidthType >= ColumnWidthType.Fill;

    internal bool FitsHeader => WidthType == ColumnWidthType.AutoHead || WidthType == ColumnWidthType.AsHeader;

    internal bool FitsContent => WidthType >= ColumnWidthType.AutoSize && WidthType <= ColumnWidthType.AutoSpace
                                 || (WidthType <= ColumnWidthType.Short && Width <= 0);

    /// <summary>Text shown in a cell for the stored value.</summary>
    internal virtual string DisplayText(string value) => value ?? string.Empty;

    /// <summary>Part of the stored value the grid sorts on.</summary>
    internal virtual string SortText(string value, int field) => value ?? string.Empty;
  }

  /// <summary>
  /// Column that holds several fields in one cell, their values joined with tabs. The cell shows one
  /// line per field, each led by its title, shortened to LengthShortTitle letters when that is set.
  /// </summary>
  public class NorlaniaGridMultiValueColumn : NorlaniaGridColumn
  {
    public NorlaniaGridMultiValueColumn(string name, string[] fieldNames) : base(name)
    {
      FieldNames = fieldNames ?? new string[0];
      WidthType = ColumnWidthType.AutoFill;
    }

    public string[] FieldNames { get; }

    public int LengthShortTitle { get; set; }

    internal override string DisplayText(string value)
    {
      if (string.IsNullOrEmpty(value))
      {
        return string.Empty;
      }
      string[] parts = value.Split('\t');
      var lines = new List<string>();
      for (int i = 0; i < parts.Length; i++)
      {
        string title = i < FieldNames.Length ? FieldNames[i] : string.Empty;
        if (LengthShortTitle > 0 && title.Length > LengthShortTitle)
        {
          title = title.Substring(0, LengthShortTitle);
        }
        lines.Add(title.Length > 0 ? title + ": " + parts[i] : parts[i]);
      }
      return string.Join(Environment.NewLine, lines);
    }

    internal override string SortText(string value, int field)
    {
      string[] parts = (value ?? string.Empty).Split('\t');
      return field >= 0 && field < parts.Length ? parts[field] : string.Empty;
    }
  }
}
