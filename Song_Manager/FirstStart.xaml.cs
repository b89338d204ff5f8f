/*
 * Two button handlers: one closes the window, the other opens a documentation web page through the
 * operating system shell.
 */
using System.Diagnostics;
using System.Windows.Controls;

namespace Song_Manager
{
    public partial class FirstStart
    {

        public FirstStart()
        {
            InitializeComponent();
        }

        private void initClose_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            Close();
        }

        private void initHelp_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Shell execution is needed so the operating system passes the address to its default
            // handler.
            Process.Start(new ProcessStartInfo("https://tools.example/documentation") { UseShellExecute = true });
        }
    }
}
