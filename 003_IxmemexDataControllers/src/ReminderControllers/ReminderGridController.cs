/*
 * Reads the reminder grid: one line per reminder that is neither a concept nor deleted, with its
 * client's name fields and paid state, and then adds tag labels through ReadLabels. GetModel
 * stamps the cache with the server time before reading. The tag read runs after the reminder read
 * because it only adds labels to lines already in the model. The seven tables registered in the
 * constructor decide when a cached grid is stale, and the caller's filter is applied to both
 * queries.
 */
using Norlania.DataAccess.DataCommands;
using Ixmemex.DataModels;
using Norlania.DataAccess.AbstractClasses;
using System.Diagnostics;
using Ixmemex.DataModels.ReminderModels;
using UriosCommon.DatabaseLayer.Enumerations;
using UriosCommon.DatabaseLayer.DataGridReaders.Dto;
using Norlania.Library.DataTypes;
using UriosCommon.DatabaseLayer.ValueTypes;

namespace Ixmemex.DataControllers.ReminderControllers
{
    public class ReminderGridController : ReadDataController
    {
        public ReminderGridController()
        {
            // A newer LastModifiedTime in any of these tables makes the base class discard a
            // cached reminder grid.
            _relatedTables.Add("Reminders");
            _relatedTables.Add("Clients");
            _relatedTables.Add("Payments");
            _relatedTables.Add("Lawyers");
            _relatedTables.Add("Companies");
            _relatedTables.Add("ReminderTags");
            _relatedTables.Add("Tags");
        }

        protected override DataModelCache GetModel(IDataFilter dataFilter)
        {
            GridDataModel model = new GridDataModel();
            DataModelCache cache = new DataModelCache();
            // Taken before reading, so any change made while the queries run gets a later time
            // than this entry and causes a reload next time.
            cache.LastModifiedServerTime = GetDataCommandFactory().GetServerTime();
            cache.WhereStatement = dataFilter?.GetWhereString();
            cache.DataModel = model;

            ReadReminders(model, dataFilter);
            ReadTags(model, dataFilter);

            return cache;
        }

        private void ReadReminders(GridDataModel model, IDataFilter dataFilter)
        {
            Stopwatch timeChecker = Stopwatch.StartNew();
            using (IDbSelectCommand cmd = GetDataCommandFactory().GetSelectDataCommand())
            {
                cmd.TableName = "Reminders";
                cmd.AddField("RemindersGUID");
                cmd.AddField("RemindersDate");
                cmd.AddField("RemindersTotalAmount");
                cmd.AddField("RemindersType");
                cmd.AddField("ReminderIsPaid");
                cmd.AddField("ClientsFirstName");
                cmd.AddField("ClientsCallName");
                cmd.AddField("ClientsLastname");
                cmd.AddField("ClientsLastnamePrefix");
                cmd.AddField("ClientsInitials");
                cmd.AddField("ClientsCompanyName");
                cmd.AddField("ClientsCompanyNamePrefix");
                cmd.AddField("RemindersIsDeleted");
                // Left joins keep reminders that have no matching client or paid record, so every
                // reminder that passes the where clauses yields a line.
                cmd.AddLeftJoin("Clients", "RemindersClientGUID", "ClientsGUID");
                cmd.AddLeftJoin("PaidReminders", "RemindersGUID", "PaidRemindersRemindersGUID", true);
                cmd.Where.AddWhere("RemindersIsConcept", false);
                cmd.Where.AddWhere("RemindersIsDeleted", false);
                dataFilter?.SetWhereClauses(cmd);

                cmd.Execute();
                while (cmd.Read())
                {
                    var line = ReadLineModel(cmd);
                    // ReadLabels finds lines by RemindersGUID, so labels only attach if line.Id is
                    // the reminder's GUID.
                    model.Add(line.Id, line);
                }
            }

            timeChecker.Stop();
        }

        private ReminderGridLineDataModel ReadLineModel(IDbSelectCommand selectReminder)
        {
            var line = new ReminderGridLineDataModel();
            line.ReminderId = selectReminder.GetGuid("RemindersGUID");
            line.Date = selectReminder.GetDateTime("RemindersDate");
            line.TotalAmount = selectReminder.GetDecimal("RemindersTotalAmount");
            line.ReminderType = ReminderType.GetByDbValue(selectReminder.GetInteger("RemindersType"));
            // The stored integer is cast directly to Trivalent, so the database values have to
            // line up with that enum's values.
            line.IsPaid = (Trivalent)selectReminder.GetInteger("ReminderIsPaid");
            // Because the query keeps only rows with RemindersIsDeleted false, this gives IsActive
            // for every line it returns.
            line.RowStatus = selectReminder.GetBoolean("RemindersIsDeleted") ? RowStatus.HasBeenDeleted : RowStatus.IsActive;
            line.Client = new ClientDto
            {
                FirstName = selectReminder.GetString("ClientsFirstName"),
                CallName = selectReminder.GetString("ClientsCallName"),
                SurName = selectReminder.GetString("ClientsLastname"),
                SurnamePrefix = selectReminder.GetString("ClientsLastnamePrefix"),
                CompanyName = selectReminder.GetString("ClientsCompanyName"),
                CompanyPrefix = selectReminder.GetString("ClientsCompanyNamePrefix"),
                Initials = selectReminder.GetString("ClientsInitials"),
            };
            return line;
        }

        private void ReadTags(GridDataModel model, IDataFilter dataFilter)
        {
            // The Reminders preset joins the reminder tags on RemindersGUID and applies the same
            // filter and Config, so tags come from the same database and filter as the lines.
            new ReadLabels
            {
                Config = Config,
                Model = model,
                DataFilter = dataFilter,
                TagFor = ReadLabels.TagType.Reminders
            }.Read();
        }
    }
}
