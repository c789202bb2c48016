/*
 * Combo box that resets its selection to none whenever an item is picked, so no chosen item stays
 * shown.
 */
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
    public class NoSelectedCombobox : ComboBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            this.SelectedIndex = -1;
            base.OnSelectionChanged(e);
        }
    }
}
