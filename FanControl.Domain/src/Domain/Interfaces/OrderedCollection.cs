using System;
using System.Collections.Generic;

namespace FanControl.Domain.Interfaces
{
    public enum OrderedCollectionChangeAction
    {
        Add,
        Remove,
        Move,
        Replace,
        Reset,
        /// <summary>
        /// AddRange marks several items added in one change.
        /// </summary>
        AddRange
    }

    /// <summary>
    /// Read-only ordered list that still allows reordering through Move.
    /// </summary>
    public interface IReadOnlyOrderedCollection<out T> : IReadOnlyList<T>
    {
        /// <summary>
        /// Generates an event with the changes a modification performed.
        /// </summary>
        event Action<OrderedCollectionChangedEventArgs> CollectionChanged;

        /// <summary>
        /// Moves the item to a different position.
        /// </summary>
        /// <param name="oldIndex">The current position of the item.</param>
        /// <param name="newIndex">The new position of the item.</param>
        void Move(int oldIndex, int newIndex);
    }

    public interface IOrderedCollection<T> : IReadOnlyOrderedCollection<T>
    {
        void Add(T item);
        bool Remove(T item);
        void RemoveAt(int index);
        void Clear();
        void Insert(int index, T item);
    }
}
