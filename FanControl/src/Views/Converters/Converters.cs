/*
 * WPF binding converters for the views: boolean negation, mix-function enums to localized names,
 * orientation flipping and its horizontal scroll-bar mapping, tab page to index, Celsius to
 * Fahrenheit display, and zero to collapsed visibility. The converters do not depend on one
 * another. TemperatureUnitConverter reads a static unit provider that must be assigned before any
 * binding calls it. Converters with no reverse mapping throw NotSupportedException from
 * ConvertBack.
 */
using FanControl.Serializable.Interfaces;
using FanControl.ViewModels;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace FanControl.Views.Converters
{
	[ValueConversion(typeof(bool?), typeof(bool))]
	public class InverseBooleanConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType != typeof(bool?) && targetType != typeof(bool) && targetType != typeof(object))
				throw new InvalidOperationException("The target must be a boolean or nullable boolean");

			// Null gives false, and true comes only from a non-null false; a boxed value that is
			// neither bool nor null makes the unboxing cast throw.
			bool? boolValue = (bool?)value;
			return boolValue.HasValue && !boolValue.Value;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Lifted negation: a null or non-bool input gives null, while true and false are
			// swapped.
			return !(value as bool?);
		}
	}

	[ValueConversion(typeof(SensorMixFunction), typeof(string))]
	[ValueConversion(typeof(MixFunction), typeof(string))]
	public class MixFunctionToStringConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Both enum types map to the same resource strings; any value outside the listed cases
			// falls through to UnsetValue, so the binding uses its fallback.
			if (value is SensorMixFunction)
			{
				switch ((SensorMixFunction)value)
				{
					case SensorMixFunction.Average: return Resources.Parameters.Average;
					case SensorMixFunction.Max: return Resources.Parameters.Max;
					case SensorMixFunction.Min: return Resources.Parameters.Min;
					case SensorMixFunction.Sum: return Resources.Parameters.Sum;
					case SensorMixFunction.Subtract: return Resources.Parameters.Subtract;
				}
			}

			if (value is MixFunction)
			{
				switch ((MixFunction)value)
				{
					case MixFunction.Average: return Resources.Parameters.Average;
					case MixFunction.Max: return Resources.Parameters.Max;
					case MixFunction.Min: return Resources.Parameters.Min;
					case MixFunction.Sum: return Resources.Parameters.Sum;
					case MixFunction.Subtract: return Resources.Parameters.Subtract;
				}
			}

			return DependencyProperty.UnsetValue;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	[ValueConversion(typeof(Orientation?), typeof(Orientation))]
	public class OppositeOrientationConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType != typeof(Orientation?) && targetType != typeof(Orientation))
				throw new InvalidOperationException("The target must be an Orientation or nullable Orientation");

			return Convert(value);
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Flipping is its own inverse, so the reverse direction reuses the same helper without
			// the target-type check.
			return Convert(value);
		}

		private static Orientation? Convert(object value)
		{
			// Null or any non-Orientation input yields null instead of throwing.
			Orientation? orientation = value as Orientation?;

			if (orientation.HasValue)
				return orientation == Orientation.Horizontal ? Orientation.Vertical : Orientation.Horizontal;
			else
				return null;
		}
	}

	[ValueConversion(typeof(Orientation?), typeof(ScrollBarVisibility))]
	public class OrientationToHorizontalScrollBarVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (targetType != typeof(ScrollBarVisibility?) && targetType != typeof(ScrollBarVisibility))
				throw new InvalidOperationException("The target must be an Visibility or nullable Visibility");

			Orientation? orientation = value as Orientation?;
			// Only Horizontal enables Auto scrolling; Vertical and a missing orientation both
			// disable the horizontal bar.
			return !orientation.HasValue ? ScrollBarVisibility.Disabled : orientation.Value == Orientation.Vertical ? ScrollBarVisibility.Disabled : ScrollBarVisibility.Auto;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}

	/// <summary>
	/// Untyped key and value with settable properties, so instances can be created and filled from
	/// markup.
	/// </summary>
	public class SwitchPair
	{
		public object Key { get; set; }
		public object Value { get; set; }
	}

	public class TabPageToIndexConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if(value is TabPage page)
			{
				return (int)page;
			}
			// Any non-TabPage input maps to index 0.
			return 0;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if(value is int index)
			{
				// Non-int or undefined indices fall back to Home, so an out-of-range index never
				// yields an undefined enum value.
				if(Enum.IsDefined(typeof(TabPage), index))
				{
					return (TabPage)index;
				}
			}
			return TabPage.Home;
		}
	}

	public class TemperatureUnitConverter : IValueConverter
	{
		/// <summary>
		/// Shared by every instance; if it is unset, the first conversion dereferences null.
		/// </summary>
		public static ITemperatureUnitProvider TemperatureUnitProvider;

		/// <summary>
		/// When true, values are temperature differences, so only the 9/5 factor applies and the 32
		/// offset is skipped; for example, 10 becomes 18 instead of 50.
		/// </summary>
		public bool UseRelativeScale { get; set; }

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// In Celsius mode any value passes through unchanged; otherwise only doubles convert,
			// and other types give null.
			if (TemperatureUnitProvider.Unit == TemperatureUnit.Celcius) return value;
			if (value is double celsiusValue) return (celsiusValue * 9 / 5) + (UseRelativeScale ? 0 : 32);

			return null;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			if (TemperatureUnitProvider.Unit == TemperatureUnit.Celcius) return value;
			// Inverse of Convert: 50 in absolute mode gives (50 - 32) * 5 / 9 = 10.
			if (value is double fahrenheitValue) return (fahrenheitValue - (UseRelativeScale ? 0 : 32)) * 5 / 9;

			return null;
		}
	}

	[ValueConversion(typeof(int?), typeof(int))]
	public class ZeroToVisibilityConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			// Any listed numeric zero collapses the element; nonzero numbers, null and unlisted
			// types such as byte or uint stay visible.
			if (value is int intValue) return BoolToVisibility(intValue == 0);
			if (value is double doubleValue) return BoolToVisibility(doubleValue == 0);
			if (value is float floatValue) return BoolToVisibility(floatValue == 0);
			if (value is decimal decimalValue) return BoolToVisibility(decimalValue == 0);
			if (value is short shortValue) return BoolToVisibility(shortValue == 0);
			if (value is ushort ushortValue) return BoolToVisibility(ushortValue == 0);
			if (value is char charValue) return BoolToVisibility(charValue == 0);
			if (value is long longValue) return BoolToVisibility(longValue == 0);

			return Visibility.Visible;
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		static private Visibility BoolToVisibility(bool b)
		{
			return b ? Visibility.Collapsed : Visibility.Visible;
		}
	}
}
