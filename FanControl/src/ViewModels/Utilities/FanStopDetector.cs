/*
 * Finds, for each given control, the command level at which its fan stops spinning. Start runs one
 * background task per control. Each task sets the fan to 90%, then lowers the command in 3% steps
 * until the matching fan sensor reads zero on two checks. Meanwhile a separate loop redraws a
 * combined status message every second from a shared dictionary of per-control messages and
 * completion flags. Results come back as a dictionary from each control to its threshold.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Domain;

namespace FanControl.ViewModels.Utilities
{
    public class FanStopDetector
    {
        private const int BASELINE = 90;
        private const int STOP_STEP = 3;

        private const int FAN_CHANGE_DELAY = 3000;
        private const int FAN_START_DELAY = 7000;
        
        private readonly IEnumerable<ControlViewModel> _controls;

        public FanStopDetector(IEnumerable<ControlViewModel> controls)
        {
            _controls = controls;
        }

        public async Task<IDictionary<ControlViewModel, int>> Start(DisplayMessageDelegate displayMessage, CancellationToken cancellationToken)
        {
            // Each control maps to its latest status text and a completed flag, which the per-fan
            // tasks write and the display loop reads concurrently.
            var controlsWithMessages = new ConcurrentDictionary<ControlViewModel, (string, bool)>(_controls.ToDictionary(c => c, _ => (string.Empty, false)));
            
            displayMessage("This utility will try to start each fan and find its threshold at which it stops spinning.");
            
            await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);

            var tasks = controlsWithMessages.Select(kv => kv.Key).Select(c => Task.Run(async () =>
            {
                // A null completed value keeps the stored flag, so later progress messages never
                // clear a completed state.
                void HandleMessage(string msg, bool? completed = null) => controlsWithMessages.AddOrUpdate(c, (msg, completed ?? false), (_, o) => (msg, completed ?? o.Item2));

                c.Enable = false;

                HandleMessage($"Setting fan at ({BASELINE}%)");
                c.ControlSensor.Set(BASELINE);

                await Task.Delay(FAN_START_DELAY, cancellationToken);

                // A fan still reading zero after 7 s at 90% reports BASELINE as its threshold.
                if (c.MatchingFanSensor.Value == 0)
                {
                    HandleMessage("Fan never started", true);
                    return BASELINE;
                }
                
                int currentCommand = BASELINE;
                while (currentCommand > 0)
                {
                    cancellationToken.ThrowIfCancellationRequested();

                    // The steps go 87, 84 and so on down to 0, which makes thirty tests in all.
                    currentCommand -= STOP_STEP;
                
                    HandleMessage($"Testing fan at {currentCommand}%");
                    c.ControlSensor.Set(currentCommand);
                
                    await Task.Delay(FAN_CHANGE_DELAY, cancellationToken);

                    bool haveFanStopped = c.MatchingFanSensor.Value == 0;

                    //Stopped fan RPM reporting needs to be stable and tested twice
                    if (haveFanStopped)
                    {
                        // A second reading after another 3 s must also be zero; this delay takes
                        // no cancellation token.
                        haveFanStopped = await Task.Delay(FAN_CHANGE_DELAY).ContinueWith(_ => c.MatchingFanSensor.Value == 0, cancellationToken);
                    }
                
                    if (haveFanStopped)
                    {
                        // Adds a margin of three steps, so a fan that stopped at 33% gets 42%, and
                        // the fan is then set back to 90%.
                        int stopThreshold = currentCommand + STOP_STEP * 3;
                        HandleMessage($"Threshold found at {stopThreshold}%", true);
                        c.ControlSensor.Set(BASELINE);
                        return stopThreshold;
                    }
                }
            
                HandleMessage("Fan never stopped", true);
                return 0;

            }, cancellationToken)).ToArray();

            bool runMessageLoop = true;
            // This loop is not awaited and ends when runMessageLoop turns false or its delay is
            // cancelled. Entries flagged completed are listed first, then the others, each group
            // sorted by NickName in descending order.
            Task.Run(async () =>
            {
                while (runMessageLoop)
                {
                    string runningFansMessages = string.Join(Environment.NewLine, controlsWithMessages.Where(kv => kv.Value.Item2).OrderByDescending(kv => kv.Key.NickName).Select(kv => $"{kv.Key.NickName}: {kv.Value.Item1}"));
                    string completedFansMessages = string.Join(Environment.NewLine, controlsWithMessages.Where(kv => !kv.Value.Item2).OrderByDescending(kv => kv.Key.NickName).Select(kv => $"{kv.Key.NickName}: {kv.Value.Item1}"));

                    displayMessage(runningFansMessages + Environment.NewLine + Environment.NewLine + completedFansMessages);
                    
                    await Task.Delay(1000, cancellationToken);
                }
            }, cancellationToken);

            int[] stopThresholds = await Task.WhenAll(tasks);
            
            // Gives the display loop time to show the final messages before it is stopped.
            await Task.Delay(2000, cancellationToken);

            runMessageLoop = false;

            // Pairs thresholds with controls by position, which relies on the dictionary
            // enumerating in the same order as when the tasks were created from it.
            return controlsWithMessages.Zip(stopThresholds, (a, b) => new KeyValuePair<ControlViewModel, int>(a.Key, b)).ToDictionary(kv => kv.Key, kv => kv.Value);

        }
    }
}
