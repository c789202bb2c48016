// Stand-in for MaterialDesignThemes.Wpf's theme API (BaseTheme, Theme, PaletteHelper), which no registry serves here.
// A Theme is a set of colours; PaletteHelper.GetTheme reads them from the application's resources and SetTheme writes
// them back as brushes, which the styles of Themes/Styles.xaml (and any {DynamicResource}) follow. Brush keys:
//   MaterialDesign.Brush.Primary.Light, .Primary, .Primary.Dark   (and each with ".Foreground": text drawn on it)
//   MaterialDesign.Brush.Secondary.Light, .Secondary, .Secondary.Dark   (likewise)
//   MaterialDesign.Brush.Background, MaterialDesign.Brush.Foreground, MaterialDesign.Brush.Card.Background,
//   MaterialDesign.Brush.ColorZone.DarkBackground
// Only the members the program calls.
using System;
using System.Windows;
using System.Windows.Media;
using MaterialDesignColors;
using MaterialDesignColors.ColorManipulation;

namespace MaterialDesignThemes.Wpf
{
    public enum BaseTheme
    {
        Light,
        Dark,
    }

    public class Theme
    {
        public ColorPair PrimaryLight { get; set; }
        public ColorPair PrimaryMid { get; set; }
        public ColorPair PrimaryDark { get; set; }

        public ColorPair SecondaryLight { get; set; }
        public ColorPair SecondaryMid { get; set; }
        public ColorPair SecondaryDark { get; set; }

        /// <summary>Window background.</summary>
        public Color Background { get; set; }

        /// <summary>Body text.</summary>
        public Color Foreground { get; set; }

        public CardColors Cards { get; } = new CardColors();

        public ColorZoneColors ColorZones { get; } = new ColorZoneColors();

        /// <summary>Sets the background, text, card and colour-zone colours of a light or dark theme; the primary and secondary colours stay.</summary>
        public void SetBaseTheme(BaseTheme baseTheme)
        {
            if (baseTheme == BaseTheme.Dark)
            {
                Background = Color.FromRgb(0x20, 0x21, 0x24);
                Foreground = Color.FromRgb(0xE8, 0xE8, 0xE8);
                Cards.Background = Color.FromRgb(0x2D, 0x2E, 0x31);
                ColorZones.DarkBackground = Color.FromRgb(0x18, 0x18, 0x1A);
            }
            else
            {
                Background = Color.FromRgb(0xF5, 0xF5, 0xF5);
                Foreground = Color.FromRgb(0x21, 0x21, 0x21);
                Cards.Background = Color.FromRgb(0xFF, 0xFF, 0xFF);
                ColorZones.DarkBackground = Color.FromRgb(0xE0, 0xE0, 0xE0);
            }
        }

        public class CardColors
        {
            public Color Background { get; set; }
        }

        public class ColorZoneColors
        {
            public Color DarkBackground { get; set; }
        }
    }

    public class PaletteHelper
    {
        private const string Prefix = "MaterialDesign.Brush.";

        /// <summary>The current colours, read from the application's resources; a colour not found there takes the light default.</summary>
        public Theme GetTheme()
        {
            var defaults = new Theme();
            defaults.SetBaseTheme(BaseTheme.Light);

            var theme = new Theme
            {
                PrimaryLight = ReadPair("Primary.Light", Color.FromRgb(0x5C, 0x93, 0xCE)),
                PrimaryMid = ReadPair("Primary", Color.FromRgb(0x2F, 0x6F, 0xB0)),
                PrimaryDark = ReadPair("Primary.Dark", Color.FromRgb(0x1F, 0x4E, 0x80)),
                SecondaryLight = ReadPair("Secondary.Light", Color.FromRgb(0xF2, 0xA5, 0x61)),
                SecondaryMid = ReadPair("Secondary", Color.FromRgb(0xE0, 0x7A, 0x2B)),
                SecondaryDark = ReadPair("Secondary.Dark", Color.FromRgb(0xA8, 0x56, 0x1A)),
                Background = Read("Background", defaults.Background),
                Foreground = Read("Foreground", defaults.Foreground),
            };
            theme.Cards.Background = Read("Card.Background", defaults.Cards.Background);
            theme.ColorZones.DarkBackground = Read("ColorZone.DarkBackground", defaults.ColorZones.DarkBackground);
            return theme;
        }

        /// <summary>Writes the theme's colours into the application's resources as brushes. Call on the UI thread.</summary>
        public void SetTheme(Theme theme)
        {
            if (theme is null)
                throw new ArgumentNullException(nameof(theme));
            var resources = Application.Current?.Resources
                ?? throw new InvalidOperationException("PaletteHelper.SetTheme needs a running Application.");

            WritePair(resources, "Primary.Light", theme.PrimaryLight);
            WritePair(resources, "Primary", theme.PrimaryMid);
            WritePair(resources, "Primary.Dark", theme.PrimaryDark);
            WritePair(resources, "Secondary.Light", theme.SecondaryLight);
            WritePair(resources, "Secondary", theme.SecondaryMid);
            WritePair(resources, "Secondary.Dark", theme.SecondaryDark);
            Write(resources, "Background", theme.Background);
            Write(resources, "Foreground", theme.Foreground);
            Write(resources, "Card.Background", theme.Cards.Background);
            Write(resources, "ColorZone.DarkBackground", theme.ColorZones.DarkBackground);
        }

        private static ColorPair ReadPair(string name, Color fallback)
        {
            var color = Read(name, fallback);
            return new ColorPair(color, Read(name + ".Foreground", TextOn(color)));
        }

        private static Color Read(string name, Color fallback)
        {
            return Application.Current?.TryFindResource(Prefix + name) is SolidColorBrush brush ? brush.Color : fallback;
        }

        private static void WritePair(ResourceDictionary resources, string name, ColorPair pair)
        {
            Write(resources, name, pair.Color);
            Write(resources, name + ".Foreground", pair.ForegroundColor ?? TextOn(pair.Color));
        }

        private static void Write(ResourceDictionary resources, string name, Color color)
        {
            var brush = new SolidColorBrush(color);
            brush.Freeze();
            resources[Prefix + name] = brush;
        }

        private static Color TextOn(Color color) => color.IsDarkColor() ? Colors.White : Colors.Black;
    }
}
