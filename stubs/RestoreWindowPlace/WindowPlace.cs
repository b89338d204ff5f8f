// Stand-in for the RestoreWindowPlace library, with only the members that App and ContentWindow
// call. It keeps the place of each registered window in a plain text file, one line a window:
// its key, a tab, then left, top, width and height.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;

namespace RestoreWindowPlace
{
    public class WindowPlace
    {
        private readonly string file;
        private readonly Dictionary<string, Rect> places = new Dictionary<string, Rect>();

        public WindowPlace(string file)
        {
            this.file = file;
            if (File.Exists(file))
            {
                foreach (string[] parts in File.ReadAllLines(file).Select(line => line.Split('\t')))
                {
                    places[parts[0]] = Rect.Parse(parts[1]);
                }
            }
        }

        /// <summary>
        /// Puts the window where the key's window was last time and follows where it goes.
        /// </summary>
        public void Register(Window window, string key)
        {
            if (places.TryGetValue(key, out Rect place))
            {
                window.WindowStartupLocation = WindowStartupLocation.Manual;
                window.Left = place.Left;
                window.Top = place.Top;
                window.Width = place.Width;
                window.Height = place.Height;
            }

            void Follow()
            {
                // RestoreBounds is the window's normal place, also while it is maximized.
                if (!window.RestoreBounds.IsEmpty)
                {
                    places[key] = window.RestoreBounds;
                }
            }
            window.LocationChanged += (sender, e) => Follow();
            window.SizeChanged += (sender, e) => Follow();
        }

        public void Save()
        {
            File.WriteAllLines(file, places.Select(place => place.Key + "\t" + place.Value.ToString(CultureInfo.InvariantCulture)));
        }
    }
}
