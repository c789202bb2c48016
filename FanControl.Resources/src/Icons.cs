/*
 * Both properties go through GetIcon, which opens the embedded .ico resource of the given name and
 * builds an Icon from it.
 */
using System.Drawing;
using System.Reflection;

namespace FanControl.Resources
{
    /// <summary>
    /// The application icons, embedded as src/FanControl/Icons/*.ico. Each read returns a new Icon.
    /// </summary>
    public class Icons
    {
        public static Icon favicon_white
        {
            get
            {
                return GetIcon("favicon_white");
            }
        }
        public static Icon favicon_black
        {
            get
            {
                return GetIcon("favicon_black");
            }
        }

        private static Icon GetIcon(string name)
        {
            // The name is joined to a fixed prefix, e.g. favicon_white gives
            // FanControl.Resources.FanControl.Icons.favicon_white.ico.
            using var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"FanControl.Resources.FanControl.Icons.{name}.ico");
            return new Icon(stream);
        }
    }
}
