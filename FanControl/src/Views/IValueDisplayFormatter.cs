/*
 * Contract for turning a numeric value into display text.
 */
namespace FanControl.Views;

public interface IValueDisplayFormatter
{
    string Format(double value);
}
