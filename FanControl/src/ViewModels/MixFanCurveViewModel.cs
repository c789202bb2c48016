/*
 * Edits a mix fan curve that combines several other curves with a chosen MixFunction. Each
 * selected curve is held in a MixItemViewModel, which wraps the live curve view model when one
 * with the same Name exists in the shared available list and forwards that curve's CommandMode
 * changes here. Loading a config rebuilds the item list, while adding, removing or changing the
 * function pushes config, with the view model itself serving as the config. CommandMode is read
 * from the first selected curve and cannot be set, and a clock subscription refreshes
 * CurrentCommandTarget until Dispose.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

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
    public partial class MixFanCurveViewModel : FanCurveViewModel<IMixFanCurveConfig>, IMixFanCurveConfig
    {
        private readonly IDispatcher _dispatcher;
        private readonly IApplicationClock _applicationClock;
        private readonly IConfigurableMixFanCurve _mix;
        /// <summary>
        /// Every MixFunction enum value, built once per instance for selection.
        /// </summary>
        public IReadOnlyCollection<MixFunction> AvailableMixFunctions { get; }
            = Enum.GetValues(typeof(MixFunction))
            .Cast<MixFunction>()
            .ToArray();

        private readonly ObservableCollection<IFanCurveViewModel> _availableFanCurves;
        private readonly ObservableCollection<MixItemViewModel> _selectedFanCurves;
        private MixFunction _selectedMixFunction;
        private float? _currentCommandTarget;

        public MixFanCurveViewModel(
            IConfigurableMixFanCurve configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            ObservableCollection<IFanCurveViewModel> availableFanCurves,
            IApplicationClock applicationClock,
            IDispatcher dispatcher)
            : base(configurable, validateName, deleteFanCurve, dialogService, dispatcher)
        {
            _dispatcher = dispatcher;
            _mix = configurable;
            _availableFanCurves = availableFanCurves;
            // The available list is shared, so this handler is removed again in Dispose; each
            // change there reruns UpdateSelectedFromWanted.
            _availableFanCurves.CollectionChanged += AvailableFanCurves_CollectionChanged;
            _applicationClock = applicationClock;

            _selectedFanCurves = new ObservableCollection<MixItemViewModel>();
            UpdateFromConfig(configurable.Config);
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
        }

        private void AvailableFanCurves_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            UpdateSelectedFromWanted();
        }

        public ObservableCollection<IFanCurveViewModel> FanCurves => _availableFanCurves;

        public ObservableCollection<MixItemViewModel> SelectedFanCurvesView => _selectedFanCurves;

        /// <summary>
        /// Builds a new list on every read, in the same order as the displayed items.
        /// </summary>
        IReadOnlyList<IFanCurveId> IMixFanCurveConfig.SelectedFanCurves => _selectedFanCurves.Select(x => x.FanCurve).ToList();

        public MixFunction SelectedMixFunction
        {
            get => _selectedMixFunction;
            set => SetPropertyAndPushConfig(ref _selectedMixFunction, value);
        }

        public float? CurrentCommandTarget
        {
            get => _currentCommandTarget;
            private set => SetProperty(ref _currentCommandTarget, value);
        }

        protected override void DoUpdateFromConfig(IMixFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            _selectedMixFunction = config.SelectedMixFunction;

            // Old items are unhooked and disposed before Clear so they stop listening to their fan
            // curves' PropertyChanged and can't raise CommandModeChanged into this view model
            // afterwards.
            foreach (var item in _selectedFanCurves)
            {
                item.CommandModeChanged -= OnSelectedCurveCommandModeChanged;
                item.Dispose();
            }

            _selectedFanCurves.Clear();

            if (config.SelectedFanCurves != null)
            {
                // Null ids are skipped, and duplicate ids produce one item each.
                foreach (var fanCurveId in config.SelectedFanCurves.Where(fc => fc != null))
                {
                    // Matched by Name, with the first hit winning; when no available curve has
                    // that name, the bare id is wrapped, so its item gets no PropertyChanged
                    // forwarding and its FanCurveCommand is null unless the id itself implements
                    // IFanCurveCommand.
                    var fc = _availableFanCurves.FirstOrDefault(fc => fc.Name == fanCurveId.Name);

                    var mixItem = new MixItemViewModel(_dispatcher, fc ?? fanCurveId, RemoveFanCurve);
                    mixItem.CommandModeChanged += OnSelectedCurveCommandModeChanged;
                    _selectedFanCurves.Add(mixItem);
                }
            }

            // For option re-population after loading config 
            UpdateSelectedFromWanted();
        }

        protected override IMixFanCurveConfig SerializeConfig() => this;

        /// <summary>
        /// Walks depth-first and yields each nested mix config before that config's own nested
        /// mixes: if A selects mix B, which selects mix C, A yields B and then C. Entries that
        /// aren't mix configs are passed over without descending.
        /// </summary>
        private static IEnumerable<IMixFanCurveConfig> GetMixedRecursive(IMixFanCurveConfig mixFanCurve)
        {
            foreach (var fanCurve in mixFanCurve.SelectedFanCurves)
            {
                if (fanCurve is IMixFanCurveConfig nestedMixFanCurve)
                {
                    yield return nestedMixFanCurve;

                    foreach (var recursiveNestedMixFanCurve in GetMixedRecursive(nestedMixFanCurve))
                    {
                        yield return recursiveNestedMixFanCurve;
                    }
                }
            }
        }

        private void ShowError(IFanCurveId fanCurve)
        {
            // A null id shows nothing; otherwise an error dialog names the curve.
            if (fanCurve == default)
                return;

            _dialogService.ShowDialog<MessageDialog>(MessageViewModel.Error(_dispatcher, _dialogService, string.Format(Resources.FanCurves.CantBeAddedToMix, fanCurve.Name)));
        }

        private void AddFanCurve(IFanCurveId value)
        {
            if (value == default)
                return;

            // value must name a curve in the available list, because with no match fc is null and
            // the MixItemViewModel constructor throws. On success, the item is appended and the
            // config is pushed.
            var fc = _availableFanCurves.FirstOrDefault(fc => fc.Name == value.Name);

            var mixItem = new MixItemViewModel(_dispatcher, fc, RemoveFanCurve);
            mixItem.CommandModeChanged += OnSelectedCurveCommandModeChanged;
            _selectedFanCurves.Add(mixItem);
            PushConfig();
        }

        private void RemoveFanCurve(IFanCurveId fanCurve)
        {
            // Matches by reference, not by name, and removes only the first match, so a curve
            // selected twice needs two removals; when nothing matches, no config is pushed.
            var toRemove = _selectedFanCurves.FirstOrDefault(fc => fc.FanCurve == fanCurve);
            if (toRemove != null)
            {
                toRemove.CommandModeChanged -= OnSelectedCurveCommandModeChanged;
                toRemove.Dispose();
                _selectedFanCurves.Remove(toRemove);
                PushConfig();
            }
        }

        /// <summary>
        /// Raised whenever any selected item reports a CommandMode change, since the mode shown for
        /// this curve is read from the items.
        /// </summary>
        private void OnSelectedCurveCommandModeChanged() => RaisePropertyChanged(nameof(CommandMode));

        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
            => new MessageViewModel(dispatcher, dialogService)
            {
                Title = Resources.FanCurves.Mix,
                Icon = PackIconKind.ChartMultiline,
                Text = Resources.FanCurves.MixDescription
            };

        public override void Dispose()
        {
            // Detaches from the clock and the shared list, then unhooks and disposes every item
            // before base teardown.
            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _availableFanCurves.CollectionChanged -= AvailableFanCurves_CollectionChanged;

            foreach (var item in _selectedFanCurves)
            {
                item.CommandModeChanged -= OnSelectedCurveCommandModeChanged;
                item.Dispose();
            }

            base.Dispose();
        }

        protected override CommandMode GetCommandMode()
        {
            // An empty mix reports the default mode; otherwise the first item decides, falling
            // back to the default when that item isn't an IFanCurveCommand.
            if (_selectedFanCurves.Count == 0)
            {
                return default;
            }

            return _selectedFanCurves[0].FanCurveCommand?.CommandMode ?? default;
        }

        protected override bool SetCommandMode(Func<CommandMode, bool> setMode, CommandMode value)
        {
            // Can't change the mode of mix curves
            return false;
        }
    }

    /// <summary>
    /// A curve id carrying only a name.
    /// </summary>
    internal class MixFanCurveId : IFanCurveId
    {
        public MixFanCurveId(string name)
        {
            Name = name;
        }

        public string Name { get; }
    }

    /// <summary>
    /// Wraps one entry of a mix list. When the entry is also a curve view model, the item listens
    /// to its PropertyChanged and raises CommandModeChanged until disposed; Remove hands the entry
    /// back to the owner's callback.
    /// </summary>
    public class MixItemViewModel : ViewModel, IDisposable
    {
        private IFanCurveId _fanCurve;
        private bool _used;
        private IFanCurveViewModel _fanCurveViewModel;

        public event Action CommandModeChanged;

        public MixItemViewModel(IDispatcher dispatcher, IFanCurveId fanCurve, Action<IFanCurveId> remove)
            : base(dispatcher)
        {
            // A null entry is rejected with an exception, so every item has a FanCurve from
            // construction on.
            FanCurve = fanCurve ?? throw new Exception("Mix: null fan curve added");
            _fanCurveViewModel = FanCurve as IFanCurveViewModel;
            // The lambda reads FanCurve when it runs, so it passes whichever entry is current at
            // that moment.
            Remove = new Command(() => remove(FanCurve));

            if (_fanCurveViewModel != null)
            {
                _fanCurveViewModel.PropertyChanged += OnFanCurvePropertyChanged;
            }
        }

        private void OnFanCurvePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // A null or empty property name means all properties changed, so it is treated as a
            // possible CommandMode change too.
            if (e.PropertyName == nameof(IFanCurveViewModel.CommandMode) || string.IsNullOrEmpty(e.PropertyName))
            {
                CommandModeChanged?.Invoke();
            }
        }

        public IFanCurveId FanCurve
        {
            get => _fanCurve;
            set
            {
                _fanCurve = value;
                // Keeps FanCurveCommand in step with the entry: it is null when the entry doesn't
                // implement IFanCurveCommand.
                FanCurveCommand = value as IFanCurveCommand;
            }
        }

        public IFanCurveCommand FanCurveCommand { get; private set; }

        public System.Windows.Input.ICommand Remove { get; }

        public bool Used
        {
            get => _used;
            set => SetProperty(ref _used, value);
        }

        public void Dispose()
        {
            if (_fanCurveViewModel != null)
            {
                _fanCurveViewModel.PropertyChanged -= OnFanCurvePropertyChanged;
                // Clearing the field makes a second Dispose call do nothing.
                _fanCurveViewModel = null;
            }
        }
    }
}
