/*
 * Update settings: the startup check is on by default, and DisablePopupVersionNumber starts at 0.
 */
namespace FanControl.Serializable
{
    public class SerializableUpdaterSettings
    {
        public bool CheckForUpdateAtStartup { get; set; } = true;
        public long DisablePopupVersionNumber { get; set; }
    }
}
