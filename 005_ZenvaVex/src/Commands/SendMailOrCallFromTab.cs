using System;
using System.Diagnostics;
using System.Linq;
using UriosCommon.BusinessLayer;
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.Commands
{
    /// <summary>Starts an e-mail (in the user's mail program) or a phone call to a relation, about a case when one is given.</summary>
    internal class SendMailOrCallFromTab
    {
        /// <summary>A new e-mail to the address (the relation's first address when none is given), its subject from LetterTemplateMsgSubject or the case.</summary>
        public void StartCreateEmail(string emailAddress, Case c, Client client)
        {
            if (string.IsNullOrWhiteSpace(emailAddress))
                emailAddress = client?.GetFirstEmailAddress() ?? string.Empty;
            Process.Start(MailUrl(emailAddress, c, client));
        }

        internal static string MailUrl(string emailAddress, Case c, Client client)
        {
            string subject = Configuration.Instance.GetSettingAsString("LetterTemplateMsgSubject");
            subject = string.IsNullOrWhiteSpace(subject)
                ? c?.NameAndNumber ?? string.Empty
                : CaseLogic.ReplacePatternCodes(subject, c, client, string.Empty, DateTime.Now);
            string url = "mailto:" + Uri.EscapeDataString(emailAddress.Trim()).Replace("%40", "@");
            return subject.Length == 0 ? url : url + "?subject=" + Uri.EscapeDataString(subject);
        }

        /// <summary>Dials the number through the telephone program registered for tel: links (the VoIP client).</summary>
        public void CallByVoip(string phoneNumber, Case c, Client client)
        {
            Process.Start(PhoneUrl(phoneNumber));
        }

        internal static string PhoneUrl(string phoneNumber) =>
            "tel:" + new string((phoneNumber ?? string.Empty).Where(ch => char.IsDigit(ch) || ch == '+').ToArray());
    }
}
