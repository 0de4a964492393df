using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Media;

namespace Mmo.Client;

/// <summary>Caches FormattedText by content so labels/damage numbers are not re-laid out every frame.</summary>
public sealed class TextCache
{
    private readonly Dictionary<(string Text, double Size, Color Color, FontWeight Weight, Typeface Typeface, double Dpi), FormattedText> _cache = new();
    private double _dpi = 1.0;

    /// <summary>
    /// A zero or negative DPI falls back to 1.0.
    /// </summary>
    public void SetDpi(double dpi) => _dpi = dpi <= 0 ? 1.0 : dpi;

    public FormattedText Get(string text, double size, Color color, FontWeight weight, Typeface typeface)
    {
        var key = (text, size, color, weight, typeface, _dpi);
        if (_cache.TryGetValue(key, out var ft)) return ft;

        ft = new FormattedText(
            text,
            CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight,
            typeface,
            size,
            Palette.Brush(color),
            _dpi);

        _cache[key] = ft;

        // Unbounded growth guard: dynamic strings (chat, billboards) are evicted by clearing.
        if (_cache.Count > 512) _cache.Clear();

        return ft;
    }
}
