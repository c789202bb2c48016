/*
 * Renders short text, such as a number, into tray icons and picks the light or dark app logo. The
 * constructor reads the screen DPI once and chooses fonts, text offsets and a 16- or 32-pixel
 * bitmap. GetIcon draws onto that one shared bitmap and turns it into an Icon. Icons are cached by
 * text and drawn color, and brushes by color. SetDefaultColor changes the color used for
 * default-colored requests and raises ColorChanged.
 */
using System.Drawing;
using System.Drawing.Text;
using FanControl.ViewModels;
using System.Collections.Generic;
using System;
using FanControl.Resources;

namespace FanControl.Views
{
    public class IconFactory : IDisposable
    {
        public event Action ColorChanged;

        /// <summary>
        /// Keyed by text and resolved color. Entries are never removed, so the cache grows with
        /// each distinct pair until Dispose.
        /// </summary>
        private readonly Dictionary<(string, Color), Icon> _iconCache = new Dictionary<(string, Color), Icon>();
        private readonly Dictionary<Color, SolidBrush> _brushCache = new Dictionary<Color, SolidBrush>();

        private readonly Bitmap _bitmapText;
        /// <summary>
        /// Reused for every render; GetIcon clears it before each drawing.
        /// </summary>
        private readonly Graphics _graphics;
        private (Font, PointF) _default;
        private (Font, PointF) _threeChar;

        private SolidBrush _brushToUse;
        private int _dpi;

        public IconFactory()
        {
            _dpi = GetDPI();

            // Only exactly 96 DPI gets the 16-pixel layout. Any other value, such as 120 or 144,
            // uses the 32-pixel bitmap and the larger fonts.
            if (_dpi == 96)
            {
                var font = new Font("Tahoma", 11f, FontStyle.Regular, GraphicsUnit.Pixel);

                _threeChar = (font, new PointF(-2.5f, 0.5f));

                font = new Font("Tahoma", 13f, FontStyle.Bold, GraphicsUnit.Pixel);

                _default = (font, new PointF(-2f, 0f));

                _bitmapText = new Bitmap(16, 16);
                _graphics = Graphics.FromImage(_bitmapText);
            }
            else
            {
                var font = new Font("Tahoma", 20f, FontStyle.Regular, GraphicsUnit.Pixel);

                _threeChar = (font, new PointF(-4, 5f));

                font = new Font("Tahoma", 25f, FontStyle.Bold, GraphicsUnit.Pixel);

                _default = (font, new PointF(-3f, 2f));

                _bitmapText = new Bitmap(32, 32);
                _graphics = Graphics.FromImage(_bitmapText);
            }

            // Draws each glyph pixel fully on or off, so no partly transparent edge pixels end up
            // in the icon.
            _graphics.TextRenderingHint = TextRenderingHint.SingleBitPerPixelGridFit;

            SetDefaultColor(Color.White);
        }

        public void SetDefaultColor(Color color)
        {
            _brushToUse = GetBrush(color);

            ColorChanged?.Invoke();
        }

        public Icon GetAppIcon()
        {
            // Comparing ARGB values means any pure black, named or not, selects the black logo.
            // Every other default color gets the white one.
            if (_brushToUse.Color.ToArgb() != Color.Black.ToArgb())
                return Icons.favicon_white;

            return Icons.favicon_black;
        }

        public Icon GetIcon(string text, Color color)
        {
            // Requests in the view model's default color resolve to the current default color, so
            // the cache key holds the color actually drawn.
            var colorToUse = color == TrayIconViewModel.DEFAULT_COLOR.ToDrawingColor() ? _brushToUse.Color : color;

            var iconKey = (text, colorToUse);

            if (_iconCache.TryGetValue(iconKey, out var value))
                return value;

            var brush = GetBrush(colorToUse);

            _graphics.Clear(Color.Transparent);
            (Font f, PointF p) = text.Length < 3 ? _default : _threeChar;
            _graphics.DrawString(text, f, brush, p.X, p.Y);
            // The icon wraps a fresh HICON, and Dispose releases it along with the rest of the
            // cache.
            var icon = Icon.FromHandle(_bitmapText.GetHicon());

            _iconCache.Add(iconKey, icon);
            return icon;
        }

        private SolidBrush GetBrush(Color color)
        {
            if (!_brushCache.TryGetValue(color, out var brush))
            {
                var newBrush = new SolidBrush(color);
                _brushCache.Add(color, newBrush);
                return newBrush;
            }
            return brush;
        }

        public void Dispose()
        {
            _threeChar.Item1.Dispose();
            _default.Item1.Dispose();
            _bitmapText.Dispose();
            _graphics.Dispose();

            foreach (var value in _iconCache.Values)
                value.Dispose();
            foreach (var value in _brushCache.Values)
                value.Dispose();
        }

        private static int GetDPI()
        {
            using (var graphics = Graphics.FromHwnd(IntPtr.Zero))
            {
                // Horizontal DPI of the screen, rounded; for example, 96.0 gives 96.
                return MVVM.Extentions.RoundToInt32(graphics.DpiX);
            }
        }
    }
}
