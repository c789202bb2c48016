/*
 * Window and UI state kept between runs: bounds, window state, popup and startup flags, culture
 * and font. FirstLaunch and LeftDrawerOpen default to true, and every other member starts at zero,
 * false, null or the default enum value.
 */
using System;
using System.Windows;

namespace FanControl.Serializable;

public class SerializableCache
{
    public double Width { get; set; }

    public double Height { get; set; }

    public double Left { get; set; }

    public double Top { get; set; }

    public DateTime PopupShownDateTime { get; set; }

    public bool DisableDonationPopup { get; set; }

    public WindowState WindowState { get; set; }

    public bool StartMinimized { get; set; }

    public bool FirstLaunch { get; set; } = true;

    public bool LeftDrawerOpen { get; set; } = true;

    public bool DisablePawnIoPopup { get; set; }

    public string? CultureSymbol { get; set; }

    public string? FontFamily { get; set; }
}
