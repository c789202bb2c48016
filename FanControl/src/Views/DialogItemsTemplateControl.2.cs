/*
 * Declares an empty items template control that adds nothing to GenericItemsTemplateControl.
 */
using FanControl.MVVM;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views
{
    public class DialogItemsTemplateControl : GenericItemsTemplateControl
    {
    }
}
