/*
 * Maps one row of the soft-deleted Tijdschrijfgroepen table, with an abbreviation and a name read
 * and written through the base class's Column helper.
 */
using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A time-registration group (table Tijdschrijfgroepen) that insolvency activities are booked under.</summary>
    public class Tijdschrijfgroep : BusinessObject
    {
        public Tijdschrijfgroep() { }

        public Tijdschrijfgroep(Guid id) : base(id) { }

        protected override string Table => "Tijdschrijfgroepen";
        protected override bool SoftDelete => true;

        public string Abbreviation { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Abbreviation = cmd.GetString(Column("Abbreviation"));
            Name = cmd.GetString(Column("Name"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("Abbreviation"), Abbreviation);
            cmd.AddValue(Column("Name"), Name);
        }

        /// <summary>
        /// Abbreviation "ALG" with Name "Algemeen" gives "ALG - Algemeen". A null or empty
        /// abbreviation leaves just the name.
        /// </summary>
        public override string ToString() => string.IsNullOrEmpty(Abbreviation) ? Name : Abbreviation + " - " + Name;
    }
}
