// Stand-in for the Windows API Code Pack's folder picker (Microsoft.WindowsAPICodePack.Dialogs).
// The real dialog is the Windows shell's COM dialog: no package serves it here and it cannot run
// under Mono. This one has only what Form1 calls and shows WinForms' FolderBrowserDialog.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult { None, Ok, Cancel }

    public class CommonOpenFileDialog : IDisposable
    {
        public bool IsFolderPicker { get; set; }
        public string InitialDirectory { get; set; }
        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            using (FolderBrowserDialog dlg = new FolderBrowserDialog { SelectedPath = InitialDirectory })
            {
                if (dlg.ShowDialog() != DialogResult.OK) return CommonFileDialogResult.Cancel;
                FileName = dlg.SelectedPath;
                return CommonFileDialogResult.Ok;
            }
        }

        // The FolderBrowserDialog above is disposed after each ShowDialog: nothing is held here.
        public void Dispose() { }
    }
}
