/*
 * Guards a named mutex shared across processes and sessions. Ownership is tracked per thread
 * because a mutex must be released by the thread that acquired it. HoldAsync runs WaitOne on a
 * dedicated thread, reports the result through a task, and releases only after the returned handle
 * is disposed.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.Domain
{
    public static class GlobalMutex
    {
        private const string APP_GUID = "F76DEFF6-EF11-4400-AF2F-60673B743C07";
        private static readonly Mutex _mutex;

        /// <summary>
        /// ThreadStatic gives each thread its own flag, matching the mutex's per-thread ownership.
        /// </summary>
        [ThreadStatic]
        private static bool _hasHandle;

        static GlobalMutex()
        {
            // The doubled braces emit literal braces around the GUID, and the Global prefix makes
            // the name visible across sessions.
            string mutexName = $"Global\\{{{APP_GUID}}}";

            // Granting everyone full control lets processes under other accounts open the same
            // mutex.
            MutexAccessRule allowEveryoneRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow);
            MutexSecurity securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);

            // The mutex is not initially owned, so constructing it never acquires it.
            _mutex = new Mutex(false, mutexName, out _, securitySettings);
        }

        public static bool WaitOne(TimeSpan timeout)
        {
            // A thread that already owns it returns early, so a single release is always enough.
            if (_hasHandle)
                return true;

            try
            {
                _hasHandle = _mutex.WaitOne(timeout, false);
            }
            catch (AbandonedMutexException)
            {
                _hasHandle = true;
            }

            return _hasHandle;
        }

        public static void ReleaseIfHasHandle()
        {
            if (_hasHandle)
            {
                _mutex.ReleaseMutex();
                _hasHandle = false;
            }
        }

        /// <summary>
        /// Acquires the system-wide <c>Global\{F76DEFF6-EF11-4400-AF2F-60673B743C07}</c>
        /// mutex on a dedicated foreground thread. The helper thread exits if the
        /// mutex cannot be acquired within <paramref name="acquireTimeout"/>.
        /// When it is acquired, the mutex is held until the returned handle is
        /// disposed, and it is then released on the same thread that acquired it.
        /// </summary>
        public static (Task<bool> Acquired, IDisposable Release) HoldAsync(TimeSpan acquireTimeout)
        {
            // Continuations run off the holder thread, so awaiting code cannot stall it.
            TaskCompletionSource<bool> tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            ManualResetEventSlim releaseSignal = new ManualResetEventSlim(false);

            Thread thread = new Thread(() =>
            {
                bool acquired = WaitOne(acquireTimeout);
                tcs.SetResult(acquired);

                if (acquired)
                {
                    releaseSignal.Wait();
                    ReleaseIfHasHandle();
                }

                releaseSignal.Dispose();
            });
            // A foreground thread keeps the process alive while the mutex is held.
            thread.IsBackground = false;
            thread.Name = nameof(GlobalMutex) + "Holder";
            thread.Start();

            return (tcs.Task, new ReleaseHandle(releaseSignal, thread));
        }

        private sealed class ReleaseHandle : IDisposable
        {
            private readonly ManualResetEventSlim _signal;
            private readonly Thread _thread;

            public ReleaseHandle(ManualResetEventSlim signal, Thread thread)
            {
                _signal = signal;
                _thread = thread;
            }

            public void Dispose()
            {
                _signal.Set();
                // Waits up to five seconds for the release, then returns either way.
                _thread.Join(TimeSpan.FromSeconds(5));
            }
        }
    }
}
