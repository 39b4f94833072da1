namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Kind of payment on an invoice (PaymentsType). The aliases are other names used for the same
    /// stored kind.
    /// </summary>
    public enum PaymentType
    {
        Regular = 0,
        Cash = 1,
        Credit = 2,
        ThirdPartyMoney = 3,
        Uncollectible = 4,
        Synchronized = 5,
        MarkPaid = 6,
        OtherPayment = 7,

        Normal = Regular,
        Received = Regular,
        Payment = Regular,
        Manual = Regular,
        CreditedBy = Credit,
        ThirdPartyMonies = ThirdPartyMoney,
        ThirdPartyFunds = ThirdPartyMoney,
        EscrowAccount = ThirdPartyMoney,
        Uncollectable = Uncollectible,
        UncollectibleClient = Uncollectible,
        ImportedPayment = Synchronized,
    }
}
