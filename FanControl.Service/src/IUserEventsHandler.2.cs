/*
 * Receives Windows power-state and user-session notifications forwarded to the worker.
 */
using System.ServiceProcess;

namespace FanControl.Service;

internal interface IUserEventsHandler
{
    void OnPowerEvent(PowerBroadcastStatus powerStatus);
    void OnSessionChange(SessionChangeReason reason);
}
