using System;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Base of the hardware sensor cards (temperatures, fan speeds). The reading and its line ("45.3 °C - CPU Package
    /// - Intel") follow the clock. The card is the sensor's config: a new nickname or hidden state is pushed to the
    /// domain sensor as SerializeConfig().
    /// </summary>
    public abstract class ConfigurableSensorViewModel<TConfig> : ViewModel, ISensorSourceViewModel, IDisposable
        where TConfig : ISensorConfig
    {
        private readonly IConfigurableSensor<TConfig> _sensor;
        private readonly IApplicationClock _applicationClock;
        private string _nickName;
        private bool _isHidden;
        private float? _value;
        private string _displayName;
        private string _displayValueAndUnit;
        private readonly ConfigSync<TConfig> _config;

        protected ConfigurableSensorViewModel(IDispatcher dispatcher, IConfigurableSensor<TConfig> sensor, IApplicationClock applicationClock)
            : base(dispatcher)
        {
            _sensor = sensor;
            _applicationClock = applicationClock;
            // A sensor without a config is shown under its own name.
            _nickName = sensor.Name;

            _config = new ConfigSync<TConfig>(sensor, dispatcher, UpdateFromConfig, SerializeConfig);
            _applicationClock.Subscribe(Update);
        }

        protected abstract string Unit { get; }

        public BackendSensorType Type => _sensor.Type;

        public string Origin => _sensor.Origin;

        public string Name => _sensor.Name;

        public string Identifier => _sensor.Identifier;

        /// <summary>
        /// A blank nickname goes back to the sensor's name.
        /// </summary>
        public string NickName
        {
            get => _nickName;
            set => SetPropertyAndDo(ref _nickName, string.IsNullOrWhiteSpace(value) ? Name : value, () =>
            {
                UpdateDisplayName();
                PushConfig();
            });
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetPropertyAndDo(ref _isHidden, value, PushConfig);
        }

        public float? Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public string DisplayName
        {
            get => _displayName;
            private set => SetProperty(ref _displayName, value);
        }

        /// <summary>
        /// The reading and its unit alone: "45.3 °C".
        /// </summary>
        public string DisplayValueAndUnit
        {
            get => _displayValueAndUnit;
            private set => SetProperty(ref _displayValueAndUnit, value);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Reads the nickname and hidden state without pushing them back; a missing config leaves the sensor's own
        /// name.
        /// </summary>
        protected void UpdateFromConfig(TConfig config)
        {
            _config.Read(() =>
            {
                _nickName = string.IsNullOrWhiteSpace(config?.NickName) ? _sensor.Name : config.NickName;
                _isHidden = config?.IsHidden ?? false;
            });

            Update();
            RaisePropertyChanged(string.Empty);
        }

        protected abstract TConfig SerializeConfig();

        protected void PushConfig() => _config.Push();

        /// <summary>
        /// What the line shows: the reading (at most one decimal), its unit, the nickname and where the sensor comes
        /// from.
        /// </summary>
        protected virtual (double? value, string unit, string nickName, string origin) FormatDisplay()
        {
            return (Value, Unit, NickName, Origin);
        }

        protected void Update()
        {
            Value = _sensor.Value;
            UpdateDisplayName();
        }

        private void UpdateDisplayName()
        {
            var (value, unit, nickName, origin) = FormatDisplay();
            var valueText = value.HasValue ? $"{value:0.#}" : "-";

            DisplayValueAndUnit = $"{valueText} {unit}";
            DisplayName = $"{DisplayValueAndUnit} - {nickName} - {origin}";
        }

        public virtual void Dispose()
        {
            _applicationClock.Unsubscribe(Update);
            _config.Dispose();
            IsDisposed = true;
        }
    }
}
