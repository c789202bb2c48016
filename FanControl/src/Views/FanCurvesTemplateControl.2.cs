/*
 * Declares an empty items template control specialized for IFanCurveId items.
 */
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views
{
    public class FanCurvesTemplateControl : TypedItemsTemplateControl<IFanCurveId>
    {
    }
}
