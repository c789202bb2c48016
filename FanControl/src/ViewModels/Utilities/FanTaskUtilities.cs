/*
 * Helpers for fan tasks: one resets every control that is not disposed, and the other polls a
 * condition until it holds on a set number of checks in a row or a timeout passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Utilities
{
    /// <summary>
    /// Utilities for fan configuration tasks
    /// </summary>
    public static class FanTaskUtilities
    {
        /// <summary>
        /// Reset every control that is not disposed
        /// </summary>
        public static void ResetAllControls(IEnumerable<ControlViewModel> controls)
        {
            foreach (var control in controls.Where(x => !x.IsDisposed))
                control.ControlSensor.Reset();
        }

        public static async Task<bool> WaitForConditionWithIntervalAsync(Func<bool> condition, int checkIntervalMs, int requiredTimes, int timeoutMs, CancellationToken token)
        {
            if (requiredTimes <= 0)
                throw new ArgumentException();

            // The condition is checked once straight away, so with requiredTimes 1 it can succeed
            // with no delay.
            int consecutiveSuccessCount = condition() ? 1 : 0;

            if (consecutiveSuccessCount == requiredTimes)
                return true;

            bool completed = false;
            var timeoutTask = Task.Delay(timeoutMs, token);

            while (!completed)
            {
                await Task.Delay(checkIntervalMs, token);

                if (condition())
                    consecutiveSuccessCount++;
                else
                    consecutiveSuccessCount = 0;

                if (consecutiveSuccessCount == requiredTimes)
                    return true;

                // The timeout only ends the wait when the latest check failed, so a streak in
                // progress can run past timeoutMs. For example, with requiredTimes 2 and a pass on
                // the last tick, one more check follows. Cancellation surfaces as an exception
                // from Task.Delay, not as false.
                completed = consecutiveSuccessCount == 0 && timeoutTask.IsCompleted;
            }

            return false;
        }
    }
}
