/*
 * Turns a sender name into a repeatable light color by hashing its characters with FNV-1a, so a
 * name always gets the same brush.
 */
using System.Windows.Media;
using Mmo.Shared;

namespace Mmo.Client;

public static class ChatColors
{
    public static SolidColorBrush NameColorBrush(string name)
    {
        uint h = 2166136261;
        foreach (var c in name)
        {
            h ^= c;
            h *= 16777619;
        }
        // Each channel falls between 150 and 239.
        var r = (byte)(150 + h % 90);
        var g = (byte)(150 + ((h >> 8) % 90));
        var b = (byte)(150 + ((h >> 16) % 90));
        return Palette.Brush(Color.FromRgb(r, g, b));
    }
}
