// Stand-in for GongSolutions.Wpf.DragDrop's drop-handler API (IDropTarget, IDragInfo, IDropInfo, DefaultDropHandler),
// which no registry serves here. DragDrop.cs calls a target's IDropTarget while an item dragged from an ItemsControl
// is over it (DragOver: set Effects) and when it is dropped (Drop). DefaultDropHandler moves the item within or
// between ILists (ObservableCollection.Move when reordering one list). Only the members the program calls, and those
// DefaultDropHandler needs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        /// <summary>Called while the dragged item is over the target: set <see cref="IDropInfo.Effects"/> (None refuses the drop).</summary>
        void DragOver(IDropInfo dropInfo);

        /// <summary>Called when the item is dropped on the target.</summary>
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        /// <summary>The dragged item.</summary>
        object SourceItem { get; }

        /// <summary>The items (ItemsSource, or else Items) of the ItemsControl the drag started from.</summary>
        IEnumerable SourceCollection { get; }
    }

    public interface IDropInfo
    {
        IDragInfo DragInfo { get; }

        /// <summary>The dragged item.</summary>
        object Data { get; }

        /// <summary>The items (ItemsSource, or else Items) of the ItemsControl under the mouse.</summary>
        IEnumerable TargetCollection { get; }

        /// <summary>Where in <see cref="TargetCollection"/> the item would be inserted (0 to Count).</summary>
        int InsertIndex { get; }

        /// <summary>What the drop does; the drag cursor shows it.</summary>
        DragDropEffects Effects { get; set; }

        /// <summary>True when the source and the target have the same DragDrop.DragDropContext.</summary>
        bool IsSameDragDropContextAsSource { get; }
    }

    internal sealed class DragInfo : IDragInfo
    {
        public DragInfo(object sourceItem, IEnumerable sourceCollection, string context)
        {
            SourceItem = sourceItem;
            SourceCollection = sourceCollection;
            Context = context;
        }

        public object SourceItem { get; }

        public IEnumerable SourceCollection { get; }

        public string Context { get; }
    }

    internal sealed class DropInfo : IDropInfo
    {
        public DropInfo(DragInfo dragInfo, IEnumerable targetCollection, int insertIndex, string targetContext, DragDropEffects effects)
        {
            DragInfo = dragInfo;
            TargetCollection = targetCollection;
            InsertIndex = insertIndex;
            IsSameDragDropContextAsSource = dragInfo.Context == targetContext;
            Effects = effects;
        }

        public IDragInfo DragInfo { get; }

        public object Data => DragInfo.SourceItem;

        public IEnumerable TargetCollection { get; }

        public int InsertIndex { get; }

        public DragDropEffects Effects { get; set; }

        public bool IsSameDragDropContextAsSource { get; }
    }

    public class DefaultDropHandler : IDropTarget
    {
        /// <summary>Allows a move when the target is a changeable IList that can hold the item; otherwise None.</summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            dropInfo.Effects = CanAccept(dropInfo) ? DragDropEffects.Move : DragDropEffects.None;
        }

        /// <summary>
        /// Inserts the item at InsertIndex. With Effects None nothing happens; with Copy the source keeps the item;
        /// otherwise it is moved (within one list: ObservableCollection.Move where the list has it).
        /// </summary>
        public virtual void Drop(IDropInfo dropInfo)
        {
            if (dropInfo.Effects == DragDropEffects.None || !CanAccept(dropInfo))
                return;

            var item = dropInfo.Data;
            var target = (IList)dropInfo.TargetCollection;
            var source = dropInfo.DragInfo.SourceCollection as IList;
            int insertIndex = Math.Max(0, Math.Min(dropInfo.InsertIndex, target.Count));
            bool copy = dropInfo.Effects == DragDropEffects.Copy;

            if (!copy && ReferenceEquals(source, target))
            {
                int oldIndex = target.IndexOf(item);
                if (oldIndex >= 0)
                {
                    int newIndex = oldIndex < insertIndex ? insertIndex - 1 : insertIndex;
                    if (newIndex != oldIndex)
                        Move(target, oldIndex, newIndex);
                    return;
                }
            }

            if (!copy && source != null && !source.IsReadOnly && !source.IsFixedSize)
            {
                int oldIndex = source.IndexOf(item);
                if (oldIndex >= 0)
                    source.RemoveAt(oldIndex);
            }

            target.Insert(Math.Min(insertIndex, target.Count), item);
        }

        private static bool CanAccept(IDropInfo dropInfo)
        {
            return dropInfo.DragInfo != null
                && dropInfo.Data != null
                && dropInfo.TargetCollection is IList target
                && !target.IsReadOnly
                && !target.IsFixedSize
                && CanHold(target, dropInfo.Data);
        }

        private static bool CanHold(IList list, object item)
        {
            var itemTypes = list.GetType().GetInterfaces()
                .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>))
                .Select(i => i.GetGenericArguments()[0])
                .ToList();
            return itemTypes.Count == 0 || itemTypes.Any(t => t.IsInstanceOfType(item));
        }

        private static void Move(IList list, int oldIndex, int newIndex)
        {
            var move = list.GetType().GetMethod("Move", BindingFlags.Public | BindingFlags.Instance, null,
                new[] { typeof(int), typeof(int) }, null);
            if (move != null)
            {
                move.Invoke(list, new object[] { oldIndex, newIndex });
                return;
            }

            var item = list[oldIndex];
            list.RemoveAt(oldIndex);
            list.Insert(newIndex, item);
        }
    }
}
