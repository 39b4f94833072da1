/*
 * An abbreviation for disbursement descriptions with only the shared fields, stored in
 * DisbursementAbbreviations, plus a static delete by id.
 */
using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An abbreviation for disbursement descriptions.</summary>
    public class DisbursementAbbreviation : Abbreviation
    {
        public DisbursementAbbreviation() { }

        public DisbursementAbbreviation(Guid id) : base(id) { }

        protected override string Table => "DisbursementAbbreviations";

        public static void Delete(Guid id) => new DisbursementAbbreviation(id).Delete();
    }
}
