using System.Linq;

using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels;

public partial class MixSensorViewModel
{
    protected override void DoUpdateFromConfig(IMixSensorConfig config)
    {
        base.DoUpdateFromConfig(config);

        _selectedMixFunction = config.SelectedMixFunction;
        _allowMissingSensor = config.AllowMissingSensor;

        // The rows are rebuilt from the config; a sensor that does not exist (yet) shows as a missing sensor until
        // it appears.
        var selectedSensors = config.SelectedSensors?.Where(x => x != null).ToArray() ?? new ISensorId[0];

        _selectedSensors.Clear();
        foreach (var sensorId in selectedSensors)
        {
            var sensor = AvailableSensors.FirstOrDefault(x => x.Identifier == sensorId.Identifier) ?? new MissingSensor(_dispatcher, sensorId);
            _selectedSensors.Add(new MixSensorItemViewModel(sensor, RemoveSensor, _dispatcher));
        }
    }

    /// <summary>
    /// Rows that show a missing sensor take the live sensor of the same identifier once it is available.
    /// </summary>
    private void RefreshSelectedSensors()
    {
        for (int i = 0; i < _selectedSensors.Count; i++)
        {
            if (_selectedSensors[i].Sensor is not MissingSensor missing)
                continue;

            var sensor = AvailableSensors.FirstOrDefault(x => x.Identifier == missing.Identifier);
            if (sensor != null)
                _selectedSensors[i] = new MixSensorItemViewModel(sensor, RemoveSensor, _dispatcher);
        }
    }
}
