/*
 * Renders a number as text, rounded to one decimal, without conversion.
 */
namespace FanControl.Views
{
    public class DefaultValueDisplayFormatter : IValueDisplayFormatter
    {
        public string Format(double value)
        {
            return $"{System.Math.Round(value, 1)}";
        }
    }
}
