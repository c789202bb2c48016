/*
 * Contract for looking up fan curves by id and listing their ids, with an event raised when the
 * available set changes.
 */
using System;
using System.Collections.Generic;

using FanControl.Serializable;

namespace FanControl.Domain
{
    public interface IFanCurveRepository
    {
        event Action? AvailableFanCurveChanged;

        IFanCurveCommand Get(IFanCurveId selectedFanCurve);
        IEnumerable<IFanCurveId> GetAll();
    }
}
