/*
 * Gives each appearance one spritesheet and crops single animation cells from it. GetSheet loads
 * the PNG, or generates a sheet procedurally when the file is missing or fails the size check. It
 * stores the result for reuse. CellSize and GetFrame both call GetSheet, so any first call loads
 * the sheet. GetFrame crops one cell per appearance, direction and frame and caches it separately.
 */
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media.Imaging;
using Mmo.Shared;

namespace Mmo.Client;

/// <summary>
/// Loads per-appearance character spritesheets from Assets/characters/{appearance}.png (a 4x4 grid
/// of cells: rows = facing, columns = 4 walk frames). Any missing or wrongly-sized sheet falls back
/// to the procedural generator. Set EMBERFALL_DUMP_SPRITES=<dir> to write the generated/loaded sheets out.
/// </summary>
public static class SpriteLibrary
{
    private static readonly Dictionary<string, BitmapSource> Sheets = new();
    private static readonly Dictionary<(string appearance, int dir, int frame), CroppedBitmap> Frames = new();

    public static BitmapSource GetSheet(string appearance)
    {
        if (Sheets.TryGetValue(appearance, out var cached)) return cached;

        var path = Path.Combine(AppContext.BaseDirectory, "Assets", "characters", appearance + ".png");
        BitmapSource source;
        if (File.Exists(path))
        {
            var loaded = new BitmapImage();
            loaded.BeginInit();
            loaded.UriSource = new Uri(path, UriKind.Absolute);
            // OnLoad decodes all pixels during EndInit so the image no longer depends on the file
            // afterwards.
            loaded.CacheOption = BitmapCacheOption.OnLoad;
            loaded.EndInit();
            // Freezing makes the bitmap immutable, so it can be shared from the cache and used
            // across threads.
            loaded.Freeze();
            // The sheet must split evenly into the 4x4 grid, and its cells must be at least 16
            // pixels on each side.
            bool looksRight = loaded.PixelWidth % 4 == 0 && loaded.PixelHeight % 4 == 0
                              && loaded.PixelWidth >= 64 && loaded.PixelHeight >= 64;
            source = looksRight ? loaded : ProceduralSprites.Generate(appearance);
        }
        else
        {
            source = ProceduralSprites.Generate(appearance);
        }

        // The sheet is cached before the dump step, so each appearance is written out at most once
        // per process.
        Sheets[appearance] = source;

        var dump = Environment.GetEnvironmentVariable("EMBERFALL_DUMP_SPRITES");
        if (dump != null)
            try
            {
                // Any failure while writing the dump is swallowed by the empty catch, so the sheet
                // is still returned.
                Directory.CreateDirectory(dump);
                var enc = new PngBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(source));
                using var fs = new FileStream(Path.Combine(dump, appearance + ".png"), FileMode.Create, FileAccess.Write);
                enc.Save(fs);
            }
            catch { }

        return source;
    }

    public static (int w, int h) CellSize(string appearance)
    {
        var sheet = GetSheet(appearance);
        // Math.Max keeps each cell at least one pixel, because the procedural sheets do not pass
        // the size check.
        return (Math.Max(1, sheet.PixelWidth / 4), Math.Max(1, sheet.PixelHeight / 4));
    }

    public static CroppedBitmap GetFrame(string appearance, int dir, int frame)
    {
        var key = (appearance, dir, frame);
        if (Frames.TryGetValue(key, out var cached)) return cached;
        var sheet = GetSheet(appearance);
        var (cellW, cellH) = CellSize(appearance);
        // Frame and direction wrap modulo 4: frame 5 with 32-pixel cells selects column 1, at x
        // offset 32.
        int col = frame % 4 * cellW;
        int row = dir % 4 * cellH;
        var cb = new CroppedBitmap(sheet, new Int32Rect(col, row, cellW, cellH));
        cb.Freeze();
        Frames[key] = cb;
        return cb;
    }
}
