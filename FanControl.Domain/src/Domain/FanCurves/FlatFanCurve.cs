using FanControl.Serializable.Interfaces;

namespace FanControl.Domain.FanCurves
{
    /// <summary>
    /// Gives the same command, Percent, whatever the temperatures.
    /// </summary>
    public class FlatFanCurve : ConfigurableBaseFanCurve<IFlatFanCurveConfig>
    {
        public FlatFanCurve(IFlatFanCurveConfig config) : base(config)
        {
            OnUpdateConfig(config);
        }

        protected override float? UpdateCommand(float? previousCommand)
        {
            return Config.Percent;
        }
    }
}
