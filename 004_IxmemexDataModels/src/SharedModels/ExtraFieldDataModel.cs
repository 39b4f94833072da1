using System;

namespace Ixmemex.DataModels.SharedModels
{
    /// <summary>The value of one extra field of a grid line, with its field definition.</summary>
    public class ExtraFieldDataModel
    {
        public Guid FieldId { get; set; }
        public Guid ValueId { get; set; }
        public string FieldName { get; set; }
        public int FieldType { get; set; }
        public string FieldValue { get; set; }
    }
}
