/*
 * Runs the main editor window of a song tool: it loads and saves plain-text song files, converts
 * pasted chord sheets into a marked format, transposes chord lines, imports songs from web pages
 * and renders the song into a separate view window. A converted file starts with a head line
 * "?{...}" that holds title, artist, tuning, capo, key and set-list id as JSON, and its chord
 * lines start with ">". OpenFile, the convert button, the transpose buttons and ShowSong all rely
 * on that layout. The static fields hold the settings that are restored from and written back to
 * application settings, and the account data that CheckConnection posts through SendRequestAsync.
 * The instance fields track the open file, its unsaved state and the net transposition, and
 * NewFile guards each action that would discard text.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Song_Viewer;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Song_Manager
{
    /// <summary>
    /// Interaktionslogik für MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read once when the class is first used. SendRequestAsync appends a request path such as
        /// "/user/connected" to it, so a later change to the stored setting is not seen here unless
        /// the field is assigned again.
        /// </summary>
        public static string uri = Properties.Settings.Default.server_uri;
        /// <summary>
        /// Sent as api_name and api_key in the User payload that CheckConnection builds.
        /// </summary>
        public static string apiuser = "SongManager";
        public static string apikey = "YOUR_API_KEY";
        /// <summary>
        /// One client is shared by all SendRequestAsync calls.
        /// </summary>
        static HttpClient Client = new HttpClient();
        /// <summary>
        /// Start folder for the open and save dialogs. RestoreSettings replaces the user-profile
        /// default only when a non-empty folder was stored.
        /// </summary>
        public static string appSongFolder = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        /// <summary>
        /// Each flag shows or hides one group of controls in SetSettingOptions. All four are
        /// restored from and saved to the application settings.
        /// </summary>
        public static bool appTuningOn = true;
        public static bool appCapoOn = true;
        public static bool appKeyOn = true;
        public static bool appTransposeOn = true;
        /// <summary>
        /// RestoreSettings fills the account data and CheckConnection sends it. The password is
        /// held decoded here, and SaveSettings and RestoreSettings convert it to and from Base64 in
        /// the stored settings.
        /// </summary>
        public static string appUserId = "";
        public static string appUserName = "";
        public static string appUserMail = "";
        public static string appUserPass = "";
        public static string appUserUniq = "";
        /// <summary>
        /// Set true only when the server reports the account connected. The account and set-list
        /// buttons refuse to open their windows while it is false.
        /// </summary>
        public static bool appUserConnected = false;
        public static string appStslUser = "";
        /// <summary>
        /// Colours as CssColor reads them; an empty value makes ShowSong use its fallback colour.
        /// </summary>
        public static string contentTextColor = "";
        public static string contentBgColor = "";
        public static string contentChordColor = "";
        public static string contentCommentColor = "";
        /// <summary>
        /// These flags decide which kinds of line ShowSong writes into the view page.
        /// </summary>
        public static bool contentShowText = true;
        public static bool contentShowChords = true;
        public static bool contentShowComments = true;
        public static bool contentShowSections = true;
        /// <summary>
        /// When this is 2, a confirmed connection opens the set-list window at start-up.
        /// </summary>
        public static int startMode = 1;
        /// <summary>
        /// Copied from tCount after each transposition started from the song view.
        /// </summary>
        public static int transpVal;

        /// <summary>
        /// Full path of the file on disk, or empty for a song not yet saved. SaveFile asks for a
        /// path only while this is empty.
        /// </summary>
        public string openedFile = "";
        /// <summary>
        /// True from the first edit until a save, load or clear. The trailing "*" on the window
        /// title is added and removed together with it.
        /// </summary>
        public bool openedFileChanged;
        /// <summary>
        /// Net semitones transposed since the last clear. The transpose buttons keep it between -11
        /// and 11, and valTransp shows it.
        /// </summary>
        public int tCount;
        // The song view's "b" box while the view transposes; null otherwise.
        private bool? viewUseFlat;
        /// <summary>
        /// If any of these tokens appears anywhere in a line, the convert button tests that line
        /// word by word as a chord line. The check is a plain substring test, so the "A" in "And"
        /// is enough to trigger it.
        /// </summary>
        public string[] chords = { "C", "C#", "Db", "D", "D#", "Eb", "E", "F", "F#", "Gb", "G", "G#", "Ab", "A", "A#", "Bb", "B", 
                                   "n.c.", "nc", "N.C.", "n/c", "NC", "N/C", "*", "|" };
        /// <summary>
        /// The four tables are parallel: index 0 to 11 is the semitone counted from C, so one index
        /// gives the same note in sharp, flat, upper- or lower-case spelling. transpose finds a
        /// chord's index in one table and reads the shifted index from the same table or a flat
        /// one.
        /// </summary>
        public string[] chordsSharp = { "C", "C#", "D", "D#", "E", "F", "F#", "G", "G#", "A", "A#", "B" };
        public string[] chordsFlat = { "C", "Db", "D", "Eb", "E", "F", "Gb", "G", "Ab", "A", "Bb", "B" };
        public string[] chordsSharpLow = { "c", "c#", "d", "d#", "e", "f", "f#", "g", "g#", "a", "a#", "b" };
        public string[] chordsFlatLow = { "c", "db", "d", "eb", "e", "f", "gb", "g", "ab", "a", "bb", "b" };
        /// <summary>
        /// CheckConnection serializes this object, and the property names become the JSON keys, so
        /// renaming one changes what the server receives.
        /// </summary>
        public class User
        {
            public string api_name { get; set; }
            public string api_key { get; set; }
            public string user_id { get; set; }
            public string user_name { get; set; }
            public string user_mail { get; set; }
            public string user_pass { get; set; }
            public string user_uniq { get; set; }
        }

        public string DecodeData(string encodedData)
        {
            // Throws FormatException when the stored text is not valid Base64. An empty stored
            // password decodes to an empty string.
            byte[] encodedDataAsBytes = System.Convert.FromBase64String(encodedData);
            string returnValue = Encoding.UTF8.GetString(encodedDataAsBytes);
            return returnValue;
        }

        private void RestoreSettings()
        {
            // An empty stored folder keeps the user-profile default from the field initializer.
            if (Properties.Settings.Default.song_folder != "")
            {
                appSongFolder = Properties.Settings.Default.song_folder;
            }
            appCapoOn = Properties.Settings.Default.capo_on;
            appTuningOn = Properties.Settings.Default.tuning_on;
            appKeyOn = Properties.Settings.Default.key_on;
            appTransposeOn = Properties.Settings.Default.transpose_on;
            appUserName = Properties.Settings.Default.user_name;
            appUserMail = Properties.Settings.Default.user_mail;
            // SaveSettings stores the password Base64-encoded; it is decoded here.
            appUserPass = DecodeData(Properties.Settings.Default.user_pass);
            appUserUniq = Properties.Settings.Default.user_uniq;
            appUserId = Properties.Settings.Default.user_id;
            appStslUser = Properties.Settings.Default.stsl_user;
            contentTextColor = Properties.Settings.Default.text_color;
            contentBgColor = Properties.Settings.Default.bg_color;
            contentChordColor = Properties.Settings.Default.chord_color;
            contentCommentColor = Properties.Settings.Default.comment_color;
            contentShowText = Properties.Settings.Default.show_text;
            contentShowChords = Properties.Settings.Default.show_chords;
            contentShowComments = Properties.Settings.Default.show_comments;
            contentShowSections = Properties.Settings.Default.show_sections;
            startMode = Properties.Settings.Default.start_mode;
        }

        private void SaveSettings()
        {
            // An empty folder is not written, so a previously stored folder survives.
            if (appSongFolder != "")
            {
                Properties.Settings.Default.song_folder = appSongFolder;
            }

            Properties.Settings.Default.capo_on = MainWindow.appCapoOn;
            Properties.Settings.Default.tuning_on = MainWindow.appTuningOn;
            Properties.Settings.Default.key_on = MainWindow.appKeyOn;
            Properties.Settings.Default.transpose_on = MainWindow.appTransposeOn;
            Properties.Settings.Default.user_name = MainWindow.appUserName;
            Properties.Settings.Default.user_mail = MainWindow.appUserMail;
            Properties.Settings.Default.user_pass = Convert.ToBase64String(Encoding.UTF8.GetBytes(MainWindow.appUserPass));
            Properties.Settings.Default.user_uniq = MainWindow.appUserUniq;
            Properties.Settings.Default.user_id = MainWindow.appUserId;
            Properties.Settings.Default.stsl_user = MainWindow.appStslUser;
            Properties.Settings.Default.text_color = MainWindow.contentTextColor;
            Properties.Settings.Default.bg_color = MainWindow.contentBgColor;
            Properties.Settings.Default.chord_color = MainWindow.contentChordColor;
            Properties.Settings.Default.comment_color = MainWindow.contentCommentColor;
            Properties.Settings.Default.show_text = MainWindow.contentShowText;
            Properties.Settings.Default.show_chords = MainWindow.contentShowChords;
            Properties.Settings.Default.show_comments = MainWindow.contentShowComments;
            Properties.Settings.Default.show_sections = MainWindow.contentShowSections;
            Properties.Settings.Default.start_mode = MainWindow.startMode;

            // Marks the first start as done so the constructor stops showing the first-start
            // window.
            Properties.Settings.Default.FirstStartDone = true;

            // Nothing above is persisted until Save runs.
            Properties.Settings.Default.Save();
        }

        public static async Task<string> SendRequestAsync(string rq, string pl)
        {

            string u = uri + rq;
            string response = string.Empty;
            // The request body is Base64 of the UTF-8 bytes of pl, posted with a JSON content type
            // to the server address plus rq.
            string payload = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(pl));

            var c = new StringContent(payload, System.Text.Encoding.UTF8, "application/json");

            try
            {
                HttpResponseMessage r = await Client.PostAsync(u, c);

                // A non-success status leaves response empty and shows no message, so callers read
                // an empty result as no answer.
                if (r.IsSuccessStatusCode)
                {
                    response = await r.Content.ReadAsStringAsync();
                }
            }
            catch(Exception ex)
            {
                // Request failures are shown to the user and also end in an empty result.
                MessageBox.Show(ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            Console.WriteLine(u);
            Console.WriteLine(response);

            return response;

        }

        /// <summary>
        /// The constructor calls this without waiting. It sends a request only when a unique id is
        /// stored, and it sets appUserConnected from the reply.
        /// </summary>
        private async void CheckConnection()
        {
            if (MainWindow.appUserUniq != "")
            {
                string path = "/user/connected";
                var userData = new User()
                {
                    api_name = apiuser,
                    api_key = apikey,
                    user_id = appUserId,
                    user_name = appUserName,
                    user_mail = appUserMail,
                    user_pass = appUserPass,
                    user_uniq = appUserUniq

                };
                string payload = JsonConvert.SerializeObject(userData);
                string checkResult = await MainWindow.SendRequestAsync(path, payload);

                // An empty result marks the account disconnected. An "error" key only shows the
                // server's message and leaves the flag as it was.
                if (!string.IsNullOrEmpty(checkResult))
                {
                    JObject set = JObject.Parse(checkResult);

                    if (set["error"] != null)
                    {
                        MessageBox.Show("The server responded with: " + set["error"].ToString(), "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                    else
                    {
                        // A "connected" value of false leaves appUserConnected unchanged.
                        if (set["connected"].ToObject<bool>())
                        {
                            MainWindow.appUserConnected = true;
                            if (startMode == 2)
                            {
                                buttonSLEdit_Click(this, null);
                            }
                        }
                    }
                }
                else
                {
                    MainWindow.appUserConnected = false;
                }
            }
            else
            {
                MainWindow.appUserConnected = false;
            }



        }

        /// <summary>
        /// Applies the four app flags to the toolbar. Hidden keeps each control's space in the
        /// layout, unlike Collapsed.
        /// </summary>
        private void SetSettingOptions()
        {
            if (!appCapoOn)
            {
                labelCapo.Visibility = Visibility.Hidden;
                songCapo.Visibility = Visibility.Hidden;
            }
            else
            {
                labelCapo.Visibility = Visibility.Visible;
                songCapo.Visibility = Visibility.Visible;
            }
            if (!appTuningOn)
            {
                labelTuning.Visibility = Visibility.Hidden;
                songTuning.Visibility = Visibility.Hidden;
            }
            else
            {
                labelTuning.Visibility = Visibility.Visible;
                songTuning.Visibility = Visibility.Visible;
            }
            if (!appKeyOn)
            {
                labelKey.Visibility = Visibility.Hidden;
                songKey.Visibility = Visibility.Hidden;
            }
            else
            {
                labelKey.Visibility = Visibility.Visible;
                songKey.Visibility = Visibility.Visible;
            }
            // The flat box is hidden along with the transpose controls because only transposition
            // reads it.
            if (!appTransposeOn)
            {
                labelTranspose.Visibility = Visibility.Hidden;
                buttonTranspDown.Visibility = Visibility.Hidden;
                buttonTranspUp.Visibility = Visibility.Hidden;
                valTransp.Visibility = Visibility.Hidden;
                cbUseFlat.Visibility = Visibility.Hidden;
            }
            else
            {
                labelTranspose.Visibility = Visibility.Visible;
                buttonTranspDown.Visibility = Visibility.Visible;
                buttonTranspUp.Visibility = Visibility.Visible;
                valTransp.Visibility = Visibility.Visible;
                cbUseFlat.Visibility = Visibility.Visible;
            }
        }

        public static bool ReplaceLine(TextBox box, int lineNumber, string text)
        {
            // Returns -1 for a line index past the last line, so nothing changes and the result is
            // false.
            int start = box.GetCharacterIndexFromLineIndex(lineNumber);
            if (start >= 0)
            {
                int next = box.GetCharacterIndexFromLineIndex(lineNumber + 1);
                int length = next < 0 ? int.MaxValue : (next - start - Environment.NewLine.Length);
                box.Select(start, length);
                box.SelectedText = text;
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Math.Min keeps the removal inside the string when length runs past the end. Example:
        /// ReplaceAt("Am G", 0, 1, "Bb") removes "A" and gives "Bbm G".
        /// </summary>
        public static string ReplaceAt(string str, int index, int length, string replace)
        {
            return str
                .Remove(index, Math.Min(length, str.Length - index))
                .Insert(index, replace);
        }

        public void ClearAll()
        {
            mainTextBox.Clear();
            songArtist.Clear();
            songTitle.Clear();
            songCapo.SelectedIndex = 0;
            songKey.SelectedIndex = 0;
            songTuning.Text = "E A D G B E";
            StslTextBox.Clear();
            valTransp.Content = 0;
            tCount = 0;
            // Turning undo off and on again clears the text box's undo history, so undo cannot
            // bring back the previous song.
            mainTextBox.IsUndoEnabled = false;
            mainTextBox.IsUndoEnabled = true;
            // Forgetting the path makes the next SaveFile ask for a file name.
            openedFile = "";
            openedFileChanged = false;
            Title = "Song Manager - New";
        }

        /// <summary>
        /// Returns false only when the save dialog is cancelled. A known path is overwritten
        /// without asking.
        /// </summary>
        public bool SaveFile()
        {

            if (openedFile != "")
            {
                File.WriteAllText(openedFile, mainTextBox.Text);
                openedFileChanged = false;
                // Removes the unsaved marker from the title.
                Title = Title.TrimEnd('*');
                return true;
            }
            else
            {
                SaveFileDialog sfDialog = new SaveFileDialog();
                // Suggests "artist-title.txt", built from the current fields, in the song folder.
                sfDialog.FileName = songArtist.Text + "-" + songTitle.Text + ".txt";
                sfDialog.Filter = "txt files (*.txt)|*.txt";
                sfDialog.InitialDirectory = MainWindow.appSongFolder;
                if (sfDialog.ShowDialog() == true)
                {
                    File.WriteAllText(sfDialog.FileName, mainTextBox.Text);
                    openedFileChanged = false;
                    openedFile = sfDialog.FileName;
                    Title = "Song Manager - " + sfDialog.SafeFileName;
                    return true;
                }
                else
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns true only when the editor was cleared, and the open, import and closing paths go
        /// on only then. Yes saves first and clears only if the save succeeded; Cancel, or a
        /// cancelled save dialog, keeps everything.
        /// </summary>
        public bool NewFile()
        {
            bool returnValue = false;

            if (openedFileChanged)
            {
                MessageBoxResult response = MessageBox.Show("All unsaved work will be deleted. Do you want to save changes?", "Song Editor", MessageBoxButton.YesNoCancel, MessageBoxImage.Warning, MessageBoxResult.Yes);
                switch (response)
                {
                    case MessageBoxResult.Cancel:
                        returnValue = false;
                        break;
                    case MessageBoxResult.Yes:
                        if (SaveFile())
                        {
                            ClearAll();
                            returnValue = true;
                        }
                        else
                        {
                            returnValue = false;
                        }
                        break;
                    case MessageBoxResult.No:
                        ClearAll();
                        returnValue = true;
                        break;
                }
            }
            else
            {
                // With nothing unsaved, the editor is cleared without asking.
                ClearAll();
                returnValue = true;
            }
            return returnValue;

        }

        /// <summary>
        /// An empty name does nothing, which is what buttonSave_Click passes after a cancelled save
        /// dialog.
        /// </summary>
        public void OpenFile(string fileName)
        {
            if (fileName != "")
            {
                mainTextBox.Text = File.ReadAllText(fileName);
                openedFile = fileName;
                // A freshly loaded file counts as unchanged.
                openedFileChanged = false;
                // A head line is recognised by "?{" in the first line. Substring(1) drops the
                // leading "?" and leaves the JSON object.
                if (mainTextBox.LineCount > 0 && mainTextBox.GetLineText(0).Contains("?{"))
                {
                    dynamic set = JsonConvert.DeserializeObject(mainTextBox.GetLineText(0).Substring(1));
                    songTitle.Text = set.title;
                    songArtist.Text = set.artist;
                    songTuning.Text = set.tuning;
                    string key = set.key;
                    string capo = set.capo;
                    StslTextBox.Text = set.stslsongid;
                    // Key and capo are selected only when the stored text is one of the combo box
                    // items; otherwise the current selection stays.
                    if (songKey.Items.IndexOf(key) > -1)
                    {
                        songKey.SelectedItem = key;
                    }

                    if (songCapo.Items.IndexOf(capo) > -1)
                    {
                        songCapo.SelectedItem = capo;
                    }
                }

            } 
        }

        /// <summary>
        /// Returns the chord name shifted by value semitones, or "" when chord is not a bare note
        /// in one of the four tables. The first table that contains the chord wins, so naturals
        /// count as sharp spelling. Example: transpose("A", 1) finds index 9 in chordsSharp and
        /// returns "A#", or "Bb" when flats are on.
        /// </summary>
        public string transpose(string chord, int value)
        {
            string[] chordArray = chordsFlat;

            if (Array.IndexOf(chordsSharp, chord) > -1)
            {
                chordArray = chordsSharp;
            }
            else
            {
                if (Array.IndexOf(chordsFlat, chord) > -1)
                {
                    chordArray = chordsFlat;
                }
                else
                {
                    if (Array.IndexOf(chordsSharpLow, chord) > -1)
                    {
                        chordArray = chordsSharpLow;
                    }
                    else
                    {
                        if (Array.IndexOf(chordsFlatLow, chord) > -1)
                        {
                            chordArray = chordsFlatLow;
                        }
                        else
                        {
                            return "";
                        }
                    }
                }
            }

            // The wrap adds or subtracts 12 only once, so value must stay within -12 to 12; the
            // callers pass 1 or -1. Example: "B" + 1 gives 12, which wraps to 0, "C"; "C" - 1
            // gives -1, which wraps to 11, "B".
            int index = Array.IndexOf(chordArray, chord) + value;
            if (index <= -1)
            {
                index += 12;
            }
            else
            {
                if (index >= 12)
                {
                    index -= 12;
                }
            }
            // The view's box, when TranspFromView has set it, overrides the main window's box.
            // With flats on, an upper-case note is read from chordsFlat and a lower-case one from
            // chordsFlatLow at the same index. With flats off the note keeps its own table, so
            // "Gb" + 2 gives "Ab", not "G#".
            if ((viewUseFlat ?? cbUseFlat.IsChecked) == true && (chordArray == chordsSharp | chordArray == chordsFlat))
            {
                chordArray = chordsFlat;
            }
            else if ((viewUseFlat ?? cbUseFlat.IsChecked) == true && (chordArray == chordsSharpLow | chordArray == chordsFlatLow))
            {
                chordArray = chordsFlatLow;
            }

            return chordArray[index];

        }

        /// <summary>
        /// Transposes every note name in a line by upDown semitones and leaves suffixes such as "m"
        /// or "7" in place. The leading look-behind skips a letter directly after "#" or "b", and
        /// the trailing look-behind rejects a match that ends a no-chord marker such as "n.c".
        /// </summary>
        public string TranspLine(string line, int upDown)
        {

            string regex = @"\b(?<!#|b)[a-gA-G]{1}([#,b]{1})?(?<!nc|n.c|N.C|NC)";

            int sum = 0;

            // Matches are found on the original line, so each index is shifted by sum, the total
            // length change from earlier replacements. Example: ">Bb C" up one with flats off:
            // "Bb" at index 1 becomes "B" (sum -1), then "C", found at 4, is replaced at 3, giving
            // ">B C#".
            foreach (Match m in Regex.Matches(line, regex))
            {
                string chordNew = transpose(m.Value, upDown);
                line = ReplaceAt(line, m.Index + sum, m.Length, chordNew);
                sum += chordNew.Length - m.Length;
            }
            return line;
        }

        public MainWindow()
        {
            InitializeComponent();
            Title = Title + " - New";
            // Settings are restored before SetSettingOptions so the toolbar reflects them.
            // CheckConnection is not awaited, so the first-start dialog can open while its request
            // is still running.
            RestoreSettings();
            SetSettingOptions();

            CheckConnection();

            if (!Song_Manager.Properties.Settings.Default.FirstStartDone)
            {
                FirstStart firstStartWindow = new FirstStart();
                firstStartWindow.ShowDialog();
            }

        }

        private void buttonNew_Click(object sender, RoutedEventArgs e)
        {
            NewFile();
        }

        private void buttonSave_Click(object sender, RoutedEventArgs e)
        {
            // The file is read back after saving so the song fields match its head line.
            SaveFile();
            OpenFile(openedFile);
        }

        private void buttonOpen_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.Filter = "Text files(*.txt) | *.txt";
            ofd.InitialDirectory = appSongFolder;
            if (ofd.ShowDialog() == true)
            {
                // The file is chosen first and unsaved work is resolved after that. Cancelling
                // that prompt keeps the current song and drops the chosen file.
                if (NewFile() == true)
                {
                    OpenFile(ofd.FileName);
                    Title = "Song Manager - " + ofd.SafeFileName;
                }
            }
        }

        /// <summary>
        /// Rewrites the editor text in the marked format: a new or updated head line built from the
        /// song fields, "&gt;" in front of each line whose words are all chords, and optional
        /// removal of blank lines.
        /// </summary>
        private void buttonConvert_Click(object sender, RoutedEventArgs e)
        {


            string data = "";

            // Matches one whole word as a chord. It accepts an optional "|", a note with up to two
            // accidentals, quality and extension groups, an optional slash bass, or a no-chord
            // marker. "Am", "C#m7", "Gsus4", "D/F#" and "N.C." match; "And" does not.
            Regex rex = new Regex(@"^(([\|]?[a-gA-G]{1}([#,b]{1,2})?(((mM|Mm|m|M|maj|min|aug|dim|sus|add|°|\+)?([245679]|11|13)?){1,2})?(([#,b]{1,2}([45679]|11|13)){1,3})?(((sus|aug|dim|add)([249]?)){1,2})?(/[a-gA-G]{1}([#,b]{1,2})?)?)|(n\.c\.|N\.C\.|nc|\*|\|)){1}$", RegexOptions.Compiled);

            // An existing head line is rewritten in place, so the loop below copies it with the
            // new values. Without one, a head line and a blank line are put in front.
            // JsonConvert.ToString quotes and escapes each value, so a quote in a title keeps the
            // JSON valid.
            if (mainTextBox.LineCount > 0 && mainTextBox.GetLineText(0).Contains("?{"))
            {
                ReplaceLine(mainTextBox, 0, "?{\"title\" : " + JsonConvert.ToString(songTitle.Text) + ", \"artist\" : " + JsonConvert.ToString(songArtist.Text) + ", \"tuning\" : " + JsonConvert.ToString(songTuning.Text) + ", \"capo\" : " + JsonConvert.ToString(songCapo.Text) + ", \"key\" : " + JsonConvert.ToString(songKey.Text) + ", \"stslsongid\" : " + JsonConvert.ToString(StslTextBox.Text) + "}");
            }
            else
            {
                data += "?{\"title\" : " + JsonConvert.ToString(songTitle.Text) + ", \"artist\" : " + JsonConvert.ToString(songArtist.Text) + ", \"tuning\" : " + JsonConvert.ToString(songTuning.Text) + ", \"capo\" : " + JsonConvert.ToString(songCapo.Text) + ", \"key\" : " + JsonConvert.ToString(songKey.Text) + ", \"stslsongid\" : " + JsonConvert.ToString(StslTextBox.Text) + "}\r\n\r\n";
            }
            for (int i = 0; i < mainTextBox.LineCount; i++)
            {
                // GetLineText includes the line break. It is stripped here and written back as
                // "\r\n" below.
                string lineText = mainTextBox.GetLineText(i).Replace("\r\n", "").Replace("\n", "").Replace("\r", "");

                // A line already marked, such as ">Am G", is copied unchanged because ">Am" fails
                // the pattern, so converting twice does not add a second ">".
                if (chords.Any(mainTextBox.GetLineText(i).Contains))
                {
                    string[] chordLine = lineText.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries);
                    bool isChordLine = true;
                    // isChordLine stays true only while every word matches. One failing word such
                    // as "Amazing" makes the whole line text.
                    foreach (string chord in chordLine)
                    {
                        if (rex.IsMatch(chord) && isChordLine != false)
                        {
                            isChordLine = true;
                        }
                        else
                        {
                            isChordLine = false;
                        }
                    }
                    if (isChordLine == true)
                    {
                        data += ">" + lineText + "\r\n";
                    }
                    else
                    {
                        data += lineText + "\r\n";
                    }
                }
                else
                {
                    // A line without chord tokens is dropped when it is empty and
                    // remove-empty-lines is on. It is also dropped when remove-double-breaks is on
                    // and the line before was empty too, which shrinks a run of blank lines to
                    // one.
                    if (!(remEmptLines.IsChecked == true && lineText == ""))
                    {
                        if (!(remDoubBreaks.IsChecked == true &&
                              lineText == "" &&
                              i > 0 &&
                              mainTextBox.GetLineText(i - 1).Replace("\r\n", "").Replace("\n", "").Replace("\r", "") == "" &&
                              i <= mainTextBox.LineCount))
                        {
                            // A line holding a single space becomes an empty line.
                            if (lineText == " ")
                            {
                                data += "\r\n";
                            }
                            else
                            {
                                data += lineText + "\r\n";
                            }
                        }
                    }
                }
            }

            mainTextBox.Text = data;

            // Remove-empty-lines applies to one conversion and is unchecked afterwards.
            // Remove-double-breaks stays set.
            if (remEmptLines.IsChecked == true)
            {
                remEmptLines.IsChecked = false;
            }

            if (!openedFileChanged)
            {
                openedFileChanged = true;
                Title = Title + "*";
            }
        }

        /// <summary>
        /// Clears the editor first, then asks for an address in a modal window and reads it from
        /// ImportURLModal's static field. The address is routed by the site name it contains. Each
        /// branch downloads the page synchronously and copies the song text, title and artist into
        /// the fields.
        /// </summary>
        private void buttonImpUG_Click(object sender, RoutedEventArgs e)
        {
            if (NewFile() == true)
            {
                var UGImportWindow = new ImportURLModal();
                UGImportWindow.ShowDialog();
                string ugUrl = ImportURLModal.ugUrl;

                // An empty address imports nothing and leaves the editor cleared.
                if (ugUrl != "")
                {
                    if (ugUrl.Contains("ultimate-guitar.com"))
                    {
                        using (WebClient client = new WebClient())
                        {
                            string htmlCode = "";
                            // A failed download is only written to the console. htmlCode stays
                            // empty, so the marker test below fails and the no-data message
                            // appears.
                            try
                            {
                                htmlCode = client.DownloadString(ugUrl);
                            }
                            catch (WebException ex)
                            {
                                Console.WriteLine(ex.Message);
                            }

                            if (htmlCode != null && htmlCode.Contains("data-content"))
                            {
                                // The page carries its data as HTML-escaped JSON in a data-content
                                // attribute. The text up to the next double quote is the attribute
                                // value, and turning "&quot;" back into quotes makes it parseable.
                                int index = htmlCode.IndexOf("data-content=");
                                htmlCode = htmlCode.Substring(index).Split('"')[1].Replace("&quot;", "\"");
                                JObject UG = JObject.Parse(htmlCode);
                                if (UG["store"]["page"]["data"]["tab"]["song_name"] != null)
                                {
                                    songTitle.Text = WebUtility.HtmlDecode(UG["store"]["page"]["data"]["tab"]["song_name"].ToString());
                                }
                                if (UG["store"]["page"]["data"]["tab"]["artist_name"] != null)
                                {
                                    songArtist.Text = WebUtility.HtmlDecode(UG["store"]["page"]["data"]["tab"]["artist_name"].ToString());
                                }
                                if (UG["store"]["page"]["data"]["tab_view"]["wiki_tab"]["content"] != null)
                                {
                                    string mainData = UG["store"]["page"]["data"]["tab_view"]["wiki_tab"]["content"].ToString();
                                    // Removes the site's [ch] and [tab] markup and leaves plain
                                    // chord-sheet text for the convert button.
                                    mainData = mainData.Replace("[ch]", "").Replace("[/ch]", "").Replace("[tab]", "").Replace("[/tab]", "");
                                    mainData = WebUtility.HtmlDecode(mainData);
                                    mainTextBox.Text = mainData;
                                }
                                if (UG["store"]["page"]["data"]["tab_view"]["meta"]["tuning"] != null)
                                {
                                    songTuning.Text = UG["store"]["page"]["data"]["tab_view"]["meta"]["tuning"]["value"].ToString();
                                }
                                if (UG["store"]["page"]["data"]["tab_view"]["meta"]["tonality"] != null)
                                {
                                    string key = UG["store"]["page"]["data"]["tab_view"]["meta"]["tonality"].ToString();
                                    if (songKey.Items.IndexOf(key) > -1)
                                    {
                                        songKey.SelectedItem = key;
                                    }
                                }
                                if (UG["store"]["page"]["data"]["tab_view"]["meta"]["capo"] != null)
                                {
                                    string capo = UG["store"]["page"]["data"]["tab_view"]["meta"]["capo"].ToString();
                                    if (songCapo.Items.IndexOf(capo) > -1)
                                    {
                                        songCapo.SelectedItem = capo;
                                    }
                                }

                                // Marks the imported song as unsaved so closing or opening asks
                                // first.
                                if (!openedFileChanged)
                                {
                                    openedFileChanged = true;
                                    Title = Title + "*";
                                }
                            }
                            else
                            {
                                MessageBox.Show("Sorry, we couldn't find any song data on this site.", "Something went wrong");
                            }
                        }
                    }
                    else if (ugUrl.Contains("azchords.com"))
                    {
                        using (WebClient client = new WebClient())
                        {
                            string htmlCode = "";
                            try
                            {
                                htmlCode = client.DownloadString(ugUrl);
                            }
                            catch (WebException ex)
                            {
                                Console.WriteLine(ex.Message);
                            }

                            if (htmlCode != null && htmlCode.Contains("<pre id=\"content\">"))
                            {
                                int index = htmlCode.IndexOf("<pre id=\"content\">");
                                string mainData = htmlCode.Substring(index);
                                // Replacing the tail that starts at the first "</pre>" with
                                // nothing cuts the text there; removing the opening tag next
                                // leaves only the pre element's content.
                                int length = mainData.IndexOf("</pre>");
                                mainData = mainData.Replace(mainData.Substring(length), "").Replace("<pre id=\"content\">", "");
                                mainData = WebUtility.HtmlDecode(mainData);
                                // The decoded text is turned into bytes with the system default
                                // code page and those bytes are read back as UTF-8.
                                byte[] bytes = Encoding.Default.GetBytes(mainData);
                                string realMain = Encoding.UTF8.GetString(bytes);
                                mainTextBox.Text = realMain;


                                // The page's tab object is cut down to its inner text and split on
                                // double quotes. Index 1 is the first quoted string and index 3
                                // the second, and they are used as artist and title.
                                index = htmlCode.IndexOf("var tab = {");
                                mainData = htmlCode.Substring(index);
                                length = mainData.IndexOf("};");
                                mainData = mainData.Replace(mainData.Substring(length), "").Replace("var tab = {", "").Trim();
                                string[] arrData = mainData.Split('"');
                                songTitle.Text = arrData[3];
                                songArtist.Text = arrData[1];

                            }
                            else
                            {
                                MessageBox.Show("Sorry, we couldn't find any song data on this site.", "Something went wrong");
                            }
                        }
                    }
                    else if (ugUrl.Contains("e-chords.com"))
                    {
                        using (WebClient client = new WebClient())
                        {
                            string htmlCode = "";
                            try
                            {
                                htmlCode = client.DownloadString(ugUrl);
                            }
                            catch (WebException ex)
                            {
                                Console.WriteLine(ex.Message);
                            }

                            if (htmlCode != null && htmlCode.Contains("<pre id=\"core\" class=\"core\""))
                            {
                                int index = htmlCode.IndexOf("<pre id=\"core\" class=\"core\"");
                                string mainData = htmlCode.Substring(index);
                                int length = mainData.IndexOf("</pre>");
                                mainData = mainData.Replace(mainData.Substring(length), "");
                                // Removes the opening pre tag and its attributes. The . does not
                                // match a line break, so the match ends at the last ">" on that
                                // line.
                                mainData = Regex.Replace(mainData, "(<pre id=\"core\" class=\"core\").*[>]", "");
                                mainData = WebUtility.HtmlDecode(mainData);
                                // Strips the remaining tags, such as chord markup inside the pre
                                // block, and keeps their text.
                                mainData = Regex.Replace(mainData, "<.*?>", String.Empty);
                                mainTextBox.Text = mainData;


                                // Artist and title come from JavaScript string variables on the
                                // page, cut at the closing quote and semicolon.
                                index = htmlCode.IndexOf("var artist = \"");
                                mainData = htmlCode.Substring(index);
                                length = mainData.IndexOf("\";");
                                mainData = mainData.Replace(mainData.Substring(length), "").Replace("var artist = \"", "").Trim();
                                songArtist.Text = mainData;

                                index = htmlCode.IndexOf("var title = \"");
                                mainData = htmlCode.Substring(index);
                                length = mainData.IndexOf("\";");
                                mainData = mainData.Replace(mainData.Substring(length), "").Replace("var title = \"", "").Trim();
                                songTitle.Text = mainData;

                            }
                            else
                            {
                                MessageBox.Show("Sorry, we couldn't find any song data on this site.", "Something went wrong");
                            }
                        }
                    }
                    else if (ugUrl.Contains("guitartabs.cc"))
                    {
                        using (WebClient client = new WebClient())
                        {
                            string htmlCode = "";
                            try
                            {
                                htmlCode = client.DownloadString(ugUrl);
                            }
                            catch (WebException ex)
                            {
                                Console.WriteLine(ex.Message);
                            }

                            // The marker includes the page's exact line break and six tabs, so it
                            // matches only that precise layout.
                            if (htmlCode != null && htmlCode.Contains("<font style=\"line-height:normal\">\r\n\t\t\t\t\t\t\t<pre>"))
                            {
                                int index = htmlCode.IndexOf("<font style=\"line-height:normal\">\r\n\t\t\t\t\t\t\t<pre>");

                                string mainData = htmlCode.Substring(index);
                                int length = mainData.IndexOf("</pre>");
                                mainData = mainData.Replace(mainData.Substring(length), "");
                                mainData = Regex.Replace(mainData, "<font style=\"line-height:normal\">\r\n\t\t\t\t\t\t\t<pre>", "");
                                mainData = Regex.Replace(mainData, "<.*?>", String.Empty);
                                mainTextBox.Text = mainData;


                                // The title element reads as artist, " - ", song title, then
                                // "Chords & Tabs"; the artist is the text before the first " - ".
                                index = htmlCode.IndexOf("<title>");
                                mainData = htmlCode.Substring(index);
                                length = mainData.IndexOf(" - ");
                                mainData = mainData.Replace(mainData.Substring(length), "").Replace("<title>", "").Trim();
                                songArtist.Text = mainData;

                                index = htmlCode.IndexOf("<title>");
                                mainData = htmlCode.Substring(index);
                                // The song title is the text between the first "- " and "Chords &
                                // Tabs".
                                index = mainData.IndexOf("- ");
                                mainData = mainData.Substring(index);
                                length = mainData.IndexOf("Chords & Tabs");
                                mainData = mainData.Replace(mainData.Substring(length), "").Replace("- ", "").Trim();
                                songTitle.Text = mainData;

                            }
                            else
                            {
                                MessageBox.Show("Sorry, we couldn't find any song data on this site.", "Something went wrong");
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("This site is not supported, yet.", "Not supported");
                    }


                }
            }
        }

        private void mainTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Adds the "*" only on the first change, so the title never gains a second marker.
            if (!openedFileChanged)
            {
                Title = Title + "*";
                openedFileChanged = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Closing with unsaved work runs the same save prompt. Cancel, or a cancelled save
            // dialog, keeps the window open.
            if (openedFileChanged && !NewFile())
            {
                e.Cancel = true;
            }
        }

        private void buttonTranspDown_Click(object sender, RoutedEventArgs e)
        {
            // Works only on converted text, recognised by its head line. Each line starting with
            // ">" is moved one semitone down and replaced in place.
            if (mainTextBox.LineCount > 0 && mainTextBox.GetLineText(0).Contains("?{"))
            {
                for (int i = 0; i < mainTextBox.LineCount; i++)
                {
                    // The break is removed because ReplaceLine keeps the existing one, which would
                    // otherwise double.
                    string lineText = mainTextBox.GetLineText(i).Replace("\r\n", "");
                    if (lineText.StartsWith(">"))
                    {
                        ReplaceLine(mainTextBox, i, TranspLine(lineText, -1));
                    }
                }
                // tCount goes back to 0 on reaching -12, a full octave, so it stays between -11
                // and 11.
                tCount += -1;
                if (tCount <= -12)
                {
                    tCount += 12;
                }

                valTransp.Content = tCount.ToString();
            }
            else
            {
                MessageBox.Show("Please convert first.", "Transpose not working", MessageBoxButton.OK);

            }
        }



        private void buttonTranspUp_Click(object sender, RoutedEventArgs e)
        {
            // Same steps as buttonTranspDown_Click, one semitone up; tCount wraps to 0 at 12.
            if (mainTextBox.LineCount > 0 && mainTextBox.GetLineText(0).Contains("?{"))
            {
                for (int i = 0; i < mainTextBox.LineCount; i++)
                {
                    string lineText = mainTextBox.GetLineText(i).Replace("\r\n", "");
                    if (lineText.StartsWith(">"))
                    {
                        ReplaceLine(mainTextBox, i, TranspLine(lineText, 1));
                    }
                }
                tCount += 1;
                if (tCount >= 12)
                {
                    tCount += -12;
                }

                valTransp.Content = tCount.ToString();
            }
            else
            {
                MessageBox.Show("Please convert first.", "Transpose not working", MessageBoxButton.OK);

            }
        }

        private void buttonSettings_Click(object sender, RoutedEventArgs e)
        {
            var sW = new Song_Viewer.SettingsWindow();
            // The settings window is modal, so its changes are saved and applied to the toolbar
            // only after it closes.
            sW.ShowDialog();
            SaveSettings();
            SetSettingOptions();
        }

        private void buttonAccount_Click(object sender, RoutedEventArgs e)
        {
            // Opens only after CheckConnection has confirmed the account. The window is modeless,
            // and each click opens another one.
            if (appUserConnected)
            {
                var aW = new AccountWindow();
                aW.Show();
            }
            else
            {

                MessageBox.Show("This will only work, if you connect an account first in settings window.", "No account connected", MessageBoxButton.OK);

            }
        }

        private void buttonSLEdit_Click(object sender, RoutedEventArgs e)
        {
            if (appUserConnected)
            {
                var aW = new SetlistWindow();
                aW.Show();
            }
            else
            {

                MessageBox.Show("This will only work, if you connect an account first in settings window.", "No account connected", MessageBoxButton.OK);

            }
        }

        private void StslButton_Click(object sender, RoutedEventArgs e)
        {
            // Toggles the set-list id panel and puts the caret in its text box when the panel
            // opens.
            if (StslStack.Visibility == Visibility.Collapsed)
            {
                StslStack.Visibility = Visibility.Visible;
                StslTextBox.Focus();
            }
            else
            {
                StslStack.Visibility = Visibility.Collapsed;
            }
        }

        private void StslStack_LostFocus(object sender, RoutedEventArgs e)
        {
            // Clicking the toggle button takes focus from the panel. Skipping the collapse while
            // the mouse is over the button lets the click handler close the panel instead of
            // reopening it.
            if (!StslButton.IsMouseOver)
            {
                StslStack.Visibility = Visibility.Collapsed;
            }
        }

        private ContentWindow FindContentWindow()
        {
            // Returns the first open song view, or null when none is open. buttonShow_Click reuses
            // it, so normally there is only one.
            return Application.Current.Windows.OfType<ContentWindow>().FirstOrDefault();
        }

        private async void buttonShow_Click(object sender, RoutedEventArgs e)
        {
            ContentWindow cw = FindContentWindow();
            if (cw == null)
            {
                // Set before the view is constructed, so the view already has this window when it
                // is built.
                ContentWindow.mw = this;
                cw = new ContentWindow();
                cw.Show();
                // loadwebpage drops what it gets until the browser core is ready.
                await cw.contentBrowser.EnsureCoreWebView2Async();
            }
            // An open view is reused and simply shown the current song again.
            ShowSong(cw);
        }

        private void buttonScrollUp_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing while no song view is open.
            FindContentWindow()?.scrollmeUp();
        }

        private void buttonScrollDown_Click(object sender, RoutedEventArgs e)
        {
            FindContentWindow()?.scrollmeDown();
        }

        /// <summary>
        /// The song view's + and -: the main window's transposition, with flats when the view's
        /// "b" box is on; the view then shows the song again.
        /// </summary>
        public static void TranspUp(MainWindow mw)
        {
            // The main window's own transpose handler does the work, so both windows change the
            // same text and tCount.
            mw.TranspFromView(mw.buttonTranspUp_Click);
        }

        public static void TranspDown(MainWindow mw)
        {
            mw.TranspFromView(mw.buttonTranspDown_Click);
        }

        private void TranspFromView(RoutedEventHandler transp)
        {
            // A song view must be open here. viewUseFlat is set only for this one call so
            // transpose reads the view's flat box. It is then cleared so the main window's buttons
            // go back to cbUseFlat.
            ContentWindow cw = FindContentWindow();
            viewUseFlat = cw.cbUseFlat.IsChecked;
            transp(this, null);
            viewUseFlat = null;
            // Makes the new count available to the view.
            transpVal = tCount;
            ShowSong(cw);
        }

        /// <summary>
        /// Writes the song as a page and loads it in the song view. The head line is left out, a
        /// chord line loses its ">", and each kind of line is shown only while its Show box is on.
        /// </summary>
        public void ShowSong(ContentWindow cw)
        {
            cw.SongTitleName.Text = songArtist.Text + " - " + songTitle.Text;
            cw.SongKey.Text = "Key: " + songKey.Text;
            cw.SongTuning.Text = "Tuning: " + songTuning.Text;
            cw.SongCapo.Text = "Capo: " + songCapo.Text;

            StringBuilder page = new StringBuilder("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><style>");
            // The whole page is scaled by the view's flipValue.
            page.Append("body { background: " + CssColor(contentBgColor, "white") + "; transform: scale(" + ContentWindow.flipValue + "); }");
            page.Append(" pre { font-family: Consolas, 'Courier New', monospace; color: " + CssColor(contentTextColor, "black") + "; }");
            page.Append(" .chord { color: " + CssColor(contentChordColor, "blue") + "; } .section { font-weight: bold; }");
            page.Append(" .comment { color: " + CssColor(contentCommentColor, "gray") + "; }</style></head><body><pre>");
            foreach (string text in mainTextBox.Text.Split('\n'))
            {
                // Splitting on '\n' leaves a '\r' at the end of each CRLF line, which would
                // otherwise appear in the page.
                string line = text.TrimEnd('\r');
                string kind = "text";
                bool show = contentShowText;
                // The checks run in this order, so a ">" line is never taken for a section or
                // comment. Example: "[Chorus]" is a section, "# slow" a comment and "Hello" text.
                if (line.StartsWith("?{"))
                {
                    continue;
                }
                if (line.StartsWith(">"))
                {
                    line = line.Substring(1);
                    kind = "chord";
                    show = contentShowChords;
                }
                else if (Regex.IsMatch(line, @"^\s*\[.+\]\s*$"))
                {
                    kind = "section";
                    show = contentShowSections;
                }
                else if (line.StartsWith("#"))
                {
                    kind = "comment";
                    show = contentShowComments;
                }
                if (show)
                {
                    // HtmlEncode keeps characters such as "<" in lyrics from being read as markup.
                    page.Append("<span class=\"" + kind + "\">" + WebUtility.HtmlEncode(line) + "</span>\n");
                }
            }
            page.Append("</pre></body></html>");

            // The page goes to one fixed file in the temp folder, which each show overwrites, and
            // is loaded by its file address.
            string file = Path.Combine(Path.GetTempPath(), "SongManager.htm");
            File.WriteAllText(file, page.ToString());
            cw.loadwebpage(new Uri(file).AbsoluteUri);
        }

        /// <summary>
        /// A saved colour is "#AARRGGBB"; CSS takes it without the alpha.
        /// </summary>
        private static string CssColor(string color, string none)
        {
            // Substring(3) drops "#" and the two alpha digits. Example: "#FF1A2B3C" becomes
            // "#1A2B3C". An empty setting uses the fallback name.
            return color == "" ? none : "#" + color.Substring(3);
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Counts down because each Close removes a window from the collection; counting up
            // would skip windows.
            for (int intCounter = App.Current.Windows.Count - 1; intCounter >= 0; intCounter--)
            {
                App.Current.Windows[intCounter].Close();
            }

        }
    }
}
