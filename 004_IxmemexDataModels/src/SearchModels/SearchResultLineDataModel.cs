using System;

namespace Ixmemex.DataModels
{
    /// <summary>One document found by the full-text search, with the case it belongs to.</summary>
    public class SearchResultLineDataModel : ILineDataModel
    {
        /// <summary>Each hit is its own line, so a document gets a fresh id.</summary>
        public Guid Id { get; } = Guid.NewGuid();

        public Guid CaseId { get; set; }
        public string CaseNumber { get; set; }
        public string CaseName { get; set; }
        public string FileName { get; set; }
        public string FileType { get; set; }
        public string Folder { get; set; }
        public string FullPath { get; set; }
        public DateTime LastModified { get; set; }
    }
}
