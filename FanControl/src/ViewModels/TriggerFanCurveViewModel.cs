/*
 * Edits a trigger fan curve that has a load point and an idle point, each a fan speed and a
 * temperature, plus a response-time config and a selected temperature sensor. The view model acts
 * as its own config, because SerializeConfig returns this instance. Property setters go through
 * SetPropertyAndPushConfig or PushConfig. Changes inside the nested HysteresisConfigViewModel are
 * forwarded through a PropertyChanged subscription. A subscription to the application clock
 * refreshes CurrentCommandTarget from GetCommand. Dispose removes both subscriptions and disposes
 * the sensor repository and the setter before the base class.
 */
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace FanControl.ViewModels
{
    public partial class TriggerFanCurveViewModel : FanCurveViewModel<ITriggerFanCurveConfig>,
        ITriggerFanCurveConfig
    {
        private readonly IDispatcher _dispatcher;
        private readonly IApplicationClock _applicationClock;
        private readonly ObservableSensorRepository<ISensorSourceViewModel> _sensorRepository;
        /// <summary>
        /// Built with this view model's RaisePropertyChanged, so notifications it raises come from
        /// this instance.
        /// </summary>
        private readonly FromCollectionSetter _setter;
        private int _loadFanSpeed;
        private double _loadTemperature;
        private int _idleFanSpeed;
        private double _idleTemperature;
        private ISensorSource? _selectedTempSource;
        private HysteresisConfigViewModel? _responseTimeConfig;
        /// <summary>
        /// Null until the clock callback first runs, and null again whenever GetCommand returns
        /// null.
        /// </summary>
        private float? _currentCommandTarget;

        public TriggerFanCurveViewModel(
            IConfigurableFanCurve<ITriggerFanCurveConfig> configurable,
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

            // Fills the fields from the config before the clock subscription starts calling
            // UpdateCurrentCommandTarget.
            UpdateFromConfig(configurable.Config);
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
            // Evaluated once at construction and never updated, so it is true only if the initial
            // config had no selected temperature source.
            ShowParameters = configurable.Config.SelectedTempSource == null;
        }

        public bool ShowParameters { get; }

        public ITemperatureUnitProvider TemperatureUnitProvider { get; }

        public ObservableCollection<ISensorSourceViewModel> TempSources { get; }

        public int LoadFanSpeed
        {
            get => _loadFanSpeed;
            set => this.SetPropertyAndPushConfig(ref _loadFanSpeed, value);
        }
        public double LoadTemperature
        {
            get => _loadTemperature;
            set => this.SetPropertyAndPushConfig(ref _loadTemperature, value);
        }
        public int IdleFanSpeed
        {
            get => _idleFanSpeed;
            set => this.SetPropertyAndPushConfig(ref _idleFanSpeed, value);
        }
        public double IdleTemperature
        {
            get => _idleTemperature;
            set => this.SetPropertyAndPushConfig(ref _idleTemperature, value);
        }
        public HysteresisConfigViewModel? ResponseTimeConfig
        {
            get => _responseTimeConfig;
            // SetProperty returns false when the value is unchanged, so handlers are moved only on
            // a real change. This keeps exactly one PropertyChanged handler attached, and only to
            // the current config.
            private set
            {
                var oldConfig = _responseTimeConfig;
                if (SetProperty(ref _responseTimeConfig, value))
                {
                    if (oldConfig != null)
                        oldConfig.PropertyChanged -= ResponseTimeConfig_PropertyChanged;
                    if (_responseTimeConfig != null)
                        _responseTimeConfig.PropertyChanged += ResponseTimeConfig_PropertyChanged;
                }
            }
        }
        IResponseTimeConfig? ITriggerFanCurveConfig.ResponseTimeConfig => _responseTimeConfig;
        public ISensorSource? SelectedTempSource
        {
            get => _selectedTempSource;
            // Passes _setter the field assignment, the TempSources collection with Identifier as
            // the key, and PushConfig.
            set => _setter.SetPropertyAndDo<ISensorSourceViewModel, ISensorSource?>(v => _selectedTempSource = v, value, TempSources, t => t.Identifier, PushConfig);
        }
        ISensorId? ITempSource.SelectedTempSource => SelectedTempSource;
        public float? CurrentCommandTarget
        {
            get => _currentCommandTarget;
            private set => SetProperty(ref _currentCommandTarget, value);
        }
        /// <summary>
        /// Assigns backing fields directly, bypassing the property setters and their push calls, so
        /// loading a config does not write it straight back.
        /// </summary>
        protected override void DoUpdateFromConfig(ITriggerFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            _loadFanSpeed = config.LoadFanSpeed;
            _loadTemperature = config.LoadTemperature;
            _idleFanSpeed = config.IdleFanSpeed;
            _idleTemperature = config.IdleTemperature;

            // A config produced by SerializeConfig is this instance, so its ResponseTimeConfig is
            // the same object and is kept as is. Any other instance is wrapped in a new
            // HysteresisConfigViewModel through the setter, which moves the PropertyChanged
            // handler.
            if (!ReferenceEquals(config.ResponseTimeConfig, _responseTimeConfig))
                ResponseTimeConfig = new HysteresisConfigViewModel(config.ResponseTimeConfig);

            // A null source in the config leaves the current selection untouched rather than
            // clearing it.
            if (config.SelectedTempSource != null)
                _setter.SetProperty<ISensorSourceViewModel, ISensorId>(v => _selectedTempSource = v, config.SelectedTempSource, TempSources, t => t.Identifier, nameof(SelectedTempSource));
        }

        /// <summary>
        /// Returns the live view model itself, not a snapshot.
        /// </summary>
        protected override ITriggerFanCurveConfig SerializeConfig() => this;
        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
        {
            var dialog = new MessageViewModel(dispatcher, dialogService);
            dialog.Title = FanCurves.Trigger;
            dialog.Icon = MaterialDesignThemes.Wpf.PackIconKind.Pin;
            dialog.Text = TextFormatter.Paragraphs(FanCurves.TriggerIdleDescription,
                FanCurves.TriggerLoadDescription,
                TextFormatter.BulletPoints((Parameters.ResponseTime, Parameters.ResponseTimeDescription))
                );
            return dialog;
        }

        /// <summary>
        /// Any property change on the nested response-time config pushes the whole curve config.
        /// </summary>
        private void ResponseTimeConfig_PropertyChanged(object? sender, PropertyChangedEventArgs e)
        {
            PushConfig();
        }

        private void UpdateCurrentCommandTarget()
        {
            CurrentCommandTarget = GetCommand();
        }

        /// <summary>
        /// Detaches the response-time handler and the clock callback, so neither can run against a
        /// disposed instance.
        /// </summary>
        public override void Dispose()
        {
            if (_responseTimeConfig != null)
                _responseTimeConfig.PropertyChanged -= ResponseTimeConfig_PropertyChanged;
            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _sensorRepository.Dispose();
            _setter.Dispose();
            base.Dispose();
        }
    }
}
