using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace FanControl.Domain
{
    /// <summary>
    /// Provides a global mutex to prevent multiple instances of the application from running simultaneously.
    /// Uses a well-known GUID to create a global mutex accessible by all sessions.
    /// </summary>
    internal static class GlobalMutex
    {
        private const string APP_GUID = "F76DEFF6-EF11-4400-AF2F-60673B743C07";

        /// <summary>
        /// The global named mutex instance with WorldSid access control.
        /// </summary>
        private static readonly Mutex _mutex;
        /// <summary>
        /// Indicates whether this instance currently owns the mutex.
        /// </summary>
        private static bool _hasHandle;

        static GlobalMutex()
        {
            // The Global\ prefix makes the name visible in every session, giving Global\{GUID}.
            string appId = $"Global\\{{{APP_GUID}}}";

            var allowEveryoneRule = new MutexAccessRule(
                new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                MutexRights.FullControl,
                AccessControlType.Allow);

            var securitySettings = new MutexSecurity();
            securitySettings.AddAccessRule(allowEveryoneRule);

            // Not owned at creation; ownership is taken only through WaitOne.
            _mutex = new Mutex(false, appId, out _);
            _mutex.SetAccessControl(securitySettings);
        }

        /// <summary>
        /// Waits to acquire the global mutex with the specified timeout.
        /// If this instance already owns the mutex, returns immediately.
        /// </summary>
        /// <param name="timeout">The maximum amount of time to wait for the mutex.</param>
        /// <returns>True if the mutex was acquired; otherwise, false.</returns>
        public static bool WaitOne(System.TimeSpan timeout)
        {
            // Returning early avoids a second wait, which would raise the ownership count and need
            // two releases.
            if (_hasHandle)
            {
                return _hasHandle;
            }

            _hasHandle = false;

            try
            {
                _hasHandle = _mutex.WaitOne(timeout, false);
                if (_hasHandle == false)
                {
                    return false;
                }
            }
            catch (AbandonedMutexException)
            {
                // An abandoned mutex means the previous owner exited without releasing it, but
                // ownership still passes to this thread, so it counts as acquired.
                _hasHandle = true;
            }

            return _hasHandle;
        }

        /// <summary>
        /// Releases the mutex if this instance currently owns it.
        /// </summary>
        public static void ReleaseIfHasHandle()
        {
            if (_hasHandle)
            {
                // A mutex can only be released by the thread that acquired it.
                _mutex.ReleaseMutex();
            }

            _hasHandle = false;
        }
    }
}
