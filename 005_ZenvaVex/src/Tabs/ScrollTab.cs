/*
 * A panel that keeps its current scroll position when a child control receives focus.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZenvaVex.Tabs
{
    public class ScrollTab : Panel
    {
        protected override Point ScrollToControl(Control activeControl)
        {
            return DisplayRectangle.Location;
        }
    }
}
