/*
 * Holds one case row that the phone helper window builds from each case it reads and binds to its
 * case list.
 */
namespace WPFExtensions.Infrastructure
{
    using System;

    public class CaseDto
    {
        public string Name { get; set; }

        public string Number { get; set; }

        public string PhoneNumber { get; set; }

        public Guid CaseId { get; set; }

        public int CasePhase { get; set; }

        /// <summary>
        /// True for every phase except 2.
        /// </summary>
        public bool IsNotArchived { get { return this.CasePhase != 2; } }
    }
}
