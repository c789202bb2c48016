/*
 * Contracts for backend sensors that have a name and an optional origin, and for ones that can
 * also be set or reset.
 */
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain
{
    public interface IBackendControlSensor : IBackendSensor
    {
        void Set(float val);
        void Reset();
    }

    public interface IBackendSensor : ISensorSource
    {
        string Name { get; }
        string? Origin { get; }
    }
}
