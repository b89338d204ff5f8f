/*
 * Shows the account that MainWindow keeps in static fields, filling three text boxes once when the
 * window is built.
 */
using System.Windows;

namespace Song_Manager
{
    /// <summary>
    /// Shows the connected account as MainWindow keeps it.
    /// </summary>
    public partial class AccountWindow : Window
    {
        public AccountWindow()
        {
            InitializeComponent();
            // These values are read only here, so an account change made while the window is open
            // shows only in a new window.
            accountName.Text = MainWindow.appUserName;
            accountMail.Text = MainWindow.appUserMail;
            accountStslUser.Text = MainWindow.appStslUser;
        }

        private void accountClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
