/*
 * Shows the email addresses a set list is shared with, and lets the user add or remove them. The
 * constructor fills the list box from the list's comma-separated shared-mail string. Each add or
 * remove edits the list box first, joins all remaining items with commas, and sends that whole
 * string to the server through ShareListUpdate. A 0 result shows a message and closes the window.
 */
using System;
using System.Windows;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace Song_Manager
{
	public partial class ShareListWindow : Window
	{
		/// <summary>
		/// Id of the list being edited. It is set once in the constructor and sent with every
		/// update.
		/// </summary>
		public string parent_list_id;

		public static bool RegexEmailCheck(string input)
		{
			return Regex.IsMatch(input, @"^([\w-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([\w-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
		}

		/// <summary>
		/// Returns 1 only when the JSON answer has no "error" field and its "update" value is "1".
		/// Any other answer gives 0, and an "error" answer is also shown to the user.
		/// </summary>
		private async System.Threading.Tasks.Task<int> ShareListUpdate(string listid, string sharedmail)
		{
			string path = "/list/updateshare";
			var listObject = new SetlistWindow.ListObject
			{
				api_name = MainWindow.apiuser,
				api_key = MainWindow.apikey,
				user_id = MainWindow.appUserId,
				user_uniq = MainWindow.appUserUniq,
				list_id = listid,
				list_sharedmail = sharedmail
			};
			string json = JsonConvert.SerializeObject(listObject);
			// No answer comes back as an empty string and yields 0, the same result as a server
			// error, so callers cannot tell the two apart.
			string response = await MainWindow.SendRequestAsync(path, json);

			if (response != "")
			{
				JObject jsonObject = JObject.Parse(response);
				if (jsonObject["error"] != null)
				{
					MessageBox.Show("The server responded with: " + jsonObject["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
					return 0;
				}
				else if (jsonObject["update"].ToString() == "1")
				{
					return 1;
				}
				else
				{
					return 0;
				}
			}
			else
			{
				return 0;
			}
		}

		public ShareListWindow(SetlistWindow.ListObject listObject)
		{
			InitializeComponent();
			shareListName.Text = listObject.list_name;
			parent_list_id = listObject.list_id;
			if (listObject.list_sharedmail != "")
			{
				string[] arrsharedmail = listObject.list_sharedmail.Split(',');
				foreach (string mailaddress in arrsharedmail)
				{
					shareMailList.Items.Add(mailaddress);
				}
			}
			else
			{
				shareMailList.Items.Clear();
				shareInfo.Visibility = Visibility.Visible;
			}
		}

		private void shareClose_Click(object sender, RoutedEventArgs e)
		{
			this.Close();
		}

		private async void addShareButton_Click(object sender, RoutedEventArgs e)
		{
			if (RegexEmailCheck(newEmail.Text))
			{
				shareInfo.Visibility = Visibility.Hidden;
				// The duplicate check is an exact, case-sensitive string match.
				if (!shareMailList.Items.Contains(newEmail.Text))
				{
					shareMailList.Items.Add(newEmail.Text);
					string[] arr_share = new string[shareMailList.Items.Count];
					shareMailList.Items.CopyTo(arr_share, 0);
					string mail_share = string.Join(",", arr_share);

					int resultUpdateShare = await ShareListUpdate(this.parent_list_id, mail_share);
					// The input is cleared only after the request finishes.
					newEmail.Text = "";
					if (resultUpdateShare == 0)
					{
						MessageBox.Show("Connection problem occured or could not update. Try again.", "Closing...", MessageBoxButton.OK);
						this.Close();
					}
				}
				else
				{
					MessageBox.Show("Address is already in list.", "Existing element", MessageBoxButton.OK);
				}
			}
			else
			{
				MessageBox.Show("You entered no valid mail address. It should look like xxx@xxx.xx", "Check your input", MessageBoxButton.OK);
			}
		}

		private async void removeShareButton_Click(object sender, RoutedEventArgs e)
		{
			if (shareMailList.SelectedIndex >= 0)
			{
				// This stays empty when the last address is removed, so an empty share string is
				// sent.
				string mail_share = "";
				shareMailList.Items.Remove(shareMailList.SelectedItem);
				if (shareMailList.Items.Count > 0)
				{
					string[] arr_share = new string[shareMailList.Items.Count];
					shareMailList.Items.CopyTo(arr_share, 0);
					mail_share = string.Join(",", arr_share);
				}
				int resultUpdateShare = await ShareListUpdate(this.parent_list_id, mail_share);
				if (resultUpdateShare == 0)
				{
					MessageBox.Show("Connection problem occured or could not update. Try again.", "Closing...", MessageBoxButton.OK);
					this.Close();
				}
			}
		}
	}

}
