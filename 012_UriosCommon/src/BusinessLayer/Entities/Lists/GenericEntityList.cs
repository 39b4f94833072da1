using System.Collections.Generic;

namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>A list of entities, the type that code reading any entity list names (EntityList reads them from their table).</summary>
    public abstract class GenericEntityList<T> : List<T> where T : BusinessObject
    {
    }
}
