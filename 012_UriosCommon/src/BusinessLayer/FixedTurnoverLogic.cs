using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UriosCommon.BusinessLayer.Entities;

namespace UriosCommon.BusinessLayer
{
    /// <summary>Reads the division of a fixed amount over employees as stored in FixedTurnoverDistribution.</summary>
    public static class FixedTurnoverLogic
    {
        /// <summary>
        /// Employee id and share from the stored text: a JSON object {"id": amount, ...}, or the
        /// "id=amount;..." form FixedTurnover writes. Empty text gives an empty division.
        /// </summary>
        public static IDictionary<Guid, decimal> DistributionFromJsonToDictionary(string distribution)
        {
            var text = (distribution ?? string.Empty).Trim();
            if (text.StartsWith("{"))
                return JsonConvert.DeserializeObject<Dictionary<Guid, decimal>>(text) ?? new Dictionary<Guid, decimal>();
            return new FixedTurnover { Distribution = text }.GetDistribution();
        }
    }
}
