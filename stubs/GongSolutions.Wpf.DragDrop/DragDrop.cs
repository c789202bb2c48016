// Stand-in for GongSolutions.Wpf.DragDrop's DragDrop attached properties, which no registry serves here, in plain WPF:
//   IsDragSource   on an ItemsControl: pressing the left button on an item and moving past the system drag distance
//                  starts a WPF drag of that item (not when the press is on a button, text box, slider, combo box or
//                  scroll bar inside the item, so those keep working);
//   IsDropTarget   on an ItemsControl: while such a drag is over it, the insert index is taken from the item container
//                  under the mouse (before or after its middle, across a horizontal or vertical panel) and its
//                  DropHandler (or a DefaultDropHandler) is asked DragOver, then Drop;
//   DropHandler    the IDropTarget to ask;
//   DragDropContext  a name; IDropInfo.IsSameDragDropContextAsSource compares the source's and the target's.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using GongSolutions.Wpf.DragDrop.Utilities;

namespace GongSolutions.Wpf.DragDrop
{
    public static class DragDrop
    {
        private static readonly string DataFormat = typeof(DragInfo).FullName!;
        private static readonly IDropTarget DefaultHandler = new DefaultDropHandler();

        // The press that may become a drag.
        private static ItemsControl? _pressSource;
        private static object? _pressItem;
        private static Point _pressPoint;

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDragSourceChanged));

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new PropertyMetadata(false, OnIsDropTargetChanged));

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop), new PropertyMetadata(null));

        public static readonly DependencyProperty DragDropContextProperty = DependencyProperty.RegisterAttached(
            "DragDropContext", typeof(string), typeof(DragDrop), new PropertyMetadata(string.Empty));

        public static bool GetIsDragSource(UIElement element) => (bool)element.GetValue(IsDragSourceProperty);

        public static void SetIsDragSource(UIElement element, bool value) => element.SetValue(IsDragSourceProperty, value);

        public static bool GetIsDropTarget(UIElement element) => (bool)element.GetValue(IsDropTargetProperty);

        public static void SetIsDropTarget(UIElement element, bool value) => element.SetValue(IsDropTargetProperty, value);

        public static IDropTarget? GetDropHandler(UIElement element) => (IDropTarget?)element.GetValue(DropHandlerProperty);

        public static void SetDropHandler(UIElement element, IDropTarget? value) => element.SetValue(DropHandlerProperty, value);

        public static string GetDragDropContext(UIElement element) => (string)element.GetValue(DragDropContextProperty);

        public static void SetDragDropContext(UIElement element, string value) => element.SetValue(DragDropContextProperty, value);

        private static void OnIsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
                return;

            itemsControl.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
            itemsControl.PreviewMouseMove -= OnPreviewMouseMove;
            itemsControl.PreviewMouseLeftButtonUp -= OnPreviewMouseLeftButtonUp;
            if ((bool)e.NewValue)
            {
                itemsControl.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
                itemsControl.PreviewMouseMove += OnPreviewMouseMove;
                itemsControl.PreviewMouseLeftButtonUp += OnPreviewMouseLeftButtonUp;
            }
        }

        private static void OnIsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not ItemsControl itemsControl)
                return;

            itemsControl.DragEnter -= OnDragOver;
            itemsControl.DragOver -= OnDragOver;
            itemsControl.Drop -= OnDrop;
            itemsControl.AllowDrop = (bool)e.NewValue;
            if ((bool)e.NewValue)
            {
                itemsControl.DragEnter += OnDragOver;
                itemsControl.DragOver += OnDragOver;
                itemsControl.Drop += OnDrop;
            }
        }

        private static void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _pressSource = null;
            _pressItem = null;

            var itemsControl = (ItemsControl)sender;
            if (e.OriginalSource is not DependencyObject origin)
                return;
            var container = ItemsControl.ContainerFromElement(itemsControl, origin);
            if (container == null || IsInsideInteractiveControl(origin, container))
                return;

            var item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            if (item == null || item == DependencyProperty.UnsetValue)
                return;

            _pressSource = itemsControl;
            _pressItem = item;
            _pressPoint = e.GetPosition(itemsControl);
        }

        private static void OnPreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_pressSource != sender || _pressItem == null)
                return;
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                _pressSource = null;
                _pressItem = null;
                return;
            }

            var position = e.GetPosition(_pressSource);
            if (Math.Abs(position.X - _pressPoint.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - _pressPoint.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;

            var source = _pressSource;
            // The drag carries only the pressed item, unlike the real library, where pressing one
            // of several selected items drags all the selected items.
            var dragInfo = new DragInfo(_pressItem, ItemsOf(source), GetDragDropContext(source));
            _pressSource = null;
            _pressItem = null;

            // The effects are fixed at Move and Copy here and no drag adorner is shown. The real
            // library asks a drag handler (its DefaultDragHandler unless one is set) whether and
            // how to drag, and can show an adorner of the dragged item.
            System.Windows.DragDrop.DoDragDrop(source, new DataObject(DataFormat, dragInfo),
                DragDropEffects.Move | DragDropEffects.Copy);
        }

        private static void OnPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            _pressSource = null;
            _pressItem = null;
        }

        private static void OnDragOver(object sender, DragEventArgs e)
        {
            var dropInfo = CreateDropInfo((ItemsControl)sender, e, DragDropEffects.None);
            if (dropInfo == null)
                return;

            HandlerOf((ItemsControl)sender).DragOver(dropInfo);
            // Nothing is drawn over the target in this stub, unlike the real library, which shows
            // the insertion line or highlight adorner that the drop handler picks.
            e.Effects = dropInfo.Effects & e.AllowedEffects;
            e.Handled = true;
        }

        private static void OnDrop(object sender, DragEventArgs e)
        {
            var dropInfo = CreateDropInfo((ItemsControl)sender, e, e.Effects & e.AllowedEffects);
            if (dropInfo == null)
                return;

            HandlerOf((ItemsControl)sender).Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        private static DropInfo? CreateDropInfo(ItemsControl target, DragEventArgs e, DragDropEffects effects)
        {
            if (e.Handled || e.Data.GetData(DataFormat) is not DragInfo dragInfo)
                return null;

            return new DropInfo(dragInfo, ItemsOf(target), InsertIndex(target, e), GetDragDropContext(target), effects);
        }

        private static IDropTarget HandlerOf(ItemsControl target) => GetDropHandler(target) ?? DefaultHandler;

        private static IEnumerable ItemsOf(ItemsControl itemsControl) => itemsControl.ItemsSource ?? itemsControl.Items;

        private static int InsertIndex(ItemsControl target, DragEventArgs e)
        {
            var hit = target.InputHitTest(e.GetPosition(target)) as DependencyObject;
            var container = hit == null ? null : ItemsControl.ContainerFromElement(target, hit) as FrameworkElement;
            if (container == null)
                return target.Items.Count;

            int index = target.ItemContainerGenerator.IndexFromContainer(container);
            if (index < 0)
                return target.Items.Count;

            var position = e.GetPosition(container);
            bool after = IsHorizontal(container)
                ? position.X > container.ActualWidth / 2
                : position.Y > container.ActualHeight / 2;
            return after ? index + 1 : index;
        }

        private static bool IsHorizontal(FrameworkElement container)
        {
            return container.GetVisualParent() switch
            {
                StackPanel stack => stack.Orientation == Orientation.Horizontal,
                VirtualizingStackPanel stack => stack.Orientation == Orientation.Horizontal,
                WrapPanel wrap => wrap.Orientation == Orientation.Horizontal,
                _ => false,
            };
        }

        private static bool IsInsideInteractiveControl(DependencyObject element, DependencyObject container)
        {
            for (var current = element; current != null && current != container; current = current.GetVisualParent())
            {
                if (current is ButtonBase || current is TextBoxBase || current is PasswordBox || current is RangeBase
                    || current is Thumb || current is ComboBox)
                    return true;
            }
            return false;
        }
    }
}
