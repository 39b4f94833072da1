/*
 * Maps one row of the Tags table onto properties and checks that a code and a name are filled in.
 * ReadFields and WriteFields are the column mapping for the BusinessObject base, and both spell
 * out full "Tags..." column names, so a renamed column must be changed in both. The AvailableFor
 * flags and ForEscrowAccount are independent booleans with one column each. Tags are soft-deleted,
 * and TagLinks.GetAll filters on TagsIsDeleted to leave deleted tags out.
 */
using System;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>
    /// A label with a colour, offered on the kinds of data it is made available for (relations,
    /// cases, time lines, disbursements, invoices, reminders, agenda, escrow account).
    /// </summary>
    public class Tag : BusinessObject, IAbbreviation
    {
        public Tag() { }

        public Tag(Guid id) : base(id) { }

        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        /// <summary>ARGB value of the colour; 0 for none.</summary>
        public int Color { get; set; }
        public bool AvailableForRelations { get; set; }
        public bool AvailableForCases { get; set; }
        public bool AvailableForActivities { get; set; }
        public bool AvailableForDisbursements { get; set; }
        public bool AvailableForInvoices { get; set; }
        public bool AvailableForReminders { get; set; }
        public bool AvailableForDeadlines { get; set; }
        public bool ForEscrowAccount { get; set; }

        /// <summary>
        /// Falls back to Code alone when Name is null or empty: Code "VIP" with Name "" gives
        /// "VIP", and with Name "Client" gives "VIP - Client".
        /// </summary>
        public string CodeAndName => string.IsNullOrEmpty(Name) ? Code : Code + " - " + Name;

        protected override string Table => "Tags";
        protected override bool SoftDelete => true;

        /// <summary>
        /// Column names here are literal strings with the "Tags" prefix, not built through Column
        /// as in the other entities.
        /// </summary>
        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Code = cmd.GetString("TagsCode");
            Name = cmd.GetString("TagsName");
            Color = cmd.GetInteger("TagsColor");
            AvailableForRelations = cmd.GetBoolean("TagsAvailableForRelations");
            AvailableForCases = cmd.GetBoolean("TagsAvailableForCases");
            AvailableForActivities = cmd.GetBoolean("TagsAvailableForActivities");
            AvailableForDisbursements = cmd.GetBoolean("TagsAvailableForDisbursements");
            AvailableForInvoices = cmd.GetBoolean("TagsAvailableForInvoices");
            AvailableForReminders = cmd.GetBoolean("TagsAvailableForReminders");
            AvailableForDeadlines = cmd.GetBoolean("TagsAvailableForDeadlines");
            ForEscrowAccount = cmd.GetBoolean("TagsForEscrowAccount");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("TagsCode", Code);
            cmd.AddValue("TagsName", Name);
            cmd.AddValue("TagsColor", Color);
            cmd.AddValue("TagsAvailableForRelations", AvailableForRelations);
            cmd.AddValue("TagsAvailableForCases", AvailableForCases);
            cmd.AddValue("TagsAvailableForActivities", AvailableForActivities);
            cmd.AddValue("TagsAvailableForDisbursements", AvailableForDisbursements);
            cmd.AddValue("TagsAvailableForInvoices", AvailableForInvoices);
            cmd.AddValue("TagsAvailableForReminders", AvailableForReminders);
            cmd.AddValue("TagsAvailableForDeadlines", AvailableForDeadlines);
            cmd.AddValue("TagsForEscrowAccount", ForEscrowAccount);
        }

        public override DataValidation Validate()
        {
            // Both checks below add Fatal messages to whatever the base validation already
            // collected.
            var validation = base.Validate();
            // A code of only spaces counts as missing, because IsNullOrWhiteSpace is used, not
            // IsNullOrEmpty.
            if (string.IsNullOrWhiteSpace(Code))
                validation.AddMessage("U heeft geen code ingegeven.", DataValidationEnumeration.Fatal);
            if (string.IsNullOrWhiteSpace(Name))
                validation.AddMessage("U heeft geen naam ingegeven.", DataValidationEnumeration.Fatal);
            return validation;
        }

        public static void Delete(Guid id)
        {
            // Only the id is set on the new instance before its Delete is called, so no other
            // field is read first.
            new Tag(id).Delete();
        }

        /// <summary>
        /// Returns the name without the code, so a tag with an empty Name shows as an empty string.
        /// </summary>
        public override string ToString() => Name;
    }
}
