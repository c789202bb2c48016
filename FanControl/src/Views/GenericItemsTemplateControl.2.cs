/*
 * Two abstract bases over ItemsTemplateControl<T>, each hiding the inherited RegisterTemplate with
 * a static version that forwards to RegisterTemplateInternal. The first fixes the item type to
 * object; the second adds a constraint that the model type must also be a T.
 */
using FanControl.Helpers;
using System.ComponentModel;

namespace FanControl.Views
{
    public abstract class GenericItemsTemplateControl : ItemsTemplateControl<object>
    {
        public new static void RegisterTemplate<TModel, TControl>() where TControl : System.Windows.Controls.UserControl where TModel : INotifyPropertyChanged
        {
            ItemsTemplateControl<object>.RegisterTemplateInternal<TModel, TControl>();
        }
    }

    public abstract class TypedItemsTemplateControl<T> : ItemsTemplateControl<T> where T : class
    {
        /// <summary>
        /// The extra TModel : T constraint means only models of this control's item type can be
        /// registered.
        /// </summary>
        public new static void RegisterTemplate<TModel, TControl>() where TControl : System.Windows.Controls.UserControl where TModel : INotifyPropertyChanged, T
        {
            ItemsTemplateControl<T>.RegisterTemplateInternal<TModel, TControl>();
        }
    }
}
