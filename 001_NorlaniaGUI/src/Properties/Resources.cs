/*
 * Each icon is drawn on first request and kept in _cache under its property name, so later reads
 * return the same Bitmap instance. Get locks the cache, creates a bitmap 16 pixels wide and of the
 * given height, clears it to transparent, turns on anti-aliasing and runs the property's drawing
 * delegate on it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Norlania.GUI.Properties
{
  /// <summary>
  /// Images of the Norlania controls. They are drawn in code, once each, as simple 16x16 icons on a
  /// transparent background.
  /// </summary>
  internal static class Resources
  {
    /// <summary>
    /// Cached bitmaps are handed out themselves, so disposing one would break every later caller of
    /// that property.
    /// </summary>
    private static readonly Dictionary<string, Bitmap> _cache = new Dictionary<string, Bitmap>();

    internal static Bitmap accept => Get(nameof(accept), g =>
    {
      using (var pen = new Pen(Color.Green, 3))
        g.DrawLines(pen, new[] { new Point(2, 8), new Point(6, 12), new Point(14, 3) });
    });

    internal static Bitmap cross => Get(nameof(cross), g =>
    {
      using (var pen = new Pen(Color.Firebrick, 3))
      {
        g.DrawLine(pen, 3, 3, 13, 13);
        g.DrawLine(pen, 13, 3, 3, 13);
      }
    });

    internal static Bitmap arrow_right => Get(nameof(arrow_right), g =>
      g.FillPolygon(Brushes.SteelBlue, new[] { new Point(4, 2), new Point(13, 8), new Point(4, 14) }));

    internal static Bitmap arrow_left => Get(nameof(arrow_left), g =>
      g.FillPolygon(Brushes.SteelBlue, new[] { new Point(12, 2), new Point(3, 8), new Point(12, 14) }));

    internal static Bitmap find => Get(nameof(find), g =>
    {
      using (var pen = new Pen(Color.DimGray, 2))
      {
        g.DrawEllipse(pen, 2, 2, 8, 8);
        g.DrawLine(pen, 9, 9, 14, 14);
      }
    });

    /// <summary>Blue gradient tile behind HeaderLabel; tiled horizontally.</summary>
    internal static Bitmap blue_bar => Get(nameof(blue_bar), g =>
    {
      // The gradient runs top to bottom over 32 pixels, matching the height 32 passed to Get, so
      // the tile is 16 by 32.
      using (var brush = new LinearGradientBrush(new Rectangle(0, 0, 16, 32), Color.FromArgb(79, 129, 189), Color.FromArgb(31, 73, 125), LinearGradientMode.Vertical))
        g.FillRectangle(brush, 0, 0, 16, 32);
    }, 32);

    private static Bitmap Get(string name, Action<Graphics> draw, int height = 16)
    {
      // The lock keeps two threads asking at once from drawing and storing the same image twice.
      lock (_cache)
      {
        if (!_cache.TryGetValue(name, out Bitmap bitmap))
        {
          bitmap = new Bitmap(16, height);
          using (Graphics g = Graphics.FromImage(bitmap))
          {
            g.Clear(Color.Transparent);
            g.SmoothingMode = SmoothingMode.AntiAlias;
            draw(g);
          }
          _cache[name] = bitmap;
        }
        return bitmap;
      }
    }
  }
}
