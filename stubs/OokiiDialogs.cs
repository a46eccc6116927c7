// Stand-in for Ookii.Dialogs.Wpf (Vista-style common dialogs), which NuGet here does not serve.
// This is not that library: VistaFolderBrowserDialog hands on to the Windows Forms
// FolderBrowserDialog.
using System;
using System.Windows;
using System.Windows.Interop;

namespace Ookii.Dialogs.Wpf
{
    /// <summary>Lets the user pick a folder.</summary>
    public class VistaFolderBrowserDialog
    {
        /// <summary>The folder shown first; after OK, the folder picked.</summary>
        public string SelectedPath { get; set; } = "";

        /// <summary>The folder the browsing starts from.</summary>
        public Environment.SpecialFolder RootFolder { get; set; } = Environment.SpecialFolder.Desktop;

        /// <summary>Shows the dialog, owned by the window; true when the user picked a folder.</summary>
        public bool? ShowDialog(Window owner)
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = SelectedPath ?? "",
                RootFolder = RootFolder,
            })
            {
                System.Windows.Forms.DialogResult result = dlg.ShowDialog(new OwnerHandle(new WindowInteropHelper(owner).Handle));
                if (result != System.Windows.Forms.DialogResult.OK) return false;
                SelectedPath = dlg.SelectedPath;
                return true;
            }
        }

        private sealed class OwnerHandle : System.Windows.Forms.IWin32Window
        {
            public OwnerHandle(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
