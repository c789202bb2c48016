using System.Windows;

namespace FanControl.Views;

/// <summary>
/// Adds no members; gives the generic items base its own type name for dialog items.
/// </summary>
public class DialogItemsTemplateControl : GenericItemsTemplateControl
{
    public DialogItemsTemplateControl()
    {
    }
}
