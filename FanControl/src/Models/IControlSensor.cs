/*
 * A sensor that can also be driven, through Set and Reset.
 */
using FanControl.Domain;

namespace FanControl.Models;

public interface IControlSensor : ISensor
{
    void Set(float val);
    void Reset();
}
