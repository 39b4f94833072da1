using System;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Values as the entities write them: an empty id or unknown date is stored as NULL.</summary>
    internal static class DbValue
    {
        public static object Of(Guid id) => id == Guid.Empty ? null : (object)id;

        public static object Of(DateTime date) => NorlaniaTypeConverter.IsDateUnknown(date) ? null : (object)date;

        public static string Text(string text) => text ?? string.Empty;
    }
}
