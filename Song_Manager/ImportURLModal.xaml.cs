/*
 * Checks a text box for an absolute URI and passes it back through static ugUrl, read after the
 * window closes; an empty value means nothing was accepted.
 */
using System;
using System.Windows;

namespace Song_Manager
{
    /// <summary>
    /// Interaktionslogik für ImportURLModal.xaml
    /// </summary>
    public partial class ImportURLModal : Window
    {
        public static string ugUrl = "";
        public ImportURLModal()
        {
            InitializeComponent();
            // Cleared on each construction so an earlier window's value is not read back.
            ugUrl = "";
        }

        private void buttonImportGo_Click(object sender, RoutedEventArgs e)
        {
            if (Uri.IsWellFormedUriString(ugUrlBox.Text, UriKind.Absolute))
            {
                ugUrl = ugUrlBox.Text;
                Close();
            }
            else
                MessageBox.Show("No valid URI", "Warning", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void buttonImportStop_Click(object sender, RoutedEventArgs e)
        {
            ugUrl = "";
            Close();
        }
    }
}
