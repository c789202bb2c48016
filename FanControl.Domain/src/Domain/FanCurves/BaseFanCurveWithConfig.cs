/*
 * Holds a fan curve's typed configuration and lets it be replaced at runtime. UpdateConfig stores
 * the new config, lets a subclass react through OnUpdateConfig, then calls the inherited Update.
 */
using FanControl.Domain.Interfaces;
using FanControl.Serializable;

namespace FanControl.Domain.FanCurves
{
    public abstract class BaseFanCurveWithConfig<TConfig>
        : BaseFanCurve, IConfigurableFanCurve<TConfig>, IFanCurveCommand
        where TConfig : IFanCurveConfig
    {
        protected TConfig _config;
        public TConfig Config => _config;

        public BaseFanCurveWithConfig(TConfig fanCurveConfig)
            : base(fanCurveConfig)
        {
            _config = fanCurveConfig;
        }

        public void UpdateConfig(TConfig config)
        {
            // The field is assigned before the hook and Update run, so both already see the new
            // config through _config.
            _config = config;
            OnUpdateConfig(config);
            Update();
        }

        protected virtual void OnUpdateConfig(TConfig config)
        { }
    }
}
