/*
 * Runs a parallel fan task inside a progress dialog, passing on the dialog's progress and
 * cancellation token. The application state stays held until the run completes or throws, and then
 * the hold is disposed.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using FanControl.Domain;
using FanControl.Models;

namespace FanControl.ViewModels.Utilities
{
    public static class FanTaskUtilityExtensions
    {
        public static Task<IResult<IDictionary<ControlViewModel, TResult>>> HoldStateAndRunInProgressDialog<TResult>(
            this ParallelFanTaskUtility<TResult> fanTaskUtility,
            IDialogService dialogService,
            IApplicationState state,
            Action? _onCancel = null)
        {
            return dialogService.ProgressDialog(async (progress, cancellationToken) =>
            {
                using (state.Hold())
                {
                    return await fanTaskUtility.Run(progress, cancellationToken);
                }
            });
        }
    }
}
