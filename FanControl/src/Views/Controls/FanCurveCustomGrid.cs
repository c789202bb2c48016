/*
 * Specializes the generic grid for fan curve configurations, forwarding template registration to
 * the base grid only for models that raise property change notifications.
 */
using System.ComponentModel;
using FanControl.Serializable.Interfaces;

namespace FanControl.Views.Controls;

public class FanCurveCustomGrid : CustomGrid<IFanCurveConfig>
{
    public static void RegisterTemplate<TModel, TControl>()
        where TModel : INotifyPropertyChanged, IFanCurveConfig
        where TControl : System.Windows.Controls.UserControl
    {
        RegisterTemplateInternal<TModel, TControl>();
    }
}
