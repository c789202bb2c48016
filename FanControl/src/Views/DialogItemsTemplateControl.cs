using System.Windows;

namespace FanControl.Views;

/// <summary>
/// Gives the generic items base its own type name for dialog items.
/// </summary>
public class DialogItemsTemplateControl : GenericItemsTemplateControl
{
    /// <summary>
    /// A message dialog can be built before the main window, so the dialog item views are registered here too.
    /// </summary>
    static DialogItemsTemplateControl() => ViewTemplates.Register();

    public DialogItemsTemplateControl()
    {
    }
}
