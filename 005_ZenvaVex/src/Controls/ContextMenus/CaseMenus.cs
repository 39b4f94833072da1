/*
 * Menus that list fee policies, companies and case categories. Each one reads its whole list
 * through ReadList, and ListMenu turns the records into menu items sorted by name.
 */
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Controls.ContextMenus
{
    /// <summary>The fee policies (not deleted).</summary>
    internal class FeePolicyMenu : ListMenu
    {
        protected override ICoupleDataList ReadList()
        {
            var policies = new FeePolicyList();
            // ReadAll fills the list before it is returned.
            policies.ReadAll();
            return policies;
        }
    }

    /// <summary>The companies of the office.</summary>
    internal class CompanyMenu : ListMenu
    {
        protected override ICoupleDataList ReadList()
        {
            var companies = new CompanyList();
            companies.ReadAll();
            return companies;
        }
    }

    /// <summary>The case categories.</summary>
    internal class CaseCategoryMenu : ListMenu
    {
        protected override ICoupleDataList ReadList()
        {
            var categories = new CaseCategoryList();
            categories.ReadAll();
            return categories;
        }
    }
}
