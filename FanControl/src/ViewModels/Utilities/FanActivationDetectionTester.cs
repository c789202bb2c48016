/*
 * Finds, for several fan controls at once, the lowest command percentage at which each fan starts
 * spinning. Each control gets its own task that stops the fan, then raises the command step by
 * step while reading the matching fan sensor. The tasks write progress into a shared concurrent
 * dictionary, and a separate loop turns that dictionary into a status text once per second. The
 * result maps each control to its threshold, or to 0 when the fan never stopped or never started.
 */
using FanControl.Domain;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Utilities
{
    public class FanActivationDetectionTester
    {
        private const int BASELINE = 0;
        private const int ACTIVATION_STEP = 3;
        private const int FAN_CHANGE_DELAY = 3000;
        private const int FAN_STOP_DELAY = 7000;

        private readonly IEnumerable<ControlViewModel> _controls;

        public FanActivationDetectionTester(IEnumerable<ControlViewModel> controls)
        {
            _controls = controls;
        }

        public async Task<IDictionary<ControlViewModel, int>> Start(DisplayMessageDelegate displayMessageDelegate, CancellationToken cancellationToken)
        {
            var controlsWithMessages = new ConcurrentDictionary<ControlViewModel, (string Message, bool Completed)>(_controls.ToDictionary(c => c, _ => (string.Empty, false)));
            var tasks = controlsWithMessages.Select(kv => kv.Key).Select(c => Task.Run(async () =>
            {
                c.Enable = false;

                // A null completed flag keeps the stored Completed value, so progress updates
                // never reopen a control that has already finished.
                void SetMessageForControl(string msg, bool? completed) => controlsWithMessages.AddOrUpdate(c, (msg, completed ?? false), (_, o) => (msg, completed ?? o.Completed));

                SetMessageForControl($"Stopping ({BASELINE}%)", null);
                c.ControlSensor.Control.SetSoftware(BASELINE);
                await Task.Delay(FAN_STOP_DELAY, cancellationToken);

                // A fan still spinning after the stop delay can't be tested from standstill, so
                // its threshold is reported as 0.
                if (c.MatchingFanSensor.Value > 0)
                {
                    SetMessageForControl("Fan never stopped", true);

                    return BASELINE;
                }

                var currentCommand = BASELINE;

                // The loop ends once the command reaches 100 or more; with steps of 3, the last
                // command sent is 102.
                while (currentCommand < 100)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    currentCommand += ACTIVATION_STEP;

                    SetMessageForControl($"Testing fan at {currentCommand}%", null);

                    c.ControlSensor.Control.SetSoftware(currentCommand);

                    await Task.Delay(FAN_CHANGE_DELAY, cancellationToken);

                    // The reading must stay above zero after a further delay, so a single brief
                    // spin doesn't count as starting.
                    if (c.MatchingFanSensor.Value > 0 && await Task.Delay(FAN_CHANGE_DELAY).ContinueWith(t => c.MatchingFanSensor.Value > 0, cancellationToken))
                    {
                        // The threshold is one step above the first command that kept the fan
                        // spinning. For example, spinning confirmed at 9% gives 12%.
                        var resultThreshold = currentCommand + ACTIVATION_STEP;

                        SetMessageForControl($"Threshold found at {resultThreshold}%", true);

                        return resultThreshold;
                    }
                }

                SetMessageForControl("Fan never started", true);

                return BASELINE;
            }, cancellationToken)).ToArray();

            var runMessageLoop = true;

            var messageTask = Task.Run(async () =>
            {
                while (runMessageLoop)
                {
                    // Finished controls are listed first and running ones second, each group
                    // ordered by nickname in descending order.
                    var failMessage = string.Join(Environment.NewLine, controlsWithMessages.Where(kv => kv.Value.Completed).OrderByDescending(kv => kv.Key.NickName).Select(kv => kv.Key.NickName + ": " + kv.Value.Message));
                    var otherMessages = string.Join(Environment.NewLine, controlsWithMessages.Where(kv => !kv.Value.Completed).OrderByDescending(kv => kv.Key.NickName).Select(kv => kv.Key.NickName + ": " + kv.Value.Message));

                    displayMessageDelegate.Invoke(failMessage + Environment.NewLine + Environment.NewLine + otherMessages);

                    await Task.Delay(1000, cancellationToken);
                }
            }, cancellationToken);

            // If the token is cancelled, a delay throws, and that exception comes out of this
            // await.
            var activationThresholds = await Task.WhenAll(tasks);

            // The extra wait lets the message loop show the final results before the flag stops
            // it.
            await Task.Delay(2000, cancellationToken);

            runMessageLoop = false;

            return controlsWithMessages.Zip(activationThresholds, (a, b) => new KeyValuePair<ControlViewModel, int>(a.Key, b)).ToDictionary(kv => kv.Key, kv => kv.Value);
        }
    }
}
