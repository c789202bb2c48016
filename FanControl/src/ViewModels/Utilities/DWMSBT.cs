/*
 * Mirrors the Windows DWM system backdrop type values, so each number has to match the platform's
 * value and must not be renumbered.
 */
using System;

namespace FanControl.ViewModels.Utilities;

#pragma warning disable IDE1006 // Naming Styles
[Flags]
public enum DWMSBT : uint
{
    DWMSBT_AUTO = 0,
    DWMSBT_DISABLE = 1,
    DWMSBT_MAINWINDOW = 2,
    DWMSBT_TRANSIENTWINDOW = 3,
    DWMSBT_TABBEDWINDOW = 4
}
#pragma warning restore IDE1006 // Naming Styles
