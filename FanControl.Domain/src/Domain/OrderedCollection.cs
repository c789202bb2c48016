/*
 * Wraps a List<T> and raises CollectionChanged after each mutation with the affected item and
 * index, so observers can mirror the list in order. Insert is reported as an add at its index,
 * Move as a single move and Clear as a reset.
 */
using FanControl.Domain.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;

namespace FanControl.Domain
{
    public class OrderedCollection<T> : IOrderedCollection<T>
    {
        private readonly List<T> _items = new List<T>();

        public event Action<OrderedCollectionChangedEventArgs> CollectionChanged;

        public T this[int index] => _items[index];

        public int Count => _items.Count;

        public void Add(T item)
        {
            _items.Add(item);
            // The new item sits at the last index, Count - 1.
            CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.Add(item, _items.Count - 1));
        }

        public void AddRange(IEnumerable<T> items)
        {
            var oldCount = _items.Count;
            _items.AddRange(items);
            // The event carries the same sequence and the index of its first new element, which is
            // the count before adding.
            CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.AddRange(items, oldCount));
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.Add(item, index));
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed. When the item is absent, nothing is raised and
            // false is returned.
            var index = _items.IndexOf(item);
            if (index >= 0)
            {
                _items.RemoveAt(index);
                CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.Remove(item, index));
                return true;
            }
            return false;
        }

        public void RemoveAt(int index)
        {
            // The item is captured before removal so the event can report it. A bad index throws
            // from the list before any event.
            var item = _items[index];
            _items.RemoveAt(index);
            CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.Remove(item, index));
        }

        /// <summary>
        /// Moves an item from one index to another.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            if (oldIndex < 0 || oldIndex >= _items.Count)
                throw new ArgumentOutOfRangeException(nameof(oldIndex));
            if (newIndex < 0 || newIndex >= _items.Count)
                throw new ArgumentOutOfRangeException(nameof(newIndex));
            if (oldIndex == newIndex)
                return;

            // newIndex is the position in the final list. Example: for [A, B, C], Move(0, 2)
            // removes A and inserts it at 2, giving [B, C, A].
            var item = _items[oldIndex];
            _items.RemoveAt(oldIndex);
            _items.Insert(newIndex, item);
            CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.Move(item, oldIndex, newIndex));
        }

        public void Clear()
        {
            _items.Clear();
            // Raised even when the list was already empty.
            CollectionChanged?.Invoke(OrderedCollectionChangedEventArgs.Reset());
        }

        public int IndexOf(T item) => _items.IndexOf(item);

        public IEnumerator<T> GetEnumerator() => _items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
