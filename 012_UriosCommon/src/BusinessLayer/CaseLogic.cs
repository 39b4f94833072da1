using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Norlania.Library;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer
{
    /// <summary>
    /// What the case screens need beyond one case: categories, extra fields and labels (read once and
    /// kept until Invalidate), and the case folders named by pattern codes such as [DOSSIERNAAM].
    /// </summary>
    public static class CaseLogic
    {
        public const string PATTERN_CASENAME = "[DOSSIERNAAM]";
        public const string PATTERN_NUMBER = "[DOSSIERNUMMER]";
        public const string PATTERN_LAWYER = "[ADVOCAAT]";
        public const string PATTERN_CATEGORY = "[CATEGORIE]";
        public const string PATTERN_COMPANY = "[ONDERNEMING]";
        public const string PATTERN_TEMPLATE = "[SJABLOON]";
        public const string PATTERN_RELATION = "[RELATIE]";
        public const string PATTERN_TIMESTAMP = "[TIJDSTEMPEL]";
        public const string PATTERN_YEAR_4_DIGITS = "[JJJJ]";
        public const string PATTERN_YEAR_2_DIGITS = "[JJ]";
        public const string PATTERN_MONTH_2_DIGITS = "[MM]";
        public const string PATTERN_DAY_2_DIGITS = "[DD]";

        private static CaseCategoryList _caseCategories;
        private static List<ExtraField> _extraFields;
        private static bool? _tagsExist;

        public static CaseCategoryList CaseCategories
        {
            get
            {
                if (_caseCategories == null)
                {
                    var list = new CaseCategoryList();
                    list.ReadAll();
                    _caseCategories = list;
                }
                return _caseCategories;
            }
        }

        public static bool CategoriesExists => CaseCategories.Count > 0;

        /// <summary>The extra fields of cases.</summary>
        public static List<ExtraField> ExtraFields
        {
            get
            {
                if (_extraFields == null)
                {
                    var list = new ExtraFieldList();
                    list.ReadList(new ExtraFieldFilter { AvailableFor = Case.TableName });
                    _extraFields = list.ToList();
                }
                return _extraFields;
            }
        }

        public static bool ExtraFieldsExist => ExtraFields.Count > 0;

        public static bool TagsExist => (_tagsExist ?? (_tagsExist = TagList.GetAvailableTagsForObject("Case").Count > 0)).Value;

        /// <summary>Forgets the categories, extra fields and labels read, after they were changed.</summary>
        public static void Invalidate()
        {
            _caseCategories = null;
            _extraFields = null;
            _tagsExist = null;
        }

        /// <summary>The cases the relation is a party of.</summary>
        public static IEnumerable<Case> GetAllCasesByClientGUID(Guid clientId)
        {
            var cases = new CaseList();
            cases.ReadList(new CaseFilter { ClientId = clientId });
            return cases;
        }

        /// <summary>Every pattern code, for telling the user which there are.</summary>
        public static IEnumerable<string> GetPatternList()
        {
            return new[]
            {
                PATTERN_CASENAME, PATTERN_NUMBER, PATTERN_LAWYER, PATTERN_CATEGORY, PATTERN_COMPANY, PATTERN_TEMPLATE,
                PATTERN_RELATION, PATTERN_TIMESTAMP, PATTERN_YEAR_4_DIGITS, PATTERN_YEAR_2_DIGITS, PATTERN_MONTH_2_DIGITS, PATTERN_DAY_2_DIGITS
            };
        }

        /// <summary>The pattern with the case's codes filled in; dates are today's.</summary>
        public static string ReplacePatternCodes(string pattern, Case c)
        {
            return ReplacePatternCodes(pattern, c, null, string.Empty, DateTime.Now);
        }

        /// <summary>
        /// The pattern with the codes filled in: the case's name, number, lawyer, category and company,
        /// the relation's name, the template's name, and the date and time given. Characters that may
        /// not be in a file name are replaced in each filled-in value.
        /// </summary>
        public static string ReplacePatternCodes(string pattern, Case c, Client relation, string templateName, DateTime timestamp)
        {
            if (string.IsNullOrEmpty(pattern))
                return string.Empty;
            string Clean(string value) => PathTools.ReplaceInvalidFileNameChars(value ?? string.Empty).Trim();
            CultureInfo invariant = CultureInfo.InvariantCulture;
            return pattern
                .Replace(PATTERN_CASENAME, Clean(c?.Name))
                .Replace(PATTERN_NUMBER, Clean(c?.Number))
                .Replace(PATTERN_LAWYER, Clean(c?.Employee?.ShortName))
                .Replace(PATTERN_CATEGORY, Clean(c?.Category?.Name))
                .Replace(PATTERN_COMPANY, Clean(c?.Company?.ShortName))
                .Replace(PATTERN_RELATION, Clean(relation?.CompanyOrPersonFullName))
                .Replace(PATTERN_TEMPLATE, Clean(templateName))
                .Replace(PATTERN_TIMESTAMP, timestamp.ToString("yyyyMMdd HHmmss", invariant))
                .Replace(PATTERN_YEAR_4_DIGITS, timestamp.ToString("yyyy", invariant))
                .Replace(PATTERN_YEAR_2_DIGITS, timestamp.ToString("yy", invariant))
                .Replace(PATTERN_MONTH_2_DIGITS, timestamp.ToString("MM", invariant))
                .Replace(PATTERN_DAY_2_DIGITS, timestamp.ToString("dd", invariant))
                .Trim();
        }

        /// <summary>
        /// Where the case's folder belongs in this phase: under the archive folder (LetterCaseArchiveFolder)
        /// when archived, else under the case folder (LetterCaseBaseFolder), named by LetterCaseFolderTemplate.
        /// A folder the office chose outside those folders, or missing settings, keep the current folder.
        /// </summary>
        public static string GenerateCaseFolderName(Case c, int phase)
        {
            string baseFolder = Configuration.Instance.GetSettingAsString("LetterCaseBaseFolder").Trim();
            string archiveFolder = Configuration.Instance.GetSettingAsString("LetterCaseArchiveFolder").Trim();
            string pattern = Configuration.Instance.GetSettingAsString("LetterCaseFolderTemplate").Trim();
            if (baseFolder.Length == 0 || pattern.Length == 0)
                return c.DocumentsFolder;
            if (archiveFolder.Length == 0)
                archiveFolder = baseFolder;
            string current = c.DocumentsFolder ?? string.Empty;
            if (current.Length > 0 && !IsUnder(current, baseFolder) && !IsUnder(current, archiveFolder))
                return current;
            string target = phase == (int)CasePhase.Archived ? archiveFolder : baseFolder;
            return Path.Combine(target, ReplacePatternCodes(pattern, c));
        }

        /// <summary>Gives the case a folder by the pattern for its phase and makes it; the caller saves the case.</summary>
        public static void CreateNewCaseFolder(Case c)
        {
            string folder = GenerateCaseFolderName(c, c.CasePhase);
            if (string.IsNullOrWhiteSpace(folder))
                return;
            Directory.CreateDirectory(folder);
            c.DocumentsFolder = folder;
        }

        private static bool IsUnder(string folder, string baseFolder)
        {
            string full = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            string root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
        }
    }
}
