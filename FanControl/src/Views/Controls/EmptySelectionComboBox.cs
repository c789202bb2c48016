/*
 * Combo box whose selection is reset to none before each selection-changed event is raised.
 */
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
	public class EmptySelectionComboBox : ComboBox
	{
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			this.SelectedIndex = -1;
			base.OnSelectionChanged(e);
		}
	}
}
