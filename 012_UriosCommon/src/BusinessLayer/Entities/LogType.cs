namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>Kind of a log entry (LogsType).</summary>
    public enum LogType
    {
        Information = 0,
        Warning = 1,
        Error = 2
    }
}
