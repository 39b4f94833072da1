/*
 * Office-cost percentages read through EntityList, skipping deleted rows and sorted by start date.
 */
namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Office-cost percentages by start date.</summary>
    public class OfficeCostsList : EntityList<OfficeCostsPercentage>
    {
        public OfficeCostsList() : base("OfficeCosts", true, "OfficeCostsStartDate") { }
    }
}
