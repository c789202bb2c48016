/*
 * Keeps view-model properties pointing at items of observable collections, matched by a comparison
 * key rather than by reference. SetProperty records the wanted key per property name, selects the
 * matching item now, and subscribes once per property to the collection's changes. When the
 * collection changes, the item with the wanted key is set immediately and again in a deferred
 * dispatcher call. Set skips the setter and notification when the value equals the last one set.
 * Dispose unsubscribes the handlers and clears all state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Threading;

namespace FanControl.MVVM
{
    public class FromCollectionSetter
        : IDisposable
    {
        /// <summary>
        /// Comparison key last requested per property name. Reset removes it.
        /// </summary>
        private readonly Dictionary<string, object?> _wantedValues = new();
        /// <summary>
        /// Value last passed to each setter, used to skip redundant sets and change notifications.
        /// </summary>
        private readonly Dictionary<string, object?> _lastSetValues = new();
        /// <summary>
        /// One unsubscribe action per property name, so each property subscribes to a collection
        /// only once.
        /// </summary>
        private readonly Dictionary<string, Action> _eventSubscriptions = new();
        private readonly Action<string> _raisePropertyChanged;
        private readonly Func<Action, DispatcherOperation> _beginInvoke;

        public FromCollectionSetter(Action<string> raisePropertyChanged, Func<Action, DispatcherOperation> beginInvoke)
        {
            _raisePropertyChanged = raisePropertyChanged;
            _beginInvoke = beginInvoke;
        }

        /// <summary>
        /// The deferred sets run on the current Application's dispatcher.
        /// </summary>
        public FromCollectionSetter(Action<string> raisePropertyChanged)
            : this(raisePropertyChanged, action => Application.Current?.Dispatcher.BeginInvoke(action))
        {
        }

        public void Reset<T>(Action<T?> setter, [CallerMemberName] string memberName = "")
        {
            // Forgetting both the key and the last value means the default is always pushed and
            // notified. Later collection changes then no longer restore an item.
            _wantedValues.Remove(memberName);
            _lastSetValues.Remove(memberName);
            Set(setter, default, memberName);
        }

        public void SetProperty<T, U>(Action<T?> setter, U value, ObservableCollection<T> observableCollection, Func<U, object?> getComparisonProperty, [CallerMemberName] string memberName = "")
            where T : U
        {
            if (!Equals(value, default(U)))
            {
                _wantedValues[memberName] = getComparisonProperty(value);
            }

            if (Equals(value, default(U)))
            {
                Set(setter, default(T), memberName);
            }
            else
            {
                // Takes the instance from the collection, so the property holds the collection's
                // own object even when value is an equal-keyed copy. It is default when no item
                // matches.
                var valueFromCollection = observableCollection.FirstOrDefault(item => getComparisonProperty(item)?.Equals(getComparisonProperty(value)) ?? false);
                Set(setter, valueFromCollection, memberName);
            }

            // The handler captures this call's setter, collection and key function. Later calls
            // with the same member name keep using the first handler.
            if (!_eventSubscriptions.ContainsKey(memberName))
            {
                observableCollection.CollectionChanged += HandleChanged;
                _eventSubscriptions[memberName] = () => observableCollection.CollectionChanged -= HandleChanged;
            }

            void HandleChanged(object? sender, NotifyCollectionChangedEventArgs e)
            {
                if (_wantedValues.TryGetValue(memberName, out var wantedValue))
                {
                    var valueFromCollection = observableCollection.FirstOrDefault(item => Equals(getComparisonProperty(item), wantedValue));
                    // Acts only when an item with the wanted key exists and differs from the last
                    // value set, for example a refreshed list that holds a new object with the
                    // same key.
                    if (valueFromCollection is not null && (!_lastSetValues.TryGetValue(memberName, out var lastSetValue) || !Equals(valueFromCollection, lastSetValue)))
                    {
                        // The setter is called directly here, bypassing Set, so the recorded value
                        // and the notification are left to the deferred pass.
                        setter(valueFromCollection);
                        // The deferred pass looks up the key still wanted when it runs on the
                        // dispatcher. It goes through Set, so the value is recorded and the
                        // property change is raised.
                        _beginInvoke(() =>
                        {
                            if (_wantedValues.TryGetValue(memberName, out var stillWantedValue))
                            {
                                valueFromCollection = observableCollection.FirstOrDefault(item => Equals(getComparisonProperty(item), stillWantedValue));
                                Set(setter, valueFromCollection, memberName);
                            }
                        });
                    }
                }
            }
        }

        public void SetPropertyAndDo<T, U>(Action<T?> setter, U value, ObservableCollection<T> observableCollection, Func<U, object?> getComparisonProperty, Action @do, [CallerMemberName] string memberName = "")
            where T : U
        {
            // Wraps the setter so the extra action runs after every actual set, including deferred
            // ones triggered by collection changes.
            void doSetter(T? x)
            {
                setter(x);
                @do();
            }

            SetProperty(doSetter, value, observableCollection, getComparisonProperty, memberName);
        }

        /// <summary>
        /// Equals handles nulls, so a null following a null is skipped, but a first-ever null is
        /// applied and notified.
        /// </summary>
        private void Set<T>(Action<T?> setter, T? value, string memberName)
        {
            if (!_lastSetValues.TryGetValue(memberName, out var lastSetValue) || !Equals(lastSetValue, value))
            {
                setter(value);
                _lastSetValues[memberName] = value;
                _raisePropertyChanged(memberName);
            }
        }

        #region Dispose Pattern

        public void Dispose()
        {
            foreach (var kvp in _eventSubscriptions)
            {
                kvp.Value();
            }

            _eventSubscriptions.Clear();
            _wantedValues.Clear();
            _lastSetValues.Clear();
        }

        #endregion
    }
}
