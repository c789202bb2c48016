/*
 * Limits GongSolutions drag-and-drop to moves inside the same drag-drop context whose source
 * collection is an IList. Any other drag is refused, and every accepted drop is marked as a move
 * before the default handling runs.
 */
using GongSolutions.Wpf.DragDrop;
using System.Collections;
using System.Windows;

namespace FanControl.ViewModels.Utilities
{
    public class DropHandler : DefaultDropHandler
    {
        public override void DragOver(IDropInfo dropInfo)
        {
            if (dropInfo.DragInfo.SourceCollection is not IList || !dropInfo.IsSameDragDropContextAsSource)
            {
                dropInfo.Effects = DragDropEffects.None;
                return;
            }

            base.DragOver(dropInfo);
        }

        public override void Drop(IDropInfo dropInfo)
        {
            dropInfo.Effects = DragDropEffects.Move;

            base.Drop(dropInfo);
        }
    }
}
