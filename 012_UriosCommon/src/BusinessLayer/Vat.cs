using System;

namespace UriosCommon.BusinessLayer
{
    /// <summary>The general (high) Dutch VAT rate, as a fraction, by the date of the service.</summary>
    public static class Vat
    {
        private static readonly DateTime Rate21From = new DateTime(2012, 10, 1);
        private static readonly DateTime Rate19From = new DateTime(2001, 1, 1);

        public const decimal OldDefaultRate = 0.19M;

        /// <summary>Whether the office charges Dutch VAT (setting VatNetherlands, default yes); only then the 19%/21% choice applies.</summary>
        public static bool VatNetherlands => Configuration.Instance.GetSettingAsBoolean("VatNetherlands", true);

        public static decimal GetDefaultRate(DateTime date)
        {
            if (date >= Rate21From) return 0.21M;
            if (date >= Rate19From) return OldDefaultRate;
            return 0.175M;
        }

        public static bool IsOldDefaultRate(decimal rate) => rate == OldDefaultRate;
    }
}
