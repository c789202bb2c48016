/*
 * Data holder for the two-curve form of a mix curve: curves A and B plus a mix function.
 */
namespace FanControl.Serializable
{
    public class SerializableMixFanCurveLegacy : IMixFanCurveLegacy
    {
        public string Name { get; set; }

        public IFanCurve SelectedFanCurveA { get; set; }

        public IFanCurve SelectedFanCurveB { get; set; }

        public MixFunction SelectedMixFunction { get; set; }
    }
}
