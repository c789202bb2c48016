/*
 * Converts the tray icon colour to and from the older text values Light and Dark.
 */
using System.Windows.Media;

namespace FanControl.Serializable
{
    public class LegacyColorAsTextSerializableMainWindow : LegacySingleTrayIconSerializableMainWindow
    {
        public string SelectedTrayIconColor
        {
            get => this.ToString(TrayIconColor);
            set => TrayIconColor = this.ToColor(value);
        }

        private Color ToColor(string str)
        {
            // Any text other than Light, null included, becomes black.
            return str == "Light" ? Colors.White : Colors.Black;
        }

        private string ToString(Color? color)
        {
            // Null gives an empty string; any non-white colour, not only black, reads as Dark.
            return color == null ? "" : color != Colors.White ? "Dark" : "Light";
        }
    }
}
