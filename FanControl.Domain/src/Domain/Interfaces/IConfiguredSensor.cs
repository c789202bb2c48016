using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Interfaces
{
    /// <summary>
    /// A live sensor together with the config it was built from. Covariant, so a sensor with a
    /// derived config type can stand where a base config type is expected.
    /// </summary>
    public interface IConfiguredSensor<out TConfig> : ISensorSource, IConfigured<TConfig>
    {
    }

    /// <summary>
    /// A configured sensor whose config can be replaced.
    /// </summary>
    public interface IConfigurableSensor<TConfig> : IConfiguredSensor<TConfig>, IConfigurable<TConfig>
    {
    }
}
