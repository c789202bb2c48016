using System.ServiceProcess;

namespace FanControl.Service
{
    /// <summary>
    /// Simple interface to receive user event call.
    /// </summary>
    internal interface IUserEventsHandler
    {
        /// <summary>
        /// Invokes power event.
        /// </summary>
        /// <param name="powerStatus">The power status.</param>
        void OnPowerEvent(PowerBroadcastStatus powerStatus);

        /// <summary>
        /// Invoke all handlers
        /// </summary>
        /// <param name="reason">The session change reason.</param>
        void OnSessionChange(SessionChangeReason reason);
    }
}
