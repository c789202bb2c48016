using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Interfaces
{
    /// <summary>
    /// A live fan curve together with the config it was built from. Covariant, so a curve with a
    /// derived config type can stand where a base config type is expected.
    /// </summary>
    public interface IConfiguredFanCurve<out TConfig> : IFanCurveCommand, IConfigured<TConfig>
    {
    }

    /// <summary>
    /// A configured fan curve whose config can be replaced.
    /// </summary>
    public interface IConfigurableFanCurve<TConfig> : IConfiguredFanCurve<TConfig>, IConfigurable<TConfig>
    {
    }
}
