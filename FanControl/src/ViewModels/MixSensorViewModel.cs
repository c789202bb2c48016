/*
 * Edits a mix custom sensor that combines several source sensors with one SensorMixFunction. Each
 * accepted pick becomes a row with its own remove command. Every change to the rows, the function
 * or the missing-sensor flag is pushed as config, and the view model itself is the serialized
 * IMixSensorConfig. Changes in the shared AvailableSensors collection trigger an Update and a
 * deferred refresh of the selection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using FanControl.MVVM;
using FanControl.Domain.Interfaces;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;
using FanControl.Domain.CustomSensors;
using FanControl.Domain;
using FanControl.Resources;
using MaterialDesignThemes.Wpf;

namespace FanControl.ViewModels;

/// <summary>
/// One row in the mix list: holds the chosen sensor and a RemoveCommand that hands this row to the
/// owner's callback, so the owner decides what removal does.
/// </summary>
public class MixSensorItemViewModel : ViewModel
{
    private bool _used;

    public MixSensorItemViewModel(ISensorSourceViewModel sensor, Action<MixSensorItemViewModel> remove, IDispatcher dispatcher) : base(dispatcher)
    {
        Sensor = sensor;
        RemoveCommand = new Command(() => remove(this));
    }

    public ISensorSourceViewModel Sensor { get; }

    public System.Windows.Input.ICommand RemoveCommand { get; }

    public bool Used
    {
        get => _used;
        set => SetProperty(ref _used, value);
    }
}

public partial class MixSensorViewModel : CustomSensorViewModel<IMixSensorConfig>, IMixSensorConfig
{
    private readonly IDispatcher _dispatcher;
    private readonly ObservableCollection<MixSensorItemViewModel> _selectedSensors;
    private readonly ObservableSensorRepository<ISensorSourceViewModel> _repository;
    private readonly FromCollectionSetter _setter;
    private readonly IConfigurableMixSensor _mix;

    /// <summary>
    /// Every SensorMixFunction value, built once per instance for the function picker.
    /// </summary>
    public IReadOnlyList<SensorMixFunction> AvailableMixFunctions { get; } = [.. Enum.GetValues(typeof(SensorMixFunction)).Cast<SensorMixFunction>()];

    /// <summary>
    /// Only written here: records the last sensor added and is cleared on removal.
    /// </summary>
    private ISensorSourceViewModel _selectedSensor;
    private SensorMixFunction _selectedMixFunction;
    private bool _allowMissingSensor;


    public MixSensorViewModel(IConfigurableMixSensor configurable,
                              Func<string, bool> validateName,
                              Action<ISensorId> deleteSensor,
                              FanControl.Domain.IDialogService dialogService,
                              IApplicationClock applicationClock,
                              ITemperatureUnitProvider temperatureUnitProvider,
                              ObservableCollection<ISensorSourceViewModel> availableSensors, IDispatcher dispatcher)
        : base(configurable, validateName, deleteSensor, dialogService, applicationClock, temperatureUnitProvider, dispatcher)
    {
        _dispatcher = dispatcher;
        _mix = configurable;
        AvailableSensors = availableSensors;

        _selectedSensors = [];

        _repository = new ObservableSensorRepository<ISensorSourceViewModel>(AvailableSensors);
        _setter = new FromCollectionSetter(RaisePropertyChanged);

        // Subscribed during construction; Dispose removes this handler, so the shared collection
        // stops calling back into a disposed view model.
        AvailableSensors.CollectionChanged += AvailableSensors_CollectionChanged;

        UpdateFromConfig(configurable.Config);
        Update();
    }

    public ObservableCollection<ISensorSourceViewModel> AvailableSensors { get; }

    /// <summary>
    /// Write-only: a valid pick is resolved against AvailableSensors by Identifier and appended as
    /// a new row, then the config is pushed; a rejected pick shows an error and queues a change
    /// notification.
    /// </summary>
    public ISensorSourceViewModel SelectedSensor
    {
        set
        {
            if (ValidateSelectedSensor(value))
            {
                _setter.SetProperty(
                v => {
                    _selectedSensors.Add(new MixSensorItemViewModel(v, RemoveSensor, _dispatcher));
                    if (v != _selectedSensor)
                    {
                        _selectedSensor = v;
                    }
                    // Runs after the row is added; SerializeConfig returns this view model, so the
                    // pushed config already lists the new sensor.
                    PushConfig();
                },
                value,
                AvailableSensors,
                c => c.Identifier,
                nameof(SelectedSensor));
            }
            else
            {
                ShowError(value);
                // Queued with BeginInvoke rather than raised inline, so the notification arrives
                // after the current set call has returned.
                BeginInvoke(() => RaisePropertyChanged(nameof(SelectedSensor)));
            }
        }
    }

    public SensorMixFunction SelectedMixFunction
    {
        get => _selectedMixFunction;
        set => SetPropertyAndPushConfig(ref _selectedMixFunction, value);
    }

    public bool AllowMissingSensor
    {
        get => _allowMissingSensor;
        set => SetPropertyAndPushConfig(ref _allowMissingSensor, value);
    }

    public ObservableCollection<MixSensorItemViewModel> SelectedSensorsView => _selectedSensors;

    /// <summary>
    /// Builds a new list on each read, so the config gets a snapshot of the rows in display order.
    /// </summary>
    IReadOnlyList<ISensorId> IMixSensorConfig.SelectedSensors => _selectedSensors.Select(x => x.Sensor).ToList();

    protected override IMixSensorConfig SerializeConfig() => this;

    protected override MessageViewModel GetHelpDialogMessage() => new(_dispatcher, DialogService)
    {
        Title = CustomSensors.Mix,
        CancelVisible = false,
        Icon = PackIconKind.SigmaLower,
        Text = TextFormatter.Paragraphs(
                   CustomSensors.MixDescription,
                   TextFormatter.BulletPoints(
                       (Parameters.Max, CustomSensors.FunctionMax),
                       (Parameters.Min, CustomSensors.FunctionMin),
                       (Parameters.Sum, CustomSensors.FunctionSum),
                       (Parameters.Average, CustomSensors.FunctionAverage),
                       (Parameters.Subtract, CustomSensors.FunctionSubtract)))
    };

    /// <summary>
    /// Update runs at once; RefreshSelectedSensors is queued on the dispatcher to run after the
    /// collection change has finished.
    /// </summary>
    private void AvailableSensors_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        Update();
        BeginInvoke(RefreshSelectedSensors);
    }

    /// <summary>
    /// Rejects null, a sensor already present in a row (compared through each row's Sensor), and a
    /// sensor whose sources lead back to this mix.
    /// </summary>
    private bool ValidateSelectedSensor(ISensorSourceViewModel sensor)
    {
        if (sensor == null)
        {
            return false;
        }

        // Prevent duplicates
        if (_selectedSensors.Select(x => x.Sensor).Contains(sensor))
        {
            return false;
        }

        if (CustomSensorsUtilities.SensorContainsLoop(sensor, this))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Shows an error built from the MixLoopDetected text and the sensor's Name; null input shows
    /// nothing.
    /// </summary>
    private void ShowError(ISensorSourceViewModel sensor)
    {
        if (sensor is null)
        {
            return;
        }

        DialogService.ShowDialog<Views.MessageDialog>(
            MessageViewModel.Error(_dispatcher,
                                   DialogService,
                                   string.Format(CustomSensors.MixLoopDetected, sensor.Name)));
    }

    /// <summary>
    /// Removes the row, forgets the last pick, runs Update, and pushes a config that no longer
    /// lists the removed sensor.
    /// </summary>
    private void RemoveSensor(MixSensorItemViewModel sensor)
    {
        _selectedSensors.Remove(sensor);
        _selectedSensor = null;
        _setter.Dispose();
        Update();
        PushConfig();
    }

    public override void Dispose()
    {
        AvailableSensors.CollectionChanged -= AvailableSensors_CollectionChanged;
        _repository.Dispose();
        _setter.Dispose();
        base.Dispose();
    }
}
