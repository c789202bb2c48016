using GongSolutions.Wpf.DragDrop;
using System.Windows;
using System.Collections;

namespace FanControl.ViewModels
{
    public class DropHandler : DefaultDropHandler
    {
        // 仅支持 ViewportItemsControl 之间的拖拽，或者为了方便，同个 items 内的也可以拖拽
        public override void DragOver(IDropInfo dropInfo)
        {
            // Drops are refused unless the source is an IList in the same drag-drop context, so
            // items cannot move between unrelated lists.
            if (
                !(dropInfo.DragInfo.SourceCollection is IList)
                || !dropInfo.IsSameDragDropContextAsSource
            )
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }
            base.DragOver(dropInfo);
        }
        public override void Drop(IDropInfo dropInfo)
        {
            // Every accepted drop is a move, so the item leaves its source list rather than being
            // copied.
            dropInfo.Effects = DragDropEffects.Move;
            base.Drop(dropInfo);
        }
    }
}
