/*
 * Tracks whether any item in an observable collection is not hidden by listening to each item's
 * property changes. Handlers are attached on construction and on add notifications, and detached
 * on removal and before a clear. An IsHidden change or any collection change recomputes
 * HasAnyVisibleItems, which notifies only when its value flips, while HasItems is announced on
 * every collection change.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views.Utilities
{
    public class ExtendedObservableCollection<T> : ObservableCollection<T> where T : IHidden, INotifyPropertyChanged
    {
        private bool _hasAnyVisibleItems;

        public ExtendedObservableCollection()
        {
        }

        public ExtendedObservableCollection(IEnumerable<T> collection) : base(collection)
        {
            // Items copied in by the base constructor arrive without an add notification, so they
            // are subscribed here and the flag is computed once.
            foreach (T item in this)
            {
                item.PropertyChanged += Item_PropertyChanged;
            }

            UpdateHasVisibleItems();
        }

        /// <summary>
        /// Subscribes added items and unsubscribes removed ones before raising the event, so
        /// HasAnyVisibleItems and HasItems are already current for listeners.
        /// </summary>
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                foreach (T item in e.NewItems)
                {
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }

            if (e.OldItems != null)
            {
                foreach (T item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }

            UpdateHasVisibleItems();
            OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasItems)));
            base.OnCollectionChanged(e);
        }

        /// <summary>
        /// Reset events carry no old items, so handlers are detached here before the list is
        /// emptied.
        /// </summary>
        protected override void ClearItems()
        {
            foreach (T item in this)
            {
                item.PropertyChanged -= Item_PropertyChanged;
            }

            base.ClearItems();
        }

        private void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Other item property changes cannot affect visibility and are ignored.
            if (e.PropertyName == nameof(IHidden.IsHidden))
            {
                UpdateHasVisibleItems();
            }
        }

        public bool HasAnyVisibleItems
        {
            get => _hasAnyVisibleItems;
            private set
            {
                // Raising only on a real change avoids redundant notifications: hiding one of two
                // visible items keeps the value true, and no event fires.
                if (_hasAnyVisibleItems != value)
                {
                    _hasAnyVisibleItems = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(HasAnyVisibleItems)));
                }
            }
        }

        /// <summary>
        /// Recomputed on each read, so it only needs the notification raised in
        /// OnCollectionChanged.
        /// </summary>
        public bool HasItems => Count > 0;

        private void UpdateHasVisibleItems()
        {
            // An empty collection yields false.
            HasAnyVisibleItems = this.Any(item => !item.IsHidden);
        }
    }
}
