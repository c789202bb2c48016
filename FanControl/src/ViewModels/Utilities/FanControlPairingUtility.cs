/*
 * Pairs each control with the fan speed sensor that reacts to it. Run disables every control,
 * holds them all at 75 percent and waits for the speed readings to settle. Then, one control at a
 * time, StartSingle drops that control to 35 percent and watches the sensors not yet paired for a
 * falling reading, after which the control goes back to 75. All controls are reset at the end or
 * on cancellation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Domain;
using FanControl.Resources;

namespace FanControl.ViewModels.Utilities
{
    public class FanControlPairingUtility
    {
        private const int COMMAND_BASELINE = 75;
        private const int COMMAND_DROP = 35;
        private const double MINIMUM_SPEED_DROP_RATIO = 0.2;
        private const int COMMAND_DROP_TIMEOUT = 10 * 1000;
        private const int BASELINE_TIMEOUT = 60 * 1000;

        private const int INTERVAL = 1000;

        private readonly IEnumerable<ControlViewModel> _controlsToTest;
        private readonly IEnumerable<ControlViewModel> _allControls;
        private readonly IEnumerable<FanSensorViewModel> _sensors;

        public FanControlPairingUtility(IEnumerable<ControlViewModel> controlsToTest, IEnumerable<ControlViewModel> allControls, IEnumerable<FanSensorViewModel> sensors)
        {
            // Takes snapshots of the inputs, so the run works on a fixed set even if the source
            // collections change meanwhile.
            _controlsToTest = controlsToTest.ToArray();
            _allControls = allControls.ToArray();
            _sensors = sensors.ToArray();
        }

        public async Task<IDictionary<ControlViewModel, FanSensorViewModel>> Run(IProgress progress, CancellationToken cancellationToken)
        {
            // Resets every control if the run is cancelled, because the steps below leave controls
            // disabled at fixed speeds.
            cancellationToken.Register(() => FanTaskUtilities.ResetAllControls(_allControls));

            progress.Title = AssistedSetup.ControlSpeedPairing;
            progress.Text = string.Format(AssistedSetup.PairingUtilityDescription, COMMAND_BASELINE);

            foreach (var control in _allControls)
            {
                control.Enable = false;
                control.ControlSensor.Set(COMMAND_BASELINE);
            }

            var sensorsArray = _sensors.ToArray();
            var stabilityList = _sensors.Select(x => new ValueStabilityUtility(requiredCount: 2, window: 3, percentageThreshold: 32)).ToArray();
            // The returned flag is not checked, so after BASELINE_TIMEOUT the pairing goes ahead
            // even if some reading never settled.
            await FanTaskUtilities.WaitForConditionWithIntervalAsync(
                () =>
                {
                    bool allStable = true;

                    // The loop does not stop at the first unstable sensor, so every tracker
                    // receives a sample on every check.
                    for (int i = 0; i < sensorsArray.Length; i++)
                    {
                        if (!stabilityList[i].IsStable(sensorsArray[i].Value))
                            allStable = false;
                    }

                    return allStable;
                },
                checkIntervalMs: INTERVAL,
                requiredTimes: 1,
                timeoutMs: BASELINE_TIMEOUT,
                token: cancellationToken);

            var allResults = new Dictionary<ControlViewModel, FanSensorViewModel>();

            foreach (var control in _controlsToTest)
            {
                cancellationToken.ThrowIfCancellationRequested();

                await Task.Delay(INTERVAL, cancellationToken);

                progress.Text = TextFormatter.TrailingPeriod($"{AssistedSetup.Testing} \"{control.NickName}\"", 3);
                var result = await StartSingle(control.ControlSensor, allResults.Values, cancellationToken);

                string message;
                if (result != null)
                {
                    message = string.Format(AssistedSetup.ControlSensorPairsWithSpeedSensor, control.NickName, result.NickName);
                    allResults[control] = result;
                }
                else
                {
                    message = string.Format(AssistedSetup.NoSpeedSensorReacted, control.NickName);
                }

                progress.Text = message;

                control.ControlSensor.Set(COMMAND_BASELINE);
            }

            await Task.Delay(2000, cancellationToken);

            FanTaskUtilities.ResetAllControls(_allControls);

            return allResults;
        }

        private async Task<FanSensorViewModel?> StartSingle(IControlSensorSource controlSensor, IEnumerable<FanSensorViewModel> pairedSensors, CancellationToken cancellationToken)
        {
            // Fails the whole run if any sensor was disposed, including sensors that are already
            // paired.
            var noLongerAvailable = _sensors.FirstOrDefault(x => x.IsDisposed);
            if (noLongerAvailable != null)
            {
                throw new ObjectDisposedException($"{noLongerAvailable.Name} was disposed during fan pairing");
            }

            IDictionary<FanSensorViewModel, float?> sensorsInitialValues = new Dictionary<FanSensorViewModel, float?>();
            // Leaving out sensors that are already paired keeps each speed sensor matched to at
            // most one control.
            var sensorsToTest = _sensors.Except(pairedSensors).ToArray();
            foreach (var sensor in sensorsToTest)
                sensorsInitialValues[sensor] = sensor.Value;

            FanSensorViewModel? result = null;

            controlSensor.Set(COMMAND_DROP);

            // A sensor counts as reacting when its drop relative to its initial reading is above
            // 10 percent; for example, 1000 to 850 gives 0.15. A null reading never qualifies
            // because the lifted comparison is false, and neither does a start value of 0, because
            // dividing by 0 gives NaN or negative infinity.
            if (await FanTaskUtilities.WaitForConditionWithIntervalAsync(() => sensorsToTest.Any(s => ((sensorsInitialValues[s] - s.Value) / sensorsInitialValues[s]) > 0.1), checkIntervalMs: INTERVAL, requiredTimes: 1, timeoutMs: COMMAND_DROP_TIMEOUT, token: cancellationToken))
            {
                // Confirmation needs a drop above MINIMUM_SPEED_DROP_RATIO on two checks in a row
                // within 30 s. The result is reassigned on every check, so it holds the first
                // qualifying sensor from the last check, or null on timeout.
                await FanTaskUtilities.WaitForConditionWithIntervalAsync(() =>
                {
                    result = sensorsToTest.FirstOrDefault(s => ((sensorsInitialValues[s] - s.Value) / sensorsInitialValues[s]) > MINIMUM_SPEED_DROP_RATIO);
                    return result != null;
                },
                checkIntervalMs: INTERVAL, requiredTimes: 2, timeoutMs: 30000, token: cancellationToken);
            }

            return result;
        }
    }
}
