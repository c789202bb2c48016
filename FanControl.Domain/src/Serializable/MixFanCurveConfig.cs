/*
 * Settings for a fan curve built from other fan curves and a selected MixFunction; the legacy form
 * names exactly two curves, A and B.
 */
using System.Collections.Generic;

namespace FanControl.Serializable;

public enum MixFunction
{
    Max = 0,
    Sum = 1,
    Average = 2,
    Min = 3,
    Subtract = 4
}

public interface IMixFanCurveConfig : IFanCurveConfig, IFanCurveId, IHidden
{
    IEnumerable<IFanCurveId> SelectedFanCurves { get; }
    MixFunction SelectedMixFunction { get; }
}

public interface IMixFanCurveLegacy : IFanCurveId
{
    IFanCurveId SelectedFanCurveA { get; }
    IFanCurveId SelectedFanCurveB { get; }
    MixFunction SelectedMixFunction { get; }
}
