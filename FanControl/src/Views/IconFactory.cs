/*
 * Draws short text onto a small bitmap and turns it into an Icon. The canvas size and the fonts
 * are fixed from the screen DPI at construction. One shared bitmap and Graphics serve every icon,
 * and each result is cached by text and resolved color; brushes are cached per color.
 * SetDefaultColor changes the color used for DEFAULT_COLOR requests and raises ColorChanged.
 * Dispose frees the fonts, the bitmap and all cached icons and brushes.
 */
using FanControl.MVVM;
using FanControl.Resources;
using FanControl.ViewModels;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;

namespace FanControl.Views;

public class IconFactory : IDisposable
{
    public event Action? ColorChanged;

    private readonly Bitmap _bitmapText;
    private readonly Graphics _graphics;
    private (Font font, PointF offset) _default;
    private (Font font, PointF offset) _threeChar;
    private SolidBrush _brushToUse;
    private int _dpi;

    private readonly Dictionary<(string text, Color color), Icon> _iconCache = new();
    private readonly Dictionary<Color, SolidBrush> _brushCache = new();

    public IconFactory()
    {
        _dpi = GetDPI();
        // Only exactly 96 DPI gets the 16x16 canvas; every other DPI, even a lower one, gets the
        // 32x32 layout.
        if(_dpi == 96)
        {
            _threeChar = (new Font("Tahoma", 11, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel), new PointF(-2.5f, 0.5f));
            _default = (new Font("Tahoma", 13, System.Drawing.FontStyle.Bold, GraphicsUnit.Pixel), new PointF(-2f, 0f));

            _bitmapText = new Bitmap(16, 16);
            _graphics = Graphics.FromImage(_bitmapText);
        }
        else
        {
            _threeChar = (new Font("Tahoma", 20, System.Drawing.FontStyle.Regular, GraphicsUnit.Pixel), new PointF(-4, 5));
            _default = (new Font("Tahoma", 25, System.Drawing.FontStyle.Bold, GraphicsUnit.Pixel), new PointF(-3, 2));

            _bitmapText = new Bitmap(32, 32);
            _graphics = Graphics.FromImage(_bitmapText);
        }

        _graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;
        SetDefaultColor(Color.White);
    }

    public void SetDefaultColor(Color color)
    {
        _brushToUse = GetBrush(color);
        ColorChanged?.Invoke();
    }

    private static int GetDPI()
    {
        using Graphics g = Graphics.FromHwnd(IntPtr.Zero);
        return g.DpiX.RoundToInt32();
    }

    public Icon GetAppIcon()
    {
        // Any default color other than black selects the white application icon.
        if(_brushToUse.Color.ToArgb() != Color.Black.ToArgb())
            return Icons.favicon_white;

        return Icons.favicon_black;
    }

    public Icon GetIcon(string text, Color color)
    {
        // A DEFAULT_COLOR request is resolved to the current default brush color before lookup, so
        // icons cached under an earlier default stay cached.
        var key = (text, color == TrayIconViewModel.DEFAULT_COLOR.ToDrawingColor() ? _brushToUse.Color : color);

        if(_iconCache.TryGetValue((text, key.Item2), out var icon))
            return icon;

        var brush = GetBrush(key.Item2);

        // The bitmap is shared, so it must be cleared or the previous icon's pixels would remain.
        _graphics.Clear(Color.Transparent);

        // Text of one or two characters uses the larger bold font; three or more characters switch
        // to the smaller regular font.
        var (font, offset) = text.Length < 3 ? _default : _threeChar;
        _graphics.DrawString(text, font, brush, offset.X, offset.Y);

        var result = Icon.FromHandle(_bitmapText.GetHicon());
        _iconCache.Add(key, result);
        return result;
    }

    private SolidBrush GetBrush(Color color)
    {
        if(_brushCache.TryGetValue(color, out var value))
            return value;

        var res = new SolidBrush(color);
        _brushCache.Add(color, res);
        return res;
    }

    public void Dispose()
    {
        _threeChar.font.Dispose();
        _default.font.Dispose();
        _bitmapText.Dispose();
        _graphics.Dispose();

        foreach(var icon in _iconCache.Values)
            icon.Dispose();

        foreach(var item in _brushCache)
            item.Value.Dispose();
    }
}
