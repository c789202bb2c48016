/*
 * Supports pairing one control with a fan speed sensor by hand. It holds the control under test,
 * the candidate fan sensors and the chosen sensor, which starts as the control's current pairing.
 * Its test command switches the control to manual mode at a noticeably different output so the
 * user can see which fan reacts.
 */
using System.Collections.Generic;

using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    public class ManualPairSingleFanViewModel : ViewModel
    {
        /// <summary>
        /// Toggles the manual output: at exactly 100 it drops to 50, and any other value, such as
        /// 50 or 0, goes to 100. Both branches then turn ManualControl on.
        /// </summary>
        public Command<ControlViewModel> TestFanCommand { get; } = new Command<ControlViewModel>(control =>
        {
            if (control.ManualControlValue == 100)
            {
                control.ManualControlValue = 50;
                control.ManualControl = true;

                return;
            }

            control.ManualControlValue = 100;
            control.ManualControl = true;
        });
        public ManualPairSingleFanViewModel(ControlViewModel controlToTest, IEnumerable<FanSensorViewModel> fanSensors, IDispatcher dispatcher) : base(dispatcher)
        {
            FanSensors = fanSensors;
            ControlToTest = controlToTest;
            // Preselects the control's existing paired sensor.
            SelectedFanSensor = ControlToTest.PairedFanSensor;
        }

        public ISensorSource SelectedFanSensor
        {
            get => _selectedFanSensor;
            set => SetProperty(ref _selectedFanSensor, value);
        }

        public IEnumerable<FanSensorViewModel> FanSensors { get; }

        public ControlViewModel ControlToTest { get; }

        private ISensorSource _selectedFanSensor;
    }
}
