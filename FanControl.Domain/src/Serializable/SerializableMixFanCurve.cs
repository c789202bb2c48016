/*
 * Holds the settings of a curve that combines any number of other curves with one mix function. A
 * legacy constructor turns the old two-slot layout into the list form.
 */
using System.Collections.Generic;
using FanControl.Serializable.Interfaces;

namespace FanControl.Serializable
{
    public class SerializableMixFanCurve : SerializableFanCurve, IMixFanCurveConfig
    {
        public SerializableMixFanCurve()
        {
        }

        public SerializableMixFanCurve(IMixFanCurveConfig config) : base(config)
        {
            // The list reference is shared with the source config, not copied.
            SelectedFanCurves = config.SelectedFanCurves;
            SelectedMixFunction = config.SelectedMixFunction;
            IsHidden = config.IsHidden;
            CommandMode = config.CommandMode;
        }

        public SerializableMixFanCurve(IMixFanCurveLegacy mixFanCurveLegacy)
        {
            Name = mixFanCurveLegacy.Name;
            // Legacy slot A becomes entry 0 and slot B becomes entry 1. Null slots are kept as
            // null entries.
            SelectedFanCurves = new List<IFanCurveId>() { mixFanCurveLegacy.SelectedFanCurveA, mixFanCurveLegacy.SelectedFanCurveB };
            SelectedMixFunction = mixFanCurveLegacy.SelectedMixFunction;
            // The legacy layout has no command mode, so Percent is set. IsHidden stays false.
            CommandMode = CommandMode.Percent;
        }

        public IReadOnlyList<IFanCurveId> SelectedFanCurves { get; set; }
        public MixFunction SelectedMixFunction { get; set; }
        public bool IsHidden { get; set; }
        public CommandMode CommandMode { get; set; }
    }
}
