/*
 * Card and graph-dialog model for a curve built from points. The dialog edits Points, an
 * ObservableCollection. Every change to it copies the collection into an array snapshot and pushes
 * the config, and the config interface exposes that snapshot instead of the live collection. The
 * three limits are pushed on each set, and hysteresis edits are relayed from the child view
 * model's PropertyChanged. The temperature source is resolved against the shared source list
 * through a FromCollectionSetter. On each clock tick the card reads the curve's command and
 * current graph point for display, and Dispose undoes every subscription made here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.Domain.FanCurves;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;
using FanControl.Views;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels
{
    /// <summary>
    /// View model for a graph curve: points (temperature, command) joined by straight lines, edited in the graph
    /// dialog. It is also its own config; every edit of the points is pushed as a new list.
    /// </summary>
    public class GraphFanCurveViewModel : FanCurveViewModel<IGraphFanCurveConfig>, IGraphFanCurveConfig
    {
        private readonly IConfigurableGraphFanCurve _graph;
        private readonly IApplicationClock _applicationClock;
        /// <summary>
        /// Resolves the selected temperature source against TempSources. It is built with
        /// RaisePropertyChanged and the dispatcher's BeginInvoke, and it is disposed in Dispose.
        /// </summary>
        private readonly FromCollectionSetter _setter;
        private double _minimumTemperature;
        private double _maximumTemperature;
        private int _maximumCommand;
        private HysteresisConfigViewModel _hysteresisConfig;
        private ISensorSource _selectedTempSource;
        private float? _currentCommandTarget;
        private Point? _currentGraphPoint;
        private int _selectedIndex = -1;
        /// <summary>
        /// The points as the engine reads them, from its own thread: a copy made after each edit.
        /// </summary>
        private IReadOnlyList<Point> _pointsSnapshot = Array.Empty<Point>();

        public GraphFanCurveViewModel(
            IConfigurableGraphFanCurve configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            ObservableCollection<ISensorSourceViewModel> tempSources,
            ITemperatureUnitProvider temperatureUnitProvider,
            IApplicationClock applicationClock,
            IDispatcher dispatcher)
            : base(configurable, validateName, deleteFanCurve, dialogService, dispatcher)
        {
            _graph = configurable;
            TempSources = tempSources;
            TemperatureUnitProvider = temperatureUnitProvider;
            _applicationClock = applicationClock;
            _setter = new FromCollectionSetter(RaisePropertyChanged, dispatcher.BeginInvoke);
            Points = new ObservableCollection<Point>();
            EditCommand = new AsyncCommand(Edit);

            // Config is loaded before the CollectionChanged handler is attached, so filling Points
            // with the initial points does not push the config once per point. The clock is
            // subscribed last, after all state is set.
            UpdateFromConfig(configurable.Config);
            Points.CollectionChanged += Points_CollectionChanged;
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
        }

        public ITemperatureUnitProvider TemperatureUnitProvider { get; }

        public ObservableCollection<ISensorSourceViewModel> TempSources { get; }

        /// <summary>
        /// Opens the graph dialog on this curve.
        /// </summary>
        public ICommand EditCommand { get; }

        public ObservableCollection<Point> Points { get; }

        /// <summary>
        /// The point selected on the graph; -1 for none.
        /// </summary>
        public int SelectedIndex
        {
            get => _selectedIndex;
            set => SetProperty(ref _selectedIndex, value);
        }

        /// <summary>
        /// Config readers get the last array copy, never the live collection the dialog is editing.
        /// </summary>
        IReadOnlyList<Point> IGraphFanCurveConfig.Points => _pointsSnapshot;

        public double MinimumTemperature
        {
            get => _minimumTemperature;
            set => SetPropertyAndPushConfig(ref _minimumTemperature, value);
        }

        public double MaximumTemperature
        {
            get => _maximumTemperature;
            set => SetPropertyAndPushConfig(ref _maximumTemperature, value);
        }

        public int MaximumCommand
        {
            get => _maximumCommand;
            set => SetPropertyAndPushConfig(ref _maximumCommand, value);
        }

        public HysteresisConfigViewModel HysteresisConfig
        {
            get => _hysteresisConfig;
            private set
            {
                var old = _hysteresisConfig;
                // Subscriptions are swapped only when the value really changes. The old child is
                // unhooked first, so a replaced hysteresis view model can no longer push this
                // curve's config.
                if (!SetProperty(ref _hysteresisConfig, value))
                    return;

                if (old != null)
                    old.PropertyChanged -= HysteresisConfig_PropertyChanged;

                if (_hysteresisConfig != null)
                    _hysteresisConfig.PropertyChanged += HysteresisConfig_PropertyChanged;
            }
        }

        IHysteresisConfig IGraphFanCurveConfig.HysteresisConfig => _hysteresisConfig;

        public ISensorSource SelectedTempSource
        {
            get => _selectedTempSource;
            // Unlike the other setters, the source goes through FromCollectionSetter with the
            // TempSources list and each entry's Identifier, and PushConfig is the action handed to
            // it.
            set => _setter.SetPropertyAndDo<ISensorSourceViewModel, ISensorSource>(v => _selectedTempSource = v, value, TempSources, t => t.Identifier, PushConfig);
        }

        ISensorId ITempSource.SelectedTempSource => SelectedTempSource;

        public float? CurrentCommandTarget
        {
            get => _currentCommandTarget;
            private set => SetProperty(ref _currentCommandTarget, value);
        }

        /// <summary>
        /// The point of the graph at the current temperature, highlighted on the graph.
        /// </summary>
        public Point? CurrentGraphPoint
        {
            get => _currentGraphPoint;
            private set => SetProperty(ref _currentGraphPoint, value);
        }

        protected override void DoUpdateFromConfig(IGraphFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            _minimumTemperature = config.MinimumTemperature;
            _maximumTemperature = config.MaximumTemperature;
            _maximumCommand = config.MaximumCommand;

            // When the config is this object, config.HysteresisConfig is _hysteresisConfig itself,
            // so reloading keeps the same child and its subscription. Only a different instance
            // gets a new wrapper.
            if (!ReferenceEquals(config.HysteresisConfig, _hysteresisConfig))
                HysteresisConfig = new HysteresisConfigViewModel(config.HysteresisConfig);

            // Points are copied only from another config; when the config is this object, Points
            // already holds them.
            if (!ReferenceEquals(config, this))
            {
                // A config with null Points gives an empty list.
                _pointsSnapshot = config.Points?.ToArray() ?? Array.Empty<Point>();
                Points.Clear();
                foreach (var point in _pointsSnapshot)
                {
                    Points.Add(point);
                }
            }

            // A config with no source leaves the current selection unchanged. Here the source is
            // set with nameof(SelectedTempSource) and without PushConfig, which the public setter
            // passes.
            if (config.SelectedTempSource != null)
                _setter.SetProperty<ISensorSourceViewModel, ISensorId>(v => _selectedTempSource = v, config.SelectedTempSource, TempSources, t => t.Identifier, nameof(SelectedTempSource));
        }

        protected override IGraphFanCurveConfig SerializeConfig() => this;

        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
            => new MessageViewModel(dispatcher, dialogService)
            {
                Title = FanCurves.Graph,
                Icon = PackIconKind.SineWave,
                Text = TextFormatter.Paragraphs(
                    FanCurves.GraphDescription,
                    TextFormatter.BulletPoints(
                        FanCurves.GraphLeftClick,
                        FanCurves.GraphRightClick,
                        FanCurves.GraphClickAndDrag),
                    TextFormatter.BulletPoints(
                        (Parameters.Hysteresis, Parameters.HysteresisDescription),
                        (Parameters.ResponseTime, Parameters.ResponseTimeDescription))),
            };

        private async Task Edit()
        {
            // Awaits the graph dialog, with this curve as the object it edits. Point changes made
            // there arrive through Points_CollectionChanged.
            await _dialogService.ShowDialog<GraphDialog>(this);
        }

        private void Points_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The copy is taken before pushing, so the pushed config already exposes the new
            // points. Each add, remove, move or replace pushes once.
            _pointsSnapshot = Points.ToArray();
            PushConfig();
        }

        private void HysteresisConfig_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PushConfig();
        }

        private void UpdateCurrentCommandTarget()
        {
            // Runs on each clock tick. The command comes from GetCommand, and the highlighted
            // point comes from the domain curve.
            CurrentCommandTarget = GetCommand();
            CurrentGraphPoint = _graph.CurrentGraphPoint;
        }

        public override void Dispose()
        {
            // Every subscription made in the constructor or by the HysteresisConfig setter is
            // undone before the base is disposed.
            if (_hysteresisConfig != null)
                _hysteresisConfig.PropertyChanged -= HysteresisConfig_PropertyChanged;

            Points.CollectionChanged -= Points_CollectionChanged;
            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _setter.Dispose();
            base.Dispose();
        }
    }
}
