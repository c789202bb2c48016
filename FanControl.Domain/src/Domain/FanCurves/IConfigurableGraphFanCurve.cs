/*
 * A graph fan curve configured through IGraphFanCurveConfig that also exposes CurrentGraphPoint as
 * a WPF Point.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using System.Windows;

namespace FanControl.Domain.FanCurves
{
    public interface IConfigurableGraphFanCurve : IConfigurableFanCurve<IGraphFanCurveConfig>, IConfiguredFanCurve<IGraphFanCurveConfig>, IFanCurveCommand, IFanCurveId, ICommandMode, IConfigured<IGraphFanCurveConfig>, IConfigurable<IGraphFanCurveConfig>
    {
        Point CurrentGraphPoint { get; }
    }
}
