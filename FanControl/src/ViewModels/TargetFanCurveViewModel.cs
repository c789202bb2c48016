/*
 * Computes a fan command using two thresholds with hysteresis: at or above the load temperature it
 * moves to load speed, at or below the idle temperature it moves to idle speed, and in between it
 * holds its last choice. The application clock calls UpdateCurrentCommandTarget on each tick. That
 * method reads the selected sensor and stores the result in CurrentCommandTarget, which GetCommand
 * returns. A switch happens only once the response timer's Trigger returns true. Changing any
 * threshold or speed passes Reset, so the decision state starts over.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using FanControl.Domain;
using FanControl.Models;
using FanControl.MVVM;
using FanControl.Serializable;

namespace FanControl.ViewModels
{
    public partial class TargetFanCurveViewModel : BaseFanCurveViewModel, ITargetFanCurve
    {
        private readonly IApplicationClock _applicationClock;
        private readonly WantedFromCollectionSetter _setter;

        /// <summary>
        /// Builds the view model, then compares the stored sensor identifier with the one the new
        /// instance actually selected. A mismatch, including the instance selecting nothing, gives
        /// a failed result that still carries the view model. A stored curve with no sensor always
        /// succeeds.
        /// </summary>
        public static IResult<TargetFanCurveViewModel> Deserialize(ITargetFanCurve targetFanCurve, Func<string, bool> validateName, Action<IFanCurveCommand> deleteFanCurve, ObservableCollection<ISensorSource> tempSources, IApplicationClock applicationClock, IDialogService dialogService)
        {
            var tfcVm = new TargetFanCurveViewModel(targetFanCurve, validateName, deleteFanCurve, tempSources, applicationClock, dialogService);

            if (targetFanCurve.SelectedTempSource != null)
            {
                if (targetFanCurve.SelectedTempSource.Identifier != tfcVm.SelectedTempSource?.Identifier)
                {
                    return Result.Fail(tfcVm, new Exception($"Target fan curve {targetFanCurve.Name}, missing sensor with identifier: {targetFanCurve.SelectedTempSource.Identifier}"));
                }
            }

            return Result.Success(tfcVm);
        }

        private int _idleFanSpeed = 50;
        public int IdleFanSpeed
        {
            get => _idleFanSpeed;
            // The predicate requires idle speed strictly below load speed; with load at 80, an
            // idle value of 80 fails fs < LoadFanSpeed. Reset is passed as the follow-up action,
            // so the hysteresis state starts over.
            set => SetPropertyValidateAndDo(ref _idleFanSpeed, value, fs => fs < LoadFanSpeed, Reset);
        }

        private int _loadFanSpeed = 80;
        public int LoadFanSpeed
        {
            get => _loadFanSpeed;
            set => SetPropertyValidateAndDo(ref _loadFanSpeed, value, fs => fs > IdleFanSpeed, Reset);
        }

        private int _idleTemperature = 35;
        public int IdleTemperature
        {
            get => _idleTemperature;
            // Same pattern for temperatures: idle must stay strictly below load, and Reset
            // restarts the decision.
            set => SetPropertyValidateAndDo(ref _idleTemperature, value, t => t < LoadTemperature, Reset);
        }

        private int _loadTemperature = 70;
        public int LoadTemperature
        {
            get => _loadTemperature;
            set => SetPropertyValidateAndDo(ref _loadTemperature, value, t => t > IdleTemperature, Reset);
        }

        private ISensorSource _selectedTempSource;
        public ISensorSource SelectedTempSource
        {
            get => _selectedTempSource;
            // Assignment goes through the setter helper, which works against TempSources by
            // Identifier rather than storing the given object directly.
            set => _setter.SetWantedPropertyFromCollection(v => _selectedTempSource = v, value, TempSources, t => t.Identifier);
        }

        public ObservableCollection<ISensorSource> TempSources { get; }

        /// <summary>
        /// Single.MinValue means no threshold has fired since the last Reset, and -1 for the
        /// command target means no target has been picked yet.
        /// </summary>
        private float _previousTemp = Single.MinValue;
        private float _currentCommandTarget = -1;
        public float CurrentCommandTarget
        {
            get => _currentCommandTarget;
            private set => SetProperty(ref _currentCommandTarget, value);
        }

        /// <summary>
        /// Returns the value computed on the last clock tick; between a Reset and the next tick
        /// this is -1.
        /// </summary>
        public override float GetCommand()
        {
            return CurrentCommandTarget;
        }

        private int _selectedResponseTime = 1;
        public int SelectedResponseTime
        {
            get => _selectedResponseTime;
            set => SetPropertyAndDo(ref _selectedResponseTime, value, () => _responseTime.Value = value);
        }

        public ObservableCollection<int> FanSpeedList { get; } = new ObservableCollection<int>(Enumerable.Range(0, 101));
        /// <summary>
        /// Enumerable.Range(start, count) gives fan speeds 0 to 100, temperatures 20 to 100 and
        /// response times 1 to 60.
        /// </summary>
        public ObservableCollection<int> TemperatureList { get; } = new ObservableCollection<int>(Enumerable.Range(20, 81));
        public ObservableCollection<int> ResponseTimeList { get; } = new ObservableCollection<int>(Enumerable.Range(1, 60));

        private Utilities.ResponseTime _responseTime = new Utilities.ResponseTime();

        public bool ShowParameters { get; }

        public TargetFanCurveViewModel(string name, Func<string, bool> validateName, Action<IFanCurveCommand> deleteFanCurve, ObservableCollection<ISensorSource> tempSources, IApplicationClock applicationClock, IDialogService dialogService)
            : base(name, validateName, deleteFanCurve, dialogService)
        {
            _setter = new WantedFromCollectionSetter(RaisePropertyChanged, BeginInvoke);

            ShowParameters = true;
            TempSources = tempSources;
            // Runs once here so a target exists before the first tick; it does not use the clock,
            // so it can come before that assignment.
            UpdateCurrentCommandTarget();
            _applicationClock = applicationClock;
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
        }

        private void UpdateCurrentCommandTarget()
        {
            //If no sensor was selected, set the fan speed to its load speed
            if (_selectedTempSource == null || _selectedTempSource.Value <= 0)
            {
                CurrentCommandTarget = LoadFanSpeed;
                return;
            }

            float temp = _selectedTempSource.Value;

            // This is the first tick after construction or Reset, so a starting speed is picked
            // from the current temperature. With the defaults, a reading of 50 is not above 70, so
            // idle speed 50 is chosen. A reading of exactly 70 also picks idle here, but the >=
            // check below can then switch it to load.
            if(CurrentCommandTarget < 0)
            {
                CurrentCommandTarget = temp > _loadTemperature ? _loadFanSpeed : _idleFanSpeed;
            }

            if(temp >= _loadTemperature)
            {
                // Example with the defaults: after switching to idle at 30, a rise to 72 enters
                // this branch, and the old target is kept until Trigger returns true. Once the
                // curve switches at 72, a later reading of 75 skips this branch because
                // _previousTemp is no longer below 70.
                if(_previousTemp == Single.MinValue || _previousTemp < _loadTemperature)//once trigger has been met, disable it until target temperature is back into normal.
                {
                    if(!_responseTime.Trigger())
                        return;

                    CurrentCommandTarget = _loadFanSpeed;
                    _previousTemp = temp;
                    return;
                }
            }
            if(temp <= _idleTemperature)
            {
                if (_previousTemp == Single.MinValue || _previousTemp > _idleTemperature)//once trigger has been met, disable it until target temperature is back into normal.
                {
                    if (!_responseTime.Trigger())
                        return;

                    CurrentCommandTarget = _idleFanSpeed;
                    _previousTemp = temp;
                    return;
                }
            }

            // Reached when the temperature is between the thresholds or the matching threshold has
            // already fired, so a later trigger starts its response time over.
            _responseTime.Reset();
        }

        private void Reset()
        {
            // Writes the fields directly, bypassing the CurrentCommandTarget setter, so the next
            // tick picks a starting speed again.
            _currentCommandTarget = -1;
            _previousTemp = Single.MinValue;
            _responseTime.Reset();
        }

        protected override MessageViewModel GetHelpDialogViewModel()
        {
            return new MessageViewModel
            {
                Icon = MaterialDesignThemes.Wpf.PackIconKind.SineWave,
                Text = Utilities.TextFormatter.Paragraphs(
                    "The target fan curve will hold its fan speed until one of the two changing point is triggered.",
                    "Below the idle temperature, idle fan speed is applied until the temperature gets back up to the load temperature.",
                    "Above the load temperature, load fan speed is applied until the temperature gets back down to the idle temperature.",
                    Utilities.TextFormatter.BulletPoints(CommonFanCurveParameters.ResponseTime))
            };
        }

        protected override void Delete()
        {
            // Stops the clock from calling this curve after deletion and releases the setter
            // before the base removal runs.
            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _setter.Dispose();
            base.Delete();
        }
    }
}
