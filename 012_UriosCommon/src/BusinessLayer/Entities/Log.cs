/*
 * Log entry mapped to the Logs table. ReadFields and WriteFields copy the six properties to and
 * from Logs-prefixed columns, storing Type as its integer value. GetTypeName turns the type into a
 * Dutch display label.
 */
using System;
using Norlania.DataAccess.DataCommands;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>One entry of the log of the program's exchanges with outside services (e.g. Yuki, Exact Online).</summary>
    public class Log : BusinessObject
    {
        public Log() { }

        public Log(Guid id) : base(id) { }

        /// <summary>
        /// Defaults to the local time at construction, so a new entry is stamped when it is
        /// created, not when it is saved.
        /// </summary>
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public LogType Type { get; set; }
        public string Component { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public string User { get; set; } = string.Empty;
        public string UriosVersion { get; set; } = string.Empty;

        public string GetTypeName
        {
            get
            {
                // Any value other than Warning or Error shows as information, including an integer
                // read from LogsType that has no LogType member.
                switch (Type)
                {
                    case LogType.Warning: return "Waarschuwing";
                    case LogType.Error: return "Fout";
                    default: return "Informatie";
                }
            }
        }

        protected override string Table => "Logs";

        protected override void ReadFields(IDbSelectCommand cmd)
        {
            Timestamp = cmd.GetDateTime("LogsTimestamp");
            // The cast does not check its value; GetTypeName shows an undefined number as
            // information.
            Type = (LogType)cmd.GetInteger("LogsType");
            Component = cmd.GetString("LogsComponent");
            Description = cmd.GetString("LogsDescription");
            User = cmd.GetString("LogsUser");
            UriosVersion = cmd.GetString("LogsUriosVersion");
        }

        protected override void WriteFields(IDbInsertOrUpdateCommand cmd)
        {
            cmd.AddValue("LogsTimestamp", Timestamp);
            // Written as its integer, 0 to 2 for the defined types, matching the cast in
            // ReadFields.
            cmd.AddValue("LogsType", (int)Type);
            cmd.AddValue("LogsComponent", Component);
            cmd.AddValue("LogsDescription", Description);
            cmd.AddValue("LogsUser", User);
            cmd.AddValue("LogsUriosVersion", UriosVersion);
        }
    }
}
