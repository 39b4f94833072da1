using System;
using System.Collections.Generic;

namespace UriosCommon
{
    /// <summary>One licence file: the office it is issued to, its modules, sizes and end date.</summary>
    public class License
    {
        public Guid Id { get; set; }
        public string OfficeName { get; set; } = string.Empty;
        public List<string> Modules { get; } = new List<string>();
        public int NumberOfFeeEarners { get; set; }
        public int MaxWebAppUsers { get; set; }
        public DateTime ExpirationDate { get; set; }
        /// <summary>Name of an employee who must work at the office; empty when the licence names nobody.</summary>
        public string RequiredEmployee { get; set; } = string.Empty;
    }
}
