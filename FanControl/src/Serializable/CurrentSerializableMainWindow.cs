/*
 * Current main-window settings shape, with no members beyond LegacySerializableMainWindow.
 */
namespace FanControl.Serializable
{
    public class CurrentSerializableMainWindow : LegacySerializableMainWindow
    {
    }
}
