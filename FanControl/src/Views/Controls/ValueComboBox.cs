/*
 * A ComboBox that clears SelectedIndex when SelectedValue becomes null, unless the items source
 * holds a null item that could be the real selection.
 */
using System.Linq;
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
    public class ValueComboBox : ComboBox
    {
        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            if (SelectedValue is null)
            {
                if (ItemsSource is null || ItemsSource.Cast<object>().All(x => x != null))
                {
                    SelectedIndex = -1;
                }
            }

            base.OnSelectionChanged(e);
        }
    }
}
