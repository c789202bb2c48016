/*
 * Specializes the typed items template base for ISensorSource items, adding no members or behavior
 * of its own.
 */
using System.Windows;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views;

public class CustomSensorsTemplateControl : TypedItemsTemplateControl<ISensorSource>
{
    public CustomSensorsTemplateControl()
    {
    }
}
