/*
 * Edits a linear fan curve: a fan speed range mapped onto a temperature range read from one
 * selected temperature sensor, plus a hysteresis setting. The view model implements
 * ILinearFanCurveConfig itself, so SerializeConfig returns this, and each accepted edit goes
 * through SetPropertyAndPushConfig or PushConfig. DoUpdateFromConfig loads a config by writing
 * fields directly. A clock subscription refreshes CurrentCommandTarget from GetCommand until
 * Dispose detaches it.
 */
using System;
using System.Collections.ObjectModel;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels
{
    public class LinearFanCurveViewModel : FanCurveViewModel<ILinearFanCurveConfig>, ILinearFanCurveConfig
    {
        private readonly IDispatcher _dispatcher;
        private readonly IApplicationClock _applicationClock;
        private readonly ObservableSensorRepository<ISensorSourceViewModel> _sensorRepository;
        private readonly FromCollectionSetter _setter;
        private int _minimumFanSpeed;
        private int _maximumFanSpeed;
        private double _minimumTemperature;
        private double _maximumTemperature;
        private ISensorSource _selectedTempSource;
        private HysteresisConfigViewModel _hysteresisConfig;
        private float? _currentCommandTarget;

        public LinearFanCurveViewModel(
            IConfigurableFanCurve<ILinearFanCurveConfig> configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            ObservableCollection<ISensorSourceViewModel> tempSources,
            ITemperatureUnitProvider temperatureUnitProvider,
            IApplicationClock applicationClock,
            IDispatcher dispatcher)
            : base(configurable, validateName, deleteFanCurve, dialogService, dispatcher)
        {
            _dispatcher = dispatcher;
            TempSources = tempSources;
            TemperatureUnitProvider = temperatureUnitProvider;
            _applicationClock = applicationClock;
            _sensorRepository = new ObservableSensorRepository<ISensorSourceViewModel>(TempSources);
            _setter = new FromCollectionSetter(RaisePropertyChanged);
            // TempSources and _setter must already be assigned here because loading the config
            // resolves the selected sensor through them; the clock subscription comes afterwards,
            // so no refresh runs before the fields are loaded.
            UpdateFromConfig(configurable.Config);
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
            // Fixed at construction: true only when the loaded config had no sensor selected, and
            // later selections don't change it.
            ShowParameters = configurable.Config.SelectedTempSource == null;
        }

        public bool ShowParameters { get; }

        public ITemperatureUnitProvider TemperatureUnitProvider { get; }

        public ObservableCollection<ISensorSourceViewModel> TempSources { get; }

        public int MinimumFanSpeed
        {
            get => _minimumFanSpeed;
            set
            {
                // Keeps the minimum strictly below the maximum: with a maximum of 100, setting 100
                // or more is silently ignored and nothing is pushed, while 99 is stored and
                // pushed.
                if (value >= _maximumFanSpeed)
                {
                    return;
                }

                SetPropertyAndPushConfig(ref _minimumFanSpeed, value);
            }
        }

        public int MaximumFanSpeed
        {
            get => _maximumFanSpeed;
            set
            {
                // Mirror rule: with a minimum of 20, any value of 20 or less is ignored.
                if (value <= _minimumFanSpeed)
                {
                    return;
                }

                SetPropertyAndPushConfig(ref _maximumFanSpeed, value);
            }
        }

        public double MinimumTemperature
        {
            get => _minimumTemperature;
            set
            {
                // Same strict ordering for temperatures; because these are doubles, 59.9 is
                // accepted below a maximum of 60 but 60 is not.
                if (value >= _maximumTemperature)
                {
                    return;
                }

                SetPropertyAndPushConfig(ref _minimumTemperature, value);
            }
        }

        public double MaximumTemperature
        {
            get => _maximumTemperature;
            set
            {
                if (value <= _minimumTemperature)
                {
                    return;
                }

                SetPropertyAndPushConfig(ref _maximumTemperature, value);
            }
        }

        public HysteresisConfigViewModel HysteresisConfig
        {
            get => _hysteresisConfig;
            private set
            {
                // The old instance is captured before SetProperty replaces it so that its handler
                // can be removed; otherwise a replaced hysteresis view model would keep pushing
                // this curve's config. When SetProperty reports no change, the subscriptions stay
                // as they are.
                var old = _hysteresisConfig;
                if (!SetProperty(ref _hysteresisConfig, value))
                {
                    return;
                }

                if (old != null)
                {
                    old.PropertyChanged -= HysteresisConfig_PropertyChanged;
                }

                if (_hysteresisConfig != null)
                {
                    _hysteresisConfig.PropertyChanged += HysteresisConfig_PropertyChanged;
                }
            }
        }

        /// <summary>
        /// The explicit interface members expose the view-model-typed values under the config
        /// interface types, which lets this object serve as its own serialized config.
        /// </summary>
        IHysteresisConfig ILinearFanCurveConfig.HysteresisConfig => _hysteresisConfig;

        public ISensorSource SelectedTempSource
        {
            get => _selectedTempSource;
            // The setter is given TempSources with an Identifier selector and PushConfig as the
            // follow-up action.
            set => _setter.SetPropertyAndDo(v => _selectedTempSource = v, value, TempSources, t => t.Identifier, PushConfig);
        }

        ISensorId ITempSource.SelectedTempSource => SelectedTempSource;

        public float? CurrentCommandTarget
        {
            get => _currentCommandTarget;
            private set => SetProperty(ref _currentCommandTarget, value);
        }

        protected override void DoUpdateFromConfig(ILinearFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            // Fields are written directly instead of through the guarded properties: loading a
            // minimum of 70 while the old maximum is 60 would otherwise be rejected, and a load
            // pushes no config.
            _minimumFanSpeed = config.MinimumFanSpeed;
            _maximumFanSpeed = config.MaximumFanSpeed;
            _minimumTemperature = config.MinimumTemperature;
            _maximumTemperature = config.MaximumTemperature;

            // When the config passed is this view model itself, the reference matches and the
            // existing wrapper and its subscription are kept; otherwise a new wrapper goes through
            // the setter, which moves the PropertyChanged handler.
            if (!ReferenceEquals(config.HysteresisConfig, _hysteresisConfig))
                HysteresisConfig = new HysteresisConfigViewModel(config.HysteresisConfig);

            // A config without a sensor leaves the current selection in place; with one, it is
            // matched in TempSources by Identifier, and unlike the public setter, no PushConfig is
            // passed.
            if (config.SelectedTempSource != null)
                _setter.SetProperty<ISensorSourceViewModel, ISensorId>(v => _selectedTempSource = v, config.SelectedTempSource, TempSources, t => t.Identifier, nameof(SelectedTempSource));
        }

        protected override ILinearFanCurveConfig SerializeConfig() => this;

        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
            => new MessageViewModel(dispatcher, dialogService)
            {
                Title = FanCurves.Linear,
                Icon = PackIconKind.ChartLineVariant,
                Text = TextFormatter.Paragraphs(
                    FanCurves.LinearMinimumDescription,
                    FanCurves.LinearMaximumDescription,
                    TextFormatter.BulletPoints(
                        (Parameters.Hysteresis, Parameters.HysteresisDescription),
                        (Parameters.ResponseTime, Parameters.ResponseTimeDescription))),
            };

        private void HysteresisConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any hysteresis edit, whatever the property, pushes the whole curve config.
            PushConfig();
        }

        /// <summary>
        /// Runs on each application clock tick and stores the base GetCommand result for display.
        /// </summary>
        private void UpdateCurrentCommandTarget() => CurrentCommandTarget = GetCommand();

        public override void Dispose()
        {
            // Handlers and the clock subscription are removed before base.Dispose so that no
            // callback reaches this instance after teardown.
            if (_hysteresisConfig != null)
            {
                _hysteresisConfig.PropertyChanged -= HysteresisConfig_PropertyChanged;
            }

            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _sensorRepository.Dispose();
            _setter.Dispose();
            base.Dispose();
        }
    }
}
