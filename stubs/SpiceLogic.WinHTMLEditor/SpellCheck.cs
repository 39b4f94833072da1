// Stand-in for SpiceLogic WinHTMLEditor: spell-check settings and the dictionary files they name.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SpiceLogic.HtmlEditorControl.Domain.DesignTime;

namespace SpiceLogic.HtmlEditorControl.Domain.DesignTime
{
    /// <summary>Hunspell-style files: affix rules, the word list and the user's own words.</summary>
    public class DictionaryFileInfo
    {
        public DictionaryFileInfo(string affixFile, string dictionaryFile, string userDictionaryFile)
        {
            AffixFile = affixFile;
            DictionaryFile = dictionaryFile;
            UserDictionaryFile = userDictionaryFile;
        }

        public string AffixFile { get; }
        public string DictionaryFile { get; }
        public string UserDictionaryFile { get; }
    }
}

namespace SpiceLogic.HtmlEditorControl.Domain.BOs.Entities.SpellCheck
{
    public enum SpellCheckerEngineTypes { NHunspell, VisualStudioSpellChecker }

    public class SpellCheckOptions
    {
        public SpellCheckerEngineTypes SpellChecker { get; set; }
        public DictionaryFileInfo DictionaryFile { get; set; }

        /// <summary>
        /// The words of the text that neither the word list nor the user's list holds, compared
        /// without case. Affix rules are not applied, so only listed word forms count as known.
        /// </summary>
        public IList<string> FindUnknownWords(IEnumerable<string> words)
        {
            if (DictionaryFile == null) throw new InvalidOperationException("Er is geen woordenboek ingesteld.");
            if (!File.Exists(DictionaryFile.DictionaryFile)) throw new FileNotFoundException("Woordenboek niet gevonden.", DictionaryFile.DictionaryFile);
            var known = new HashSet<string>(ReadWords(DictionaryFile.DictionaryFile), StringComparer.CurrentCultureIgnoreCase);
            if (!string.IsNullOrEmpty(DictionaryFile.UserDictionaryFile) && File.Exists(DictionaryFile.UserDictionaryFile))
            {
                known.UnionWith(ReadWords(DictionaryFile.UserDictionaryFile));
            }
            return words.Where(w => !known.Contains(w)).Distinct(StringComparer.CurrentCultureIgnoreCase).ToList();
        }

        // A .dic line is "word/FLAGS"; a first line holding only the word count is skipped.
        private static IEnumerable<string> ReadWords(string path) =>
            File.ReadLines(path).Select(line => line.Split('/')[0].Trim()).Where(word => word.Length > 0 && !word.All(char.IsDigit));
    }
}
