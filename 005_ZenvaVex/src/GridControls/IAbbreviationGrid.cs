/*
 * Grid that finds an abbreviation object either by its abbreviation text or by its description.
 */
using UriosCommon.BusinessLayer.Entities;

namespace ZenvaVex.GridControls
{
    public interface IAbbreviationGrid
    {
        IAbbreviation GetAbbreviationObjectByAbbreviation(string abbreviation);
        IAbbreviation GetAbbreviationObjectByDescription(string description);
    }
}
