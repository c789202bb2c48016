/*
 * Data holder for a curve combining a list of other curves through a mix function.
 */
using System;
using System.Collections.Generic;

namespace FanControl.Serializable
{
    public class SerializableMixFanCurve : IMixFanCurve
    {
        public string Name { get; set; }

        public IEnumerable<IFanCurve> SelectedFanCurves { get; set; }

        public MixFunction SelectedMixFunction { get; set; }
    }
}
