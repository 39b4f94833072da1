using System;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>The office itself as sender of letters and invoices, from the office settings (name, VAT and trade register number).</summary>
    public sealed class Office : ILetterSender
    {
        private static Office _instance;

        private Office() { }

        /// <summary>The office as the settings are now; read again after CleanCache.</summary>
        public static Office Instance => _instance ?? (_instance = Read());

        /// <summary>Forgets the read office data, after the office settings changed.</summary>
        public static void CleanCache() => _instance = null;

        public Guid Id => Guid.Empty;
        public string FullName { get; private set; }
        public string ShortName => FullName;
        public string VatNumber { get; private set; }
        public string TradeRegisterNumber { get; private set; }

        public override string ToString() => FullName;

        private static Office Read()
        {
            Configuration settings = Configuration.Instance;
            return new Office
            {
                FullName = settings.GetSettingAsString("OfficeName"),
                VatNumber = settings.GetSettingAsString("OfficeVatNumber"),
                TradeRegisterNumber = settings.GetSettingAsString("OfficeTradeRegisterNumber"),
            };
        }
    }
}
