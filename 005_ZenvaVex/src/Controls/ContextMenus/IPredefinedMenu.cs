/*
 * Ready-made context menu that supplies its items and reports item clicks.
 */
using System;
using System.Windows.Forms;

namespace ZenvaVex.Controls.ContextMenus
{
    interface IPredefinedMenu
    {
        event EventHandler MenuItemClicked;
        MenuItem[] GetMenuItems();
    }
}
