/*
 * Holds the settings of a time-average custom sensor: a duration and a temperature source chosen
 * from a shared collection of sensor view models. The view model is also its own config; property
 * changes push the config, and SerializeConfig returns this. A chosen source is checked for a loop
 * back into this sensor and refused with an error dialog if one is found. Otherwise
 * FromCollectionSetter is handed the selection, the source list and an identifier key, and the
 * store goes through SetAndUpdate, which pushes the config and recomputes. The constructor loads
 * the stored config and runs Update; Dispose releases the repository and setter before the base.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using FanControl.Domain;
using FanControl.Domain.Interfaces;
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels.Utilities;
using FanControl.Views;

namespace FanControl.ViewModels;

public class TimeAverageSensorViewModel : CustomSensorViewModel<ITimeAverageSensorConfig>, ITimeAverageSensorConfig
{
    private readonly IDispatcher _dispatcher;
    private readonly FromCollectionSetter _setter;
    private readonly ObservableSensorRepository<ISensorSourceViewModel> _repository;
    private int _selectedTime;
    private ISensorSourceViewModel _selectedTempSource;

    public TimeAverageSensorViewModel(
        IConfigurableSensor<ITimeAverageSensorConfig> configurable,
        Func<string, bool> validateName,
        Action<ISensorId> deleteSensor,
        IDialogService dialogService,
        IApplicationClock applicationClock,
        ITemperatureUnitProvider temperatureUnitProvider,
        ObservableCollection<ISensorSourceViewModel> tempSources,
        IDispatcher dispatcher)
        : base(
            configurable,
            validateName,
            deleteSensor,
            dialogService,
            applicationClock,
            temperatureUnitProvider,
            dispatcher
        )
    {
        _dispatcher = dispatcher;
        TempSources = tempSources;
        // Given RaisePropertyChanged so it can notify the view on this object's behalf.
        _setter = new FromCollectionSetter(RaisePropertyChanged);
        // Used here only in Dispose, which releases it.
        _repository = new ObservableSensorRepository<ISensorSourceViewModel>(TempSources);

        // Config is applied before Update so the first computation sees the stored time and
        // source.
        UpdateFromConfig(configurable.Config);
        Update();
    }

    public ObservableCollection<ISensorSourceViewModel> TempSources { get; }

    public int SelectedTime
    {
        get => _selectedTime;
        // Changing the time pushes the config but does not call Update, unlike a source change.
        set => this.SetPropertyAndPushConfig(ref _selectedTime, value);
    }

    /// <summary>
    /// Resolved by identifier among the temperature sources. A source that leads back to this sensor is refused
    /// with an error.
    /// </summary>
    public ISensorSourceViewModel SelectedTempSource
    {
        get => _selectedTempSource;
        set
        {
            // A null selection skips the loop check and goes straight to the setter.
            if (value != null && CustomSensorsUtilities.SensorContainsLoop(value, this))
            {
                // The error dialog is not awaited, and the notification is queued through
                // BeginInvoke so the bound control re-reads the unchanged selection.
                _ = ShowError(value);
                BeginInvoke(() => RaisePropertyChanged(nameof(SelectedTempSource)));
                return;
            }

            _setter.SetProperty(SetAndUpdate, value, TempSources, x => x.Identifier);
        }
    }
    /// <summary>
    /// The explicit member exposes the selection as a sensor id, which may be a MissingSensor
    /// placeholder.
    /// </summary>
    ISensorId ITempSource.SelectedTempSource => _selectedTempSource;

    protected override void DoUpdateFromConfig(ITimeAverageSensorConfig config)
    {
        base.DoUpdateFromConfig(config);

        // Fields are written directly here, bypassing the property setters, so loading config
        // pushes nothing back and skips the loop check.
        _selectedTime = config.SelectedTime;

        if (config.SelectedTempSource != null)
        {
            // The setter writes through the lambda; if the field is still null afterwards, the
            // fallback below fills it.
            _setter.SetProperty<ISensorSourceViewModel, ISensorId>(v => _selectedTempSource = v, config.SelectedTempSource, TempSources, x => x.Identifier, nameof(SelectedTempSource));
            // A source that does not exist (yet) shows as a missing sensor until it appears.
            _selectedTempSource ??= new MissingSensor(_dispatcher, config.SelectedTempSource);
        }
        else
        {
            // A config with no source clears the selection.
            _selectedTempSource = null;
        }
    }

    protected override ITimeAverageSensorConfig SerializeConfig()
    {
        return this;
    }

    /// <summary>
    /// The help dialog hides its cancel button and lists the time parameter under the description.
    /// </summary>
    protected override MessageViewModel GetHelpDialogMessage()
    {
        return new MessageViewModel(_dispatcher, DialogService)
        {
            CancelVisible = false,
            Title = CustomSensors.TimeAverage,
            Icon = MaterialDesignThemes.Wpf.PackIconKind.ChartLine,
            Text = TextFormatter.Paragraphs(
                CustomSensors.TimeAverageDescription,
                TextFormatter.BulletPoints((Parameters.Time, Parameters.TimeDescription))
            )
        };
    }

    private void SetAndUpdate(ISensorSourceViewModel sensorSourceViewModel)
    {
        _selectedTempSource = sensorSourceViewModel;
        // Pushes the new source into the config, then recomputes.
        PushConfig();
        Update();
    }

    private Task ShowError(ISensorSourceViewModel sensor)
    {
        // A null sensor shows nothing and returns a completed task.
        if (sensor == null) return Task.CompletedTask;
        return DialogService.ShowDialog<MessageDialog>(
            MessageViewModel.Error(
                _dispatcher,
                DialogService,
                string.Format(
                    CustomSensors.LoopDetected,
                    sensor.Identifier
                )
            )
        );
    }

    public override void Dispose()
    {
        _repository.Dispose();
        _setter.Dispose();
        base.Dispose();
    }
}
