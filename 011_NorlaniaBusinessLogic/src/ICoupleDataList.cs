using System;
using System.Collections.Generic;

namespace Norlania.BusinessLogic
{
    /// <summary>A list that can be picked from by name: the id and display text of each item.</summary>
    public interface ICoupleDataList
    {
        Dictionary<Guid, string> GetCoupleDataDictionary();
    }
}
