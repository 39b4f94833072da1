/*
 * Supplies TrueType font data to PDFsharp from .ttf files found on the machine. The constructor
 * indexes every .ttf under the font folders by its lower-case file name. ResolveTypeface turns a
 * family and style into one of those names through a list of fallbacks, and that name is what
 * GetFont later receives and looks up for the bytes. Register installs one instance as PDFsharp's
 * process-wide resolver, at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PdfSharp.Fonts;

namespace Norlania.Library.Printing
{
    /// <summary>
    /// Finds TrueType files for PDFsharp: the Windows font folder, else /usr/share/fonts, where
    /// Arial and other families fall back to Liberation Sans or DejaVu Sans.
    /// </summary>
    internal class PdfFonts : IFontResolver
    {
        private static readonly object Lock = new object();
        private static bool _registered;

        private static readonly string[] Folders =
        {
            System.Environment.GetFolderPath(System.Environment.SpecialFolder.Fonts), "/usr/share/fonts", "/usr/local/share/fonts",
            Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.UserProfile), ".fonts"),
        };

        private readonly Dictionary<string, string> _files;

        private PdfFonts()
        {
            // Empty or absent folders are skipped. When one file name occurs in several places,
            // the path from the earliest folder in Folders is kept.
            _files = Folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f))
                .SelectMany(f => Directory.GetFiles(f, "*.ttf", SearchOption.AllDirectories))
                .GroupBy(f => Path.GetFileNameWithoutExtension(f).ToLowerInvariant())
                .ToDictionary(g => g.Key, g => g.First());
        }

        public static void Register()
        {
            lock (Lock)
            {
                if (_registered) return;
                // A resolver already set elsewhere is kept as it is, and _registered still becomes
                // true, so later calls do nothing.
                if (GlobalFontSettings.FontResolver == null) GlobalFontSettings.FontResolver = new PdfFonts();
                _registered = true;
            }
        }

        public FontResolverInfo ResolveTypeface(string familyName, bool isBold, bool isItalic)
        {
            // For "Times New Roman" in bold, the candidates are timesnewromanbd,
            // timesnewroman-bold, liberationsans-bold and dejavusans-bold, then timesnewroman and
            // the regular fallbacks.
            string family = familyName.Replace(" ", string.Empty).ToLowerInvariant();
            var candidates = new List<string>();
            // Windows names: arial, arialbd, ariali, arialbi.
            candidates.Add(family + (isBold ? "bd" : string.Empty) + (isItalic ? "i" : string.Empty));
            string style = isBold && isItalic ? "bolditalic" : isBold ? "bold" : isItalic ? "italic" : "regular";
            candidates.Add(family + "-" + style);
            candidates.Add("liberationsans-" + style);
            candidates.Add("dejavusans" + (isBold && isItalic ? "-boldoblique" : isBold ? "-bold" : isItalic ? "-oblique" : string.Empty));
            candidates.Add(family);
            candidates.Add("arial");
            candidates.Add("liberationsans-regular");
            candidates.Add("dejavusans");
            // When no candidate is present, any indexed file is used; the result is null only when
            // no .ttf was found at all.
            string face = candidates.FirstOrDefault(_files.ContainsKey) ?? _files.Keys.FirstOrDefault();
            return face == null ? null : new FontResolverInfo(face);
        }

        public byte[] GetFont(string faceName)
        {
            return _files.TryGetValue(faceName, out string file) ? File.ReadAllBytes(file) : null;
        }
    }
}
