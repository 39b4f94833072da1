using Norlania.Library.DataTypes;

namespace UriosCommon.BusinessLayer.Entities
{
    internal static class PersonName
    {
        /// <summary>The name a person goes by: the call name, else the initials, else the first of the first names.</summary>
        public static string Given(string callName, string initials, string firstName) =>
            !string.IsNullOrWhiteSpace(callName) ? callName : !string.IsNullOrWhiteSpace(initials) ? initials : StringTools.TillFirstSpace(firstName);
    }
}
