/*
 * A dialog control that can host an extra child. The second constructor adds the child to
 * ChildContainer and makes that container visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    ///     Interaction logic for MessageDialog.xaml
    /// </summary>
    public partial class MessageDialog : UserControl
    {
        public MessageDialog()
        {
            InitializeComponent();
        }

        public MessageDialog(UserControl _childControl)
        {
            InitializeComponent();

            ChildContainer.Children.Add(_childControl);
            ChildContainer.Visibility = Visibility.Visible;
        }
    }
}
