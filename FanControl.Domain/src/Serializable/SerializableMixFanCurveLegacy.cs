/*
 * Old mix curve layout with exactly two curve slots and a mix function, kept for conversion into
 * SerializableMixFanCurve.
 */
using FanControl.Serializable.Interfaces;
using Newtonsoft.Json;

namespace FanControl.Serializable
{
    public class SerializableMixFanCurveLegacy : SerializableFanCurve, IMixFanCurveLegacy
    {
        public IFanCurveId SelectedFanCurveA { get; set; }
        public IFanCurveId SelectedFanCurveB { get; set; }
        public MixFunction SelectedMixFunction { get; set; }
    }
}
