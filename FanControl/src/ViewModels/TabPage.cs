/*
 * Names the tab pages that can be selected, from Home through About.
 */
namespace FanControl.ViewModels;

public enum TabPage
{
    Home,
    Theme,
    TrayIcons,
    Settings,
    About
}
