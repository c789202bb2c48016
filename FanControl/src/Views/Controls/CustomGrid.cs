/*
 * An abstract WPF items control that copies a bound list into its Items, places each generated
 * container on a Canvas panel and lets the user drag containers with the mouse. Each item goes
 * through Add, which waits first for Loaded and then for container generation before setting the
 * container's canvas position to (0,0) and hooking its MouseDown. Drag state lives in _dragging,
 * _offset and _hold, which are shared by the mouse and key handlers. Subclasses must register
 * templates before an instance is constructed, because the constructor copies the static map into
 * that instance's resources.
 */
using GongSolutions.Wpf.DragDrop.Utilities;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace FanControl.Views.Controls
{
    public abstract class CustomGrid<T> : ItemsControl
    {
        public static readonly DependencyProperty SourceItemsProperty =
            DependencyProperty.Register(nameof(SourceItems), typeof(IList), typeof(CustomGrid<T>),
                new FrameworkPropertyMetadata(new ObservableCollection<T>(), ItemsChangedCallback));

        /// <summary>
        /// Static fields are separate for each closed CustomGrid&lt;T&gt;, so registrations for one
        /// T do not reach another; Dictionary.Add throws if the same model type is registered
        /// twice.
        /// </summary>
        private static Dictionary<Type, Type> _typeMap = new Dictionary<Type, Type>();
        protected static void RegisterTemplateInternal<TModel, TControl>()
            where TModel : System.ComponentModel.INotifyPropertyChanged
            where TControl : UserControl
        {
            _typeMap.Add(typeof(TModel), typeof(TControl));
        }

        private static void ItemsChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not CustomGrid<T> cg)
                return;

            if (e.NewValue is IList items)
            {
                foreach (var item in items)
                    cg.Add(item);

                if (items is INotifyCollectionChanged incc)
                {
                    // On Reset the whole list is re-copied into Items; for other actions OldItems
                    // are removed and NewItems are added, each through Add so new containers are
                    // set up.
                    incc.CollectionChanged += (s, ev) =>
                    {
                        if (ev.Action == NotifyCollectionChangedAction.Reset)
                        {
                            cg.Items.Clear();
                            foreach (var item in items)
                                cg.Add(item);
                        }

                        foreach (var item in ev.OldItems ?? Array.Empty<object>())
                        {
                            var cont = cg.ItemContainerGenerator.ContainerFromItem(item) as UIElement;

                            cg.Items.Remove(item);
                        }

                        foreach (var item in ev.NewItems ?? Array.Empty<object>())
                            cg.Add(item);
                    };
                }
            }
        }

        private void Add(object item)
        {
            Items.Add(item);

            if (IsLoaded)
                OnLoaded(item);
            else
            {
                // The handler is declared as null first so the lambda can refer to itself and
                // unsubscribe after its first call, making it run once.
                RoutedEventHandler? handler = null;
                handler = (sender, e) =>
                {
                    Loaded -= handler;
                    OnLoaded(item);
                };
                Loaded += handler;
            }
        }

        private void OnLoaded(object item)
        {
            // Containers may not exist yet right after Items.Add, so this waits for the generator
            // to report ContainersGenerated and then unsubscribes.
            if (ItemContainerGenerator.Status != GeneratorStatus.ContainersGenerated)
            {
                EventHandler? handler = null;
                handler = (sender, e) =>
                {
                    if (ItemContainerGenerator.Status == GeneratorStatus.ContainersGenerated)
                    {
                        ItemContainerGenerator.StatusChanged -= handler;
                        OnLoadedWithContainerGenerated(item);
                    }
                };
                ItemContainerGenerator.StatusChanged += handler;
            }
            else
            {
                OnLoadedWithContainerGenerated(item);
            }
        }

        private void OnLoadedWithContainerGenerated(object item)
        {
            if (ItemContainerGenerator.ContainerFromItem(item) is UIElement ui)
            {
                // Canvas.Left and Canvas.Top default to NaN, which would make the drag offset NaN,
                // so explicit zeros are set before dragging is possible.
                Canvas.SetLeft(ui, 0);
                Canvas.SetTop(ui, 0);
                ui.MouseDown += Item_MouseDown;
            }
        }

        private UIElement? _dragging;
        private (double, double) _offset; // mouse offset
        private void Item_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragging == sender)
            {
                var pos = e.GetPosition(this);

                // While Ctrl is held, positions snap to multiples of 10. For example, a pointer at
                // (137,52) with offset (12,5) gives (125,47), which snaps to (120,50) because
                // Math.Round sends 12.5 to the even 12.
                var newX = _hold ? RoundToMultiple(pos.X - _offset.Item1, 10) : pos.X - _offset.Item1;
                var newY = _hold ? RoundToMultiple(pos.Y - _offset.Item2, 10) : pos.Y - _offset.Item2;
                                
                Canvas.SetLeft(_dragging, newX);
                Canvas.SetTop(_dragging, newY);
            }
        }

        public static double RoundToMultiple(double value, double multiple)
        {
            // A zero multiple would divide by zero, so the value is returned unchanged.
            if (multiple == 0)
                return value;

            return Math.Round(value / multiple) * multiple;
        }

        bool _hold = false;
        /// <summary>
        /// Only the left Ctrl key toggles snapping, and key events reach this override only while
        /// focus is inside the control.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.Key == Key.LeftCtrl)
                _hold = true;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            if (e.Key == Key.LeftCtrl)
                _hold = false;
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // While a drag is active, moves seen by the grid are forwarded to the drag logic and
            // the base handling is skipped.
            if (_dragging != null)
                Item_MouseMove(_dragging, e);
            else
                base.OnMouseMove(e);
        }

        private void Item_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragging = sender as UIElement;
            _dragging.MouseMove += Item_MouseMove;
            _dragging.MouseUp += Item_MouseUp;
            // Capturing the mouse keeps move and up events coming to the element even when the
            // pointer leaves it.
            _dragging.CaptureMouse();

            var p = e.GetPosition(this);
            // The offset stores where the element was grabbed, so it does not jump. For example,
            // an element at (100,40) clicked at (112,45) gives an offset of (12,5).
            _offset = (p.X - Canvas.GetLeft(_dragging), p.Y - Canvas.GetTop(_dragging));
        }

        private void Item_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // This reverses every subscription and the capture taken in Item_MouseDown so the next
            // press starts cleanly.
            _dragging.MouseMove -= Item_MouseMove;
            _dragging.MouseUp -= Item_MouseUp;
            _dragging.ReleaseMouseCapture();

            _dragging = null;
        }

        public IList SourceItems { get => (IList)GetValue(SourceItemsProperty); set => SetValue(SourceItemsProperty, value); }

        public CustomGrid()
        {
            // A transparent background, unlike a null one, makes empty areas hit-testable, so the
            // grid still receives mouse events there.
            Background = new SolidColorBrush(Colors.Transparent);

            foreach (var kv in _typeMap)
            {
                // A DataTemplateKey for the model type lets WPF's implicit template lookup pick
                // the registered control for each item.
                Resources.Add(
                    new DataTemplateKey(kv.Key),
                    new DataTemplate(kv.Value) { VisualTree = new FrameworkElementFactory(kv.Value) });
            }

            var factory = new FrameworkElementFactory(typeof(Canvas));
            factory.SetValue(Canvas.VerticalAlignmentProperty, VerticalAlignment.Top);
            ItemsPanel = new ItemsPanelTemplate(factory);
        }
    }
}
