using System;
using System.Diagnostics;
using System.IO;
using System.ServiceProcess;

using MaterialDesignThemes.Wpf;

using Microsoft.Win32.TaskScheduler;

namespace FanControl.Domain;

/// <summary>
/// The program's settings in Windows: the Windows service "FanControl Service" (its start and its start on boot) and
/// a logon task of the Task Scheduler that starts the program minimized with Windows.
/// </summary>
public sealed class WindowsSettings : IWindowsSettings
{
    private const string ServiceName = "FanControl Service";
    private const string StartupTaskName = "FanControl";

    private static readonly string ExePath = Path.Combine(AppContext.BaseDirectory, typeof(WindowsSettings).Assembly.GetName().Name + ".exe");

    private readonly ILogger _logger;

    public WindowsSettings(ILogger logger)
    {
        _logger = logger;
    }

    public ISnackbarMessageQueue MessageQueue { get; } = new SnackbarMessageQueue();

    /// <summary>
    /// Starts the service (when it is not running) and then this program in the tray, as the service's client.
    /// </summary>
    public bool TryStartServiceWithTrayIcon()
    {
        try
        {
            using (var service = new ServiceController(ServiceName))
            {
                if (service.Status != ServiceControllerStatus.Running)
                {
                    if (service.Status != ServiceControllerStatus.StartPending)
                    {
                        service.Start();
                    }

                    service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(10));
                }
            }

            Process.Start(new ProcessStartInfo(ExePath, CommandLineArguments.MinimizedFlag) { UseShellExecute = true });
            return true;
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(TryStartServiceWithTrayIcon));
            return false;
        }
    }

    public bool GetStartServiceOnBoot()
    {
        try
        {
            using var service = new ServiceController(ServiceName);
            return service.StartType == ServiceStartMode.Automatic;
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(GetStartServiceOnBoot));
            return false;
        }
    }

    public void SetStartServiceOnBoot(bool startServiceOnBoot)
    {
        try
        {
            // The start type is changed through sc.exe: ServiceController cannot set it.
            using var process = Process.Start(new ProcessStartInfo("sc.exe", $"config \"{ServiceName}\" start= {(startServiceOnBoot ? "auto" : "demand")}")
            {
                UseShellExecute = false,
                CreateNoWindow = true
            });
            process?.WaitForExit();
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SetStartServiceOnBoot));
        }
    }

    public bool GetStartWithWindows()
    {
        try
        {
            using var task = TaskService.Instance.GetTask(StartupTaskName);
            return task is { Enabled: true };
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(GetStartWithWindows));
            return false;
        }
    }

    public void SetStartWithWindows(bool startWithWindows)
    {
        try
        {
            if (!startWithWindows)
            {
                TaskService.Instance.RootFolder.DeleteTask(StartupTaskName, false);
                return;
            }

            // The task runs with the highest rights, so the program starts at logon without asking for elevation.
            var definition = TaskService.Instance.NewTask();
            definition.RegistrationInfo.Description = "Starts Fan Control minimized at logon.";
            definition.Principal.RunLevel = TaskRunLevel.Highest;
            definition.Settings.DisallowStartIfOnBatteries = false;
            definition.Settings.StopIfGoingOnBatteries = false;
            definition.Settings.ExecutionTimeLimit = TimeSpan.Zero;
            definition.Triggers.Add(new LogonTrigger { UserId = Environment.UserDomainName + "\\" + Environment.UserName });
            definition.Actions.Add(new ExecAction(ExePath, CommandLineArguments.MinimizedFlag, AppContext.BaseDirectory));
            TaskService.Instance.RootFolder.RegisterTaskDefinition(StartupTaskName, definition);
        }
        catch (Exception ex)
        {
            _logger.Log(ex, nameof(SetStartWithWindows));
        }
    }
}
