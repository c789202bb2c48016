/*
 * Settings holding a single Enabled flag that defaults to true; IsEquivalentTo compares that flag
 * and treats a null argument as not equivalent.
 */
namespace FanControl.Serializable;

public class SerializableAdlxWrapperSettings
{
    public bool IsEquivalentTo(SerializableAdlxWrapperSettings? other) =>
        other != null
            && other.Enabled == Enabled;

    public bool Enabled { get; set; } = true;
}
