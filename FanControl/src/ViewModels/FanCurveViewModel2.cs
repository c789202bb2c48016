/*
 * Abstract base that mirrors a configurable fan curve's name, command mode and hidden flag,
 * keeping the two in sync both ways. A change from the view model writes back to the configurable,
 * and the configurable's ConfigChanged event refreshes the fields. The _selfUpdating flag
 * suppresses that refresh while UpdateConfig(TConfig) pushes a config, so a push does not echo
 * back.
 */
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;
using System;
using System.Runtime.CompilerServices;

namespace FanControl.ViewModels
{
    public abstract class FanCurveViewModel2<TConfig> : ViewModel, IFanCurveViewModel, IDisposable where TConfig : class, IFanCurveConfig
    {
        private readonly IConfigurableFanCurve<TConfig> _configurable;
        /// <summary>
        /// True only while UpdateConfig(TConfig) is pushing, which makes ConfigChanged ignore the
        /// resulting event.
        /// </summary>
        private bool _selfUpdating;
        private CommandMode _commandMode;
        private string _name;
        private bool _isHidden;

        public FanCurveViewModel2(IConfigurableFanCurve<TConfig> config)
        {
            _configurable = config;
            _configurable.ConfigChanged += ConfigChanged;
        }

        public CommandMode CommandMode
        {
            get => _commandMode;
            set => SetPropertyAndUpdateConfig(ref _commandMode, value);
        }

        public string Name
        {
            get => _name;
            set => SetPropertyAndUpdateConfig(ref _name, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetPropertyAndUpdateConfig(ref _isHidden, value);
        }

        private void ConfigChanged()
        {
            if (_selfUpdating)
                return;

            UpdateFromConfig(_configurable.Config);
            // An empty property name tells INotifyPropertyChanged listeners that every property
            // changed.
            RaisePropertyChanged("");
        }

        protected virtual void UpdateFromConfig(TConfig config)
        {
            // Fields are written directly so no setter fires and nothing is written back to the
            // configurable.
            _name = config.Name;
            _commandMode = config.CommandMode;
            _isHidden = config.IsHidden;
        }
        protected void UpdateConfig(TConfig config)
        {
            _selfUpdating = true;
            try
            {
                _configurable.UpdateConfig(config);
            }
            finally
            {
                _selfUpdating = false;
            }
        }

        protected bool SetPropertyAndUpdateConfig<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (SetProperty(ref field, value, propertyName))
            {
                // Only a real change reaches the subclass's write-back; setting an equal value
                // does nothing.
                UpdateConfig(_configurable);
                return true;
            }
            return false;
        }

        protected abstract void UpdateConfig(IConfigurableFanCurve<TConfig> configurable);

        /// <summary>
        /// Detaches from ConfigChanged so the configurable no longer holds or calls this instance.
        /// </summary>
        public virtual void Dispose()
        {
            _configurable.ConfigChanged -= ConfigChanged;
        }

        public float? GetCommand() => _configurable.GetCommand();
    }
}
