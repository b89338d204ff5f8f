/*
 * Declares the program's settings on ApplicationSettingsBase. Each property reads and writes the
 * base indexer under its own name, and its attributes give its scope and a default written as
 * text. Default is the one shared instance. Values set at run time stay in memory until Save
 * writes the user-scoped ones to the per-user config, while the application-scoped server_uri is
 * only read.
 */
using System.Configuration;

namespace Song_Manager.Properties
{
    /// <summary>
    /// The program's settings. The user-scoped ones are kept for each user by Save; server_uri is
    /// application-scoped and read from the program's config file (App.config), so that it can be
    /// pointed at another service without a rebuild.
    /// </summary>
    internal sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this instance so that the base class locks around value access, and
        /// it hands the same object back, which is why the cast to Settings holds; every caller
        /// shares this one instance.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [ApplicationScopedSetting]
        [DefaultSettingValue("https://songtools.example")]
        public string server_uri
        {
            // There is no setter, because ApplicationSettingsBase treats application-scoped values
            // as read-only and Save never writes them.
            get { return (string)this["server_uri"]; }
        }

        /// <summary>
        /// A default of "" means a song_folder that was never set reads as an empty string, not
        /// null; the same holds for the other string settings below.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string song_folder
        {
            get { return (string)this["song_folder"]; }
            // Assigning through the indexer raises SettingChanging, where a handler can cancel and
            // keep the old value, and then PropertyChanged. It changes only memory until Save is
            // called. The key must match the property name, or the indexer throws
            // SettingsPropertyNotFoundException.
            set { this["song_folder"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_name
        {
            get { return (string)this["user_name"]; }
            set { this["user_name"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_mail
        {
            get { return (string)this["user_mail"]; }
            set { this["user_mail"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_pass
        {
            get { return (string)this["user_pass"]; }
            set { this["user_pass"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_uniq
        {
            get { return (string)this["user_uniq"]; }
            set { this["user_uniq"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string user_id
        {
            get { return (string)this["user_id"]; }
            set { this["user_id"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string stsl_user
        {
            get { return (string)this["stsl_user"]; }
            set { this["stsl_user"] = value; }
        }

        /// <summary>
        /// The default text "True" is converted to the bool true through the property's type, so
        /// capo_on and every other flag marked "True" starts on.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool capo_on
        {
            // The indexer returns object, so this cast unboxes, and it succeeds because the stored
            // value is already a bool.
            get { return (bool)this["capo_on"]; }
            set { this["capo_on"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool tuning_on
        {
            get { return (bool)this["tuning_on"]; }
            set { this["tuning_on"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool key_on
        {
            get { return (bool)this["key_on"]; }
            set { this["key_on"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool transpose_on
        {
            get { return (bool)this["transpose_on"]; }
            set { this["transpose_on"] = value; }
        }

        /// <summary>
        /// Starts false, so a user who has never saved settings reads false here until code sets it
        /// true and calls Save.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool FirstStartDone
        {
            get { return (bool)this["FirstStartDone"]; }
            set { this["FirstStartDone"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string text_color
        {
            get { return (string)this["text_color"]; }
            set { this["text_color"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string bg_color
        {
            get { return (string)this["bg_color"]; }
            set { this["bg_color"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string chord_color
        {
            get { return (string)this["chord_color"]; }
            set { this["chord_color"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string comment_color
        {
            get { return (string)this["comment_color"]; }
            set { this["comment_color"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool show_text
        {
            get { return (bool)this["show_text"]; }
            set { this["show_text"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool show_chords
        {
            get { return (bool)this["show_chords"]; }
            set { this["show_chords"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool show_comments
        {
            get { return (bool)this["show_comments"]; }
            set { this["show_comments"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("True")]
        public bool show_sections
        {
            get { return (bool)this["show_sections"]; }
            set { this["show_sections"] = value; }
        }

        /// <summary>
        /// The text "1" becomes the int 1 on first read, which the cast in the getter then unboxes.
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("1")]
        public int start_mode
        {
            get { return (int)this["start_mode"]; }
            set { this["start_mode"] = value; }
        }
    }
}
