using System;
using System.Collections.Generic;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Reads the division of a fixed amount over employees as stored in FixedTurnoverDistribution.</summary>
    public static class FixedTurnoverLogic
    {
        /// <summary>Employee id and share from the stored JSON object {"id": amount, ...}; empty text gives an empty division.</summary>
        public static IDictionary<Guid, decimal> DistributionFromJsonToDictionary(string distribution)
        {
            return new FixedTurnover { Distribution = distribution }.GetDistribution();
        }
    }
}
