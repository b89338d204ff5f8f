// Stand-in for Ookii.Dialogs.Wpf's VistaFolderBrowserDialog, with only the members that the two
// SettingsWindows call. It hands on to WPF's own Microsoft.Win32.OpenFolderDialog.
using System;
using Microsoft.Win32;

namespace Ookii.Dialogs.Wpf
{
    public class VistaFolderBrowserDialog
    {
        public bool Multiselect { get; set; }

        /// <summary>
        /// Kept for the callers; the system folder dialog always offers a new folder.
        /// </summary>
        public bool ShowNewFolderButton { get; set; }

        public Environment.SpecialFolder RootFolder { get; set; }

        /// <summary>
        /// The chosen folder; stays null when the dialog is cancelled.
        /// </summary>
        public string SelectedPath { get; set; }

        public bool? ShowDialog()
        {
            var dialog = new OpenFolderDialog
            {
                Multiselect = Multiselect,
                InitialDirectory = Environment.GetFolderPath(RootFolder)
            };
            bool? result = dialog.ShowDialog();
            if (result == true)
            {
                SelectedPath = dialog.FolderName;
            }
            return result;
        }
    }
}
