/*
 * Saves window placement to a config file when the app exits, and shows unhandled UI-thread
 * exceptions in a warning dialog instead of letting them end the app.
 */
using RestoreWindowPlace;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Song_Viewer
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public WindowPlace WindowPlace { get; }

        public App()
        {
            WindowPlace = new("placement.config");
        }

        protected override void OnExit(ExitEventArgs e)
        {
            base.OnExit(e);
            // Writes the recorded placements once, on exit, so the next start can restore them.
            WindowPlace.Save();
        }

        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show("An unhandled exception occurred: " + e.Exception.Message, "Unhandled Exception",
                MessageBoxButton.OK, MessageBoxImage.Warning);
            // Marking the exception handled keeps the application running after the dialog closes.
            e.Handled = true;
        }
    }
}
