/*
 * Finds, for each control, the speed percent at which its paired fan sensor first reads zero while
 * the command is lowered from a start value. Run first drives the control at the start percent and
 * waits for the sensor to show spin. It then lowers the command in fixed steps, waiting after each
 * one for the reading to drop to zero. Start values come from the optional constructor map, or
 * fall back to a baseline.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Helpers;
using FanControl.Plugins;
using FanControl.ViewModels.Controls;

namespace FanControl.ViewModels.Utilities
{
    public class FanStopUtility : FanTaskUtility<int>
    {
        private const int DEFAULT_RESULT = 0;

        private const int BASELINE = 60;      // start speed in %
        private const int COMMAND_STEP = 3;   // decrease speed by % each command

        private const int FAN_CHECK_INTERVAL_MS = 1000;
        private const int FAN_START_MAX_DELAY_MS = 7000;
        private const int FAN_STOP_WAIT_DELAY = 3000;

        /// <summary>
        /// Per-control start percents.
        /// </summary>
        private readonly Dictionary<ControlViewModel, int> _startPercents;

        public FanStopUtility(IEnumerable<ControlViewModel> controls, Dictionary<ControlViewModel, int> startPercents = null)
            : base(controls)
        {
            // A null map leaves every control on the baseline start percent.
            _startPercents = startPercents ?? new Dictionary<ControlViewModel, int>();
        }

        protected override string Description => "This utility will try to start each fan and find its threshold at which it stops spinning.";

        protected override async Task<int> Run(ControlViewModel control, SetControlState setState, CancellationToken cancellationToken)
        {
            int startPercent;
            if (_startPercents.TryGetValue(control, out var p))
                startPercent = p;
            else
                startPercent = BASELINE;

            setState(true, startPercent);

            // Polls every second for up to seven seconds; a fan that never reports spin gives the
            // default result of 0.
            if (!await cancellationToken.WaitUntil(() => control.PairedFanSensor.Value > 0, FAN_START_MAX_DELAY_MS, FAN_CHECK_INTERVAL_MS))
            {
                setState(false);
                return DEFAULT_RESULT;
            }

            // From 60 the loop tries 60, 57, ..., 0; from 50 it ends at 2, so 0 is never tried,
            // and a fan that never stops also yields 0.
            for (var percent = startPercent; percent >= 0; percent -= COMMAND_STEP)
            {
                cancellationToken.ThrowIfCancellationRequested();

                setState(true, percent);

                if (await cancellationToken.WaitUntil(() => control.PairedFanSensor.Value == 0, FAN_STOP_WAIT_DELAY, FAN_CHECK_INTERVAL_MS))
                {
                    setState(false);
                    return percent;
                }
            }

            setState(false);
            return DEFAULT_RESULT;
        }
    }
}
