using System.Collections.Generic;
using System.Linq;

using FanControl.Domain;
using FanControl.MVVM;

namespace FanControl.ViewModels
{
    /// <summary>
    /// Lists the controls to name; testing one spins its fan so the user can see which fan it is
    /// and give the control a name (its NickName).
    /// </summary>
    public class FanIdentificationViewModel : ViewModel
    {
        public FanIdentificationViewModel(IEnumerable<ControlViewModel> controls, IDispatcher dispatcher) : base(dispatcher)
        {
            Controls = controls.ToArray();

            TestFanCommand = new Command<ControlViewModel>(control =>
            {
                // Toggles between 100% and 50%, like manual pairing, so repeated tests give a
                // visible speed change.
                control.ManualControlValue = control.ManualControlValue == 100 ? 50 : 100;
                control.ManualControl = true;
            });
        }

        public IReadOnlyList<ControlViewModel> Controls { get; }

        public Command<ControlViewModel> TestFanCommand { get; }
    }
}
