using System;
using System.Windows.Input;

using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// One row of the calibration table: a command in percent and the fan speed measured at it.
    /// </summary>
    public class CalibrationPointViewModel : ViewModel
    {
        public CalibrationPointViewModel(IDispatcher dispatcher, int command, float? rpm, Action<CalibrationPointViewModel> delete) : base(dispatcher)
        {
            _command = command;
            _rpm = rpm;
            DeleteCommand = new Command(() => delete(this));
        }

        public int Command { get => _command; set => SetProperty(ref _command, value); }

        public float? Rpm { get => _rpm; set => SetProperty(ref _rpm, value); }

        public ICommand DeleteCommand { get; }

        public CalibrationPoint ToCalibrationPoint() => new CalibrationPoint(Command, Rpm);

        private int _command;

        private float? _rpm;
    }
}
