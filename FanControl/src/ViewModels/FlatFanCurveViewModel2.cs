/*
 * View model for a fan curve at a fixed percent, adding Percent to the base's synced name, command
 * mode and hidden flag. It implements the flat config interface itself.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    public class FlatFanCurveViewModel2 : FanCurveViewModel2<IFlatFanCurveConfig>, IFlatFanCurveConfig
    {
        private float _percent;

        public static FlatFanCurveViewModel2 CreateNew(IFanControlEngine engine)
        {
            return new FlatFanCurveViewModel2(null);
        }

        public FlatFanCurveViewModel2(IConfigurableFanCurve<IFlatFanCurveConfig> configurableFanCurve) : base(configurableFanCurve)
        {
        }

        public float Percent
        {
            get => _percent;
            set => SetPropertyAndUpdateConfig(ref _percent, value);
        }

        protected override void UpdateConfig(IConfigurableFanCurve<IFlatFanCurveConfig> configurable)
        {
            // Passes itself as the config, so the configurable reads the current Name,
            // CommandMode, IsHidden and Percent straight from this view model.
            configurable.UpdateConfig(this);
        }

        protected override void UpdateFromConfig(IFlatFanCurveConfig config)
        {
            base.UpdateFromConfig(config);
            // Written to the field, bypassing the setter, so no write-back occurs.
            _percent = config.Percent;
        }
    }
}
