/*
 * Measures a fan's RPM response by stepping its control from 0% to 100% in 10-point steps. At each
 * step it waits 8 seconds and records the paired sensor's reading, which yields 11 points for an
 * RPMMap. A side loop reports progress every 500 ms until the sweep ends.
 */
using FanControl.Domain;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Utilities
{
    public class FanRPMMapper : FanTaskUtility<RPMMap>
    {
        public FanRPMMapper(IEnumerable<ControlViewModel> controls) : base(controls)
        {
        }

        protected override string Description => $"WE MAP THINGS";

        protected override async Task<RPMMap> Run(ControlViewModel control, SetControlState setState, CancellationToken cancellationToken)
        {
            IControlSensor fan = control.PairedFanSensor;
            List<(float, int)> commandToRpms = new List<(float, int)>();
            bool on = true;
            float currentVal = 0;
            async Task UpdateStateLoop() { while (on && !cancellationToken.IsCancellationRequested) { setState($"Testing at {currentVal}% ({control.PairedFanSensor.Value} RPM)"); await Task.Delay(500); } }
            Task updateStateTask = UpdateStateLoop();
            for (; currentVal <= 100; currentVal += 10)
            {
                await control.SetFanSpeed(currentVal);
                // Cancellation here throws out of Run, so no map is returned.
                await Task.Delay(8000, cancellationToken);
                commandToRpms.Add((currentVal, (int)fan.Value));
            }
            // Stops the status loop so that awaiting it below can finish.
            on = false;
            await updateStateTask;
            return new RPMMap(commandToRpms.ToArray());
        }
    }
}
