/*
 * Shows fan-curve view models in a wrapping panel and picks each item's view by the model's type.
 * The types come from a static map filled through RegisterTemplate. The constructor copies the map
 * into the control's resources only once, so registrations made later don't reach existing
 * controls. Registering the same model type twice makes Dictionary.Add throw.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views 
{
    public class FanCurvesControl : ItemsControl
    {
        static readonly Dictionary<Type, Type> _typeMap = new Dictionary<Type, Type>();

        public static void RegisterTemplate<TModel, TControl>()
            where TModel : System.ComponentModel.INotifyPropertyChanged
            where TControl : UserControl
        {
            _typeMap.Add(typeof(TModel), typeof(TControl));
        }

        public FanCurvesControl()
        {
            foreach (var pair in _typeMap)
            {
                // Keying each template by DataTemplateKey makes WPF apply it to any item of that
                // model type.
                Resources.Add(new DataTemplateKey(pair.Key), new DataTemplate(pair.Value) { VisualTree = new FrameworkElementFactory(pair.Value) });
            }

            var wrapPanel = new FrameworkElementFactory(typeof(WrapPanel));
            wrapPanel.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
            ItemsPanel = new ItemsPanelTemplate(wrapPanel);
        }
    }
}
