/*
 * Sorts strings so that those beginning with Start, ignoring case and diacritics, come before the
 * rest, with nulls first of all. Within each group the order is plain string.Compare. With Start
 * "ab", "Abel" sorts before "aaron".
 */
using Norlania.Library.DataTypes;
using System.Collections.Generic;

namespace ZenvaVex.Forms
{
    class StartStringComparer : IComparer<string>
    {
        public StartStringComparer(string start)
        {
            Start = start;
        }

        public string Start { get; set; }

        public int Compare(string x, string y)
        {
            if (x == null && y == null) return 0;
            if (x == null) return -1;
            if (y == null) return 1;
            if (x == y) return 0;

            if (x.StartsWithIgnoreCaseAndDiacritics(Start) && !y.StartsWithIgnoreCaseAndDiacritics(Start))
                return -1;
            if (y.StartsWithIgnoreCaseAndDiacritics(Start) && !x.StartsWithIgnoreCaseAndDiacritics(Start))
                return 1;
            // When both strings start with Start, or neither does, they fall back to ordinary
            // culture-sensitive comparison.
            return string.Compare(x, y);
        }
    }
}
