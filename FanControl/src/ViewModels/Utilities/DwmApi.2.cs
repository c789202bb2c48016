/*
 * Sets desktop window manager attributes on a window handle: dark title bar, border, caption and
 * text colours, and the system backdrop type. Each value goes to DwmSetWindowAttribute as a 4-byte
 * uint passed by reference, with its size taken from Marshal.SizeOf. The returned codes are
 * discarded, so an attribute the system rejects leaves the window unchanged and raises no error.
 */
using System;
using System.Runtime.InteropServices;

namespace FanControl.ViewModels.Utilities
{
    public static class DwmApi
    {
        /// <summary>
        /// PreserveSig is true, so a failing HRESULT is returned as a code instead of surfacing as
        /// an exception.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = true)]
        public static extern int DwmSetWindowAttribute(IntPtr hwnd, DWMWINDOWATTRIBUTE dwAttribute, ref uint pvAttribute, uint cbAttribute);

        public static void SetTitleBarDarkMode(IntPtr hwnd, bool isDarkMode)
        {
            uint value = isDarkMode ? (uint)1 : 0;
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_USE_IMMERSIVE_DARK_MODE, ref value, (uint)Marshal.SizeOf(value));
        }

        public static void SetTitleBarBorderColor(IntPtr hwnd, uint colorHex)
        {
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_BORDER_COLOR, ref colorHex, (uint)Marshal.SizeOf(colorHex));
        }

        public static void SetTitleBarCaptionColor(IntPtr hwnd, uint colorHex)
        {
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_CAPTION_COLOR, ref colorHex, (uint)Marshal.SizeOf(colorHex));
        }

        public static void SetTitleBarForegroundColor(IntPtr hwnd, uint colorHex)
        {
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_TEXT_COLOR, ref colorHex, (uint)Marshal.SizeOf(colorHex));
        }

        public static void ApplyMicaBackgroundEffect(IntPtr hwnd, DWMSBT dwmSbt)
        {
            uint value = (uint)dwmSbt;
            DwmSetWindowAttribute(hwnd, DWMWINDOWATTRIBUTE.DWMWA_SYSTEMBACKDROP_TYPE, ref value, (uint)Marshal.SizeOf(value));
        }

        /// <summary>
        /// Packs the channels in COLORREF order with red in the low byte, so r=0x12, g=0x34, b=0x56
        /// gives 0x563412. Inputs are expected in 0–255, and a negative input can make
        /// Convert.ToUInt32 throw OverflowException.
        /// </summary>
        public static uint RgbToColorRef(int r, int g, int b)
        {
            return Convert.ToUInt32((b << 16) | (g << 8) | r);
        }
    }
}
