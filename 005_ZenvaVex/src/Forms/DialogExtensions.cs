using System.Windows.Forms;
using UriosCommon;

namespace ZenvaVex
{
    /// <summary>File dialogs asked from a screen (e.g. a tab that exports its list).</summary>
    internal static class DialogExtensions
    {
        /// <summary>Asks where to save a file of the filter's kind: (chosen, file name).</summary>
        public static (bool, string) GetFileNameFromSaveFileDialog(this IWin32Window owner, string filter) =>
            Tools.GetFileNameFromSaveFileDialog(owner, filter);
    }
}
