/*
 * Abstract base for user-defined sensors whose value is recomputed by the subclass on every
 * application clock tick and whenever the temperature unit changes. Each Update pulls a fresh
 * value, then rebuilds the value-with-unit text and the display name from it. Dispose detaches
 * both subscriptions, and Delete disposes before passing the instance to the owner's callback.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;
using FanControl.Views;

namespace FanControl.ViewModels
{
    public abstract class CustomSensorViewModel : ViewModel, ISensorSourceViewModel
    {
        /// <summary>
        /// Unit suffixes appended by GetDisplayValueAndUnit.
        /// </summary>
        const string C = "°C";
        const string F = "°F";
        private readonly Func<string, bool> _validateName;
        private readonly Action<ISensorSource> _delete;
        private string _name;
        private float? _value;
        private string _displayName;
        private bool _isHidden;

        protected readonly IDialogService DialogService;
        private readonly ITemperatureUnitProvider _temperatureUnitProvider;
        protected readonly IApplicationClock ApplicationClock;
        private string _displayValueAndUnit;

        public CustomSensorViewModel(string name, IApplicationClock applicationClock, IDialogService dialogService,
           ITemperatureUnitProvider temperatureUnitProvider,
           Func<string, bool> validateName, Action<ISensorId> delete)
        {
            ApplicationClock = applicationClock;
            DialogService = dialogService;
            _temperatureUnitProvider = temperatureUnitProvider;
            _validateName = validateName;
            _delete = delete;
            // Set through the property after _validateName is stored, so the initial name is
            // validated.
            Name = name;
            DeleteCommand = new Command(Delete);

            HelpDialogCommand = new AsyncCommand(ShowHelpDialog);
            // Update now runs on each clock tick until Dispose unsubscribes.
            applicationClock.Subscribe(Update);
            _temperatureUnitProvider.PropertyChanged += TemperatureUnitProvider_PropertyChanged;
        }

        private void TemperatureUnitProvider_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ITemperatureUnitProvider.Unit))
                Update();
        }

        public ICommand DeleteCommand { get; }

        public ICommand HelpDialogCommand { get; }

        public string Name
        {
            get => _name;
            // After a valid change, NickName is raised too, since it mirrors Name.
            set => SetPropertyValidateAndDo(ref _name, value, _validateName, () => RaisePropertyChanged("NickName"));
        }

        public string Identifier
        {
            // Combines the subclass's type id with the name, for example type "mix" and name "A"
            // give "mix/A".
            get => CustomSensorTypeId + "/" + _name;
            set => ValidateAndSetProperty(_validateName, ref _name, value);
        }

        public string NickName => Name;

        public float? Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetProperty(ref _isHidden, value);
        }

        public string DisplayName
        {
            get => _displayName;
            private set => SetProperty(ref _displayName, value);
        }
        public string DisplayValueAndUnit { get => _displayValueAndUnit; private set => SetProperty(ref _displayValueAndUnit, value); }

        /// <summary>
        /// Without this call the clock and unit provider keep references to this instance and keep
        /// calling Update.
        /// </summary>
        public virtual void Dispose()
        {
            ApplicationClock.Unsubscribe(Update);
            _temperatureUnitProvider.PropertyChanged -= TemperatureUnitProvider_PropertyChanged;
        }

        protected abstract string CustomSensorTypeId { get; }
        public abstract BackendSensorType Type { get; }

        protected void Delete()
        {
            // Disposing first stops further updates before the owner removes the sensor.
            Dispose();
            _delete(this);
        }

        protected abstract MessageViewModel GetHelpDialogMessage();

        protected abstract float? GetUpdatedValue();

        private readonly object _lock = new object();

        protected void Update()
        {
            // The clock tick and a unit change can both call Update; the lock keeps the three
            // assignments from interleaving, so the display text always matches Value.
            lock (_lock)
            {
                Value = GetUpdatedValue();
                DisplayValueAndUnit = GetDisplayValueAndUnit();
                // With a value text of "45.7 °C", nickname "A" and type id "mix", this yields
                // "45.7 °C - A - mix".
                DisplayName = DisplayValueAndUnit + " - " + this.NickName + " - " + CustomSensorTypeId;
            }
        }

        protected string GetDisplayValueAndUnit()
        {
            // The converted value is formatted with at most one decimal, so 45.67 becomes "45.7";
            // a null value becomes "-", giving "- °C" or "- °F".
            return ((_temperatureUnitProvider.ConvertTemperatureToCurrentUnit(Value) is var temp
               ? temp.HasValue ? temp.Value.ToString("0.#") : null : null)
               ?? "-") +
               " " +
               (_temperatureUnitProvider.Unit == Unit.Celsius ? C : F);
        }

        private async Task ShowHelpDialog()
        {
            await DialogService.ShowDialog<MessageDialog>(GetHelpDialogMessage());
        }
    }
}
