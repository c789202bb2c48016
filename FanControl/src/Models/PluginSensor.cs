namespace FanControl.Models;

using Plugins;

/// <summary>
/// Represents a <see cref="IPluginSensor"/> from a plugin inside the program.
/// </summary>
public class PluginSensor : ISensor, IUpdate
{
    private readonly IPluginSensor _pluginSensor;
    /// <summary>
    /// Combined with the plugin's own Id so sensors from different sources with the same Id stay
    /// distinct.
    /// </summary>
    private readonly string _origin;

    public PluginSensor(IPluginSensor pluginSensor, string origin)
    {
        _pluginSensor = pluginSensor;
        _origin = origin;
    }

    /// <inheritdoc cref="IPluginSensor.Id"/>
    public string Identifier => _origin + "/" + _pluginSensor.Id;

    /// <inheritdoc cref="IPluginSensor.Value"/>
    public float? Value => _pluginSensor.Value;

    /// <inheritdoc cref="IPluginSensor.Name"/>
    public string Name => _pluginSensor.Name;

    /// <summary>
    ///  The origin of the plugin sensor.
    /// </summary>
    public string Origin => _origin;

    /// <inheritdoc cref="IPluginSensor.Update"/>
    public void Update()
    {
        _pluginSensor.Update();
    }
}
