/*
 * Works out which fan speed sensor each tested control drives. Run disables every control, sets
 * each to 75 %, and waits until all speed readings settle. It then tests the controls one at a
 * time: StartSingle drops the control to 35 % and picks the first unpaired sensor whose reading
 * falls far enough, and the control then returns to 75 %. Sensors already paired are left out of
 * later tests, so each sensor is matched to at most one control. Cancellation and normal
 * completion both end by resetting all controls.
 */
using FanControl.Domain;
using FanRes = FanControl.Resources.AssistedSetup;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Utilities
{
    public class FanControlPairingUtility
    {
        private const int COMMAND_BASELINE = 75;
        private const int COMMAND_DROP = 35;
        /// <summary>
        /// This is the fractional fall from the starting reading that a sensor must show to be
        /// picked; the first-stage check uses a fixed 0.1 instead.
        /// </summary>
        private const double MINIMUM_SPEED_DROP_RATIO = 0.2;
        private const int COMMAND_DROP_TIMEOUT = 10000;
        private const int BASELINE_TIMEOUT = 60000;
        private const int INTERVAL = 1000;

        private readonly IEnumerable<ControlViewModel> _controlsToTest;
        private readonly IEnumerable<ControlViewModel> _allControls;
        private readonly IEnumerable<FanSensorViewModel> _sensors;

        public FanControlPairingUtility(
            IEnumerable<ControlViewModel> controlsToTest,
            IEnumerable<ControlViewModel> allControls,
            IEnumerable<FanSensorViewModel> sensors)
        {
            // The arrays are taken once, so later changes to the passed sequences do not affect a
            // run.
            _controlsToTest = controlsToTest.ToArray();
            _allControls = allControls.ToArray();
            _sensors = sensors.ToArray();
        }

        public async Task<IDictionary<ControlViewModel, FanSensorViewModel>> Run(IProgress progress, CancellationToken cancellationToken)
        {
            // On cancellation all controls are reset at once, while the awaited delays throw and
            // end the run.
            cancellationToken.Register(() =>
            {
                FanTaskUtilities.ResetAllControls(_allControls);
            });

            progress.Title = FanRes.ControlSpeedPairing;
            progress.Text = string.Format(FanRes.PairingUtilityDescription, COMMAND_BASELINE);

            foreach (var control in _allControls)
            {
                control.Enable = false;
                control.ControlSensor.Set(COMMAND_BASELINE);
            }

            var sensorsArray = _sensors.ToArray();
            var stabilityList = _sensors.Select(x => new ValueStabilityUtility(2, 3, 32)).ToArray();

            // All sensors must report stable on the same check. The bool result is not used, so
            // after 60 s the tests start anyway.
            await FanTaskUtilities.WaitForConditionWithIntervalAsync(() =>
            {
                var result = true;

                for (int i = 0; i < sensorsArray.Length; i++)
                {
                    if (!stabilityList[i].IsStable(sensorsArray[i].Value))
                        result = false;
                }

                return result;
            }, INTERVAL, 1, BASELINE_TIMEOUT, cancellationToken);

            var allResults = new Dictionary<ControlViewModel, FanSensorViewModel>();

            foreach (var control in _controlsToTest)
            {
                cancellationToken.ThrowIfCancellationRequested();
                await Task.Delay(INTERVAL, cancellationToken);

                progress.Text = TextFormatter.TrailingPeriod($"{FanRes.Testing} \"{control.NickName}\"", 3);
                var currentResult = await StartSingle(control.ControlSensor, allResults.Values, cancellationToken);
                progress.Text = currentResult != null
                           ? string.Format(FanRes.ControlSensorPairsWithSpeedSensor, control.NickName, currentResult.NickName)
                           : string.Format(FanRes.NoSpeedSensorReacted, control.NickName);

                if (currentResult != null)
                {
                    // A control with no reacting sensor is left out of the result.
                    allResults[control] = currentResult;
                }

                control.ControlSensor.Set(COMMAND_BASELINE);
            }

            await Task.Delay(2000, cancellationToken);
            FanTaskUtilities.ResetAllControls(_allControls);

            return allResults;
        }

        private async Task<FanSensorViewModel> StartSingle(
            IControlSensorSource controlSensor,
            IEnumerable<FanSensorViewModel> pairedSensors,
            CancellationToken cancellationToken)
        {
            var disposedSensorViewModel = _sensors.FirstOrDefault(x => x.IsDisposed);

            if (disposedSensorViewModel != null)
            {
                throw new System.ObjectDisposedException($"{disposedSensorViewModel.Name} was disposed during fan pairing");
            }

            IDictionary<FanSensorViewModel, float?> sensorsInitialValues = new Dictionary<FanSensorViewModel, float?>();
            var sensorsToTest = _sensors.Except(pairedSensors).ToArray();

            foreach (var sensor in sensorsToTest)
            {
                sensorsInitialValues[sensor] = sensor.Value;
            }

            FanSensorViewModel result = null;
            controlSensor.Set(COMMAND_DROP);

            // In stage one, some sensor must fall by more than 10 % on a single check within 10 s;
            // for example, 1200 to 1000 is 0.167. Only then does stage two look for a drop over 20
            // %, such as 1200 to 900 (0.25), on two consecutive one-second checks within 30 s. The
            // result is reassigned on each check, so it holds the sensor from the last passing
            // check, or null after a timeout. A null reading never passes either stage.
            if (await FanTaskUtilities.WaitForConditionWithIntervalAsync(() =>
                sensorsToTest.Any(s => (sensorsInitialValues[s] - s.Value) / sensorsInitialValues[s] > 0.1),
                INTERVAL, 1, COMMAND_DROP_TIMEOUT, cancellationToken))
            {
                await FanTaskUtilities.WaitForConditionWithIntervalAsync(() =>
                {
                    result = sensorsToTest.FirstOrDefault(s => (sensorsInitialValues[s] - s.Value) / sensorsInitialValues[s] > MINIMUM_SPEED_DROP_RATIO);
                    return result != null;
                }, INTERVAL, 2, 30000, cancellationToken);
            }

            return result;
        }
    }
}
