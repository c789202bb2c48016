/*
 * Specializes the typed items template base for IFanCurveId items, with an empty constructor and
 * no members of its own.
 */
using System.Windows;
using System.Windows.Controls;
using Emoji.Wpf;

using FanControl.MVVM;
using FanControl.ViewModels;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views;

public class FanCurvesTemplateControl : TypedItemsTemplateControl<IFanCurveId>
{
    public FanCurvesTemplateControl()
    {
    }
}
