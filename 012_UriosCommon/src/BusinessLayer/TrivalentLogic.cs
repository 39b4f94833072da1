/*
 * Turns a three-valued flag into the Dutch word shown to users. True and False get their own word,
 * and Unknown or any other value falls to the default.
 */
using Norlania.Library.DataTypes;

namespace UriosCommon.BusinessLayer
{
    public static class TrivalentLogic
    {
        /// <summary>"ja", "nee" or "onbekend".</summary>
        public static string ToString(Trivalent value)
        {
            switch (value)
            {
                case Trivalent.True: return "ja";
                case Trivalent.False: return "nee";
                default: return "onbekend";
            }
        }
    }
}
