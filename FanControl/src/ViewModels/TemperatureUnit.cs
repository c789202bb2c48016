/*
 * Selects the temperature scale, either Celcius or Fahrenheit.
 */
namespace FanControl.ViewModels;

public enum TemperatureUnit
{
    Celcius,
    Fahrenheit
}
