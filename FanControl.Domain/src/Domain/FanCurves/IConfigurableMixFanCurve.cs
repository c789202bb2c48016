/*
 * A mix fan curve configured through IMixFanCurveConfig that also exposes the id of one fan curve
 * through Current.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.FanCurves
{
    public interface IConfigurableMixFanCurve : IConfigurableFanCurve<IMixFanCurveConfig>, IConfiguredFanCurve<IMixFanCurveConfig>, IFanCurveCommand, IFanCurveId, ICommandMode, IConfigured<IMixFanCurveConfig>, IConfigurable<IMixFanCurveConfig>
    {
        IFanCurveId Current { get; }
    }
}
