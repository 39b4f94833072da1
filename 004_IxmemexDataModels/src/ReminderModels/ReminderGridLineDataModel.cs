/*
 * Grid line for one reminder, filled through its settable properties, with Id taken from
 * ReminderId and ClientName derived from Client.
 */
using System;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.DataGridReaders.Dto;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace Ixmemex.DataModels.ReminderModels
{
    /// <summary>Grid row for one reminder; Id is the reminder id.</summary>
    public class ReminderGridLineDataModel : HasLabels, ILineDataModel
    {
        public Guid Id => ReminderId;

        public Guid ReminderId { get; set; }
        public DateTime Date { get; set; }
        public decimal TotalAmount { get; set; }
        public ReminderType ReminderType { get; set; }
        public Trivalent IsPaid { get; set; }
        public RowStatus RowStatus { get; set; }
        public ClientDto Client { get; set; }

        /// <summary>
        /// Null when no Client is set, so a reminder without a client shows an empty name cell
        /// rather than failing.
        /// </summary>
        public string ClientName => Client?.GetLastNameFirstName;
    }
}
