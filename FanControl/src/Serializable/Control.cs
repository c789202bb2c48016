/*
 * Ways of combining several curve outputs, and a configured fan control with its selected curve,
 * offset, start and stop values, and step limits for command changes.
 */
namespace FanControl.Serializable;

public enum MixFunction
{
    Max = 0,
    Sum = 1,
    Average = 2,
    Min = 3
}

public interface IControl : ISensorSource
{
    bool Enable { get; }
    IFanCurve? SelectedFanCurve { get; }
    int SelectedOffset { get; set; }
    ISensorSource? MatchingFanSensor { get; }
    int SelectedStart { get; set; }
    int SelectedStop { get; set; }
    float SelectedCommandStepUp { get; set; }
    float SelectedCommandStepDown { get; set; }
}
