/*
 * Helpers for fan test routines: one resets every control that is not disposed, and the other
 * polls a condition until it holds on a required number of consecutive checks or a timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FanControl.Domain;
using FanControl.Domain.Utilities;
using FanControl.Models;

namespace FanControl.ViewModels.Utilities
{
    public static class FanTaskUtilities
    {
        public static void ResetAllControls(IEnumerable<ControlViewModel> controls)
        {
            foreach (var control in controls.Where(x => !x.IsDisposed))
            {
                control.ControlSensor.Reset();
            }
        }

        public static async Task<bool> WaitForConditionWithIntervalAsync(Func<bool> condition, int checkIntervalMs, int requiredTimes, int timeoutMs, CancellationToken token)
        {
            if (requiredTimes <= 0)
                throw new ArgumentException();

            // The first check runs at once, so with requiredTimes 1 a condition that is already
            // true returns before any delay.
            var consecutiveSuccessCount = condition() ? 1 : 0;

            if (consecutiveSuccessCount == requiredTimes)
                return true;

            var isTimeout = false;
            var timeoutTask = Task.Delay(timeoutMs, token);

            while (!isTimeout)
            {
                await Task.Delay(checkIntervalMs, token);

                if (condition())
                {
                    consecutiveSuccessCount++;
                }
                else
                {
                    consecutiveSuccessCount = 0;
                }

                if (consecutiveSuccessCount == requiredTimes)
                    return true;

                // The timeout ends the loop only after a failing check, so a streak under way may
                // finish past timeoutMs. For example, interval 1000, required 2 and timeout 10000
                // can still succeed at 11 s. Cancellation makes the delays throw instead of
                // returning false.
                isTimeout = consecutiveSuccessCount == 0 && timeoutTask.IsCompleted;
            }

            return false;
        }
    }
}
