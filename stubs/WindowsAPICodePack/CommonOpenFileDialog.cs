// Stand-in for the Windows API Code Pack's folder picker (not served by a registry): the members
// that ScannerSetting calls, handing on to WinForms' FolderBrowserDialog.
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None,
        Ok,
        Cancel
    }

    public class CommonOpenFileDialog
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (var dialog = new FolderBrowserDialog { SelectedPath = InitialDirectory ?? "" })
            {
                if (dialog.ShowDialog() != DialogResult.OK)
                    return CommonFileDialogResult.Cancel;
                FileName = dialog.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }
    }
}
