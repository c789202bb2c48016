/*
 * Code-behind for the graph fan curve card; its constructor only loads the markup-defined layout
 * through InitializeComponent, nothing else.
 */
using MaterialDesignThemes.Wpf;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
    /// <summary>
    /// Interaction logic for GraphFanCurveCard.xaml
    /// </summary>
    public partial class GraphFanCurveCard : UserControl
    {
        public GraphFanCurveCard()
        {
            InitializeComponent();
        }
    }
}
