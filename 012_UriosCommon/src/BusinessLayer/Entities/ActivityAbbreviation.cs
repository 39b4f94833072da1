/*
 * Adds a DefaultFactor, starting at one, to the abbreviation fields the base class reads and
 * writes, stored in ActivityAbbreviations; each override lets the base handle its columns first,
 * then the extra one.
 */
using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An abbreviation for activity descriptions, with the factor it suggests.</summary>
    public class ActivityAbbreviation : Abbreviation
    {
        public ActivityAbbreviation() { }

        public ActivityAbbreviation(Guid id) : base(id) { }

        public decimal DefaultFactor { get; set; } = 1.0M;

        protected override string Table => "ActivityAbbreviations";

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            base.ReadFields(cmd);
            DefaultFactor = cmd.GetDecimal(Column("DefaultFactor"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            base.WriteFields(cmd);
            cmd.AddValue(Column("DefaultFactor"), DefaultFactor);
        }

        /// <summary>
        /// Builds an object carrying only the id and deletes it.
        /// </summary>
        public static void Delete(Guid id) => new ActivityAbbreviation(id).Delete();
    }
}
