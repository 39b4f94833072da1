/*
 * Adds to the shared abbreviation fields the agenda type an abbreviation suggests, stored in
 * DeadlineAbbreviations.
 */
using System;
using Norlania.DataAccess.DataCommands;
using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An abbreviation for agenda item descriptions, with the item type it suggests.</summary>
    public class DeadlineAbbreviation : Abbreviation, IDeadlineAbbreviation
    {
        public DeadlineAbbreviation() { }

        public DeadlineAbbreviation(Guid id) : base(id) { }

        /// <summary>
        /// New abbreviations suggest an appointment until set otherwise.
        /// </summary>
        public AgendaType DefaultType { get; set; } = AgendaType.Appointment;

        protected override string Table => "DeadlineAbbreviations";

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            // The base fields are read first, then the DefaultType column; WriteFields keeps the
            // same order.
            base.ReadFields(cmd);
            DefaultType = (AgendaType)cmd.GetInteger(Column("DefaultType"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            base.WriteFields(cmd);
            cmd.AddValue(Column("DefaultType"), (int)DefaultType);
        }

        public static void Delete(Guid id) => new DeadlineAbbreviation(id).Delete();
    }
}
