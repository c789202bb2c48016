/*
 * Rebuilds the Material Design palette from single seed colors: each Change method reads the
 * current theme from the PaletteHelper, overwrites one group of colors, and writes the whole theme
 * back with SetTheme. Shades come from ShadeColor, which moves brightness and saturation in
 * opposite directions in HSB space. Text colors come from GetNiceForegroundColor, which keeps only
 * the hue of its input.
 */
using FanControl.Views;
using MaterialDesignColors;
using MaterialDesignColors.ColorManipulation;
using MaterialDesignThemes.Wpf;
using System;
using System.Windows.Media;

namespace FanControl.ViewModels.Utilities
{
    public static partial class PaletteHelperExtensions
    {
        public static void ChangeBaseTheme(this PaletteHelper paletteHelper, BaseTheme baseTheme)
        {
            var theme = paletteHelper.GetTheme();

            theme.SetBaseTheme(baseTheme);

            paletteHelper.SetTheme(theme);
        }

        public static void ChangePrimaryColor(this PaletteHelper paletteHelper, Color color)
        {
            var theme = paletteHelper.GetTheme();

            var primaryLightColor = color.ShadeColor(15);
            var primaryDarkColor = color.ShadeColor(-15);

            theme.PrimaryLight = GetColorPair(primaryLightColor, -20);
            theme.PrimaryMid = GetColorPair(color, -15);
            theme.PrimaryDark = GetColorPair(primaryDarkColor, -15);

            paletteHelper.SetTheme(theme);
        }

        private static ColorPair GetColorPair(Color color, int shade = 0)
        {
            // The foreground takes this color's hue, and the shade offset is used only to test
            // darkness, so a color that turns dark after shading by -20 gets the light foreground
            // variant.
            return new ColorPair(color, color.GetNiceForegroundColor(color.ShadeColor(shade).IsDarkColor()));
        }

        public static void ChangeSecondaryColor(this PaletteHelper paletteHelper, Color color)
        {
            var theme = paletteHelper.GetTheme();

            var secondaryLightColor = color.ShadeColor(50);
            var secondaryDarkColor = color.ShadeColor(-45);

            theme.SecondaryLight = GetColorPair(secondaryLightColor, -20);
            theme.SecondaryMid = GetColorPair(color, -20);
            theme.SecondaryDark = GetColorPair(secondaryDarkColor, -20);

            paletteHelper.SetTheme(theme);
        }

        public static void ChangeBackgroundColor(this PaletteHelper paletteHelper, Color color, bool darkMode)
        {
            var backgroundColor = GetNiceBackgroundColor(color, darkMode);

            var theme = paletteHelper.GetTheme();

            // Cards sit 11 points above the background in dark mode and 1.5 points below it in
            // light mode, so they stay distinguishable.
            theme.Cards.Background = backgroundColor.ShadeColor(darkMode ? 11 : -1.5);
            theme.Background = backgroundColor;

            theme.ColorZones.DarkBackground = backgroundColor.ShadeColor(4.5);
            theme.Foreground = color.GetNiceForegroundColor(darkMode);

            paletteHelper.SetTheme(theme);
        }

        public static Color GetNiceBackgroundColor(this Color color, bool darkMode)
        {
            var hsb = color.ToHsb();

            // Only hue carries over: brightness is fixed at 0.955 or 0.13, and saturation is
            // scaled down, so 0.8 becomes 0.012 in light mode or 0.12 in dark mode; grays stay at
            // zero.
            var light = (s: hsb.Saturation == 0 ? 0 : 0.015 * hsb.Saturation, b: 0.955);
            var dark = (s: hsb.Saturation == 0 ? 0 : 0.15 * hsb.Saturation, b: 0.13);

            return new Hsb(hsb.Hue, (darkMode ? dark.s : light.s), (darkMode ? dark.b : light.b)).ToColor();
        }

        public static Color GetNiceForegroundColor(this Color color, bool darkMode)
        {
            var hsb = color.ToHsb();

            var light = (s: 0.15, b: 0.16);
            var dark = (s: 0.025, b: 0.9);

            return new Hsb(hsb.Hue, (darkMode ? dark.s : light.s), (darkMode ? dark.b : light.b)).ToColor();
        }

        public static Color ShadeColor(this Color color, double percent)
        {
            var hsb = color.ToHsb();

            var ratio = 1 / Math.Sqrt(2);
            // An unsaturated color keeps its saturation, so grays are never tinted.
            var shadedHsb = new Hsb(hsb.Hue, AddPercentClamped(hsb.Saturation, hsb.Saturation == 0 ? 0 : -percent), AddPercentClamped(hsb.Brightness, percent));

            var percentChange = (shadedHsb.Brightness - hsb.Brightness) * 100;
            var satPercentChange = -(shadedHsb.Saturation - hsb.Saturation) * 100;

            // When one channel falls short of the requested amount, 1/√2 of the shortfall goes to
            // the other channel; with percent 15 and brightness moving only 5 points, dif is about
            // 7.07 and saturation is asked to drop 22.07.
            if (Math.Abs(percentChange) < Math.Abs(percent))
            {
                var dif = ratio * (percent - percentChange);

                shadedHsb = new Hsb(hsb.Hue, AddPercentClamped(hsb.Saturation, -(percent + dif)), shadedHsb.Brightness);
            }
            else if (Math.Abs(satPercentChange) < Math.Abs(percent))
            {
                var dif = ratio * (percent - satPercentChange);

                shadedHsb = new Hsb(hsb.Hue, shadedHsb.Saturation, AddPercentClamped(hsb.Brightness, percent + dif));
            }

            // The input's alpha is put back onto the shaded color.
            return shadedHsb.ToColor().WithAlpha(color.A);
        }
    }
}
