/*
 * Keeps a view-model property pointing at the item of an observable collection whose comparison
 * key matches a wanted value, and restores that choice when the collection changes. Each call
 * stores the wanted key under the calling member's name, sets the first matching item (or null)
 * through the setter and raises the change notification. The first call for a member name also
 * subscribes to that collection's CollectionChanged event, and later changes repeat the lookup
 * through beginInvoke. Dispose detaches every subscription and forgets all keys.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;

namespace FanControl.MVVM
{
    public class WantedFromCollectionSetter : ViewModel, IDisposable
    {
        private readonly Action<string> _raisePropertyChanged;
        private readonly Action<Action> _beginInvoke;
        /// <summary>
        /// Last requested key per member name, read by the change handlers so a selection can come
        /// back once an item with that key reappears.
        /// </summary>
        private readonly Dictionary<string, object> _wantedValues = new Dictionary<string, object>();
        /// <summary>
        /// The collection and handler for each member name, kept so Dispose can remove exactly the
        /// handler that was added.
        /// </summary>
        private readonly Dictionary<string, (INotifyCollectionChanged Collection, NotifyCollectionChangedEventHandler Handler)> _eventSubscriptions 
            = new Dictionary<string, (INotifyCollectionChanged Collection, NotifyCollectionChangedEventHandler Handler)>();

        public WantedFromCollectionSetter(Action<string> raisePropertyChanged, Action<Action> beginInvoke)
        {
            _raisePropertyChanged = raisePropertyChanged;
            _beginInvoke = beginInvoke;
        }

        public void SetWantedPropertyFromCollection<T, U, TCompare>(
            Action<T> setter, U value, ObservableCollection<T> observableCollection,
            Func<U, TCompare> getComparisonProperty, [CallerMemberName] string memberName = "")
            where T : class, U
            where U : class
            where TCompare : class
        {
            // A null value leaves any earlier key stored, so a later collection change can still
            // reselect the previously wanted item.
            if (value != null)
            {
                _wantedValues[memberName] = getComparisonProperty(value);
            }

            if (value == null)
            {
                setter(null);
            }
            else
            {
                // Matches by key, not by reference: a value whose key is "CPU" selects the first
                // item whose key also equals "CPU", even if it is a different object; with no
                // match the setter gets null.
                T item = observableCollection.FirstOrDefault(candidate => getComparisonProperty(candidate)?.Equals(getComparisonProperty(value)) ?? false);
                setter(item);
            }

            _raisePropertyChanged(memberName);

            // Only the first collection passed for a member name is subscribed; later calls for
            // that name add no handler.
            if (!_eventSubscriptions.ContainsKey(memberName))
            {
                void Update(object sender, NotifyCollectionChangedEventArgs e)
                {
                    _beginInvoke(() =>
                    {
                        if (_wantedValues.TryGetValue(memberName, out object wanted))
                        {
                            // The stored object is recovered as TCompare here, which also skips a
                            // null key.
                            if (wanted is TCompare compare)
                            {
                                var item = observableCollection.FirstOrDefault(candidate => getComparisonProperty(candidate)?.Equals(compare) ?? false);
                                // With no match, such as after the wanted item was removed, the
                                // current property value stays as it is.
                                if (item != null)
                                {
                                    setter(item);
                                    _raisePropertyChanged(memberName);
                                }
                            }
                        }
                    });
                }

                observableCollection.CollectionChanged += Update;
                _eventSubscriptions[memberName] = (observableCollection, Update);
            }
        }

        public void Dispose()
        {
            foreach (var kv in _eventSubscriptions)
            {
                kv.Value.Collection.CollectionChanged -= kv.Value.Handler;
            }

            _eventSubscriptions.Clear();
            _wantedValues.Clear();
        }
    }
}
