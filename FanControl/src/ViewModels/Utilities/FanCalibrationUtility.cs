/*
 * Calibrates each control's paired fan by stepping its manual control through fixed commands and
 * recording one calibration point per step. Run sets 40 and waits for the speed to settle or fall
 * to zero. It then sets 50, 60, 78 and 85 about 300 ms apart, and finally 100, where the point
 * also carries the maximum measured by GetMaxValue. A background task shows the current step and
 * sensor speed every 500 ms until the steps end. After success or cancellation every control is
 * reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Domain;
using FanRes = FanControl.Resources.AssistedSetup;

namespace FanControl.ViewModels.Utilities
{
    public class FanCalibrationUtility : ParallelFanTaskUtility<Domain.Calibration>
    {
        /// <summary>
        /// Passed as both count arguments of the stability check used at the 40 step.
        /// </summary>
        private const int STABILIZE_COUNT = 3;
        private const float COMMAND_STEP = 3f;
        private const float SAFE_OFFSET = 6f;
        /// <summary>
        /// Upper bound in ms on waiting for the speed to settle at 40.
        /// </summary>
        private const int TIMEOUT_MS = 20000;
        /// <summary>
        /// Upper bound in ms on measuring the top speed at 100.
        /// </summary>
        private const int MAX_VALUE_TIMEOUT = 80000;
        /// <summary>
        /// Upper bound in ms on waiting for the fan to report a non-zero speed after 40 is set.
        /// </summary>
        private const int FAN_START_TIMEOUT_MS = 4000;
        /// <summary>
        /// Polling interval in ms shared by every wait here.
        /// </summary>
        private const int INTERVAL_MS = 1000;
        private const int DEFAULT_WAITING_COMMAND = 70;


        public FanCalibrationUtility(IEnumerable<ControlViewModel> controls) : base(controls)
        {
        }

        protected override string Text => string.Empty;

        protected override string Title => FanRes.CalibrationTitle;

        protected override async Task<Domain.Calibration> Run(ControlViewModel control, SetControlState setState, CancellationToken cancellationToken)
        {
            var currentStep = string.Empty;
            // 创建标定结果
            var calibration = new Domain.Calibration(control.PairedFanSensor.Identifier);
            // 转矩标定点
            var calibrationPoints = new List<Domain.CalibrationPoint>();
            // 转矩标定专用显示循环
            var currentVal = 0f;
            // Sampled before any command is set, so it can be compared with the reading after 40
            // is applied.
            var currentFanValue = control.PairedFanSensor.Value;
            var messageLoop = true;
            // Runs detached; it ends when messageLoop is cleared or when the token cancels its
            // delay.
            _ = Task.Run(async () =>
            {
                while (messageLoop)
                {
                    setState(string.Format(FanRes.TestingAt, currentStep, currentVal, $"{control.PairedFanSensor.Value:N0}"), null);
                    await Task.Delay(500, cancellationToken);
                }
            }, cancellationToken);
            var valueStability =
                new ValueStabilityUtility(STABILIZE_COUNT, STABILIZE_COUNT, 32);
            {
                currentStep = FanRes.Testing40;
                control.ManualController.SetValue(40);
                if (control.PairedFanSensor.Value > 0 && currentFanValue <= 0)
                    _ = await FanTaskUtilities.WaitForConditionWithIntervalAsync(
                        () => control.PairedFanSensor.Value > 0,
                        INTERVAL_MS, 1, FAN_START_TIMEOUT_MS, cancellationToken);
                // 等到稳定，或者低于 0
                _ = await FanTaskUtilities.WaitForConditionWithIntervalAsync(
                    () => valueStability.IsStable(control.PairedFanSensor.Value) || control.PairedFanSensor.Value == 0,
                    INTERVAL_MS, 1, TIMEOUT_MS, cancellationToken);
                // 多记录几个点，方便程序后续分析趋势
                calibrationPoints.Add(new Domain.CalibrationPoint(40));
                {
                    currentStep = FanRes.Testing50;
                    // These points are built from the command alone; only the 100 point gets a
                    // second argument.
                    control.ManualController.SetValue(50); calibrationPoints.Add(new Domain.CalibrationPoint(50));
                    await Task.Delay(300, cancellationToken);
                    control.ManualController.SetValue(60); calibrationPoints.Add(new Domain.CalibrationPoint(60));
                    await Task.Delay(300, cancellationToken);
                }
                {
                    // 额外多打几个点，方便分析
                    control.ManualController.SetValue(78); calibrationPoints.Add(new Domain.CalibrationPoint(78));
                    await Task.Delay(300, cancellationToken);
                    control.ManualController.SetValue(85); calibrationPoints.Add(new Domain.CalibrationPoint(85));
                }
                {
                    currentStep = FanRes.Testing100;
                    // GetMaxValue is awaited before the point is built, so this step can last up
                    // to MAX_VALUE_TIMEOUT.
                    control.ManualController.SetValue(100); calibrationPoints.Add(new Domain.CalibrationPoint(100, await GetMaxValue(control, cancellationToken)));
                }

                // Stops the display loop before the points are copied into the result.
                messageLoop = false;
            }
            calibration.Points.AddRange(calibrationPoints);
            return calibration;
        }

        // 监听命令变化，并等待转速稳定的方法
        private static async Task<float?> GetMaxValue(ControlViewModel control, CancellationToken cancellationToken)
        {
            // A fresh tracker per call, so readings from the 40 step don't mix into the top-speed
            // check.
            var maxValueStability = new ValueStabilityUtility(3, 6, 32f);
            // If the wait succeeds, the largest value the tracker held is returned; on timeout the
            // latest sensor reading is used.
            return await FanTaskUtilities.WaitForConditionWithIntervalAsync(
                () => maxValueStability.IsStable(control.PairedFanSensor.Value), INTERVAL_MS, 2,
                MAX_VALUE_TIMEOUT, cancellationToken
            )
                ? maxValueStability.StableValues.Max() : control.PairedFanSensor.Value;
        }

        protected override void OnCancel()
        {
            // Hands the controls back after cancellation, the same as after success.
            FanTaskUtilities.ResetAllControls(Controls);
        }

        protected override void OnSuccess()
        {
            FanTaskUtilities.ResetAllControls(Controls);
        }
    }
}
