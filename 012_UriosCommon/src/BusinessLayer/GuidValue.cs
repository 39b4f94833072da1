using System;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Empty ids are stored as NULL; conditions on "no id" accept both NULL and the empty id.</summary>
    internal static class GuidValue
    {
        public static object OrNull(Guid id) => DbValue.Of(id);

        public static string IsEmpty(string column) => "(" + column + " IS NULL OR " + column + "='" + Guid.Empty + "')";
    }
}
