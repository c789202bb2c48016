namespace FanControl.ViewModels
{
    /// <summary>
    /// The window options that assisted setup asks for and applies.
    /// </summary>
    public interface IWindowConfig
    {
        bool HideFanSpeedCards { get; set; }

        bool StartMinimized { get; set; }

        bool ShowHiddenCards { get; set; }

        /// <summary>
        /// Start the program when the user logs on to Windows.
        /// </summary>
        bool StartupWindows { get; set; }
    }
}
