/*
 * Settings window that loads the static settings held on MainWindow into its controls when it is
 * built, and writes the display settings back only in the Save handler, so closing without saving
 * drops those edits. The four colour pickers list the static properties of Colors; picking one
 * previews it by replacing a brush in the window's resources, and Save stores the colour's string
 * form. The account handlers post base64-encoded JSON through one shared HttpClient, parse the
 * JSON reply, and change MainWindow's user fields at once, without waiting for Save. The connected
 * and disconnected control layouts are set in the constructor from appUserConnected and set again
 * by the connect, disconnect and delete handlers.
 */
using System;
using System.Diagnostics;
using System.Net.Http;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Ookii.Dialogs.Wpf;
using Song_Manager;

namespace Song_Viewer
{
	/// <summary>
	/// Interaction logic for SettingsWindow.xaml
	/// </summary>
	public partial class SettingsWindow : Window
	{
		/// <summary>
		/// Static, so both request methods and every opened settings window share one client.
		/// </summary>
		static readonly HttpClient Client = new HttpClient();

		/// <summary>
		/// The item must be a non-null PropertyInfo for a static Color property, as the pickers'
		/// items are; GetValue(null, null) reads it without an instance. For a brush, the colour's
		/// string form (for example "#FFFF0000" for Red) is parsed back by BrushConverter into a
		/// SolidColorBrush; otherwise the boxed Color is returned.
		/// </summary>
		public object PropertyInfoToColorOrBrush(object item, bool brush)
		{
			Color color = (Color)((PropertyInfo)item).GetValue(null, null);
			if (brush == true) { return new BrushConverter().ConvertFromString(color.ToString()) as SolidColorBrush; }
			else { return color; }
		}

		public SettingsWindow()
		{
			// Must run first, since the named controls used below are created here.
			InitializeComponent();
			setSF.Text = MainWindow.appSongFolder;
			setShowCapo.IsChecked = MainWindow.appCapoOn;
			setShowTuning.IsChecked = MainWindow.appTuningOn;
			setShowKey.IsChecked = MainWindow.appKeyOn;
			setShowTranspose.IsChecked = MainWindow.appTransposeOn;
			setStslUser.Text = MainWindow.appStslUser;

			// An empty stored value leaves the control's XAML default in place.
			if (MainWindow.appUserName != "") { setUserName.Text = MainWindow.appUserName; }
			if (MainWindow.appUserMail != "") { setUserMail.Text = MainWindow.appUserMail; }
			if (MainWindow.appUserPass != "") { setUserPass.Password = MainWindow.appUserPass; }

			// Stored colours are strings that BrushConverter parses, such as "#FF000000" written
			// by Save; they override the window's brush resources so the preview starts from the
			// saved scheme, while the pickers themselves stay unselected.
			if (MainWindow.contentTextColor != "") { Resources["textColor"] = new BrushConverter().ConvertFromString(MainWindow.contentTextColor) as System.Windows.Media.SolidColorBrush; }
			if (MainWindow.contentBgColor != "") { Resources["backgroundColor"] = new BrushConverter().ConvertFromString(MainWindow.contentBgColor) as System.Windows.Media.SolidColorBrush; }
			if (MainWindow.contentChordColor != "") { Resources["chordColor"] = new BrushConverter().ConvertFromString(MainWindow.contentChordColor) as System.Windows.Media.SolidColorBrush; }
			if (MainWindow.contentCommentColor != "") { Resources["commentColor"] = new BrushConverter().ConvertFromString(MainWindow.contentCommentColor) as System.Windows.Media.SolidColorBrush; }
			// Only sets true; a false setting leaves whatever the XAML gives.
			if (MainWindow.contentShowText) { setShowText.IsChecked = true; }
			if (MainWindow.contentShowChords) { setShowChords.IsChecked = true; }
			if (MainWindow.contentShowComments) { setShowComments.IsChecked = true; }
			if (MainWindow.contentShowSections) { setShowSections.IsChecked = true; }

			// Connected: the credential boxes are locked and only disconnect and delete are
			// offered. Disconnected: the reverse, plus the login info and create-account link.
			if (MainWindow.appUserConnected == true)
			{
				setUserName.IsEnabled = false; setUserMail.IsEnabled = false; setUserPass.IsEnabled = false; setConnectAccount.Visibility = Visibility.Collapsed; setDisconnectAccount.Visibility = Visibility.Visible; setDeleteAccount.Visibility = Visibility.Visible; loginInfo.Visibility = Visibility.Collapsed; setCreateAccount.Visibility = Visibility.Collapsed;
			}
			else
			{
				setUserName.IsEnabled = true; setUserMail.IsEnabled = true; setUserPass.IsEnabled = true; setConnectAccount.Visibility = Visibility.Visible; setDisconnectAccount.Visibility = Visibility.Collapsed; setDeleteAccount.Visibility = Visibility.Collapsed; loginInfo.Visibility = Visibility.Visible; setCreateAccount.Visibility = Visibility.Visible;
			}

			// Each picker gets an array of PropertyInfo, the item type PropertyInfoToColorOrBrush
			// expects.
			setTextColor.ItemsSource = typeof(Colors).GetProperties();
			setChordColor.ItemsSource = typeof(Colors).GetProperties();
			setBgColor.ItemsSource = typeof(Colors).GetProperties();
			setCommentColor.ItemsSource = typeof(Colors).GetProperties();

			// 1 selects the folder start, 2 the account start; any other value falls back to the
			// folder option.
			switch (MainWindow.startMode)
			{
				case 1: setStartFolder.IsChecked = true; break;
				case 2: setStartAccount.IsChecked = true; break;
				default: setStartFolder.IsChecked = true; break;
			}
		}

		/// <summary>
		/// Each value is quoted and escaped by JsonConvert.ToString, so a quote in a password still
		/// gives valid JSON. The whole JSON is then base64-encoded as UTF-8 and sent as the body.
		/// Returns the reply body on a success status; on any other status, or after showing an
		/// exception's message, returns the empty string, which callers read as no reply.
		/// </summary>
		private static async Task<String> ConnectUserAsync(string name, string mail, string pass)
		{
			string url = MainWindow.uri + "/user/connect";
			string response = String.Empty;

			var requestJson = "{\"api_name\" : " + JsonConvert.ToString(MainWindow.apiuser) + ",\"api_key\" : " + JsonConvert.ToString(MainWindow.apikey) + ",\"user_name\" : " + JsonConvert.ToString(name) + ",\"user_mail\" : " + JsonConvert.ToString(mail) + ",\"user_pass\" : " + JsonConvert.ToString(pass) + "}";
			HttpContent content = new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(requestJson)), Encoding.UTF8, "application/json");

			try
			{
				HttpResponseMessage result = await Client.PostAsync(url, content);
				if (result.IsSuccessStatusCode)
				{
					response = await result.Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
			return response;
		}

		/// <summary>
		/// Same request pattern as ConnectUserAsync, naming the session by MainWindow.appUserId and
		/// the session value passed in.
		/// </summary>
		private static async Task<String> DisconnectUserAsync(string uniq)
		{
			string url = MainWindow.uri + "/user/disconnect";
			string response = String.Empty;

			var requestJson = "{\"api_name\" : " + JsonConvert.ToString(MainWindow.apiuser) + ",\"api_key\" : " + JsonConvert.ToString(MainWindow.apikey) + ",\"user_id\" : " + JsonConvert.ToString(MainWindow.appUserId) + ",\"user_uniq\" : " + JsonConvert.ToString(uniq) + "}";
			HttpContent content = new StringContent(Convert.ToBase64String(Encoding.UTF8.GetBytes(requestJson)), Encoding.UTF8, "application/json");

			try
			{
				HttpResponseMessage result = await Client.PostAsync(url, content);
				if (result.IsSuccessStatusCode)
				{
					response = await result.Content.ReadAsStringAsync();
				}
			}
			catch (Exception ex) { MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
			return response;
		}

		private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// DragMove requires the left button to be down, so other buttons are ignored.
			if (e.ChangedButton == MouseButton.Left) { this.DragMove(); }
		}

		private void setClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private void setSave_Click(object sender, RoutedEventArgs e)
		{
			// An empty box keeps the previous song folder.
			if (setSF.Text != "")
				{ MainWindow.appSongFolder = setSF.Text; }
			// The casts assume two-state checkboxes, whose IsChecked is never null.
			MainWindow.appCapoOn = (bool)setShowCapo.IsChecked;
			MainWindow.appTuningOn = (bool)setShowTuning.IsChecked;
			MainWindow.appKeyOn = (bool)setShowKey.IsChecked;
			MainWindow.appTransposeOn = (bool)setShowTranspose.IsChecked;
			MainWindow.appUserName = setUserName.Text;
			MainWindow.appUserMail = setUserMail.Text;
			MainWindow.appUserPass = setUserPass.Password;

			// If neither option is checked, startMode keeps its previous value.
			if (setStartFolder.IsChecked == true) { MainWindow.startMode = 1; }
			if (setStartAccount.IsChecked == true) { MainWindow.startMode = 2; }

			if (setShowText.IsChecked == true) { MainWindow.contentShowText = true; }
			else { MainWindow.contentShowText = false; }
			if (setShowChords.IsChecked == true) { MainWindow.contentShowChords = true; }
			else { MainWindow.contentShowChords = false; }
			if (setShowComments.IsChecked == true) { MainWindow.contentShowComments = true; }
			else { MainWindow.contentShowComments = false; }
			if (setShowSections.IsChecked == true) { MainWindow.contentShowSections = true; }
			else { MainWindow.contentShowSections = false; }

			// A picker left unchanged keeps the stored colour; a chosen one is stored as its
			// string form, for example "#FFFFFFFF" for White, which the constructor parses on the
			// next open.
			if (setTextColor.SelectedItem != null) { MainWindow.contentTextColor = PropertyInfoToColorOrBrush(setTextColor.SelectedItem, false).ToString(); }
			if (setBgColor.SelectedItem != null) { MainWindow.contentBgColor = PropertyInfoToColorOrBrush(setBgColor.SelectedItem, false).ToString(); }
			if (setChordColor.SelectedItem != null) { MainWindow.contentChordColor = PropertyInfoToColorOrBrush(setChordColor.SelectedItem, false).ToString(); }
			if (setCommentColor.SelectedItem != null) { MainWindow.contentCommentColor = PropertyInfoToColorOrBrush(setCommentColor.SelectedItem, false).ToString(); }

			MainWindow.appStslUser = setStslUser.Text;

			this.Close();
		}

		private void setSFbutton_Click(object sender, RoutedEventArgs e)
		{
			var dialog = new VistaFolderBrowserDialog()
			{
				Multiselect = false,
				ShowNewFolderButton = true,
				RootFolder = Environment.SpecialFolder.UserProfile
			};
			dialog.ShowDialog();
			// The text box is only replaced when the dialog returns a path; a cancelled one leaves
			// SelectedPath empty.
			if (!string.IsNullOrEmpty(dialog.SelectedPath))
			{
				setSF.Text = dialog.SelectedPath;
			}
		}

		private async void setConnectAccount_ClickAsync(object sender, RoutedEventArgs e)
		{
			// Needs a name or a mail, plus a password; either missing case shows the same message.
			if (setUserName.Text != "" || setUserMail.Text != "")
			{
				if (setUserPass.Password != "")
				{
					string response = await ConnectUserAsync(setUserName.Text, setUserMail.Text, setUserPass.Password);
					// An empty string means no usable reply; for an exception the message was
					// already shown by ConnectUserAsync.
					if (response != "")
					{
						JObject ResponseJSON = JObject.Parse(response);
						// A reply carrying an "error" key is shown to the user and changes
						// nothing.
						if (ResponseJSON["error"] != null)
						{
							MessageBox.Show("The server responded with: " + ResponseJSON["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
						}
						else
						{
							// Name and mail are taken from the reply, so the server's values
							// replace what was typed; the password comes from the box.
							MainWindow.appUserId = ResponseJSON["user_id"].ToString();
							MainWindow.appUserName = ResponseJSON["user_name"].ToString();
							MainWindow.appUserMail = ResponseJSON["user_mail"].ToString();
							MainWindow.appUserPass = setUserPass.Password;
							// The session value is kept as appUserUniq, which the disconnect
							// request sends back.
							MainWindow.appUserUniq = ResponseJSON["sessionid"].ToString();
							MainWindow.appUserConnected = true;

							setUserName.Text = ResponseJSON["user_name"].ToString();
							setUserMail.Text = ResponseJSON["user_mail"].ToString();
							setUserName.IsEnabled = false; setUserMail.IsEnabled = false; setUserPass.IsEnabled = false; setConnectAccount.Visibility = Visibility.Collapsed; setDisconnectAccount.Visibility = Visibility.Visible; loginInfo.Visibility = Visibility.Collapsed; setDeleteAccount.Visibility = Visibility.Visible; setCreateAccount.Visibility = Visibility.Collapsed;
						}
					}
					else
					{ MessageBox.Show("The server responded with NULL", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
				}
				else
				{ MessageBox.Show("You have to enter either name or email and password.", "Wrong credentials", MessageBoxButton.OK); }
			}
			else
			{ MessageBox.Show("You have to enter either name or email and password.", "Wrong credentials", MessageBoxButton.OK); }
		}

		private async void setDisconnectAccount_ClickAsync(object sender, RoutedEventArgs e)
		{
			// Uses the session value stored by a successful connect.
			var response = await DisconnectUserAsync(MainWindow.appUserUniq);
			if (response != "")
			{
				JObject ResponseJSON = JObject.Parse(response);
				if (ResponseJSON["error"] != null)
				{
					MessageBox.Show("The server responded with: " + ResponseJSON["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				}
				else if (ResponseJSON["connected"] != null)
				{
					// appUserId, name, mail and password stay in MainWindow here, but the boxes
					// are cleared below, so a later Save writes empty name, mail and password.
					MainWindow.appUserUniq = "";
					MainWindow.appUserConnected = false;
					setUserName.IsEnabled = true; setUserMail.IsEnabled = true; setUserPass.IsEnabled = true;

					setUserName.Clear();
					setUserMail.Clear();
					setUserPass.Clear();

					// Restores the disconnected layout set up in the constructor.
					setConnectAccount.Visibility = Visibility.Visible; setDisconnectAccount.Visibility = Visibility.Collapsed; loginInfo.Visibility = Visibility.Visible; setDeleteAccount.Visibility = Visibility.Collapsed; setCreateAccount.Visibility = Visibility.Visible;
				}
				else
				{ MessageBox.Show("Unknow server response", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
			}
			else
			{ MessageBox.Show("The server responded with NULL", "Error", MessageBoxButton.OK, MessageBoxImage.Error); }
		}

		private void setCreateAccount_Click(object sender, RoutedEventArgs e)
		{
			// UseShellExecute makes the shell open the address in the default browser.
			Process.Start(new ProcessStartInfo("https://service.example/account/register") { UseShellExecute = true });
		}

		private void setDeleteAccount_Click(object sender, RoutedEventArgs e)
		{
			// Nothing happens unless the user answers Yes.
			if (MessageBox.Show("This will disconnect your account and open a browser window to delete your account.", "Delete account?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
			{
				// Resets the local session without calling the disconnect endpoint, then applies
				// the same layout as a disconnect.
				MainWindow.appUserUniq = "";
				MainWindow.appUserConnected = false;
				setUserName.IsEnabled = true; setUserMail.IsEnabled = true; setUserPass.IsEnabled = true;

				setUserName.Clear();
				setUserMail.Clear();
				setUserPass.Clear();

				setConnectAccount.Visibility = Visibility.Visible; setDisconnectAccount.Visibility = Visibility.Collapsed; loginInfo.Visibility = Visibility.Visible; setDeleteAccount.Visibility = Visibility.Collapsed; setCreateAccount.Visibility = Visibility.Visible;

				Process.Start(new ProcessStartInfo("https://service.example/account/delete") { UseShellExecute = true });
			}
		}

		private void setChordColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Preview only: MainWindow's stored colour changes on Save.
			Resources["chordColor"] = PropertyInfoToColorOrBrush(setChordColor.SelectedItem, true);
		}

		private void setBgColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Same preview as the chord picker, for the background resource.
			Resources["backgroundColor"] = PropertyInfoToColorOrBrush(setBgColor.SelectedItem, true);
		}

		private void setTextColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Same preview, for the text resource.
			Resources["textColor"] = PropertyInfoToColorOrBrush(setTextColor.SelectedItem, true);
		}

		private void setCommentColor_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			// Same preview, for the comment resource.
			Resources["commentColor"] = PropertyInfoToColorOrBrush(setCommentColor.SelectedItem, true);
		}
	}
}
