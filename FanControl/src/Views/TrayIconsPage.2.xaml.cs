/*
 * Code-behind for the tray icons view, which keeps its list from ending up with no selection.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for TrayIconsPage.xaml
    /// </summary>
    public partial class TrayIconsPage : UserControl
    {
        public TrayIconsPage()
        {
            InitializeComponent();
        }

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A negative index means the selection was cleared; setting it to 0 re-raises this
            // event, which then returns because the index is no longer negative.
            if (sender is ListView listView && listView.SelectedIndex < 0)
            {
                listView.SelectedIndex = 0;
            }
        }
    }
}
