/*
 * Edits app-wide settings held in static fields on MainWindow and manages the online account
 * session. The constructor copies those fields into the controls. Save copies them back and
 * closes, so the folder and checkbox values change only through Save. Connect and Disconnect post
 * a Base64-wrapped JSON body through ConnectUserAsync and DisconnectUserAsync, parse the reply,
 * and switch the controls between the connected and disconnected layouts. Delete resets only the
 * local session and opens a browser page.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Song_Manager {
	public partial class SettingsWindow : Window {

		/// <summary>
		/// Base address that both request methods append their endpoint paths to.
		/// </summary>
		public static string uri = "https://chordvault.example";
		/// <summary>
		/// A single static client is shared by every request from every instance of this window.
		/// </summary>
		private static HttpClient Client = new HttpClient();

		public SettingsWindow() {
			this.InitializeComponent();

			setSF.Text = MainWindow.appSongFolder;
			setShowCapo.IsChecked = MainWindow.appCapoOn;
			setShowTuning.IsChecked = MainWindow.appTuningOn;
			setShowKey.IsChecked = MainWindow.appKeyOn;
			setShowTranspose.IsChecked = MainWindow.appTransposeOn;
			setStslUser.Text = MainWindow.appStslUser;

			// Empty stored values leave these boxes as they are instead of overwriting them with
			// an empty string.
			if (MainWindow.appUserName != "") { setUserName.Text = MainWindow.appUserName; }
			if (MainWindow.appUserMail != "") { setUserMail.Text = MainWindow.appUserMail; }
			if (MainWindow.appUserPass != "") { setUserPass.Password = MainWindow.appUserPass; }

			// There are two layouts. When connected, the credential boxes are locked and only
			// Disconnect and Delete show. Otherwise the boxes are editable and Connect, the login
			// hint and Create show. The connect, disconnect and delete handlers repeat these same
			// settings, so a change here must be mirrored there.
			if (MainWindow.appUserConnected) {
				setUserName.IsEnabled = false;
				setUserMail.IsEnabled = false;
				setUserPass.IsEnabled = false;
				setConnectAccount.Visibility = Visibility.Collapsed;
				setDisconnectAccount.Visibility = Visibility.Visible;
				setDeleteAccount.Visibility = Visibility.Visible;
				loginInfo.Visibility = Visibility.Collapsed;
				setCreateAccount.Visibility = Visibility.Collapsed;
			}
			else {
				setUserName.IsEnabled = true;
				setUserMail.IsEnabled = true;
				setUserPass.IsEnabled = true;
				setConnectAccount.Visibility = Visibility.Visible;
				setDisconnectAccount.Visibility = Visibility.Collapsed;
				setDeleteAccount.Visibility = Visibility.Collapsed;
				loginInfo.Visibility = Visibility.Visible;
				setCreateAccount.Visibility = Visibility.Visible;
			}
		}

		/// <summary>
		/// Returns the raw response body, or an empty string when the status is not a success or
		/// the request throws. If it throws, the error is shown here and the caller then also shows
		/// its own empty-reply message.
		/// </summary>
		private static async Task<string> ConnectUserAsync(string name, string mail, string pass) {
			string destination = uri + "/user/connect";

			string response = string.Empty;
			// JsonConvert.ToString supplies the surrounding quotes and escapes the typed values,
			// so a name typed as a"b is sent as "a\"b". The API name and key are placed between
			// literal quotes exactly as stored.
			string json = "{\"api_name\" : \"" + MainWindow.apiuser + "\"," +
						"\"api_key\" : \"" + MainWindow.apikey + "\"," +
						"\"user_name\" : " + JsonConvert.ToString(name) + "," +
						"\"user_mail\" : " + JsonConvert.ToString(mail) + "," +
						"\"user_pass\" : " + JsonConvert.ToString(pass) + "}";

			// The whole JSON text is UTF-8 encoded and sent as Base64 while the content type still
			// reads application/json, so the server has to decode Base64 before parsing.
			var data = new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)), Encoding.UTF8, "application/json");

			try {
				HttpResponseMessage resp = await Client.PostAsync(destination, data);

				if (resp.IsSuccessStatusCode) {
					response = await resp.Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return response;
		}

		/// <summary>
		/// Same request pattern as ConnectUserAsync. The session is identified by
		/// MainWindow.appUserId and the session id passed in, both inserted between literal quotes
		/// without escaping.
		/// </summary>
		private static async Task<string> DisconnectUserAsync(string uniq) {
			string destination = uri + "/user/disconnect";

			string response = string.Empty;
			string json = "{\"api_name\" : \"" + MainWindow.apiuser + "\"," +
						"\"api_key\" : \"" + MainWindow.apikey + "\"," +
						"\"user_id\" : \"" + MainWindow.appUserId + "\"," +
						"\"user_uniq\" : \"" + uniq + "\"}";

			var data = new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(json)), Encoding.UTF8, "application/json");

			try {
				HttpResponseMessage resp = await Client.PostAsync(destination, data);

				if (resp.IsSuccessStatusCode) {
					response = await resp.Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex) {
				MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
			}
			return response;
		}

		/// <summary>
		/// Closes without copying anything back, so edits made since opening are discarded.
		/// </summary>
		private void setClose_Click(object sender, RoutedEventArgs e) { this.Close(); }

		private void setSave_Click(object sender, RoutedEventArgs e) {

			// An empty folder box keeps the previous folder rather than clearing it.
			if (setSF.Text != "") { MainWindow.appSongFolder = setSF.Text; }

			MainWindow.appCapoOn = (bool)setShowCapo.IsChecked;
			MainWindow.appTuningOn = (bool)setShowTuning.IsChecked;
			MainWindow.appKeyOn = (bool)setShowKey.IsChecked;
			MainWindow.appTransposeOn = (bool)setShowTranspose.IsChecked;
			// After a disconnect or delete these boxes have been cleared, so saving then stores
			// empty credentials.
			MainWindow.appUserName = setUserName.Text;
			MainWindow.appUserMail = setUserMail.Text;
			MainWindow.appUserPass = setUserPass.Password;
			MainWindow.appStslUser = setStslUser.Text;

			this.Close();
		}

		private void setSFbutton_Click(object sender, RoutedEventArgs e) {
			// Browsing starts at the user's profile folder and allows creating a new folder.
			VistaFolderBrowserDialog dialog = new VistaFolderBrowserDialog {
				Multiselect = false,
				ShowNewFolderButton = true,
				RootFolder = Environment.SpecialFolder.UserProfile
			};
			dialog.ShowDialog();
			// After a cancelled dialog SelectedPath is empty, and the previous text is kept.
			if (!string.IsNullOrEmpty(dialog.SelectedPath)) { setSF.Text = dialog.SelectedPath; }
		}

		private async void setConnectAccount_ClickAsync(object sender, RoutedEventArgs e) {
			// Requires a password plus at least one of name or mail. For example, an empty name
			// with mail a@b and password x is accepted.
			if ((setUserName.Text != "" || setUserMail.Text != "") && setUserPass.Password != "") {
				string dat = await ConnectUserAsync(setUserName.Text, setUserMail.Text, setUserPass.Password);
				if (dat != "") {
					// An error key takes precedence. Without it, the reply is expected to carry
					// user_id, user_name, user_mail and sessionid.
					JObject ret = JObject.Parse(dat);
					if (ret["error"] != null) {
						MessageBox.Show("The server responded with: " + ret["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					}
					else {
						MainWindow.appUserId = ret["user_id"].ToString();
						MainWindow.appUserName = ret["user_name"].ToString();
						MainWindow.appUserMail = ret["user_mail"].ToString();
						// The password comes from the box, since the reply does not return one.
						// The sessionid becomes appUserUniq, which Disconnect later sends back.
						MainWindow.appUserPass = setUserPass.Password;
						MainWindow.appUserUniq = ret["sessionid"].ToString();
						MainWindow.appUserConnected = true;
						// The boxes show name and mail as the server returned them, which may
						// differ from what was typed.
						setUserName.Text = ret["user_name"].ToString();
						setUserMail.Text = ret["user_mail"].ToString();
						setUserName.IsEnabled = false;
						setUserMail.IsEnabled = false;
						setUserPass.IsEnabled = false;
						setConnectAccount.Visibility = Visibility.Collapsed;
						setDisconnectAccount.Visibility = Visibility.Visible;
						loginInfo.Visibility = Visibility.Collapsed;
						setDeleteAccount.Visibility = Visibility.Visible;
						setCreateAccount.Visibility = Visibility.Collapsed;
					}
				}
				else { MessageBox.Show("The server responded with NULL", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
			}
			else { MessageBox.Show("You have to enter either name or email and password.", "Wrong credentials", MessageBoxButton.OK); }
		}

		private async void setDisconnectAccount_ClickAsync(object sender, RoutedEventArgs e) {
			string dat = await DisconnectUserAsync(MainWindow.appUserUniq);
			if (dat != "") {
				JObject ret = JObject.Parse(dat);
				if (ret["error"] != null) {
					MessageBox.Show("The server responded with: " + ret["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else if (ret["connected"] != null) {
					MainWindow.appUserUniq = "";
					MainWindow.appUserConnected = false;
					setUserName.IsEnabled = true;
					setUserMail.IsEnabled = true;
					setUserPass.IsEnabled = true;
					setUserName.Clear();
					setUserMail.Clear();
					setUserPass.Clear();
					setConnectAccount.Visibility = Visibility.Visible;
					setDisconnectAccount.Visibility = Visibility.Collapsed;
					loginInfo.Visibility = Visibility.Visible;
					setDeleteAccount.Visibility = Visibility.Collapsed;
					setCreateAccount.Visibility = Visibility.Visible;
				}
				else { MessageBox.Show("Unknow server response", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
			}
			else { MessageBox.Show("The server responded with NULL", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
		}

		/// <summary>
		/// Opens the registration page in the default browser. UseShellExecute lets the shell
		/// resolve the address to a browser.
		/// </summary>
		private void setCreateAccount_Click(object sender, RoutedEventArgs e) {
			Process.Start(new ProcessStartInfo("https://chordvault.example/account/register") { UseShellExecute = true });
		}

		private void setDeleteAccount_Click(object sender, RoutedEventArgs e) {
			MessageBoxResult result = System.Windows.MessageBox.Show("This will disconnect your account and open a browser window to delete your account.",
					 "Delete account?",
					 System.Windows.MessageBoxButton.YesNo,
					 System.Windows.MessageBoxImage.Question);
			// Resets the session locally without any server request. The user id, name and mail on
			// MainWindow stay as they were until Save writes the now-empty boxes.
			if (result == MessageBoxResult.Yes) {
				MainWindow.appUserUniq = "";
				MainWindow.appUserConnected = false;
				setUserName.IsEnabled = true;
				setUserMail.IsEnabled = true;
				setUserPass.IsEnabled = true;
				setUserName.Clear();
				setUserMail.Clear();
				setUserPass.Clear();
				setConnectAccount.Visibility = Visibility.Visible;
				setDisconnectAccount.Visibility = Visibility.Collapsed;
				loginInfo.Visibility = Visibility.Visible;
				setDeleteAccount.Visibility = Visibility.Collapsed;
				setCreateAccount.Visibility = Visibility.Visible;
				Process.Start(new ProcessStartInfo("https://chordvault.example/account/delete") { UseShellExecute = true });
			}
		}
	}


}
