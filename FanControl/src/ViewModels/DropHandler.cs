using GongSolutions.Wpf.DragDrop;
using System;
using System.Windows;
using System.Collections;
using FanControl.Domain.Engine;

namespace FanControl.ViewModels
{
    public class DropHandler : DefaultDropHandler
    {
        private readonly IFanControlEngine _engine;
        private readonly IList _controls;
        private readonly IList _speedSensors;
        private readonly IList _fanCurves;
        private readonly IList _customSensors;

        /// <summary>
        /// The lists are the ones the engine's collections are synchronized into, so an index in
        /// one of them is the same index in the engine.
        /// </summary>
        public DropHandler(IFanControlEngine engine, IList controls, IList speedSensors, IList fanCurves, IList customSensors)
        {
            _engine = engine;
            _controls = controls;
            _speedSensors = speedSensors;
            _fanCurves = fanCurves;
            _customSensors = customSensors;
        }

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

            var list = dropInfo.TargetCollection as IList;
            var move = GetEngineMove(list);
            if (move == null || !ReferenceEquals(dropInfo.DragInfo.SourceCollection, list))
            {
                base.Drop(dropInfo);
                return;
            }

            // The engine moves its item and the synchronizer then moves the card, so the order is
            // kept in the engine (and saved with the config), not only on screen.
            int oldIndex = list.IndexOf(dropInfo.Data);
            int insertIndex = Math.Max(0, Math.Min(dropInfo.InsertIndex, list.Count));
            int newIndex = oldIndex < insertIndex ? insertIndex - 1 : insertIndex;
            if (oldIndex >= 0 && newIndex != oldIndex)
                move(oldIndex, newIndex);
        }

        private Action<int, int> GetEngineMove(IList list)
        {
            if (list == null) return null;
            if (ReferenceEquals(list, _controls)) return _engine.MoveControl;
            if (ReferenceEquals(list, _speedSensors)) return _engine.MoveSpeedSensor;
            if (ReferenceEquals(list, _fanCurves)) return _engine.MoveFanCurve;
            if (ReferenceEquals(list, _customSensors)) return _engine.MoveCustomSensor;
            return null;
        }
    }
}
