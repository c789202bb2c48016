/*
 * Wraps one temperature sensor for display. It copies the sensor's name and identifier once, reads
 * its value immediately, then registers UpdateValue under the sensor's identifier through the
 * supplied callback, so whoever fires that registration drives every later refresh. Each refresh
 * rewrites Value and the display nickname, and SetProperty raises change notifications for both.
 */
using FanControl.MVVM;
using FanControl.Models;
using FanControl.Serializable;
using System;

namespace FanControl.ViewModels
{
    public class TempSensorViewModel : ViewModel, ISensorSource
    {
        private readonly ISensor _sensor;
        private string _nickName;
        private string _identifier;
        private float _value;
        private string _name;
        private bool _isHidden;

        public TempSensorViewModel(ISensor sensor, Action<string, Action> registerOnChanged)
        {
            _sensor = sensor;
            Name = sensor.Name;
            NickName = sensor.Name;
            Identifier = _sensor.Identifier;

            // Reads the value before registering, so Value and NickName are filled even if no
            // change is ever signalled.
            UpdateValue();
            registerOnChanged.Invoke(sensor.Identifier, UpdateValue);
        }

        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Identifier
        {
            get => _identifier;
            set => SetProperty(ref _identifier, value);
        }

        public string NickName
        {
            get => _nickName;
            private set => SetProperty(ref _nickName, value);
        }

        public float Value
        {
            get => _value;
            private set => SetProperty(ref _value, value);
        }

        public bool IsHidden
        {
            get => _isHidden;
            set => SetProperty(ref _isHidden, value);
        }

        private void UpdateValue()
        {
            // A null reading shows as 0.
            Value = _sensor.Value ?? default;
            // F0 rounds to whole degrees, so a reading of 45.6 for a sensor named CPU gives "46 °C
            // - CPU - " followed by the sensor's origin.
            NickName = $"{Value:F0} °C - {Name} - {_sensor.Origin}";
        }
    }
}
