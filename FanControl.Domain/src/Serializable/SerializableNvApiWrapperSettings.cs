/*
 * Startup options for the NvAPI wrapper, with both switches on by default.
 */
namespace FanControl.Serializable
{
    public class SerializableNvApiWrapperSettings
    {
        public bool IsEquivalentTo(SerializableNvApiWrapperSettings other)
        {
            // Compares only the two flags. A null other throws NullReferenceException.
            return
                Enabled == other.Enabled &&
                ZeroRPMOverride == other.ZeroRPMOverride;
        }

        public bool Enabled { get; set; } = true;

        public bool ZeroRPMOverride { get; set; } = true;
    }
}
