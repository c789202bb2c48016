// Stand-in for MaterialDesignThemes.Wpf's PackIcon and PackIconKind, which no registry serves here.
// PackIconKind has exactly the named members the program uses; PackIcon draws each kind as a plain Unicode
// symbol (scaled to the control's size, in its Foreground) instead of icon path data. A kind without a
// symbol (e.g. a number cast to PackIconKind) shows nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Application,
        ApplicationOpen,
        AssistantOutline,
        ChartLine,
        ChartLineVariant,
        ChartMultiline,
        ChartTimelineVariantShimmer,
        ClipboardTextOutline,
        Cog,
        ContentSaveOutline,
        Delta,
        DoorOpen,
        Error,
        ExitRun,
        FanOutline,
        FanSpeed1,
        FileCodeOutline,
        Gear,
        HandHeart,
        HandPoint,
        HelpCircle,
        Information,
        InformationBox,
        InformationOutline,
        LightningBoltOutline,
        OnlineInstance,
        PartyPopper,
        Paypal,
        Pin,
        Question,
        QuestionMark,
        ScaleBalance,
        SettingsCog,
        SigmaLower,
        SineWave,
        SlidersHorizontal,
        Sync,
        Thermometer,
        TimelineAlertOutline,
        Warning,
        WarningOutline,
    }

    [TemplatePart(Name = GlyphPartName, Type = typeof(TextBlock))]
    public class PackIcon : Control
    {
        private const string GlyphPartName = "PART_Glyph";

        /// <summary>
        /// Each kind maps to a text symbol shown in a TextBlock, and several kinds share one
        /// symbol. The real PackIcon draws each kind from its own vector path data.
        /// </summary>
        private static readonly Dictionary<PackIconKind, string> Glyphs = new Dictionary<PackIconKind, string>
        {
            [PackIconKind.Application] = "\u25A3",
            [PackIconKind.ApplicationOpen] = "\u29C9",
            [PackIconKind.AssistantOutline] = "\u2727",
            [PackIconKind.ChartLine] = "\u27CB",
            [PackIconKind.ChartLineVariant] = "\u223F",
            [PackIconKind.ChartMultiline] = "\u224B",
            [PackIconKind.ChartTimelineVariantShimmer] = "\u2248",
            [PackIconKind.ClipboardTextOutline] = "\u25A4",
            [PackIconKind.Cog] = "\u2699",
            [PackIconKind.ContentSaveOutline] = "\u2B07",
            [PackIconKind.Delta] = "\u0394",
            [PackIconKind.DoorOpen] = "\u228F",
            [PackIconKind.Error] = "\u2297",
            [PackIconKind.ExitRun] = "\u21E5",
            [PackIconKind.FanOutline] = "\u2723",
            [PackIconKind.FanSpeed1] = "\u2722",
            [PackIconKind.FileCodeOutline] = "</>",
            [PackIconKind.Gear] = "\u2699",
            [PackIconKind.HandHeart] = "\u2665",
            [PackIconKind.HandPoint] = "\u261E",
            [PackIconKind.HelpCircle] = "?",
            [PackIconKind.Information] = "\u2139",
            [PackIconKind.InformationBox] = "\u2139",
            [PackIconKind.InformationOutline] = "\u2139",
            [PackIconKind.LightningBoltOutline] = "\u03DF",
            [PackIconKind.OnlineInstance] = "\u25C9",
            [PackIconKind.PartyPopper] = "\u273A",
            [PackIconKind.Paypal] = "P",
            [PackIconKind.Pin] = "\u26B2",
            [PackIconKind.Question] = "?",
            [PackIconKind.QuestionMark] = "?",
            [PackIconKind.ScaleBalance] = "\u2696",
            [PackIconKind.SettingsCog] = "\u2699",
            [PackIconKind.SigmaLower] = "\u03C3",
            [PackIconKind.SineWave] = "\u223F",
            [PackIconKind.SlidersHorizontal] = "\u2261",
            [PackIconKind.Sync] = "\u27F3",
            [PackIconKind.Thermometer] = "\u00B0",
            [PackIconKind.TimelineAlertOutline] = "\u26A0",
            [PackIconKind.Warning] = "\u26A0",
            [PackIconKind.WarningOutline] = "\u26A0",
        };

        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(default(PackIconKind), (d, _) => ((PackIcon)d).UpdateGlyph()));

        private TextBlock? _glyph;

        static PackIcon()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(typeof(PackIcon)));
        }

        public PackIconKind Kind
        {
            get => (PackIconKind)GetValue(KindProperty);
            set => SetValue(KindProperty, value);
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _glyph = GetTemplateChild(GlyphPartName) as TextBlock;
            UpdateGlyph();
        }

        private void UpdateGlyph()
        {
            if (_glyph != null)
                _glyph.Text = Glyphs.TryGetValue(Kind, out var glyph) ? glyph : string.Empty;
        }
    }
}
