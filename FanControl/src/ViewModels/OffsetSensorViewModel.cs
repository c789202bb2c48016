/*
 * Edits an offset custom sensor that reads one temperature source and applies Offset to it, with a
 * Proportional flag. The source is chosen from TempSources by identifier, and a source that leads
 * back to this sensor is refused. Edits are pushed as config, and the view model itself is the
 * serialized IOffsetSensorConfig. Loading a stored config writes the backing fields directly and
 * uses a MissingSensor when the stored source is absent.
 */
using System;
using System.Collections.ObjectModel;

using FanControl.MVVM;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;
using FanControl.Domain;
using FanControl.Resources;
using MaterialDesignThemes.Wpf;
using System.Threading.Tasks;

namespace FanControl.ViewModels;

public class OffsetSensorViewModel : CustomSensorViewModel<IOffsetSensorConfig>, IOffsetSensorConfig
{
    private readonly IDispatcher _dispatcher;
    private readonly FromCollectionSetter _setter;
    private readonly ObservableSensorRepository<ISensorSourceViewModel> _repository;

    private ISensorSourceViewModel _selectedTempSource;
    private double _offset;
    private bool _proportional;

    public OffsetSensorViewModel(IConfigurableSensor<IOffsetSensorConfig> configurable,
                                 Func<string, bool> validateName,
                                 Action<ISensorId> deleteSensor,
                                 IDialogService dialogService,
                                 IApplicationClock applicationClock,
                                 ITemperatureUnitProvider temperatureUnitProvider,
                                 ObservableCollection<ISensorSourceViewModel> tempSources, IDispatcher dispatcher)
        : base(configurable, validateName, deleteSensor, dialogService, applicationClock, temperatureUnitProvider, dispatcher)
    {
        _dispatcher = dispatcher;
        TemperatureUnitProvider = temperatureUnitProvider;
        TempSources = tempSources;

        // _setter and TempSources are assigned before UpdateFromConfig, as DoUpdateFromConfig
        // reads both.
        _setter = new FromCollectionSetter(RaisePropertyChanged);
        _repository = new ObservableSensorRepository<ISensorSourceViewModel>(TempSources);

        UpdateFromConfig(configurable.Config);
        Update();
    }

    public ITemperatureUnitProvider TemperatureUnitProvider { get; }

    public ObservableCollection<ISensorSourceViewModel> TempSources { get; }

    /// <summary>
    /// Resolved by identifier among the temperature sources. A source that leads back to this sensor is refused
    /// with an error.
    /// </summary>
    public ISensorSourceViewModel SelectedTempSource
    {
        get => _selectedTempSource;
        set
        {
            // Null skips the loop check and goes on to the setter. A looping source is refused:
            // its error dialog is started without awaiting, and a change notification is queued so
            // bindings re-read the unchanged value.
            if (value != null && CustomSensorsUtilities.SensorContainsLoop(value, this))
            {
                _ = ShowError(value);
                BeginInvoke(() => RaisePropertyChanged(nameof(SelectedTempSource)));
                return;
            }

            _setter.SetProperty(SetAndUpdate, value, TempSources, x => x.Identifier);
        }
    }

    /// <summary>
    /// Returns the field as is, so a MissingSensor placeholder still hands its stored Identifier to
    /// the saved config.
    /// </summary>
    ISensorId ITempSource.SelectedTempSource => _selectedTempSource;

    public double Offset
    {
        get => _offset;
        set => SetPropertyAndPushConfig(ref _offset, value);
    }

    public bool Proportional
    {
        get => _proportional;
        set => SetPropertyAndPushConfig(ref _proportional, value);
    }

    /// <summary>
    /// Writes backing fields instead of going through the public setters, so loading a config
    /// neither pushes config back nor runs the loop check.
    /// </summary>
    protected override void DoUpdateFromConfig(IOffsetSensorConfig config)
    {
        base.DoUpdateFromConfig(config);

        _offset = config.Offset;
        _proportional = config.Proportional;

        if (config.SelectedTempSource != null)
        {
            _setter.SetProperty<ISensorSourceViewModel, ISensorId>(v => _selectedTempSource = v, config.SelectedTempSource, TempSources, x => x.Identifier, nameof(SelectedTempSource));
            // A source that does not exist (yet) shows as a missing sensor until it appears.
            _selectedTempSource ??= new MissingSensor(_dispatcher, config.SelectedTempSource);
        }
        else
        {
            // A config with no source clears the selection instead of keeping the previous one.
            _selectedTempSource = null;
        }
    }

    /// <summary>
    /// The view model is its own config object, so serialization reads its current fields.
    /// </summary>
    protected override IOffsetSensorConfig SerializeConfig() => this;

    protected override MessageViewModel GetHelpDialogMessage() => new(_dispatcher, DialogService)
    {
        Title = CustomSensors.Offset,
        CancelVisible = false,
        Icon = PackIconKind.Delta,
        Text = TextFormatter.Paragraphs(
                  CustomSensors.OffsetDescription,
                  TextFormatter.BulletPoints((Parameters.Offset, Parameters.OffsetDescription),
                                             (Parameters.ProportionalOffset, Parameters.ProportionalOffsetDescription)))
    };

    /// <summary>
    /// Stores the pick first, because PushConfig serializes this view model and must see the new
    /// source; Update runs last.
    /// </summary>
    private void SetAndUpdate(ISensorSourceViewModel sensorSourceViewModel)
    {
        _selectedTempSource = sensorSourceViewModel;
        PushConfig();
        Update();
    }

    /// <summary>
    /// Returns the dialog task so a caller may await it; null gives a completed task and no dialog.
    /// The message shows the Identifier, not the Name.
    /// </summary>
    private Task ShowError(ISensorSourceViewModel sensor)
    {
        if (sensor is null)
        {
            return Task.CompletedTask;
        }

        return DialogService.ShowDialog<Views.MessageDialog>(
            MessageViewModel.Error(_dispatcher,
                                   DialogService,
                                   string.Format(CustomSensors.LoopDetected, sensor.Identifier)));
    }

    /// <summary>
    /// Releases the repository and setter before base cleanup; no collection handler was attached
    /// here, so none is removed.
    /// </summary>
    public override void Dispose()
    {
        _repository.Dispose();
        _setter.Dispose();
        base.Dispose();
    }
}
