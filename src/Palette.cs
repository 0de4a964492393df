/*
 * Holds the client's named colors and hands out frozen brushes and pens, cached per color and, for
 * pens, per thickness, so repeated requests for the same value return one shared object. Pens take
 * their brush from the brush cache. Shade and Lerp derive new colors from existing ones.
 */
using System.Windows.Media;
using Mmo.Shared;

namespace Mmo.Client;

// Collector palette: warm woods, brass, ink, with a few muted accents so the
// world looks like an illustration of a medieval village.
public static class Palette
{
    /// <summary>
    /// Entries are never removed, so every distinct color requested stays cached for the life of
    /// the process.
    /// </summary>
    private static readonly Dictionary<Color, SolidColorBrush> BrushCache = new();
    private static readonly Dictionary<(Color, double), Pen> PenCache = new();

    public static readonly Color GrassDeep = Color.FromRgb(46, 90, 50);
    public static readonly Color GrassLight = Color.FromRgb(79, 138, 72);
    public static readonly Color Dirt = Color.FromRgb(122, 90, 58);
    public static readonly Color Cobble = Color.FromRgb(138, 132, 120);
    public static readonly Color CobbleDark = Color.FromRgb(94, 90, 82);
    public static readonly Color WaterDeep = Color.FromRgb(31, 79, 122);
    public static readonly Color WaterShallow = Color.FromRgb(63, 122, 168);
    public static readonly Color Sand = Color.FromRgb(200, 180, 136);
    public static readonly Color Stone = Color.FromRgb(120, 116, 108);
    public static readonly Color StoneDark = Color.FromRgb(74, 70, 66);
    public static readonly Color Timber = Color.FromRgb(107, 74, 46);
    public static readonly Color Plaster = Color.FromRgb(216, 205, 182);
    public static readonly Color Brick = Color.FromRgb(154, 74, 54);
    public static readonly Color Wood = Color.FromRgb(90, 58, 34);
    public static readonly Color RoofSlate = Color.FromRgb(72, 76, 82);
    public static readonly Color RoofTile = Color.FromRgb(154, 74, 50);
    public static readonly Color RoofThatch = Color.FromRgb(168, 138, 70);
    public static readonly Color Gold = Color.FromRgb(213, 154, 68);
    public static readonly Color Night = Color.FromRgb(10, 12, 18);

    public static SolidColorBrush Brush(Color c)
    {
        if (!BrushCache.TryGetValue(c, out var b))
        {
            b = new SolidColorBrush(c);
            // A frozen brush is read-only, so the single cached instance can be shared by every
            // caller and across threads.
            b.Freeze();
            BrushCache[c] = b;
        }
        return b;
    }

    public static SolidColorBrush Brush(byte r, byte g, byte b, byte a = 255)
        => Brush(Color.FromArgb(a, r, g, b));

    public static Pen Pen(Color c, double thickness)
    {
        // Keyed on the exact thickness, so 1.0 and 1.0000001 produce separate pens.
        var key = (c, thickness);
        if (!PenCache.TryGetValue(key, out var p))
        {
            // The pen's brush comes from the brush cache, so pens of one color share it.
            p = new Pen(Brush(c), thickness);
            p.Freeze();
            PenCache[key] = p;
        }
        return p;
    }

    public static Pen Pen(byte r, byte g, byte b, double thickness, byte a = 255)
        => Pen(Color.FromArgb(a, r, g, b), thickness);

    public static SolidColorBrush Transparent() => Brush(Colors.Transparent);

    /// <summary>
    /// Scales each RGB channel and clamps to 0..255, keeping alpha; for example, R 200 with factor
    /// 1.5 gives 300, clamped to 255.
    /// </summary>
    public static Color Shade(Color c, float factor)
        => Color.FromArgb(c.A,
            (byte)Math.Clamp(c.R * factor, 0, 255),
            (byte)Math.Clamp(c.G * factor, 0, 255),
            (byte)Math.Clamp(c.B * factor, 0, 255));

    /// <summary>
    /// Blends every channel, alpha included, and truncates to byte; t 0 gives a and t 1 gives b,
    /// and R 100 to 200 at t 0.25 gives 125.
    /// </summary>
    public static Color Lerp(Color a, Color b, float t)
        => Color.FromArgb(
            (byte)(a.A + (b.A - a.A) * t),
            (byte)(a.R + (b.R - a.R) * t),
            (byte)(a.G + (b.G - a.G) * t),
            (byte)(a.B + (b.B - a.B) * t));
}
