/*
 * Combo box that drops to no selection whenever the selected value is null, just before the change
 * event is raised.
 */
using System.Windows.Controls;

namespace FanControl.Views.Controls
{
	public class EmptySelectionOnNullComboBox : ComboBox
	{
		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			if (this.SelectedValue == null)
			{
				this.SelectedIndex = -1;
			}
			base.OnSelectionChanged(e);
		}
	}
}
