/*
 * Runs one async job per fan control in parallel while a background loop mirrors each job's latest
 * message into the shared progress display once per second. A subclass supplies Title, Text and
 * the per-control Run, which reports through the setState callback. OnCancel is tied to the
 * cancellation token, and OnSuccess runs after every job has finished.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.ViewModels.Utilities
{
    public abstract class ParallelFanTaskUtility<TResult>
    {
        protected delegate void SetControlState(string message, bool? isCompleted = null);

        protected IEnumerable<ControlViewModel> Controls { get; }

        protected abstract string Title { get; }

        protected abstract string Text { get; }

        protected abstract Task<TResult> Run(ControlViewModel control, SetControlState setState, CancellationToken cancellationToken);

        protected abstract void OnCancel();

        protected abstract void OnSuccess();

        public ParallelFanTaskUtility(IEnumerable<ControlViewModel> controls)
        {
            // Copied to an array so the enumeration order is fixed, because results are later
            // paired with controls by position.
            Controls = controls.ToArray();
        }

        public async Task<IDictionary<ControlViewModel, TResult>> Run(Domain.IProgress progress, CancellationToken cancellationToken)
        {
            cancellationToken.Register(new Action(OnCancel));
            
            var controlState = new ConcurrentDictionary<ControlViewModel, (string message, bool isCompleted)>(Controls.ToDictionary(c => c, _ => (string.Empty, false)));
            progress.Title = Title;
            progress.Text = Text;

            // A five-second pause comes before any job starts; cancelling during it throws, and no
            // job runs.
            await Task.Delay(TimeSpan.FromSeconds(5), cancellationToken);

            // A null isCompleted passed to setState keeps the control's current completed flag and
            // replaces only its message.
            var tasks = Controls.Select(control => Run(control, (message, isCompleted) => controlState.AddOrUpdate(control, (message, isCompleted ?? default), (_, o) => (message, isCompleted ?? o.isCompleted)), cancellationToken)).ToArray();

            var runMessageLoop = true;

            Task.Run(async () =>
            {
                while (runMessageLoop)
                {
                    // Completed controls form the first paragraph and pending ones the second,
                    // each ordered by NickName descending.
                    var text = string.Join(Environment.NewLine, controlState.Where(kv => kv.Value.isCompleted).OrderByDescending(kv => kv.Key.NickName).Select(kv => kv.Key.NickName + ": " + kv.Value.message));
                    var messages = string.Join(Environment.NewLine, controlState.Where(kv => !kv.Value.isCompleted).OrderByDescending(kv => kv.Key.NickName).Select(kv => kv.Key.NickName + ": " + kv.Value.message));

                    progress.Text = TextFormatter.Paragraphs(text, messages);

                    await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                }
            }, cancellationToken);

            var results = await Task.WhenAll(tasks);

            await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);

            OnSuccess();
            runMessageLoop = false;

            // Task.WhenAll keeps task order, so zipping with Controls matches each result to its
            // own control.
            return Controls.Zip(results, (control, result) => new KeyValuePair<ControlViewModel, TResult>(control, result)).ToDictionary((kv) => kv.Key, kv => kv.Value);
        }
    }
}
