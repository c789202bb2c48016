/*
 * Fields mirror the control's config. A setter changes its field, then PushConfig sends the card
 * as the new config through ConfigSync. UpdateFromConfig goes the other way, writing the fields
 * from a config inside a read during which pushing is suppressed. BatchConfigChanges holds pushes
 * back so several edits leave as one; ManualValueController relies on this for the calibration and
 * pairing tasks. Fan curve and paired sensor selections are looked up in the shared collections. A
 * clock subscription copies the control's live readings into the read-only properties and rebuilds
 * DisplayName on each tick.
 */
using System;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;

namespace FanControl.ViewModels
{
    /// <summary>
    /// A control card: which curve drives the fan (or a manual value), the limits and steps applied to the command,
    /// the paired speed sensor and the calibration. The card is its control's config: every edit is pushed to the
    /// domain control, which applies it on its next update. The live command and the override/avoid states follow
    /// the clock.
    /// </summary>
    public class ControlViewModel : ViewModel, ISensorSourceViewModel, IControlConfig, IDisposable
    {
        private readonly IConfigurableControl _control;
        private readonly ObservableCollection<IFanCurveViewModel> _fanCurves;
        private readonly ObservableCollection<FanSensorViewModel> _fanSensors;
        private readonly IApplicationClock _applicationClock;
        private readonly IControlUtilities _controlUtilities;
        private readonly IDispatcher _dispatcher;
        private readonly FromCollectionSetter _setter;

        private string _nickName;
        private bool _isHidden;
        private bool _enable;
        private bool _manualControl;
        private int _manualControlValue;
        private IFanCurveViewModel _selectedFanCurve;
        private float _selectedOffset;
        private int _minimumPercent;
        private int _selectedStart;
        private int _selectedStop;
        private float _selectedCommandStepUp;
        private float _selectedCommandStepDown;
        private bool _forceApply;
        private CalibrationPoint[] _calibration;
        private ISensorSource _pairedFanSensor;
        private float? _value;
        private float? _currentCommand;
        private bool _externalSourceOverride;
        private bool _inAvoidMode;
        private string _displayName;

        /// <summary>
        /// Given UpdateFromConfig and the card itself; its IsReading flag tells PushConfig when a
        /// read is in progress.
        /// </summary>
        private readonly ConfigSync<IControlConfig> _config;
        /// <summary>
        /// Nesting depth of the open BatchConfigChanges handles; _pushPending records that an edit
        /// arrived while the depth was above zero.
        /// </summary>
        private int _batchDepth;
        private bool _pushPending;

        public ControlViewModel(
            IConfigurableControl control,
            ObservableCollection<IFanCurveViewModel> fanCurves,
            ObservableCollection<FanSensorViewModel> fanSensors,
            IApplicationClock applicationClock,
            IControlUtilities controlUtilities,
            IDispatcher dispatcher)
            : base(dispatcher)
        {
            _control = control;
            _fanCurves = fanCurves;
            _fanSensors = fanSensors;
            _applicationClock = applicationClock;
            _controlUtilities = controlUtilities;
            _dispatcher = dispatcher;
            _setter = new FromCollectionSetter(RaisePropertyChanged, dispatcher.BeginInvoke);
            ManualController = new ManualValueController(this, dispatcher);

            PairCommand = new AsyncCommand(Pair);
            // Removal goes through the same setter as a selection, so it is pushed the same way.
            RemovePairedFanSensorCommand = new Command(() => PairedFanSensor = null);
            CalibrateCommand = new AsyncCommand(Calibrate);
            ForceApplyCommand = new AsyncCommand(AskForceApply);

            // Must exist before the first UpdateFromConfig, which reads through it.
            _config = new ConfigSync<IControlConfig>(control, dispatcher, UpdateFromConfig, () => this);
            UpdateFromConfig(control.Config);

            // Subscribed last, so the first tick finds every field filled.
            _applicationClock.Subscribe(Update);
        }

        /// <summary>
        /// The hardware control the engine drives; the pairing and calibration tasks set and reset it directly.
        /// </summary>
        public IConfigurableControl ControlSensor => _control;

        /// <summary>
        /// Puts the control in manual mode at a value, from any thread.
        /// </summary>
        public ManualValueController ManualController { get; }

        public ObservableCollection<IFanCurveViewModel> FanCurves => _fanCurves;

        public ObservableCollection<FanSensorViewModel> FanSensors => _fanSensors;

        public ICommand PairCommand { get; }

        public ICommand RemovePairedFanSensorCommand { get; }

        public ICommand CalibrateCommand { get; }

        public ICommand ForceApplyCommand { get; }

        public string Identifier => _control.Identifier;

        public string Name => _control.Name;

        public string Origin => _control.Origin;

        public BackendSensorType Type => _control.Type;

        /// <summary>
        /// A blank nickname goes back to the control's name.
        /// </summary>
        public string NickName
        {
            get => _nickName;
            set => SetPropertyAndPushConfig(ref _nickName, string.IsNullOrWhiteSpace(value) ? Name : value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetPropertyAndPushConfig(ref _isHidden, value);
        }

        public bool Enable
        {
            get => _enable;
            set => SetPropertyAndPushConfig(ref _enable, value);
        }

        public bool ManualControl
        {
            get => _manualControl;
            set => SetPropertyAndPushConfig(ref _manualControl, value);
        }

        public int ManualControlValue
        {
            get => _manualControlValue;
            set => SetPropertyAndPushConfig(ref _manualControlValue, value);
        }

        /// <summary>
        /// Resolved by name among the fan curves, so the selection follows a curve that is rebuilt. A curve in RPM
        /// mode needs a valid calibration; without one the user is told.
        /// </summary>
        public IFanCurveViewModel SelectedFanCurve
        {
            get => _selectedFanCurve;
            set
            {
                // The curve is resolved first; the calibration check below only warns and never
                // blocks the selection.
                _setter.SetPropertyAndDo(v => _selectedFanCurve = v, value, _fanCurves, x => x.Name, PushConfig);

                // The dialog is started and not awaited, so the setter returns at once.
                if (value != null && value.CommandMode == CommandMode.RPM && !_calibration.IsValidCalibration())
                    _ = _controlUtilities.ShowInvalidCalibrationDialog(this, value);
            }
        }

        IFanCurveId IControlConfig.SelectedFanCurve => _selectedFanCurve;

        public float SelectedOffset
        {
            get => _selectedOffset;
            set => SetPropertyAndPushConfig(ref _selectedOffset, value);
        }

        public int MinimumPercent
        {
            get => _minimumPercent;
            set => SetPropertyAndPushConfig(ref _minimumPercent, value);
        }

        public int SelectedStart
        {
            get => _selectedStart;
            set => SetPropertyAndPushConfig(ref _selectedStart, value);
        }

        public int SelectedStop
        {
            get => _selectedStop;
            set => SetPropertyAndPushConfig(ref _selectedStop, value);
        }

        public float SelectedCommandStepUp
        {
            get => _selectedCommandStepUp;
            set => SetPropertyAndPushConfig(ref _selectedCommandStepUp, value);
        }

        public float SelectedCommandStepDown
        {
            get => _selectedCommandStepDown;
            set => SetPropertyAndPushConfig(ref _selectedCommandStepDown, value);
        }

        public bool ForceApply
        {
            get => _forceApply;
            set => SetPropertyAndPushConfig(ref _forceApply, value);
        }

        public CalibrationPoint[] Calibration
        {
            get => _calibration;
            // IsCalibrated depends on the calibration, so it is announced along with it before the
            // config goes out.
            set => SetPropertyAndDo(ref _calibration, value, () =>
            {
                RaisePropertyChanged(nameof(IsCalibrated));
                PushConfig();
            });
        }

        /// <summary>
        /// Computed on every read from the stored points, with the same check the curve selection
        /// uses.
        /// </summary>
        public bool IsCalibrated => _calibration.IsValidCalibration();

        /// <summary>
        /// Resolved by identifier among the speed sensors.
        /// </summary>
        public ISensorSource PairedFanSensor
        {
            get => _pairedFanSensor;
            set => _setter.SetPropertyAndDo(v => _pairedFanSensor = v, value, _fanSensors, x => x.Identifier, PushConfig);
        }

        ISensorId IControlConfig.PairedFanSensor => _pairedFanSensor;

        /// <summary>
        /// The control's output [%].
        /// </summary>
        public float? Value
        {
            get => _value;
            // Private setters: these values come only from the control, through Update.
            private set => SetProperty(ref _value, value);
        }

        /// <summary>
        /// The command the engine applies now; null while the control is released.
        /// </summary>
        public float? CurrentCommand
        {
            get => _currentCommand;
            private set => SetProperty(ref _currentCommand, value);
        }

        /// <summary>
        /// Something else sets the control: the command does not stick or the paired fan does not follow it.
        /// </summary>
        public bool ExternalSourceOverride
        {
            get => _externalSourceOverride;
            private set => SetProperty(ref _externalSourceOverride, value);
        }

        public bool InAvoidMode
        {
            get => _inAvoidMode;
            private set => SetProperty(ref _inAvoidMode, value);
        }

        public string DisplayName
        {
            get => _displayName;
            private set => SetProperty(ref _displayName, value);
        }

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Until the returned handle is disposed, edits are pushed to the control once, together.
        /// </summary>
        public IDisposable BatchConfigChanges()
        {
            // For example, opening a handle makes the depth 1. Setting ManualControl and then
            // ManualControlValue each finds the depth above zero and only marks a push pending.
            // Disposing the handle brings the depth back to 0 and sends one push with both values.
            // With nested handles, only the outermost dispose pushes.
            _batchDepth++;
            return new ActionDisposable(() =>
            {
                _batchDepth--;
                // A batch with no edits pushes nothing.
                if (_batchDepth == 0 && _pushPending)
                {
                    _pushPending = false;
                    PushConfig();
                }
            });
        }

        private void UpdateFromConfig(IControlConfig config)
        {
            // Fields are written directly inside the read, so no setter runs and nothing is pushed
            // back. The two collection-backed selections go through the setter so they point at
            // the collections' own items, and they are reset when the config names none.
            _config.Read(() =>
            {
                _nickName = string.IsNullOrWhiteSpace(config.NickName) ? Name : config.NickName;
                _isHidden = config.IsHidden;
                _enable = config.Enable;
                _manualControl = config.ManualControl;
                _manualControlValue = config.ManualControlValue;
                _selectedOffset = config.SelectedOffset;
                _minimumPercent = config.MinimumPercent;
                _selectedStart = config.SelectedStart;
                _selectedStop = config.SelectedStop;
                _selectedCommandStepUp = config.SelectedCommandStepUp;
                _selectedCommandStepDown = config.SelectedCommandStepDown;
                _forceApply = config.ForceApply;
                _calibration = config.Calibration;

                if (config.SelectedFanCurve != null)
                    _setter.SetProperty(v => _selectedFanCurve = v, config.SelectedFanCurve, _fanCurves, x => x.Name, nameof(SelectedFanCurve));
                else
                    _setter.Reset<IFanCurveViewModel>(v => _selectedFanCurve = v, nameof(SelectedFanCurve));

                // Without a pairing of its own the control shows the sensor its hardware names.
                var pairedFanSensor = config.PairedFanSensor ?? _control.PairedFanSensor;
                if (pairedFanSensor != null)
                    _setter.SetProperty(v => _pairedFanSensor = v, pairedFanSensor, _fanSensors, x => x.Identifier, nameof(PairedFanSensor));
                else
                    _setter.Reset<FanSensorViewModel>(v => _pairedFanSensor = v, nameof(PairedFanSensor));
            });

            // Update refreshes the live values and rebuilds DisplayName with the new nickname. The
            // empty property name then tells WPF bindings that every property may have changed,
            // since the direct field writes raised nothing.
            Update();
            RaisePropertyChanged(string.Empty);
        }

        private bool SetPropertyAndPushConfig<T>(ref T field, T value, [CallerMemberName] string memberName = "")
        {
            return SetPropertyAndDo(ref field, value, PushConfig, memberName);
        }

        private void PushConfig()
        {
            // A push during a read is dropped, because the fields are being set from the very
            // config being applied.
            if (_config.IsReading)
                return;

            if (_batchDepth > 0)
            {
                _pushPending = true;
                return;
            }

            // ConfigSync sends the card itself, as returned by the function it was given.
            _config.Push();
        }

        private void Update()
        {
            Value = _control.Value;
            CurrentCommand = _control.CurrentCommand;
            // The override and avoid states are copied from the control as they are; the card only
            // shows them.
            ExternalSourceOverride = _control.ExternalSourceOverride;
            InAvoidMode = _control.InAvoidMode;
            // For example, a value of 42.5 shows "42.5 % - nickname - origin", 37 shows "37 % -
            // …", and no value shows "- % - …".
            DisplayName = $"{(Value.HasValue ? $"{Value:0.#}" : "-")} % - {NickName} - {Origin}";
        }

        private async Task Pair()
        {
            // The dialog's result, null included, goes through the PairedFanSensor setter.
            PairedFanSensor = await _controlUtilities.PairSingleFanDialog(this, suggestAuto: true);
        }

        private async Task Calibrate()
        {
            // A null result keeps the current calibration.
            Calibration = await _controlUtilities.EditFanCalibration(this, suggestAuto: true) ?? Calibration;
        }

        private async Task AskForceApply()
        {
            // The dialog's answer goes through the ForceApply setter like any other edit.
            ForceApply = await _controlUtilities.ShowForceApplyDialog(this);
        }

        public void Dispose()
        {
            // Unsubscribed first so no tick reads the control while the rest is disposed.
            _applicationClock.Unsubscribe(Update);
            _config.Dispose();
            _setter.Dispose();
            // Set last, once the clock subscription and helpers are released.
            IsDisposed = true;
        }

        /// <summary>
        /// Sets a manual value on the card from the calibration and pairing tasks, which run off the UI thread.
        /// </summary>
        public class ManualValueController
        {
            private readonly ControlViewModel _control;
            private readonly IDispatcher _dispatcher;

            public ManualValueController(ControlViewModel control, IDispatcher dispatcher)
            {
                _control = control;
                _dispatcher = dispatcher;
            }

            /// <summary>
            /// <paramref name="value"/> [%] is rounded to a whole percent.
            /// </summary>
            public void SetValue(float value)
            {
                // Invoke waits for the UI thread, so the calling task resumes only after both
                // values are set.
                _dispatcher.Invoke(() =>
                {
                    // The batch turns the two edits into one push, so the control never receives
                    // manual mode paired with the old value.
                    using (_control.BatchConfigChanges())
                    {
                        _control.ManualControl = true;
                        _control.ManualControlValue = value.RoundToInt32();
                    }
                });
            }
        }

        private sealed class ActionDisposable : IDisposable
        {
            /// <summary>
            /// Nulled after the first run, so disposing a handle twice lowers the depth only once.
            /// </summary>
            private Action _action;

            public ActionDisposable(Action action) => _action = action;

            public void Dispose()
            {
                _action?.Invoke();
                _action = null;
            }
        }
    }
}
