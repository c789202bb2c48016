using FanControl.Models;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.BackendProviders.NVApiWrapper
{
    /// <summary>
    /// A sensor read through NvAPI; the provider calls Update on each one every tick.
    /// </summary>
    public interface INvAPISensorSource : ISensorSource, IUpdate
    {
    }
}
