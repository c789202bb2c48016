/*
 * Describes one tray icon: the sensor it shows, its colour with a command that resets the colour
 * to white, short text built from the sensor's display name, and the settings object it is saved
 * as.
 */
using System;
using System.Linq;
using System.Windows.Media;
using FanControl.Domain;
using FanControl.MVVM;
using FanControl.Serializable;

namespace FanControl.ViewModels;

public class TrayIconViewModel : ViewModel
{
    public static readonly Color DEFAULT_COLOR = Colors.White;
    private Color _color;

    public TrayIconViewModel(IDispatcher dispatcher, ISensorSourceViewModel sensor, Color color = default) : base(dispatcher)
    {
        ClearColorCommand = new Command(
            () => Color = DEFAULT_COLOR,
            () => Color != DEFAULT_COLOR
        );
        Sensor = sensor;

        // A default Color (all channels zero, transparent black) counts as unset and becomes
        // white, so transparent black cannot be kept.
        Color = color == default ? DEFAULT_COLOR : color;
    }

    public ISensorSourceViewModel Sensor { get; }

    public Color Color
    {
        get => _color;
        // Each colour change re-evaluates the clear command, which is disabled while the colour is
        // already white.
        set => SetPropertyAndDo(ref _color, value, ClearColorCommand.RaiseCanExecuteChanged);
    }

    public Command ClearColorCommand { get; }

    public string GetText()
    {
        // Example: "CPU Core - 45.0 °C" splits into "CPU Core " and " 45.0 °C", and the method
        // returns "45.0 °C (Core)".
        var parts = Sensor.DisplayName
                          .Split('-')
                          .Where(x => !string.IsNullOrEmpty(x))
                          .ToArray();

        // A name without a dash-separated value part yields an empty string.
        if (parts.Length < 2) return string.Empty;

        // If the first character of the display name is a dash, we'll want to negate it, as its distinct from common separators.
        if (Sensor.DisplayName.StartsWith("-")) parts[0] = "-" + parts[0];
        
        var nameParts = parts[0].Trim().Split(' ');
        // A first part of a single word also yields an empty string.
        if (nameParts.Length < 2) return string.Empty;
        // Rejoining with dashes restores dashes inside the value, and only the second word of the
        // name is kept.
        return string.Join("-", parts.Skip(1)).Trim() + $" ({nameParts[1]})";
    }

    internal TrayIconSettings Serialize()
    {
        return new TrayIconSettings() { SensorId = Sensor, Color = Color };
    }
}
