/*
 * Edits a sync fan curve that follows a control chosen from AvailableControls, with an offset and
 * a proportional flag. The view model is its own config: setters push through
 * SetPropertyAndPushConfig or PushConfig, and DoUpdateFromConfig loads by writing fields directly.
 * Switching the command mode to RPM turns Proportional on. A clock subscription refreshes
 * CurrentCommandTarget from GetCommand until Dispose.
 */
using System;
using System.Collections.ObjectModel;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels
{
    public class SyncFanCurveViewModel : FanCurveViewModel<ISyncFanCurveConfig>, ISyncFanCurveConfig
    {
        private readonly FromCollectionSetter _controlSetter;
        private readonly IApplicationClock _applicationClock;
        private ISensorSourceViewModel _selectedControl;
        private int _selectedOffset;
        private bool _proportional;
        private float? _currentCommandTarget;

        public SyncFanCurveViewModel(
            IConfigurableFanCurve<ISyncFanCurveConfig> configurable,
            Func<string, bool> validateName,
            Action<IFanCurveViewModel> deleteFanCurve,
            IDialogService dialogService,
            ObservableCollection<ControlViewModel> controls,
            IApplicationClock applicationClock,
            IDispatcher dispatcher)
            : base(configurable, validateName, deleteFanCurve, dialogService, dispatcher)
        {
            // The setter and AvailableControls are assigned before UpdateFromConfig because it
            // resolves the selected control through both; the clock subscription follows, so no
            // refresh runs first.
            _controlSetter = new FromCollectionSetter(RaisePropertyChanged);
            AvailableControls = controls;
            _applicationClock = applicationClock;
            UpdateFromConfig(configurable.Config);
            _applicationClock.Subscribe(UpdateCurrentCommandTarget);
        }

        public ObservableCollection<ControlViewModel> AvailableControls { get; }

        public ISensorSourceViewModel SelectedControl
        {
            get => _selectedControl;
            // Given AvailableControls with an Identifier selector and PushConfig as the follow-up
            // action.
            set => _controlSetter.SetPropertyAndDo(v => _selectedControl = v, value, AvailableControls, x => x.Identifier, PushConfig);
        }

        ISensorId ISyncFanCurveConfig.SelectedControl => SelectedControl;

        public int SelectedOffset
        {
            get => _selectedOffset;
            set => SetPropertyAndPushConfig(ref _selectedOffset, value);
        }

        public bool Proportional
        {
            get => _proportional;
            set => SetPropertyAndPushConfig(ref _proportional, value);
        }

        public float? CurrentCommandTarget
        {
            get => _currentCommandTarget;
            private set => SetProperty(ref _currentCommandTarget, value);
        }

        protected override void DoUpdateFromConfig(ISyncFanCurveConfig config)
        {
            base.DoUpdateFromConfig(config);

            // Writing the fields directly means loading a config pushes nothing; a config with no
            // control leaves the current selection unchanged.
            _selectedOffset = config.SelectedOffset;
            _proportional = config.Proportional;

            if (config.SelectedControl != null)
            {
                // The stored id is matched in AvailableControls by Identifier; unlike the public
                // setter, no PushConfig is passed.
                _controlSetter.SetProperty(v => _selectedControl = v, config.SelectedControl, AvailableControls, x => x.Identifier, nameof(SelectedControl));
            }
        }

        protected override bool SetCommandMode(Func<CommandMode, bool> setMode, CommandMode value)
        {
            // Proportional is touched only when the base reports an actual change, so reapplying
            // the current mode leaves it as it is.
            var changed = base.SetCommandMode(setMode, value);

            // RPM mode needs proportional following; switching to it turns Proportional on,
            // which pushes the config.
            if (changed && CommandMode == CommandMode.RPM && !Proportional)
            {
                Proportional = true;
            }

            return changed;
        }

        protected override ISyncFanCurveConfig SerializeConfig() => this;

        protected override MessageViewModel GetHelpDialogViewModel(IDispatcher dispatcher, IDialogService dialogService)
            => new MessageViewModel(dispatcher, dialogService)
            {
                Title = FanCurves.Sync,
                Icon = PackIconKind.Sync,
                Text = FanCurves.SyncDescription
            };

        private void UpdateCurrentCommandTarget() => CurrentCommandTarget = GetCommand();

        public override void Dispose()
        {
            // Detaches from the clock and disposes the setter before base teardown, so no tick
            // reaches a disposed view model.
            _applicationClock.Unsubscribe(UpdateCurrentCommandTarget);
            _controlSetter.Dispose();
            base.Dispose();
        }
    }
}
