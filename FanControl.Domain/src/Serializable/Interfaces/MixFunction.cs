/*
 * Ways to combine several values into one, numbered by declaration order starting with Max at
 * zero.
 */
using System;

namespace FanControl.Serializable.Interfaces;

public enum MixFunction
{
    Max,
    Sum,
    Average,
    Min,
    Subtract
}
