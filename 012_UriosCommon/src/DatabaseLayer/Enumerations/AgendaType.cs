namespace UriosCommon.DatabaseLayer.Enumerations
{
    /// <summary>
    /// Type of an agenda item. Unknown stays last: the deadline panel offers every value before it.
    /// </summary>
    public enum AgendaType
    {
        Appointment = 0,
        Deadline = 1,
        Unknown = 2,
    }
}
