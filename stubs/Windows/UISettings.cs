// Stand-in for the Windows Runtime's Windows.UI.ViewManagement.UISettings (with Windows.UI.Color, UIColorType and
// Windows.Foundation.TypedEventHandler), which no package serves here for net48. GetColorValue(Background) answers the
// app background of the Windows theme: on Windows it reads the "apps use light theme" choice from the registry
// (black background when dark, white otherwise); on a machine without Windows it answers a fixed white background.
// ColorValuesChanged can be subscribed to but is never raised. Only the members the program calls.
using System;
using Microsoft.Win32;

namespace Windows.Foundation
{
    public delegate void TypedEventHandler<TSender, TResult>(TSender sender, TResult args);
}

namespace Windows.UI
{
    public struct Color
    {
        internal Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public byte A { get; }
        public byte R { get; }
        public byte G { get; }
        public byte B { get; }
    }
}

namespace Windows.UI.ViewManagement
{
    public enum UIColorType
    {
        Background,
    }

    public sealed class UISettings
    {
        private const string PersonalizeKey = @"Software\Microsoft\Windows\CurrentVersion\Themes\Personalize";

        /// <summary>Raised when the Windows colours change; this stand-in never raises it, so it keeps no handlers.</summary>
        public event Windows.Foundation.TypedEventHandler<UISettings, object>? ColorValuesChanged
        {
            add { }
            remove { }
        }

        public Windows.UI.Color GetColorValue(UIColorType desiredColor)
        {
            if (desiredColor != UIColorType.Background)
                throw new ArgumentOutOfRangeException(nameof(desiredColor));

            return AppsUseDarkTheme()
                ? new Windows.UI.Color(0xFF, 0x00, 0x00, 0x00)
                : new Windows.UI.Color(0xFF, 0xFF, 0xFF, 0xFF);
        }

        private static bool AppsUseDarkTheme()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return false;

            try
            {
                using var key = Registry.CurrentUser.OpenSubKey(PersonalizeKey);
                return key?.GetValue("AppsUseLightTheme") is int useLight && useLight == 0;
            }
            catch (Exception ex) when (ex is System.Security.SecurityException || ex is UnauthorizedAccessException)
            {
                return false;
            }
        }
    }
}
