/*
 * Declares the service contracts the domain depends on: a ticking clock with subscribers, a logger
 * that also raises each message, a licence check, and the hardware access layer.
 */
using System;
using System.Collections.Generic;
using FanControl.Serializable;

namespace FanControl.Domain;

public delegate void DisplayMessageDelegate(string message);

public interface IApplicationClock
{
    TimeSpan Interval { get; }
    void Subscribe(Action action);
    void Unsubscribe(Action action);
}

public interface ILogger
{
    void Log(string message);
    void Log(Exception exception);

    event Action<string>? OnLog;
}

public interface ILicenceService
{
    bool IsRegistered();
}

public interface IComputerAccessLayer
{
    event Action<IReadOnlyCollection<string>> OnUpdate;
    IReadOnlyCollection<Models.IControlSensor> ControlSensors { get; }
    IReadOnlyCollection<Models.ISensor> FanSensors { get; }
    IReadOnlyCollection<Models.ISensor> TempSensors { get; }
    /// <summary>
    /// In ComputerAccessLayer this returns true only when the flag changes, and the new setting
    /// applies on the next Refresh.
    /// </summary>
    bool SetDisableStorageSensors(bool disable);
    string GetReport();
    void Refresh();
}
