/*
 * Code-behind for a user control with three bindable values: visible and hidden card counts, both
 * defaulting to 0, and a ShowHiddenCards flag defaulting to false. No property has a change
 * callback, so the values are only carried for use by the control's XAML layout, which
 * InitializeComponent loads. ShowHiddenCards binds two-way by default, so a change made inside the
 * control is written back to its binding source.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
    public partial class SectionCardCount : UserControl
    {
        public static readonly DependencyProperty VisibleCountProperty =
            DependencyProperty.Register(
                nameof(VisibleCount),
                typeof(int),
                typeof(SectionCardCount),
                new PropertyMetadata(0));

        public static readonly DependencyProperty HiddenCountProperty =
            DependencyProperty.Register(
                nameof(HiddenCount),
                typeof(int),
                typeof(SectionCardCount),
                new PropertyMetadata(0));

        /// <summary>
        /// Registered with FrameworkPropertyMetadata, unlike the counts, so that bindings to it are
        /// two-way without being declared so.
        /// </summary>
        public static readonly DependencyProperty ShowHiddenCardsProperty =
            DependencyProperty.Register(
                nameof(ShowHiddenCards),
                typeof(bool),
                typeof(SectionCardCount),
                new FrameworkPropertyMetadata(
                    false,
                    FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public SectionCardCount()
        {
            InitializeComponent();
        }

        public int VisibleCount
        {
            get => (int)GetValue(VisibleCountProperty);
            set => SetValue(VisibleCountProperty, value);
        }

        public int HiddenCount
        {
            get => (int)GetValue(HiddenCountProperty);
            set => SetValue(HiddenCountProperty, value);
        }

        public bool ShowHiddenCards
        {
            get => (bool)GetValue(ShowHiddenCardsProperty);
            set => SetValue(ShowHiddenCardsProperty, value);
        }
    }
}
