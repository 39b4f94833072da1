using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Norlania.BusinessLogic;
using UriosCommon.BusinessLayer.Entities.Lists;

namespace ZenvaVex.Controls.ContextMenus
{
    /// <summary>One menu item per record of a list, its Guid in Tag; a click is reported with the item as sender.</summary>
    internal abstract class ListMenu : IPredefinedMenu
    {
        public event EventHandler MenuItemClicked;

        protected abstract ICoupleDataList ReadList();

        public MenuItem[] GetMenuItems() =>
            ReadList().GetCoupleDataDictionary().OrderBy(record => record.Value)
                      .Select(record => new MenuItem(record.Value, (sender, e) => MenuItemClicked?.Invoke(sender, e)) { Tag = record.Key })
                      .ToArray();
    }

    /// <summary>The active employees.</summary>
    internal class EmployeeMenu : ListMenu
    {
        protected override ICoupleDataList ReadList()
        {
            var employees = new EmployeeList();
            employees.ReadActiveEmployees();
            return employees;
        }
    }

    /// <summary>The time-registration groups (insolvency).</summary>
    internal class TijdschrijfgroepMenu : ListMenu
    {
        protected override ICoupleDataList ReadList()
        {
            var groups = new TijdschrijfgroepList();
            groups.ReadAll();
            return groups;
        }
    }
}
