using Norlania.Library.Converters;
using UriosCommon.BusinessLayer;

namespace UriosCommon.Printing
{
    /// <summary>Values the template bodies share.</summary>
    internal static class TemplateValues
    {
        public static string Money(decimal amount) => amount.MoneyToPrintableStringWithCurrencySymbol();

        /// <summary>An "office.name" key is the office setting "OfficeName".</summary>
        public static string OfficeSetting(string key)
        {
            string field = key.Substring("office.".Length);
            return Configuration.Instance.GetSettingAsString("Office" + (field.Length == 0 ? field : char.ToUpperInvariant(field[0]) + field.Substring(1)));
        }
    }
}
