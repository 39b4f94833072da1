using System;
using UriosCommon.BusinessLayer;

namespace UriosCommon.Modules.IdealContracts
{
    /// <summary>
    /// The iDEAL contract through which clients pay invoices online: one for the whole office, or
    /// one per lawyer or company (setting IdealSettingsPerLegalEntity). Kept in the office settings
    /// IdealProvider and IdealApiKey, followed by the legal entity's id when per legal entity.
    /// </summary>
    public abstract class IdealContract
    {
        public Guid LegalEntityId { get; protected set; }

        public static bool OneContractForEntireOffice() => !Configuration.Instance.IsSettingPerLegalEntity("IdealSettings");

        /// <summary>The contract of a lawyer or company (Guid.Empty: of the office); NoIdealContract when none is set.</summary>
        public static IdealContract GetContract(Guid legalEntityId)
        {
            if (OneContractForEntireOffice())
                legalEntityId = Guid.Empty;
            string suffix = Suffix(legalEntityId);
            string apiKey = Configuration.Instance.GetSettingAsString("IdealApiKey" + suffix).Trim();
            if (apiKey.Length == 0)
                return new NoIdealContract { LegalEntityId = legalEntityId };
            return new ProviderIdealContract(legalEntityId, Configuration.Instance.GetSettingAsString("IdealProvider" + suffix).Trim(), apiKey);
        }

        internal static string Suffix(Guid legalEntityId) => legalEntityId == Guid.Empty ? string.Empty : legalEntityId.ToString("N");
    }

    /// <summary>No iDEAL contract: invoices get no pay-online button.</summary>
    public sealed class NoIdealContract : IdealContract
    {
    }

    /// <summary>A contract with a payment provider, reached with the office's API key.</summary>
    public sealed class ProviderIdealContract : IdealContract
    {
        public ProviderIdealContract(Guid legalEntityId, string provider, string apiKey)
        {
            LegalEntityId = legalEntityId;
            Provider = provider;
            ApiKey = apiKey;
        }

        public string Provider { get; }
        public string ApiKey { get; }
    }
}
