using FanControl.Domain.Interfaces;
using FanControl.Models;
using FanControl.Serializable.Interfaces;
using System;

namespace FanControl.Domain.FanCurves
{
    /// <summary>
    /// Base for fan curves. Each Update computes a new command from the previous one under _lock;
    /// GetCommand returns the last computed command, null when the curve has none.
    /// </summary>
    public abstract class BaseFanCurve : IConfiguredFanCurve<IFanCurveConfig>, IUpdate
    {
        protected readonly object _lock = new object();

        protected IFanCurveConfig _baseConfig;

        private float? _command;

        public BaseFanCurve(IFanCurveConfig fanCurveConfig)
        {
            _baseConfig = fanCurveConfig;
        }

        public string Name => _baseConfig.Name;

        public CommandMode CommandMode => (_baseConfig as ICommandMode)?.CommandMode ?? CommandMode.Percent;

        public IFanCurveConfig Config => _baseConfig;

        public event Action ConfigChanged;

        protected void RaiseConfigChanged()
        {
            ConfigChanged?.Invoke();
        }

        public float? GetCommand() => _command;

        public void Update()
        {
            lock (_lock)
            {
                _command = UpdateCommand(_command);
            }
        }

        protected abstract float? UpdateCommand(float? previousCommand);
    }

    public abstract class ConfigurableBaseFanCurve<TConfig> : BaseFanCurve, IConfigurableFanCurve<TConfig>
        where TConfig : IFanCurveConfig
    {
        public ConfigurableBaseFanCurve(TConfig fanCurveConfig) : base(fanCurveConfig)
        {
        }

        public new TConfig Config => (TConfig)_baseConfig;

        /// <summary>
        /// The config swap and recompute happen under the lock. ConfigChanged is raised outside it
        /// so handlers that call back into UpdateConfig do not run while the lock is held.
        /// </summary>
        public void UpdateConfig(TConfig value)
        {
            lock (_lock)
            {
                _baseConfig = value;
                OnUpdateConfig(value);
            }
            RaiseConfigChanged();
        }

        /// <summary>
        /// By default a new config triggers an immediate recompute.
        /// </summary>
        protected virtual void OnUpdateConfig(TConfig config)
        {
            Update();
        }
    }
}
