using System;
using System.Drawing;

namespace Norlania.GUI
{
  /// <summary>
  /// One line of a NorlaniaGrid: the id of the record it shows, one text per column and, per cell,
  /// an optional text colour.
  /// </summary>
  public class NorlaniaGridRow
  {
    private string[] _values;
    private Color[] _colors;

    public NorlaniaGridRow(int columnCount)
    {
      _values = new string[columnCount];
      _colors = new Color[columnCount];
    }

    public Guid Id { get; set; }

    public bool Checked { get; set; }

    public bool Selected { get; internal set; }

    public object Tag { get; set; }

    /// <summary>Text of a column; an empty string for a column that got no value.</summary>
    public string this[int column]
    {
      get => column < _values.Length ? _values[column] ?? string.Empty : string.Empty;
      set => SetValue(column, value);
    }

    public void SetValue(int column, string value)
    {
      Grow(column);
      _values[column] = value;
    }

    public void SetValue(int column, string value, Color color)
    {
      SetValue(column, value);
      _colors[column] = color;
    }

    /// <summary>Text colour of a cell; Color.Empty means the grid's own colour.</summary>
    public Color GetColor(int column)
    {
      return column < _colors.Length ? _colors[column] : Color.Empty;
    }

    /// <summary>The texts of all columns in column order; empty cells are empty strings.</summary>
    public string[] GetAllValues()
    {
      for (int i = 0; i < _values.Length; i++)
      {
        _values[i] = _values[i] ?? string.Empty;
      }
      return _values;
    }

    internal void EnsureColumns(int columnCount)
    {
      if (columnCount > 0)
      {
        Grow(columnCount - 1);
      }
    }

    private void Grow(int column)
    {
      if (column >= _values.Length)
      {
        Array.Resize(ref _values, column + 1);
        Array.Resize(ref _colors, column + 1);
      }
    }
  }
}
