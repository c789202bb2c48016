/*
 * Creates named Windows mutexes in the Global namespace: one with a fixed engine name and one tray
 * mutex per user SID, each with a rule letting every account open it. GlobalMutexHandle tracks
 * whether this instance owns its mutex. A mutex must be released by the thread that acquired it,
 * so WaitOneAsync acquires and holds it on a dedicated foreground thread until the returned handle
 * is disposed.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;

namespace FanControl.Domain
{
    public static class FanControlMutexes
    {
        public static GlobalMutexHandle CreateEngineMutex()
        {
            return new GlobalMutexHandle(Prefix(GlobalMutexHandle.MUTEX_ID));
        }

        public static GlobalMutexHandle CreateServiceTrayMutex()
        {
            return new GlobalMutexHandle(Prefix(GetServiceTrayMutexId()));
        }

        private static string Prefix(string mutexId)
        {
            // The Global\ prefix places the name in the machine-wide namespace, so processes in
            // other sessions see the same mutex.
            return "Global\\" + mutexId;
        }

        private static string GetServiceTrayMutexId()
        {
            var currentUserSid = WindowsIdentity.GetCurrent()?.User?.Value;

            // fallback as each session should have its own representation of this mutex
            if (string.IsNullOrWhiteSpace(currentUserSid))
                currentUserSid = Environment.UserName;

            // Backslashes are not allowed in a kernel object name after the namespace prefix, so
            // they are replaced, for example in a user name fallback.
            var safeUserSid = currentUserSid.Replace("\\", "_");
            return $"{GlobalMutexHandle.MUTEX_ID}-TRAY-{safeUserSid}";
        }
    }

    public sealed class GlobalMutexHandle
    {
        internal const string MUTEX_ID = "F76DEFF6-EF11-4400-AF2F-60673B743C07";
        private readonly Mutex _mutex;
        private bool _hasHandle;

        public GlobalMutexHandle(string mutexId)
        {
            // Everyone gets full control so processes running under other accounts can open and
            // wait on the same mutex.
            var allowEveryoneRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow);

            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);

            // The mutex is not owned on creation; ownership is taken only through WaitOne.
            _mutex = new Mutex(false, mutexId, out var createdNew, securitySettings);
        }

        public bool WaitOne(TimeSpan timeout)
        {
            // If this handle already owns the mutex, it returns true without waiting. A second
            // wait would add a recursion count that one ReleaseMutex would not undo.
            if (_hasHandle)
                return true;

            try
            {
                _hasHandle = _mutex.WaitOne(timeout, exitContext: false);
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex means its previous owner exited without releasing it; the
                // wait still gives ownership to this thread.
                _hasHandle = true;
            }

            return _hasHandle;
        }

        public void ReleaseIfHasHandle()
        {
            if (_hasHandle)
            {
                // This must run on the thread that acquired the mutex, otherwise ReleaseMutex
                // throws.
                _mutex.ReleaseMutex();
                _hasHandle = false;
            }
        }

        /// <summary>
        /// Waits on a dedicated thread, keeping the mutex owned by the holding thread until disposed.
        /// </summary>
        public (Task<bool> Acquired, IDisposable Release) WaitOneAsync(TimeSpan acquireTimeout)
        {
            // Continuations run asynchronously, so awaiting code never runs on the holder thread
            // and blocks it.
            var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var releaseSignal = new ManualResetEventSlim(false);

            var thread = new Thread(() =>
            {
                var acquired = WaitOne(acquireTimeout);
                tcs.SetResult(acquired);

                if (acquired)
                {
                    // Keep this thread alive until release is signaled
                    releaseSignal.Wait();
                    ReleaseIfHasHandle();
                }

                releaseSignal.Dispose();
            })
            {
                // A foreground thread keeps the process alive while it holds the mutex, until the
                // release handle is disposed.
                IsBackground = false,
                Name = "GlobalMutexHolder"
            };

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
                // Waits at most 5 seconds for the holder thread to release the mutex and exit.
                _thread.Join(TimeSpan.FromSeconds(5));
            }
        }
    }
}
