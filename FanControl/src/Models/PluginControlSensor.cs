namespace FanControl.Models;

using Plugins;

/// <summary>
/// Represents a <see cref="IPluginControlSensor"/> from a plugin inside the program.
/// </summary>
public class PluginControlSensor : PluginSensor, IControlSensor
{
    /// <summary>
    /// Kept as the control-specific type because the base class only holds it as a plain plugin
    /// sensor, so Set and Reset need this reference.
    /// </summary>
    private readonly IPluginControlSensor _pluginControlSensor;

    public PluginControlSensor(IPluginControlSensor pluginControlSensor, string origin) : base(pluginControlSensor, origin)
    {
        _pluginControlSensor = pluginControlSensor;
    }

    /// <inheritdoc cref="IPluginControlSensor.Reset"/>
    public void Reset()
    {
        // Forwards straight to the plugin; any exception it throws reaches the caller unchanged.
        _pluginControlSensor.Reset();
    }

    /// <inheritdoc cref="IPluginControlSensor.Set(float)"/>
    public void Set(float val)
    {
        _pluginControlSensor.Set(val);
    }
}
