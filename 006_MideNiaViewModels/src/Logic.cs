using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Office.Interop.Outlook;
using Norlania.DataAccess.DataCommands;
using Norlania.Library;
using UriosCommon.BusinessLayer.Entities;
using UriosCommon.BusinessLayer.Entities.Lists;
using UriosCommon.DatabaseLayer.DataFilters;
using UriosCommon.DatabaseLayer.Enumerations;

namespace MideNia.ViewModels
{
    /// <summary>What the Outlook add-in reads from the program's database about the selected mails.</summary>
    public static class Logic
    {
        /// <summary>"2024-03-05 14u07 Subject.msg": received time and subject, usable as a file name.</summary>
        public static string GetFileNameForMailItem(MailItem mailItem)
        {
            string subject = string.IsNullOrWhiteSpace(mailItem.Subject) ? "(geen onderwerp)" : mailItem.Subject.Trim();
            return PathTools.ReplaceInvalidFileNameChars(string.Format("{0:yyyy-MM-dd HH\\umm} {1}.msg", mailItem.ReceivedTime, subject));
        }

        /// <summary>The addresses of the senders and recipients of the mails, each once.</summary>
        public static List<string> GetEmailAddresses(IEnumerable<MailItem> mailItems)
        {
            return mailItems
                .SelectMany(m => new[] { m.SenderEmailAddress }.Concat(m.Recipients.Select(r => r.Address)))
                .Where(a => !string.IsNullOrWhiteSpace(a))
                .Select(a => a.Trim().ToLowerInvariant())
                .Distinct()
                .ToList();
        }

        /// <summary>
        /// The cases of every relation that has one of the mails' addresses as e-mail address,
        /// its own or one of its contact persons'.
        /// </summary>
        public static IEnumerable<Case> GetAllCasesByEmailAddress(List<MailItem> mailItems)
        {
            List<string> addresses = GetEmailAddresses(mailItems);
            if (addresses.Count == 0) return new List<Case>();

            var clientIds = new HashSet<Guid>();
            using (var select = DataCommandFactory.Instance.GetSelectDataCommand())
            {
                select.TableName = "ContactInformation";
                select.AddField("ContactInformationClientGUID");
                select.AddField("ContactPersonsClientGUID");
                select.AddLeftJoin("ContactPersons", "ContactInformationContactPersonGUID", "ContactPersonsGUID", true);
                select.Where.AddWhere("ContactInformationIsDeleted", false);
                select.Where.AddWhere("ContactInformationType", (byte)ContactInformationType.Email);
                select.Where.AddWhere("ContactInformationData", addresses);
                select.Execute();
                while (select.Read())
                {
                    foreach (string field in new[] { "ContactInformationClientGUID", "ContactPersonsClientGUID" })
                    {
                        if (!select.IsNull(field)) clientIds.Add(select.GetGuid(field));
                    }
                }
            }
            clientIds.Remove(Guid.Empty);
            if (clientIds.Count == 0) return new List<Case>();

            var cases = new CaseList();
            cases.ReadList(new CaseFilter { ClientIds = clientIds });
            return cases;
        }

        /// <summary>Every case, archived ones included.</summary>
        public static IEnumerable<Case> GetCasesList()
        {
            var cases = new CaseList();
            cases.ReadList(new CaseFilter());
            return cases;
        }
    }
}
