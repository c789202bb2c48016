using FanControl.ViewModels;

namespace FanControl.Views
{
    /// <summary>
    /// Which card or dialog part shows which view model: the home page's curve and custom-sensor lists and the items of
    /// a message dialog pick their view by the item's type.
    /// </summary>
    public static class ViewTemplates
    {
        private static bool _registered;

        /// <summary>
        /// Runs before the first window and before the first dialog items control is built (their static
        /// constructors), since each template control copies the registrations when it is built. Registers once.
        /// </summary>
        public static void Register()
        {
            if (_registered)
                return;

            _registered = true;
            FanCurvesTemplateControl.RegisterTemplate<GraphFanCurveViewModel, GraphFanCurveCard>();
            FanCurvesTemplateControl.RegisterTemplate<LinearFanCurveViewModel, LinearFanCurveCard>();
            FanCurvesTemplateControl.RegisterTemplate<MixFanCurveViewModel, MixFanCurveCard>();
            FanCurvesTemplateControl.RegisterTemplate<SyncFanCurveViewModel, SyncFanCurveCard>();
            FanCurvesTemplateControl.RegisterTemplate<TriggerFanCurveViewModel, TriggerFanCurveCard>();
            FanCurvesTemplateControl.RegisterTemplate<FlatFanCurveViewModel, FlatFanCurveCard>();
            FanCurvesTemplateControl.RegisterTemplate<AutoFanCurveViewModel, AutoFanCurveCard>();

            CustomSensorsTemplateControl.RegisterTemplate<FileSensorViewModel, FileSensorCard>();
            CustomSensorsTemplateControl.RegisterTemplate<MixSensorViewModel, MixSensorCard>();
            CustomSensorsTemplateControl.RegisterTemplate<OffsetSensorViewModel, OffsetSensorCard>();
            CustomSensorsTemplateControl.RegisterTemplate<TimeAverageSensorViewModel, TimeAverageSensorCard>();

            DialogItemsTemplateControl.RegisterTemplate<CheckboxViewModel, CheckboxDialogItem>();
            DialogItemsTemplateControl.RegisterTemplate<AssistedSetupSettingsViewModel, AssistedSetupSettings>();
            DialogItemsTemplateControl.RegisterTemplate<FanIdentificationViewModel, FanIdentificationView>();
        }
    }
}
