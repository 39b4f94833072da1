/*
 * Extension method that turns an AgendaType into the Dutch word shown for it, falling back to
 * "onbekend" for any value other than appointment or deadline.
 */
namespace UriosCommon.DatabaseLayer.Enumerations
{
    public static class DeadlineEnums
    {
        public static string DeadlineTypeToString(this AgendaType type)
        {
            switch (type)
            {
                case AgendaType.Appointment:
                    return "afspraak";
                case AgendaType.Deadline:
                    return "termijn";
                default:
                    return "onbekend";
            }
        }
    }
}
