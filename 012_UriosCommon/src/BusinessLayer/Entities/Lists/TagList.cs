/*
 * Reads tags, optionally only those flagged for one kind of object. AvailabilityColumn maps the
 * object name to a boolean tag column, and GetAvailableTagsForObject reads with that column
 * required to be true.
 */
using System;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Tags ordered by code.</summary>
    public class TagList : EntityList<Tag>
    {
        public TagList() : base("Tags", true, "TagsCode", "TagsName") { }

        /// <summary>
        /// The tags made available for one kind of object, named as the tabs name it ("Client",
        /// "Case", "Activity", "Disbursement", "FinalInvoice", "Reminder", "Deadline", "EscrowAccount").
        /// </summary>
        public static TagList GetAvailableTagsForObject(string objectName)
        {
            var tags = new TagList();
            // The column is resolved first, so an unknown name throws before any query runs.
            string column = AvailabilityColumn(objectName);
            // Deleted tags still stay out here, and the constructor's code-then-name order still
            // applies.
            tags.Read(null, false, cmd => cmd.Where.AddWhere(column, true));
            return tags;
        }

        private static string AvailabilityColumn(string objectName)
        {
            switch (objectName)
            {
                // Several names share one column: "Client" and "Relation" both give
                // TagsAvailableForRelations. Matching is exact and case-sensitive, so "client"
                // falls to the default and throws.
                case "Client": case "Relation": return "TagsAvailableForRelations";
                case "Case": return "TagsAvailableForCases";
                case "Activity": return "TagsAvailableForActivities";
                case "Disbursement": return "TagsAvailableForDisbursements";
                case "Invoice": case "FinalInvoice": case "ConceptInvoice": return "TagsAvailableForInvoices";
                case "Reminder": return "TagsAvailableForReminders";
                case "Deadline": return "TagsAvailableForDeadlines";
                case "EscrowAccount": return "TagsForEscrowAccount";
                default: throw new ArgumentException("Geen labels voor " + objectName + ".", nameof(objectName));
            }
        }
    }
}
