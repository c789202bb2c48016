/*
 * Contract for fetching sensor sources by id or all at once, with an event raised when the
 * available sensors change.
 */
using System;
using System.Collections.Generic;

using FanControl.Serializable;

namespace FanControl.Domain
{
    public interface ISensorRepository
    {
        event Action? AvailableSensorsChanged;

        ISensorSource Get(ISensorId id);
        IEnumerable<ISensorSource> GetAll();
    }
}
