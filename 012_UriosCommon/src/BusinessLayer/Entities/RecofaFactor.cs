/*
 * Stores an employee's experience factor from a start date on as a soft-deletable row of
 * RecofaFactors, mapped field by field in ReadFields and WriteFields. Validate rejects a missing
 * start date or a factor that is not positive. ReadForEmployee returns an employee's factors that
 * are not flagged deleted, ordered by start date from the earliest.
 */
using System;
using System.Collections.Generic;
using Norlania.BusinessLogic;
using Norlania.DataAccess.DataCommands;
using Norlania.Library.Converters;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An employee's experience factor (Recofa guidelines for curators' fees) from a start date on.</summary>
    public class RecofaFactor : BusinessObject
    {
        public RecofaFactor() { }

        public RecofaFactor(Guid id) : base(id) { }

        protected override string Table => "RecofaFactors";

        protected override bool SoftDelete => true;

        public Guid EmployeeId { get; set; }
        /// <summary>
        /// Starts as the unknown date, so Validate flags a factor saved without a start date.
        /// </summary>
        public DateTime StartDate { get; set; } = NorlaniaTypeConverter.DateUnknown;
        /// <summary>
        /// Defaults to 1, which passes Validate; 0 or a negative value fails it.
        /// </summary>
        public decimal Factor { get; set; } = 1m;

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            // The employee is held in the LawyerGUID column.
            EmployeeId = cmd.GetGuid(Column("LawyerGUID"));
            StartDate = cmd.GetDateTime(Column("StartDate"));
            Factor = cmd.GetDecimal(Column("Factor"));
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue(Column("LawyerGUID"), EmployeeId);
            // Only the date part is stored, so any time of day on StartDate is dropped.
            cmd.AddValue(Column("StartDate"), StartDate.Date);
            cmd.AddValue(Column("Factor"), Factor);
        }

        public override DataValidation Validate()
        {
            DataValidation validation = base.Validate();
            if (NorlaniaTypeConverter.IsDateUnknown(StartDate))
                validation.AddMessage("U heeft geen startdatum ingevuld.", DataValidationEnumeration.Error);
            if (Factor <= 0)
                validation.AddMessage("De factor moet groter dan 0 zijn.", DataValidationEnumeration.Error);
            return validation;
        }

        public static void Delete(Guid id)
        {
            // An instance holding only the Id is enough for Delete.
            new RecofaFactor { Id = id }.Delete();
        }

        internal static List<RecofaFactor> ReadForEmployee(Guid employeeId)
        {
            return Lists.EntityRows.Read<RecofaFactor>("RecofaFactors", cmd =>
            {
                cmd.Where.AddWhere("RecofaFactorsLawyerGUID", employeeId);
                // Rows flagged IsDeleted are left out of the list.
                cmd.Where.AddWhere("RecofaFactorsIsDeleted", false);
                cmd.AddOrderByField("RecofaFactorsStartDate");
            });
        }
    }
}
