/*
 * Holds a custom message for one invoice or reminder, with addresses, subject, body and up to
 * three attachment paths, read and written as a row of Emails. ReadFor finds the message of an
 * invoice or reminder by a given column. ParseAddresses turns an address field into a
 * MailAddressCollection, and Validate uses it to check each address field.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A custom e-mail message (table Emails) for sending one invoice or reminder, in place of the
    /// standard subject, body and addresses. Addresses are separated by commas or semicolons.
    /// </summary>
    public class Email : BusinessObject
    {
        public Email() { }

        public Email(Guid id) : base(id) { }

        protected override string Table => "Emails";

        public Guid InvoiceId { get; set; }
        public Guid ReminderId { get; set; }
        public string To { get; set; } = string.Empty;
        public string CC { get; set; } = string.Empty;
        public string BCC { get; set; } = string.Empty;
        public string Subject { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public bool IsBodyHtml { get; set; }
        public string AttachmentOne { get; set; } = string.Empty;
        public string AttachmentTwo { get; set; } = string.Empty;
        /// <summary>
        /// Attachments skips blank paths, keeps the order one, two, three and builds a new list on
        /// each call.
        /// </summary>
        public string AttachmentThree { get; set; } = string.Empty;

        /// <summary>The attachment files that are filled in.</summary>
        public IList<string> Attachments => new[] { AttachmentOne, AttachmentTwo, AttachmentThree }.Where(file => !string.IsNullOrWhiteSpace(file)).ToList();

        /// <summary>The custom message of an invoice or reminder, or null when it has none.</summary>
        public static Email ReadFor(string column, Guid id)
        {
            // An empty id gets null at once, without a query.
            if (id == Guid.Empty) return null;
            // column names the id column to match; when several rows match, the first one read is
            // taken.
            return Lists.EntityRows.Read<Email>("Emails", cmd => cmd.Where.AddWhere(column, id)).FirstOrDefault();
        }

        public static MailAddressCollection ParseAddresses(string addresses)
        {
            var result = new MailAddressCollection();
            // Splits on commas and semicolons, skips empty and whitespace-only parts and trims the
            // rest; MailAddressCollection.Add throws FormatException on an invalid address.
            // Example: two addresses separated by "; " give two entries, and null or empty input
            // gives an empty collection.
            foreach (string address in (addresses ?? string.Empty).Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                if (!string.IsNullOrWhiteSpace(address))
                    result.Add(address.Trim());
            return result;
        }

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            InvoiceId = cmd.GetGuid(Column("InvoiceGUID"));
            ReminderId = cmd.GetGuid(Column("ReminderGUID"));
            To = cmd.GetString(Column("To"));
            CC = cmd.GetString(Column("CC"));
            BCC = cmd.GetString(Column("BCC"));
            Subject = cmd.GetString(Column("Subject"));
            Body = cmd.GetString(Column("Body"));
            IsBodyHtml = cmd.GetBoolean(Column("IsBodyHtml"));
            AttachmentOne = cmd.GetString(Column("AttachmentOne"));
            AttachmentTwo = cmd.GetString(Column("AttachmentTwo"));
            AttachmentThree = cmd.GetString(Column("AttachmentThree"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("InvoiceGUID"), DbValue.Of(InvoiceId));
            cmd.AddValue(Column("ReminderGUID"), DbValue.Of(ReminderId));
            cmd.AddValue(Column("To"), To);
            cmd.AddValue(Column("CC"), CC);
            cmd.AddValue(Column("BCC"), BCC);
            cmd.AddValue(Column("Subject"), Subject);
            cmd.AddValue(Column("Body"), Body);
            cmd.AddValue(Column("IsBodyHtml"), IsBodyHtml);
            cmd.AddValue(Column("AttachmentOne"), AttachmentOne);
            cmd.AddValue(Column("AttachmentTwo"), AttachmentTwo);
            cmd.AddValue(Column("AttachmentThree"), AttachmentThree);
        }

        public override DataValidation Validate()
        {
            var validation = base.Validate();
            foreach (var field in new[] { Tuple.Create("Aan", To), Tuple.Create("Cc", CC), Tuple.Create("Bcc", BCC) })
            {
                // Each field is parsed on its own, so every field holding an invalid address gets
                // its own error naming that field.
                try { ParseAddresses(field.Item2); }
                catch (FormatException) { validation.AddMessage("Het veld '" + field.Item1 + "' bevat een ongeldig e-mailadres.", DataValidationEnumeration.Error); }
            }
            // A blank To parses without error, so it is checked here separately.
            if (string.IsNullOrWhiteSpace(To))
                validation.AddMessage("Er is geen e-mailadres ingevuld bij 'Aan'.", DataValidationEnumeration.Error);
            // Attachment paths are checked against the file system at validation time, so a file
            // removed afterwards is not caught here.
            foreach (string file in Attachments.Where(file => !File.Exists(file)))
                validation.AddMessage("De bijlage '" + file + "' bestaat niet.", DataValidationEnumeration.Error);
            return validation;
        }
    }
}
