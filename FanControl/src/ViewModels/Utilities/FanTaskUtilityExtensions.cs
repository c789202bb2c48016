using System.Threading.Tasks;

using FanControl.Domain;
using FanControl.Models;
using System.Collections.Generic;

namespace FanControl.ViewModels.Utilities
{
    /// <summary>
    /// Extension methods for ParallelFanTask
    /// </summary>
    public static class FanTaskUtilityExtensions
    {
        /// <summary>
        /// Runs the task asynchronously within an "in progress" mode application state and shows a progress dialog.
        /// </summary>
        /// <typeparam name="TResult"> The type of the returned results that the task produces </typeparam>
        public static Task<IResult<IDictionary<ControlViewModel, TResult>>> HoldStateAndRunInProgressDialog<TResult>(this ParallelFanTaskUtility<TResult> fanTaskUtility, IDialogService dialogService, IApplicationState state, System.Action? _onCancel = null)
        {
            // The progress dialog supplies progress and cancellation and wraps the task's
            // dictionary in its IResult.
            return dialogService.ProgressDialog<IDictionary<ControlViewModel, TResult>>(async (progress, cancellationToken) =>
            {
                // The application state is held for the whole run and released when the task
                // finishes, throws or is cancelled.
                using (state.Hold())
                {
                    return await fanTaskUtility.Run(progress, cancellationToken);
                }
            });
        }
    }
}
