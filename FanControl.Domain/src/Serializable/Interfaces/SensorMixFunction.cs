/*
 * Same names as MixFunction but in another order, so equal names have different integer values.
 */
using System;

namespace FanControl.Serializable.Interfaces;

public enum SensorMixFunction
{
    Average,
    Max,
    Min,
    Sum,
    Subtract
}
