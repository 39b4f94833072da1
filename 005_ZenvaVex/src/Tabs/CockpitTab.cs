/*
 * An empty panel with only a parameterless constructor and no behaviour.
 */
using System.Windows.Forms;

namespace ZenvaVex.Tabs
{
    internal class CockpitTab : Panel
    {
        public CockpitTab()
        {
        }
    }
}
