/*
 * Sorts calibration point view models by their Command value, and works with both the non-generic
 * and the generic comparer interfaces.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;

using FanControl.Domain;
using FanControl.Domain.EventArgs;
using FanControl.Domain.Interfaces;
using FanControl.Domain.PluginSensors;
using FanControl.MVVM;
using FanControl.Plugins;
using FanControl.Serializable.Interfaces;

namespace FanControl.ViewModels
{
    internal class CalibrationMapPointComparer : IComparer, IComparer<CalibrationPointViewModel>
    {
        /// <summary>
        /// Only two nulls compare equal. A single null, or any object that is not a
        /// CalibrationPointViewModel, throws NotSupportedException, so whatever is being sorted
        /// must hold only calibration points.
        /// </summary>
        public int Compare(object x, object y)
        {
            if (x == null && y == null)
            {
                return 0;
            }

            if (x is CalibrationPointViewModel xMapPoint &&
                y is CalibrationPointViewModel yMapPoint)
            {
                return Compare(xMapPoint, yMapPoint);
            }

            throw new NotSupportedException();
        }

        /// <summary>
        /// Sorts in ascending order of Command, using that value's CompareTo; x must not be null
        /// because its Command is read directly.
        /// </summary>
        public int Compare(CalibrationPointViewModel x, CalibrationPointViewModel y) => x.Command.CompareTo(y.Command);
    }
}
