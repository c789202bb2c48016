/*
 * A user control exposing a bindable Command<ControlViewModel> property; after loading, it asks
 * any assigned command to raise its can-execute change.
 */
using FanControl.MVVM;
using FanControl.ViewModels;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    public partial class FanIdentificationCard : UserControl
    {
        /// <summary>
        /// Defaults to null, so the Loaded handler's null-conditional call does nothing until a
        /// command is bound.
        /// </summary>
        public static readonly DependencyProperty TestFanCommandProperty = DependencyProperty.Register(nameof(TestFanCommand),
            typeof(Command<ControlViewModel>), typeof(FanIdentificationCard), new PropertyMetadata(null));

        public FanIdentificationCard()
        {
            InitializeComponent();

            Loaded += FanIdentificationCard_Loaded;
        }

        private void FanIdentificationCard_Loaded(object sender, RoutedEventArgs e) => TestFanCommand?.RaiseCanExecuteChanged();

        public Command<ControlViewModel> TestFanCommand { get => (Command<ControlViewModel>)GetValue(TestFanCommandProperty); set => SetValue(TestFanCommandProperty, value); }
    }
}
