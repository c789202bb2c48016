namespace FanControl.Models;

using System.Collections.Generic;
using FanControl.Plugins;

/// <summary>
/// Represents a container of <see cref="IPluginSensorsContainer"/> from a plugin inside the program.
/// </summary>
public class PluginSensorsContainer : IPluginSensorsContainer
{
    /// <inheritdoc cref="IPluginSensorsContainer.ControlSensors"/>
    public List<IPluginControlSensor> ControlSensors { get; } = [];

    /// <inheritdoc cref="IPluginSensorsContainer.FanSensors"/>
    public List<IPluginSensor> FanSensors { get; } = [];

    /// <inheritdoc cref="IPluginSensorsContainer.TempSensors"/>
    public List<IPluginSensor> TempSensors { get; } = [];
}
