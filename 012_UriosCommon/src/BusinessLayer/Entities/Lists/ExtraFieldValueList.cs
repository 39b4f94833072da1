namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Values entered in extra fields.</summary>
    public class ExtraFieldValueList : EntityList<ExtraFieldValue>
    {
        public ExtraFieldValueList() : base("ExtraFieldValues", true) { }
    }
}
