/*
 * Wraps the Windows DWM DwmSetWindowAttribute call to set a window's dark title bar, border,
 * caption and text colors, and its system backdrop type. Each helper puts its value in a uint and
 * passes it by reference with its byte size, because the native call takes a pointer and a length.
 * Colors are COLORREF values, which RgbToColorRef builds. Every helper ignores the HRESULT the
 * native call returns.
 */
using System;
using System.Runtime.InteropServices;

namespace FanControl.ViewModels.Utilities
{
    public enum DWMWINDOWATTRIBUTE
    {
        DWMWA_WINDOW_CORNER_PREFERENCE = 33,
        DWMWA_BORDER_COLOR = 34,
        /// <summary>
        /// DWMWA_CAPTION_COLOR, DWMWA_TEXT_COLOR and DWMWA_VISIBLE_FRAME_BORDER_THICKNESS take 35,
        /// 36 and 37 by counting on from 34. Listing 20 last does not change any value.
        /// </summary>
        DWMWA_CAPTION_COLOR,
        DWMWA_TEXT_COLOR,
        DWMWA_VISIBLE_FRAME_BORDER_THICKNESS,
        DWMWA_SYSTEMBACKDROP_TYPE = 38,
        DWMWA_USE_IMMERSIVE_DARK_MODE = 20
    }

    public enum DWMSBT
    {
        AUTO = 0,               // Automatically decides the system backdrop
        DISABLE = 1,            // Disables the system backdrop
        MAINWINDOW = 2,         // Use Mica
        TRANSIENTWINDOW = 3,    // Use Desktop Acrylic
        TABBEDWINDOW = 4        // Use Tabbed Mica
    }

    public static class DwmApi
    {
        /// <summary>
        /// With PreserveSig true, a failing HRESULT is returned as a code.
        /// </summary>
        [DllImport("dwmapi.dll", CharSet = CharSet.Unicode, PreserveSig = true)]
        public static extern int DwmSetWindowAttribute(nint hwnd, DWMWINDOWATTRIBUTE dwAttribute, ref uint pvAttribute, uint cbAttribute);

        public static void SetTitleBarDarkMode(nint hwnd, bool isDarkMode)
        {
            // Convert.ToUInt32 turns true into 1 and false into 0, the BOOL value this attribute
            // expects.
            uint value = Convert.ToUInt32(isDarkMode);
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, (uint)Marshal.SizeOf(value));
        }

        public static void SetTitleBarBorderColor(nint hwnd, uint colorHex)
        {
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_BORDER_COLOR, ref colorHex, (uint)Marshal.SizeOf(colorHex));
        }

        public static void SetTitleBarCaptionColor(nint hwnd, uint colorHex)
        {
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_CAPTION_COLOR, ref colorHex, (uint)Marshal.SizeOf(colorHex));
        }

        public static void SetTitleBarForegroundColor(nint hwnd, uint colorHex)
        {
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_TEXT_COLOR, ref colorHex, (uint)Marshal.SizeOf(colorHex));
        }

        public static void ApplyMicaBackgroundEffect(nint hwnd, DWMSBT dwmSbt)
        {
            uint mica = (uint)dwmSbt;
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_SYSTEMBACKDROP_TYPE, ref mica, (uint)Marshal.SizeOf(mica));
        }

        /// <summary>
        /// Example: r=255, g=128, b=0 gives 0x000080FF. Inputs are not masked, so a value above 255
        /// spills into the next byte, and a negative result makes Convert.ToUInt32 throw
        /// OverflowException.
        /// </summary>
        public static uint RgbToColorRef(int r, int g, int b)
        {
            // 0x00BBGGRR
            return Convert.ToUInt32((b << 16) | (g << 8) | r);
        }
    }
}
