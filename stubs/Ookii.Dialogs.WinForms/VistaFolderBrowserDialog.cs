// Stand-in for Ookii.Dialogs.WinForms: the folder picker, shown through the WinForms FolderBrowserDialog.
using System.ComponentModel;
using System.Windows.Forms;

namespace Ookii.Dialogs.WinForms
{
    public class VistaFolderBrowserDialog : Component
    {
        public string SelectedPath { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
        public bool ShowNewFolderButton { get; set; } = true;

        public DialogResult ShowDialog() => ShowDialog(null);

        /// <summary>Starts in SelectedPath; on OK, SelectedPath holds the folder the user chose.</summary>
        public DialogResult ShowDialog(IWin32Window owner)
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = SelectedPath, Description = Description, ShowNewFolderButton = ShowNewFolderButton })
            {
                DialogResult result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                if (result == DialogResult.OK)
                {
                    SelectedPath = dialog.SelectedPath;
                }
                return result;
            }
        }
    }
}
