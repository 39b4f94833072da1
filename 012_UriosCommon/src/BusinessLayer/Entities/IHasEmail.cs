using System.Net.Mail;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A letter that can be sent by e-mail, with an optional custom message.</summary>
    public interface IHasEmail : IHasClient, ILetterObject
    {
        /// <summary>The custom message, or null for the standard one.</summary>
        Email Email { get; }
        MailAddressCollection GetEmailTo();
        MailAddressCollection GetEmailCc();
        MailAddressCollection GetEmailBcc();
    }
}
