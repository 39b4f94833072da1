using System;

namespace UriosCommon.BusinessLayer.Entities
{
    /// <summary>A category Cases can be put in (CasesCategaryGUID), kept in Categaries.</summary>
    public class CaseCategory : Category
    {
        public CaseCategory() { }

        public CaseCategory(Guid id) : base(id) { }

        protected override string Table => "Categaries";
        protected override string UsedBy => "Cases";

        /// <summary>Saves the category; the case screens read their categories again (CaseLogic).</summary>
        public override void Save()
        {
            CaseLogic.Invalidate();
            base.Save();
        }

        public override void Delete()
        {
            CaseLogic.Invalidate();
            base.Delete();
        }

        public static void Delete(Guid id)
        {
            new CaseCategory(id).Delete();
        }
    }
}
