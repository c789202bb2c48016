using System.Windows;

namespace FanControl.Views.Utilities
{
    /// <summary>
    /// Being a Freezable, it inherits the data context when placed in resources, so bindings
    /// outside the visual tree can read Data.
    /// </summary>
    public class DataContextProxy : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new DataContextProxy();
        }

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }

        // Using a DependencyProperty as the backing store for Data.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object), typeof(DataContextProxy), new PropertyMetadata(null));
    }
}
