using UriosCommon.DatabaseLayer.Enumerations;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>An abbreviation that also chooses the type of the agenda item it describes.</summary>
    public interface IDeadlineAbbreviation : IAbbreviation
    {
        AgendaType DefaultType { get; set; }
    }
}
