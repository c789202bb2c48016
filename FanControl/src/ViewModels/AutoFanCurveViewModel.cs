/*
 * Each parameter is held in a field. DoUpdateFromConfig fills those fields from a config, and
 * because SerializeConfig returns the view model itself, the view model hands itself over whenever
 * the config is pushed. Each setter pushes the new value right away, and the temperature source is
 * matched against TempSources by identifier. A clock subscription refreshes CurrentCommandTarget
 * from the base class's GetCommand on every tick until Dispose removes it.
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
    /// <summary>
    /// View model for an auto curve, which steps the fan speed between its minimum and maximum until the temperature
    /// settles between the idle and load temperatures; it is also its own config.
    /// </summary>
    public class AutoFanCurveViewModel : FanCurveViewModel<IAutoFanCurveConfig>, IAutoFanCurveConfig
    {
        private readonly IApplicationClock _applicationClock;
        private readonly FromCollectionSetter _setter;
        private double _step;
        private double _deadband;
        private int _selectedResponseTime;
        private double _idleTemperature;
        private double _loadTemperature;
        private double _minFanSpeed;
        private double _maxFanSpeed;
        private ISensorSource _selectedTempSource;
        private float? _currentCommandTarget;

        public AutoFanCurveViewModel(
            IConfigurableFanCurve<IAutoFanCurveConfig> configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            ObservableCollection<ISensorSourceViewModel> tempSources,
            ITemperatureUnitProvider temperatureUnitProvider,
            IApplicationClock applicationClock,
            IDispatcher dispatcher)
            : base(configurable, validateName, deleteFanCurve, dialogService, dispatcher)
        {
            TempSources = tempSources;
            TemperatureUnitProvider = temperatureUnitProvider;
            _applicationClock = applicationClock;
            // The setter is given RaisePropertyChanged and the dispatcher's BeginInvoke for the
            // source selection it resolves.
            _setter = new FromCollectionSetter(RaisePropertyChanged, dispatcher.BeginInvoke);

            // The fields are filled from the current config before the clock subscription starts
            // ticks that read them.
            UpdateFromConfig(configurable.Config);
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
        }

        public ITemperatureUnitProvider TemperatureUnitProvider { get; }

        public ObservableCollection<ISensorSourceViewModel> TempSources { get; }

        public double Step
        {
            get => _step;
            set => SetPropertyAndPushConfig(ref _step, value);
        }

        public double Deadband
        {
            get => _deadband;
            set => SetPropertyAndPushConfig(ref _deadband, value);
        }

        public int SelectedResponseTime
        {
            get => _selectedResponseTime;
            set => SetPropertyAndPushConfig(ref _selectedResponseTime, value);
        }

        public double IdleTemperature
        {
            get => _idleTemperature;
            set => SetPropertyAndPushConfig(ref _idleTemperature, value);
        }

        public double LoadTemperature
        {
            get => _loadTemperature;
            set => SetPropertyAndPushConfig(ref _loadTemperature, value);
        }

        public double MinFanSpeed
        {
            get => _minFanSpeed;
            set => SetPropertyAndPushConfig(ref _minFanSpeed, value);
        }

        public double MaxFanSpeed
        {
            get => _maxFanSpeed;
            set => SetPropertyAndPushConfig(ref _maxFanSpeed, value);
        }

        public ISensorSource SelectedTempSource
        {
            get => _selectedTempSource;
            // The chosen source is looked up in TempSources by identifier, with PushConfig passed
            // along to run for it.
            set => _setter.SetPropertyAndDo<ISensorSourceViewModel, ISensorSource>(v => _selectedTempSource = v, value, TempSources, t => t.Identifier, PushConfig);
        }

        /// <summary>
        /// ITempSource sees the same selection, typed as an ISensorId.
        /// </summary>
        ISensorId ITempSource.SelectedTempSource => SelectedTempSource;

        public float? CurrentCommandTarget
        {
            get => _currentCommandTarget;
            // Private because only the clock tick sets it.
            private set => SetProperty(ref _currentCommandTarget, value);
        }

        protected override void DoUpdateFromConfig(IAutoFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            // Fields are written directly and skip the setters, so reading a config does not push
            // it back.
            _step = config.Step;
            _deadband = config.Deadband;
            _selectedResponseTime = config.SelectedResponseTime;
            _idleTemperature = config.IdleTemperature;
            _loadTemperature = config.LoadTemperature;
            _minFanSpeed = config.MinFanSpeed;
            _maxFanSpeed = config.MaxFanSpeed;

            // A config without a source keeps the current selection.
            if (config.SelectedTempSource != null)
                _setter.SetProperty<ISensorSourceViewModel, ISensorId>(v => _selectedTempSource = v, config.SelectedTempSource, TempSources, t => t.Identifier, nameof(SelectedTempSource));
        }

        /// <summary>
        /// The config is the live view model, so whatever its properties hold when it is read is
        /// what gets saved.
        /// </summary>
        protected override IAutoFanCurveConfig SerializeConfig() => this;

        /// <summary>
        /// The help shows the curve description, then one bullet each for step, deadband and
        /// response time.
        /// </summary>
        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
            => new MessageViewModel(dispatcher, dialogService)
            {
                Title = FanCurves.Auto,
                Icon = PackIconKind.LightningBoltOutline,
                Text = TextFormatter.Paragraphs(
                    FanCurves.AutoDescription,
                    TextFormatter.BulletPoints(
                        (Parameters.Step, Parameters.StepDescription),
                        (Parameters.Deadband, Parameters.DeadbandDescription),
                        (Parameters.ResponseTime, Parameters.ResponseTimeDescription))),
            };

        private void UpdateCurrentCommandTarget() => CurrentCommandTarget = GetCommand();

        public override void Dispose()
        {
            // Unsubscribing first stops ticks from reading the curve while its helpers are
            // disposed.
            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _setter.Dispose();
            base.Dispose();
        }
    }
}
