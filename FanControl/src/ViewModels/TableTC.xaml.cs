/*
 * An abstract view model that mirrors one sensor source for binding. It copies the sensor's name
 * and identifier once at construction, then refreshes Value and DisplayName through Update on
 * every application clock tick. Subclasses supply Unit and may override FormatDisplay. Dispose
 * unsubscribes from the clock.
 */
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    public abstract class SensorViewModel : ViewModel, ISensorSourceViewModel
    {
        private readonly IApplicationClock _applicationClock;
        protected readonly ISensorSource _sensor;
        private string _name;

        private string _nickName;

        private string _identifier;

        private float? _value;

        private bool _isHidden;
        private string? _displayName;

        protected abstract string Unit { get; }

        public SensorViewModel(IDispatcher dispatcher, ISensorSource sensor, IApplicationClock applicationClock) : base(dispatcher)
        {
            _sensor = sensor;
            _applicationClock = applicationClock;
            Name = sensor.Name;
            NickName = sensor.Name;
            // The sensor must also implement ISensorId, or this cast throws InvalidCastException.
            Identifier = ((ISensorId)sensor).Identifier.ToString();
            // Update runs once before subscribing, so Value and DisplayName are filled before the
            // first clock tick.
            Update();
            applicationClock.Subscribe(Update);
        }

        public BackendSensorType Type => _sensor.Type;

        public string Origin => _sensor.Origin;

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string NickName
        {
            get => _nickName;
            set => SetPropertyAndDo(ref _nickName, value, delegate
            {
                // A blank nickname falls back to Name. For example, setting "  " when Name is
                // "CPU" stores "CPU" and raises NickName again.
                if (string.IsNullOrWhiteSpace(value) && !string.IsNullOrWhiteSpace(_name))
                {
                    _nickName = _name;
                    RaisePropertyChanged("NickName");
                }
            });
        }

        public string? DisplayName
        {
            get => _displayName;
            private set => SetProperty(ref _displayName, value);
        }

        public float? Value
        {
            get => _value;
            protected set => SetProperty(ref _value, value);
        }

        public string Identifier
        {
            get => _identifier;
            set => SetProperty(ref _identifier, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetProperty(ref _isHidden, value);
        }

        internal bool IsDisposed { get; private set; }

        /// <summary>
        /// IsDisposed is set after unsubscribing, so later ticks no longer reach Update.
        /// </summary>
        public virtual void Dispose()
        {
            _applicationClock.Unsubscribe(Update);
            IsDisposed = true;
        }

        protected void Update()
        {
            Value = _sensor.Value;
            // This runs after Value is assigned, because FormatDisplay reads Value.
            DisplayName = UpdateDisplayName();
        }

        protected string UpdateDisplayName()
        {
            (double? value, string unit, string nickName, string origin) = FormatDisplay();

            // The value is formatted with at most one decimal place: 45.67 becomes "45.7", 45
            // becomes "45", and null becomes "-".
            string valueText = value.HasValue ? $"{value:0.#}" : "-";

            return $"{valueText} {unit} - {nickName} - {origin}";
        }

        /// <summary>
        /// Overrides can replace the value, unit, nickname or origin that UpdateDisplayName
        /// formats.
        /// </summary>
        protected virtual (double? value, string unit, string nickName, string origin) FormatDisplay()
        {
            return (Value, Unit, NickName, _sensor.Origin);
        }
    }
}
