/*
 * Code-behind for a WPF user control that only loads its XAML layout and adds no behaviour.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for CheckboxDialogItem.xaml
    /// </summary>
    public partial class CheckboxDialogItem : UserControl
    {
        public CheckboxDialogItem()
        {
            InitializeComponent();
        }
    }
}
