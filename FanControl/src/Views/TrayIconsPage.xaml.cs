/*
 * Code-behind that keeps a ListView from losing its selection.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views;

public partial class TrayIconsPage
{
    public TrayIconsPage() => InitializeComponent();

    //Make sure to select first
    private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // An empty selection (index -1) is reset to the first item.
        if(sender is ListView list && list.SelectedIndex < 0)
            list.SelectedIndex = 0;
    }
}
