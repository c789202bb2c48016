/*
 * Combo box that clears its index when the value is null.
 */
using System.Linq;
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
    public class ValueComboBox : ComboBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            // If the source holds a null item, a null value can be a real selection, so the index
            // is kept.
            if (this.SelectedValue == null && 
                (this.ItemsSource == null || this.ItemsSource.Cast<object>().All(x => x != null)))
            {
                this.SelectedIndex = -1;
            }

            base.OnSelectionChanged(e);
        }
    }
}
