using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;
using FanControl.Views;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Base of the custom sensor cards. The reading and its line ("45.3 °C - CPU - Mix") follow the clock and the
    /// temperature unit. The card is its sensor's config: an edit pushes SerializeConfig() (the card itself) to the
    /// domain sensor, and a config the domain sets from elsewhere is read back through DoUpdateFromConfig.
    /// </summary>
    public abstract class CustomSensorViewModel<TConfig> : ViewModel, ISensorSourceViewModel, IDisposable
        where TConfig : ISensorConfig
    {
        private const string C = "\u00B0C";
        private const string F = "\u00B0F";

        private readonly IConfigurableSensor<TConfig> _configurable;
        private readonly Func<string, bool> _validateName;
        private readonly Action<ISensorId> _deleteSensor;
        private readonly ITemperatureUnitProvider _temperatureUnitProvider;
        protected readonly IDialogService DialogService;
        protected readonly IApplicationClock ApplicationClock;
        private readonly object _lock = new object();
        private string _nickName;
        private bool _isHidden;
        private float? _value;
        private string _displayName;
        private string _displayValueAndUnit;
        private readonly ConfigSync<TConfig> _config;

        protected CustomSensorViewModel(
            IConfigurableSensor<TConfig> configurable,
            Func<string, bool> validateName,
            Action<ISensorId> deleteSensor,
            IDialogService dialogService,
            IApplicationClock applicationClock,
            ITemperatureUnitProvider temperatureUnitProvider,
            IDispatcher dispatcher)
            : base(dispatcher)
        {
            _configurable = configurable;
            _validateName = validateName;
            _deleteSensor = deleteSensor;
            _temperatureUnitProvider = temperatureUnitProvider;
            DialogService = dialogService;
            ApplicationClock = applicationClock;

            DeleteCommand = new Command(() => _deleteSensor(this));
            HelpDialogCommand = new AsyncCommand(ShowHelpDialog);

            // The derived card reads the config itself once its own fields are set up; a config the domain sets from
            // elsewhere (a renamed source) is read back on the UI thread.
            _config = new ConfigSync<TConfig>(configurable, dispatcher, UpdateFromConfig, SerializeConfig);
            ApplicationClock.Subscribe(Update);
            _temperatureUnitProvider.PropertyChanged += TemperatureUnitProvider_PropertyChanged;
        }

        public ICommand DeleteCommand { get; }

        public ICommand HelpDialogCommand { get; }

        /// <summary>
        /// The custom sensor is named by its nickname; a new one is kept only when the validation accepts it (names
        /// are unique among the custom sensors).
        /// </summary>
        public string NickName
        {
            get => _nickName;
            set
            {
                if (value == _nickName)
                    return;

                if (ValidateAndSetProperty(_validateName, ref _nickName, value))
                {
                    RaisePropertyChanged(nameof(Name));
                    PushConfig();
                    Update();
                }
            }
        }

        public string Name
        {
            get => NickName;
            set => NickName = value;
        }

        /// <summary>
        /// The domain sensor's identifier, which follows its type and name.
        /// </summary>
        public string Identifier => _configurable.Identifier;

        public string Origin => _configurable.Origin;

        public BackendSensorType Type => _configurable.Type;

        public bool IsHidden
        {
            get => _isHidden;
            set => SetPropertyAndPushConfig(ref _isHidden, value);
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

        public string DisplayValueAndUnit
        {
            get => _displayValueAndUnit;
            private set => SetProperty(ref _displayValueAndUnit, value);
        }

        /// <summary>
        /// Reads every field from <paramref name="config"/> without pushing anything back, then refreshes all
        /// bindings.
        /// </summary>
        protected void UpdateFromConfig(TConfig config)
        {
            _config.Read(() => DoUpdateFromConfig(config));

            RaisePropertyChanged(string.Empty);
        }

        protected virtual void DoUpdateFromConfig(TConfig config)
        {
            _nickName = config.NickName;
            _isHidden = config.IsHidden;
        }

        protected abstract TConfig SerializeConfig();

        protected void PushConfig() => _config.Push();

        protected bool SetPropertyAndPushConfig<T>(ref T field, T value, [CallerMemberName] string memberName = "")
        {
            return SetPropertyAndDo(ref field, value, PushConfig, memberName);
        }

        protected abstract MessageViewModel GetHelpDialogMessage();

        /// <summary>
        /// Clock ticks and unit changes may come from different threads; the lock keeps the value and its texts
        /// together. A missing reading shows as "-", otherwise at most one decimal: "45.3 °C - CPU - Mix".
        /// </summary>
        protected void Update()
        {
            lock (_lock)
            {
                Value = _configurable.Value;

                var value = _temperatureUnitProvider.ConvertTemperatureToCurrentUnit(Value);
                DisplayValueAndUnit = (value.HasValue ? value.Value.ToString("0.#") : "-") + " " + (_temperatureUnitProvider.Unit == TemperatureUnit.Fahrenheit ? F : C);
                DisplayName = DisplayValueAndUnit + " - " + NickName + " - " + Origin;
            }
        }

        private void TemperatureUnitProvider_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITemperatureUnitProvider.Unit))
                Update();
        }

        private async Task ShowHelpDialog()
        {
            await DialogService.ShowDialog<MessageDialog>(GetHelpDialogMessage());
        }

        public virtual void Dispose()
        {
            ApplicationClock.Unsubscribe(Update);
            _temperatureUnitProvider.PropertyChanged -= TemperatureUnitProvider_PropertyChanged;
            _config.Dispose();
        }
    }
}
