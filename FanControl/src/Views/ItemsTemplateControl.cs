/*
 * Shows a list of model objects in a top-aligned WrapPanel, drawing each item with the user
 * control registered for its model type. Instances copy the registrations made so far into their
 * resources when they are constructed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace FanControl.Views
{
	public abstract class ItemsTemplateControl<T> : ItemsControl
	{
		/// <summary>
		/// Being static in a generic class, each closed T keeps its own map.
		/// </summary>
		private static Dictionary<Type, Type> _typeMap = new Dictionary<Type, Type>();

		protected static void RegisterTemplateInternal<TModel, TControl>()
			where TModel : INotifyPropertyChanged
			where TControl : UserControl
		{
			// Dictionary.Add throws if a model type is registered twice.
			_typeMap.Add(typeof(TModel), typeof(TControl));
		}

		public ItemsTemplateControl()
		{
			foreach (var kv in _typeMap)
			{
				Resources.Add(new DataTemplateKey(kv.Key), new DataTemplate(kv.Value)
				{
					VisualTree = new FrameworkElementFactory(kv.Value)
				});
			}

			var panelTemplate = new FrameworkElementFactory(typeof(WrapPanel));
			panelTemplate.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
			ItemsPanel = new ItemsPanelTemplate(panelTemplate);
		}
	}
}
