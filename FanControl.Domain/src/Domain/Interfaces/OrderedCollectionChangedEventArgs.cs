using System.Collections;

namespace FanControl.Domain.Interfaces
{
    /// <summary>
    /// One change of an ordered collection. Item is the added, removed or moved item; for AddRange
    /// it is the sequence of added items and NewIndex the index of the first one. An index that
    /// does not apply to the action is -1.
    /// </summary>
    public class OrderedCollectionChangedEventArgs
    {
        private OrderedCollectionChangedEventArgs(OrderedCollectionChangeAction action, object item, int oldIndex, int newIndex)
        {
            Action = action;
            Item = item;
            OldIndex = oldIndex;
            NewIndex = newIndex;
        }

        public OrderedCollectionChangeAction Action { get; }
        public object Item { get; }
        public int OldIndex { get; }
        public int NewIndex { get; }

        public static OrderedCollectionChangedEventArgs Add(object item, int index) => new(OrderedCollectionChangeAction.Add, item, -1, index);

        public static OrderedCollectionChangedEventArgs AddRange(IEnumerable items, int startIndex) => new(OrderedCollectionChangeAction.AddRange, items, -1, startIndex);

        public static OrderedCollectionChangedEventArgs Remove(object item, int index) => new(OrderedCollectionChangeAction.Remove, item, index, -1);

        public static OrderedCollectionChangedEventArgs Move(object item, int oldIndex, int newIndex) => new(OrderedCollectionChangeAction.Move, item, oldIndex, newIndex);

        public static OrderedCollectionChangedEventArgs Reset() => new(OrderedCollectionChangeAction.Reset, null, -1, -1);
    }
}
