/*
 * Defines a controllable sensor contract: a backend sensor with an ID, plus set and reset
 * operations.
 */
using FanControl.Serializable.Interfaces;


namespace FanControl.Domain;

public interface IControlSensor : IBackendSensor, ISensorId
{
    void Set(float val);

    void Reset();
}
