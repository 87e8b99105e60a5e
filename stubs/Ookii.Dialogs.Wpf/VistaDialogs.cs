// Stand-in for the Ookii.Dialogs.Wpf package, which no registry here serves: only the dialogs and
// members the program calls, handed on to the framework dialogs.

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            // Ookii shows its own Vista-style folder picker here; this stub shows the Windows
            // Forms FolderBrowserDialog instead, so the dialog the user sees may look different.
            using (System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                dlg.SelectedPath = SelectedPath;
                if (dlg.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dlg.SelectedPath;
                return true;
            }
        }
    }

    public abstract class VistaFileDialog
    {
        public string FileName { get; set; }
        public string DefaultExt { get; set; }
        public string Filter { get; set; }

        public bool? ShowDialog()
        {
            Microsoft.Win32.FileDialog dlg = CreateDialog();
            dlg.FileName = FileName;
            dlg.DefaultExt = DefaultExt;
            dlg.Filter = Filter;
            bool? result = dlg.ShowDialog();
            if (result == true)
            {
                FileName = dlg.FileName;
            }
            return result;
        }

        protected abstract Microsoft.Win32.FileDialog CreateDialog();
    }

    public class VistaSaveFileDialog : VistaFileDialog
    {
        protected override Microsoft.Win32.FileDialog CreateDialog()
        {
            return new Microsoft.Win32.SaveFileDialog();
        }
    }

    public class VistaOpenFileDialog : VistaFileDialog
    {
        public bool AddExtension { get; set; }
        public bool CheckPathExists { get; set; }
        public bool ValidateNames { get; set; }

        protected override Microsoft.Win32.FileDialog CreateDialog()
        {
            return new Microsoft.Win32.OpenFileDialog { AddExtension = AddExtension, CheckPathExists = CheckPathExists, ValidateNames = ValidateNames };
        }
    }
}
