/*
 * Declares an empty items template control specialized for ISensorSource items.
 */
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views
{
    public class CustomSensorsTemplateControl : TypedItemsTemplateControl<ISensorSource>
    {
    }
}
