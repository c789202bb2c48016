/*
 * Card for a custom sensor that takes its value from a text file. The path is loaded from the
 * sensor's config and changed by the user through a save-file dialog. Each change goes back
 * through SetPropertyAndPushConfig.
 */
using System;

using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;

using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels;

/// <summary>
/// Custom sensor read from a text file that holds a number (another program writes it). The view model itself is
/// serialized as its config.
/// </summary>
public class FileSensorViewModel : CustomSensorViewModel<IFileSensorConfig>, IFileSensorConfig
{
    private readonly IDispatcher _dispatcher;
    private string _fileFullName;

    public FileSensorViewModel(
        IConfigurableSensor<IFileSensorConfig> configurable,
        Func<string, bool> validateName,
        Action<ISensorId> deleteSensor,
        IDialogService dialogService,
        IApplicationClock applicationClock,
        ITemperatureUnitProvider temperatureUnitProvider,
        IDispatcher dispatcher)
        : base(configurable, validateName, deleteSensor, dialogService, applicationClock, temperatureUnitProvider, dispatcher)
    {
        // Kept for the help dialog, which needs the dispatcher to build its message.
        _dispatcher = dispatcher;
        BrowseCommand = new Command(Browse);

        // The path is loaded before Update is called, so Update runs with the configured file
        // already set.
        UpdateFromConfig(configurable.Config);
        Update();
    }

    /// <summary>
    /// Picks the file (a new one is created empty by the sensor).
    /// </summary>
    public System.Windows.Input.ICommand BrowseCommand { get; }

    public string FileFullName
    {
        get => _fileFullName;
        set => SetPropertyAndPushConfig(ref _fileFullName, value);
    }

    protected override void DoUpdateFromConfig(IFileSensorConfig config)
    {
        base.DoUpdateFromConfig(config);

        // Written to the field, not through the property, so loading a config does not call
        // SetPropertyAndPushConfig.
        _fileFullName = config.FileFullName;
    }

    /// <summary>
    /// The config handed back is this object, so its FileFullName is the live property.
    /// </summary>
    protected override IFileSensorConfig SerializeConfig() => this;

    protected override MessageViewModel GetHelpDialogMessage() => new(_dispatcher, DialogService)
    {
        Title = CustomSensors.File,
        CancelVisible = false,
        Icon = PackIconKind.FileCodeOutline,
        Text = TextFormatter.Paragraphs(
                  CustomSensors.FileDescription,
                  TextFormatter.BulletPoints((Parameters.Path, Parameters.PathDescription)))
    };

    private void Browse()
    {
        // The txt filter and default extension are passed with the title. A null result keeps the
        // current path.
        var fileName = DialogService.SaveFileDialog(CustomSensors.SaveSensorFileDialogTitle, "Text files (*.txt)|*.txt", "txt", null);

        if (fileName != null)
            FileFullName = fileName;
    }
}
