/*
 * Converts between Celsius and Fahrenheit; isRelative drops the 32-degree offset for differences,
 * so relative 10 °C gives 18.
 */
namespace FanControl.ViewModels;

public static class TemperatureConversion
{
    public static double CelsiusToFahrenheit(double celsius, bool isRelative = false)
    {
        return (celsius * 9/5) + (isRelative ? 0 : 32);
    }

    public static double FahrenheitToCelsius(double fahrenheit, bool isRelative = false)
    {
        return (fahrenheit - (isRelative ? 0 : 32)) * 5/9;
    }
}
