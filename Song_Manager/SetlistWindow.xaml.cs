using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Song_Manager
{
	/// <summary>
	/// The set-list editor: the account's lists on the service, and the ids of their songs.
	/// </summary>
	public partial class SetlistWindow : Window
	{
		public class ListObject
		{
			public string api_name { get; set; }
			public string api_key { get; set; }
			public string user_id { get; set; }
			public string user_uniq { get; set; }
			public string list_id { get; set; }
			public string list_name { get; set; }
			public string list_sharedmail { get; set; }
			public string list_songs { get; set; }
		}

		public SetlistWindow()
		{
			InitializeComponent();
			LoadLists();
		}

		/// <summary>
		/// Sends a list request for the connected account. Returns null when there is no answer
		/// or the server refuses; both are shown.
		/// </summary>
		private async Task<JObject> ListRequest(string path, ListObject listObject)
		{
			listObject.api_name = MainWindow.apiuser;
			listObject.api_key = MainWindow.apikey;
			listObject.user_id = MainWindow.appUserId;
			listObject.user_uniq = MainWindow.appUserUniq;
			string response = await MainWindow.SendRequestAsync(path, JsonConvert.SerializeObject(listObject));

			if (response == "")
			{
				MessageBox.Show("The server responded with NULL", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return null;
			}
			JObject jsonObject = JObject.Parse(response);
			if (jsonObject["error"] != null)
			{
				MessageBox.Show("The server responded with: " + jsonObject["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
				return null;
			}
			return jsonObject;
		}

		private async void LoadLists()
		{
			JObject jsonObject = await ListRequest("/list/get", new ListObject());
			listsBox.Items.Clear();
			if (jsonObject != null)
			{
				foreach (ListObject listObject in jsonObject["lists"].ToObject<List<ListObject>>())
				{
					listsBox.Items.Add(listObject);
				}
			}
		}

		private void listsBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			songsBox.Items.Clear();
			// The song ids arrive as one comma-joined string; an empty string means no songs.
			if (listsBox.SelectedItem is ListObject listObject && listObject.list_songs != "")
			{
				foreach (string songid in listObject.list_songs.Split(','))
				{
					songsBox.Items.Add(songid);
				}
			}
		}

		/// <summary>
		/// The whole song list is joined with commas and sent, so the server value is replaced.
		/// When the server does not take it, the lists load again.
		/// </summary>
		private async Task UpdateSongs(ListObject listObject)
		{
			string songs = string.Join(",", songsBox.Items.Cast<string>());
			if (await ListRequest("/list/updatesongs", new ListObject { list_id = listObject.list_id, list_songs = songs }) != null)
			{
				listObject.list_songs = songs;
			}
			else
			{
				LoadLists();
			}
		}

		private async void newListButton_Click(object sender, RoutedEventArgs e)
		{
			TextDialog dialog = new TextDialog("New list", "Name of the new list:", "Create", "") { Owner = this };
			if (dialog.ShowDialog() == true && dialog.DialogAnswer != "")
			{
				if (await ListRequest("/list/create", new ListObject { list_name = dialog.DialogAnswer }) != null)
				{
					LoadLists();
				}
			}
		}

		private async void addSongButton_Click(object sender, RoutedEventArgs e)
		{
			string songid = ((MainWindow)Application.Current.MainWindow).StslTextBox.Text;
			if (listsBox.SelectedItem is ListObject listObject)
			{
				if (songid == "")
				{
					MessageBox.Show("This song has no id yet. Enter it under Song id in the main window.", "No song id", MessageBoxButton.OK);
				}
				else if (songsBox.Items.Contains(songid))
				{
					MessageBox.Show("Song is already in list.", "Existing element", MessageBoxButton.OK);
				}
				else
				{
					songsBox.Items.Add(songid);
					await UpdateSongs(listObject);
				}
			}
		}

		private async void removeSongButton_Click(object sender, RoutedEventArgs e)
		{
			if (listsBox.SelectedItem is ListObject listObject && songsBox.SelectedIndex >= 0)
			{
				songsBox.Items.Remove(songsBox.SelectedItem);
				await UpdateSongs(listObject);
			}
		}

		private void openSongButton_Click(object sender, RoutedEventArgs e)
		{
			if (songsBox.SelectedItem is string songid)
			{
				MainWindow mw = (MainWindow)Application.Current.MainWindow;
				string fileName = Directory.GetFiles(MainWindow.appSongFolder, "*.txt").FirstOrDefault(file => SongId(file) == songid);
				if (fileName == null)
				{
					MessageBox.Show("No song in your song folder has this id.", "Song not found", MessageBoxButton.OK);
				}
				else if (mw.NewFile())
				{
					mw.OpenFile(fileName);
					mw.Title = "Song Manager - " + Path.GetFileName(fileName);
				}
			}
		}

		/// <summary>
		/// A song's id is the stslsongid of the head line that Convert writes as the file's first line.
		/// </summary>
		private static string SongId(string fileName)
		{
			string head = File.ReadLines(fileName).FirstOrDefault();
			if (head == null || !head.StartsWith("?{"))
			{
				return null;
			}
			return (string)JObject.Parse(head.Substring(1))["stslsongid"];
		}

		private void shareButton_Click(object sender, RoutedEventArgs e)
		{
			if (listsBox.SelectedItem is ListObject listObject)
			{
				new ShareListWindow(listObject) { Owner = this }.ShowDialog();
				LoadLists();
			}
		}
	}
}
