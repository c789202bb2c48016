/*
 * A sensor source whose typed configuration can be read through Get and replaced through
 * UpdateConfig.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.Interfaces
{
    public interface IConfigurableCustomSensor<TConfig>
        : ISensorSource
        where TConfig : ISensorConfig
    {
        TConfig Get { get; }

        void UpdateConfig(TConfig value);
    }
}
