/*
 * Wraps one sensor source as an entry in a mix list, with a Used flag that notifies on change
 * through SetProperty.
 */
using FanControl.Domain;
using FanControl.MVVM;
using System;
using System.Windows.Input;

namespace FanControl.ViewModels
{
    public class MixSensorItemViewModel : ViewModel
    {
        private bool _used;

        public MixSensorItemViewModel(ISensorSourceViewModel sensor, Action<MixSensorItemViewModel> remove, IDispatcher dispatcher) : base(dispatcher)
        {
            Sensor = sensor;

            // The lambda passes this item to the owner's remove callback, so the owner decides how
            // the entry leaves its list.
            RemoveCommand = new Command(() => remove(this));
        }

        public ISensorSourceViewModel Sensor { get; }

        public bool Used
        {
            get => _used;
            set => SetProperty(ref _used, value);
        }

        public ICommand RemoveCommand { get; }
    }
}
