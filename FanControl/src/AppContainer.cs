/*
 * Wires the program's object graph with Autofac. A few objects are built up front and registered
 * as instances; the rest are registered as types the container constructs on first use. Each
 * GetContainer call builds a separate graph with its own logger, clock and settings. The tray
 * icon's registration defers the main window service and view model through callbacks, so the tray
 * icon can be built before them.
 */
using System;
using System.Reflection;
using System.Windows;

using Autofac;

using FanControl.Domain;
using FanControl.Domain.Engine;
using FanControl.Domain.Service;
using FanControl.Serializable;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;
using FanControl.Views;

using Newtonsoft.Json;

namespace FanControl;

/// <summary>
/// The program's services, each one instance for the program's life; the main window's view model too, since the
/// main window service asks for it again each time it builds the window.
/// </summary>
public sealed class AppContainer
{
    private readonly Application _application;

    public AppContainer(Application application)
    {
        _application = application;
    }

    public IContainer GetContainer()
    {
        var builder = new ContainerBuilder();
        var logger = new FileLogger("log");
        var applicationClock = new ApplicationClock(TimeSpan.FromSeconds(1));
        var serializerSettings = SerializerSettings.Create();
        // The shared settings gain the main window section's readers here, legacy layouts
        // included, so only this program's container can read that section.
        serializerSettings.Converters.Add(InterfaceDeserializationMap<SerializableMainWindow>.GetBuilder()
            .AddType<CurrentSerializableMainWindow>()
            .AddType<LegacySingleTrayIconSerializableMainWindow>()
            .AddType<LegacyColorAsTextSerializableMainWindow>()
            .Build());
        string appVersion = Assembly.GetExecutingAssembly().GetName().Version?.Major.ToString() ?? "0";

        // ExternallyOwned keeps the container from disposing these pre-built instances when the
        // container itself is disposed.
        builder.RegisterInstance(_application).As<Application>().ExternallyOwned();
        builder.RegisterInstance(serializerSettings).ExternallyOwned();
        builder.RegisterInstance(logger).As<ILogger>().ExternallyOwned();
        builder.RegisterInstance(applicationClock).As<ApplicationClock>().As<IApplicationClock>().ExternallyOwned();
        // The state is built by hand because it needs the config file name and the version string
        // besides resolved services.
        builder.Register(c => new ApplicationState("userConfig.json", serializerSettings, c.Resolve<ILogger>(), appVersion))
            .As<IApplicationState>().SingleInstance();

        // One ApplicationContext serves both interfaces, so dispatching and exiting go through the
        // same instance.
        builder.RegisterType<ApplicationContext>().As<IApplicationContext>().As<IDispatcher>().SingleInstance();
        builder.RegisterType<MainWindowService>().As<IMainWindowService>().SingleInstance();
        builder.RegisterType<DialogService>().As<IDialogService>().SingleInstance();
        builder.RegisterType<WindowsSettings>().As<IWindowsSettings>().SingleInstance();
        builder.RegisterType<WindowsNotificationService>().As<IWindowsNotificationService>().SingleInstance();
        builder.RegisterType<UpdaterService>().As<IUpdaterService>().SingleInstance();
        builder.RegisterType<PluginService>().As<IPluginService>().SingleInstance();
        builder.RegisterType<ComputerAccessLayer>().AsSelf().As<IComputerAccessLayer>().SingleInstance();
        builder.RegisterType<FanControlEngine>().As<IFanControlEngine>().SingleInstance();
        builder.RegisterType<FanControlRPCService>().SingleInstance();

        builder.RegisterType<FanCurveFactory>().As<IFanCurveFactory>().SingleInstance();
        builder.RegisterType<CustomSensorFactory>().As<ICustomSensorFactory>().SingleInstance();
        builder.RegisterType<IsButtonHidden>().As<IIsButtonHidden>().SingleInstance();
        // The tray icons show the main window and exit through the view model, which itself takes the tray icon: both
        // are resolved when the tray icon uses them.
        builder.Register(c =>
        {
            // The c passed to the lambda may not be used after it returns, so a resolved
            // IComponentContext is captured for the callbacks the tray icon runs later.
            var context = c.Resolve<IComponentContext>();
            return new TrayIconView(
                () => context.Resolve<IMainWindowService>().ShowMainWindow(),
                () => context.Resolve<MainWindowViewModel>().ExitUI(),
                c.Resolve<IApplicationContext>(),
                c.Resolve<IApplicationState>(),
                c.Resolve<ILogger>());
        }).As<ITrayIcon>().SingleInstance();
        builder.RegisterType<MainWindowViewModel>().SingleInstance();

        return builder.Build();
    }
}
