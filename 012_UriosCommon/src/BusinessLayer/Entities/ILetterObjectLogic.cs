using System.Net.Mail;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// The addresses an e-mailed letter goes to: those of its custom message when it has one, else
    /// the client's billing addresses (To falls back to the client's first e-mail address).
    /// </summary>
    public static class ILetterObjectLogic
    {
        public static MailAddressCollection GetEmailTo(IHasEmail letter)
        {
            if (letter.Email != null) return Email.ParseAddresses(letter.Email.To);
            Client client = letter.Client;
            if (client == null) return new MailAddressCollection();
            return Email.ParseAddresses(string.IsNullOrWhiteSpace(client.BillingEmailAddress) ? client.GetFirstEmailAddress() : client.BillingEmailAddress);
        }

        public static MailAddressCollection GetEmailCc(IHasEmail letter)
        {
            return Email.ParseAddresses(letter.Email != null ? letter.Email.CC : letter.Client?.BillingCCEmailAddress);
        }

        public static MailAddressCollection GetEmailBcc(IHasEmail letter)
        {
            return Email.ParseAddresses(letter.Email != null ? letter.Email.BCC : letter.Client?.BillingBCCEmailAddress);
        }
    }
}
