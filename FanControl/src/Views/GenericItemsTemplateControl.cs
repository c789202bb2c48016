using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;


namespace FanControl.Views
{
    // A base class to allow data templates to be implicitly used if a type is registered
    public abstract class GenericItemsTemplateControl : ItemsTemplateControl<object>
    {
        /// <summary>
        /// Registrations only reach controls constructed afterwards, because the constructor copies
        /// the map into its resources.
        /// </summary>
        public static void RegisterTemplate<TModel, TControl>()
            where TModel : INotifyPropertyChanged
            where TControl : UserControl
        {
            RegisterTemplateInternal<TModel, TControl>();
        }
    }

    // A base class to allow data templates to be implicitly used if a type is registered
    public abstract class TypedItemsTemplateControl<T> : ItemsTemplateControl<T>
        where T : class
    {
        public static void RegisterTemplate<TModel, TControl>()
            where TModel : INotifyPropertyChanged, T
            where TControl : UserControl
        {
            RegisterTemplateInternal<TModel, TControl>();
        }
    }


    // A base class to allow data templates to be implicitly used if a type is registered
    public abstract class ItemsTemplateControl<T> : ItemsControl
    {
        protected static void RegisterTemplateInternal<TModel, TControl>()
            where TModel : INotifyPropertyChanged
            where TControl : UserControl
        {
            // Registering the same model type twice throws, because Dictionary.Add rejects
            // duplicate keys.
            _typeMap.Add(typeof(TModel), typeof(TControl));
        }

        /// <summary>
        /// Static fields in a generic class are per closed type, so each T keeps its own map.
        /// </summary>
        private static Dictionary<Type, Type> _typeMap = new Dictionary<Type, Type>();

        public ItemsTemplateControl()
        {
            foreach (var pair in _typeMap)
            {
                // Keying by DataTemplateKey applies the template implicitly to items of exactly
                // that model type.
                Resources.Add(new DataTemplateKey(pair.Key), new DataTemplate(pair.Value)
                {
                    VisualTree = new FrameworkElementFactory(pair.Value)
                });
            }

            // Items flow in a WrapPanel aligned to the top.
            var wrapPanel = new FrameworkElementFactory(typeof(WrapPanel));
            wrapPanel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
            ItemsPanel = new ItemsPanelTemplate(wrapPanel);
        }
    }
}
