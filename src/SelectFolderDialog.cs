using System.Windows.Forms;

namespace VIO
{
    /// <summary>
    /// The folder picker of the "Save pics path" box.
    /// </summary>
    public class SelectFolderDialog
    {
        /// <summary>
        /// The folder chosen.
        /// </summary>
        public string SelectedFolder;

        public DialogResult ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                DialogResult result = dialog.ShowDialog();
                this.SelectedFolder = dialog.SelectedPath;
                return result;
            }
        }
    }
}
