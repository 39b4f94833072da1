namespace UriosCommon.BusinessLayer.Entities.Lists
{
    /// <summary>Extra fields ordered by name.</summary>
    public class ExtraFieldList : EntityList<ExtraField>
    {
        public ExtraFieldList() : base("ExtraFields", true, "ExtraFieldsName") { }
    }
}
