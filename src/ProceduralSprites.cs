/*
 * Builds a 4×4 grid of character poses into one frozen bitmap using only vector shapes, with
 * colors and gear chosen from an appearance string. Generate opens a single DrawingVisual, calls
 * DrawCell sixteen times with each cell's pixel origin, and rasterizes everything once at the end.
 * DrawCell works out a per-frame vertical bob and sideways swing, builds a palette, and hands off
 * to the front, back or side painter. Each painter draws body parts back to front at fixed offsets
 * from the cell origin. The mirrored row reuses the side painter under a horizontal flip, so only
 * three poses are drawn by hand.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Mmo.Client;

/// <summary>
/// Draws 192×288 character sprite sheets with WPF geometry (no art assets).
/// Layout: row 0 = front, row 1 = mirrored side, row 2 = back, row 3 = side; columns = frames.
/// </summary>
public static class ProceduralSprites
{
    /// <summary>
    /// Every painter coordinate is an offset inside this cell, and the body is centred on x = 96
    /// (head centre, torso 64..128 or 72..120). The flip in Generate depends on that centring to
    /// keep mirrored poses inside their own cell.
    /// </summary>
    private const int CellW = 192;
    private const int CellH = 288;

    /// <summary>
    /// Columns are animation frames. The swing in DrawCell is sin(frame·π/2), which repeats every
    /// four frames, so changing Cols also changes the motion cycle.
    /// </summary>
    private const int Cols = 4;
    private const int Rows = 4;

    public static BitmapSource Generate(string appearance)
    {
        // The sheet is 768×1152. At 96 DPI one device-independent unit is one pixel, so painter
        // coordinates map directly to pixels.
        int sheetW = CellW * Cols;
        int sheetH = CellH * Rows;
        // RenderTargetBitmap accepts only Pbgra32, which uses premultiplied alpha.
        var rtb = new RenderTargetBitmap(sheetW, sheetH, 96, 96, PixelFormats.Pbgra32);
        var dv = new DrawingVisual();
        using (var dc = dv.RenderOpen())
        {
            // Covering the whole sheet makes the drawing's bounds span the full 768×1152 area even
            // where no cell content reaches the edges.
            dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, rtb.PixelWidth, rtb.PixelHeight));
            for (int frame = 0; frame < Cols; frame++)
            {
                // Rows 0, 2 and 3 pass a dir equal to the row index. Row 1 is the exception: the
                // loop below fills it with dir 3 under a flip.
                DrawCell(dc, appearance, dir: 0, frame: frame, ox: frame * CellW, oy: 0 * CellH);
            }
            for (int frame = 0; frame < Cols; frame++)
            {
                DrawCell(dc, appearance, dir: 2, frame: frame, ox: frame * CellW, oy: 2 * CellH);
            }
            for (int frame = 0; frame < Cols; frame++)
            {
                DrawCell(dc, appearance, dir: 3, frame: frame, ox: frame * CellW, oy: 3 * CellH);
            }
            // Mirrored side pose goes into row 1.
            for (int frame = 0; frame < Cols; frame++)
            {
                double cx = (frame + 0.5) * CellW;
                // Translating to the cell centre, negating x and translating back reflects about
                // the vertical line x = cx, mapping x to 2·cx − x and leaving y unchanged. For
                // example, in frame 0 (cx = 96) a point drawn at x = 110 lands at x = 82. The two
                // y offsets cancel each other out.
                dc.PushTransform(new TranslateTransform(cx, CellH * 1.5));
                dc.PushTransform(new ScaleTransform(-1, 1));
                dc.PushTransform(new TranslateTransform(-cx, -CellH * 1.5));
                DrawCell(dc, appearance, dir: 3, frame: frame, ox: frame * CellW, oy: 1 * CellH);
                // All three pushes must be popped in each iteration; otherwise the transforms
                // would nest and the flips would pile up into later frames.
                dc.Pop(); dc.Pop(); dc.Pop();
            }
        }
        // Rasterizes the visual after the using block has closed the context, because content
        // drawn into a DrawingVisual is committed only when the context closes.
        rtb.Render(dv);
        // Freezing makes the bitmap immutable, so it can be used from threads other than the one
        // that created it.
        rtb.Freeze();
        return rtb;
    }

    /// <summary>
    /// The painters read these seven colors. Legs and arms use shaded variants of Body, so most of
    /// the figure follows that one entry.
    /// </summary>
    private sealed record Pal(Color Body, Color Trim, Color Cape, Color Skin, Color Hair, Color Accent, Color Weapon);

    /// <summary>
    /// Matching is exact and case-sensitive. "vanguard", null and every other string fall to the
    /// discard arm. Gear is chosen separately in the painters, so a vanguard gets these default
    /// colors together with vanguard gear.
    /// </summary>
    private static Pal ColorsFor(string appearance) => appearance switch
    {
        "arcanist" => new Pal(
            Color.FromRgb(74, 42, 106), Color.FromRgb(213, 154, 68), Color.FromRgb(42, 26, 58),
            Color.FromRgb(216, 176, 160), Color.FromRgb(42, 26, 58), Color.FromRgb(111, 216, 255), Color.FromRgb(106, 74, 42)),
        "ranger" => new Pal(
            Color.FromRgb(58, 90, 58), Color.FromRgb(106, 74, 42), Color.FromRgb(42, 58, 42),
            Color.FromRgb(208, 168, 136), Color.FromRgb(58, 42, 26), Color.FromRgb(168, 216, 111), Color.FromRgb(106, 74, 42)),
        _ => new Pal(
            Color.FromRgb(59, 95, 138), Color.FromRgb(213, 154, 68), Color.FromRgb(42, 47, 58),
            Color.FromRgb(224, 184, 148), Color.FromRgb(74, 48, 32), Color.FromRgb(200, 64, 48), Color.FromRgb(138, 106, 74)),
    };

    /// <summary>
    /// A fresh palette is built for every cell, so one Generate call evaluates ColorsFor sixteen
    /// times.
    /// </summary>
    private static void DrawCell(DrawingContext dc, string appearance, int dir, int frame, double ox, double oy)
    {
        var p = ColorsFor(appearance);
        // On frames 1 and 3 the bob lifts everything above the legs by 2 px, because negative y is
        // up. The legs ignore it.
        double bob = (frame == 1 || frame == 3) ? -2 : 0;
        // Swing per frame: frame 0 gives 0, frame 1 gives 7, frame 2 gives roughly 0 (sin π is not
        // exactly zero in floating point), and frame 3 gives −7. Frames 1 and 3 are the opposite
        // extremes, and they are also the frames that bob.
        double swing = Math.Sin(frame * Math.PI / 2) * 7;
        // Only 0 and 2 have their own painters. Every other dir value, including 1 and 3, draws
        // the side pose.
        switch (dir)
        {
            case 0: DrawFront(dc, p, appearance, frame, ox, oy, bob, swing); break;
            case 2: DrawBack(dc, p, appearance, frame, ox, oy, bob, swing); break;
            default: DrawSide(dc, p, appearance, frame, ox, oy, bob, swing); break;
        }
    }

    private static void Outline(DrawingContext dc, Brush b, Pen pen, Geometry g) => dc.DrawGeometry(b, pen, g);

    private static void DrawFront(DrawingContext dc, Pal p, string appearance, int frame,
        double ox, double oy, double bob, double swing)
    {
        // One frozen outline pen is created per cell and shared by every outlined shape in that
        // cell.
        var outline = new Pen(Brushes.Black, 2.2); outline.Freeze();
        // At frame 1 the legs sit at ox + 69 and ox + 107, and at frame 3 at ox + 83 and ox + 93.
        // Legs span y 202..270 and never bob.
        double legX1 = ox + 76 - swing, legX2 = ox + 100 + swing, legY = oy + 202;
        double legW = 22, legH = 68, bootH = 12;
        // Legs are drawn first so the torso, which reaches y 210, covers their tops.
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.75f)), outline, new Rect(legX1, legY, legW, legH), 6, 6);
        // The boot band covers the bottom 12 px of the leg (legY + 56 to legY + 68) and is painted
        // without a pen over the leg.
        dc.DrawRectangle(Palette.Brush(Palette.Shade(p.Body, 0.55f)), null, new Rect(legX1, legY + legH - bootH, legW, bootH));
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.75f)), outline, new Rect(legX2, legY, legW, legH), 6, 6);
        dc.DrawRectangle(Palette.Brush(Palette.Shade(p.Body, 0.55f)), null, new Rect(legX2, legY + legH - bootH, legW, bootH));

        // At rest the torso spans x 64..128 and y 118..210.
        var torso = new Rect(ox + 64, oy + 118 + bob, 64, 92);
        dc.DrawRoundedRectangle(Palette.Brush(p.Body), outline, torso, 9, 9);
        // A translucent black strip (alpha 60) over the left 20 px of the torso gives it a
        // one-sided shade.
        var shadow = new Rect(ox + 64, oy + 118 + bob, 20, 92);
        dc.DrawRectangle(Palette.Brush(Color.FromArgb(60, 0, 0, 0)), null, shadow);
        // The belt band at y 190..199 lies inside the torso and overlaps the leg tops.
        dc.DrawRectangle(Palette.Brush(p.Trim), outline, new Rect(ox + 64, oy + 190 + bob, 64, 9));

        // Arms rotate by ±1.1·swing, which is ±7.7° at frames 1 and 3. The two arms get opposite
        // signs.
        DrawArm(dc, p, outline, ox + 46, oy + 130 + bob, -swing * 1.1, left: true);
        DrawArm(dc, p, outline, ox + 130, oy + 130 + bob, swing * 1.1, left: false);

        // The head spans y 64..116 at rest, ending just above the torso's top at 118.
        var head = new Point(ox + 96, oy + 90 + bob);
        dc.DrawEllipse(Palette.Brush(p.Skin), outline, head, 24, 26);
        // Headgear is drawn after the head but before the eyes and mouth, so the face stays
        // visible over hoods that cover y 48..98.
        DrawHeadgearFront(dc, p, appearance, ox, oy, bob, outline);
        // eyes
        dc.DrawEllipse(Brushes.Black, null, new Point(ox + 86, oy + 88 + bob), 3, 3.5);
        dc.DrawEllipse(Brushes.Black, null, new Point(ox + 106, oy + 88 + bob), 3, 3.5);
        // Highlights are offset by (+1, −1) from each pupil centre.
        dc.DrawEllipse(Brushes.White, null, new Point(ox + 87, oy + 87 + bob), 1, 1.2);
        dc.DrawEllipse(Brushes.White, null, new Point(ox + 107, oy + 87 + bob), 1, 1.2);
        dc.DrawLine(new Pen(Brushes.Black, 1.2), new Point(ox + 90, oy + 100 + bob), new Point(ox + 102, oy + 100 + bob));

        // The class overlay comes last so weapons and shoulder pieces sit in front of the arms and
        // torso.
        DrawClassOverlayFront(dc, p, appearance, ox, oy, bob, outline, swing);
    }

    private static void DrawArm(DrawingContext dc, Pal p, Pen outline, double x, double y, double angle, bool left)
    {
        // The pivot (x + 9, y + 8) is the horizontal centre of the 18-wide arm, 8 px below its
        // top, so the arm swings from the shoulder.
        dc.PushTransform(new RotateTransform(angle, x + 9, y + 8));
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.85f)), outline, new Rect(x, y, 18, 56), 6, 6);
        dc.Pop();
    }

    private static void DrawHeadgearFront(DrawingContext dc, Pal p, string appearance, double ox, double oy, double bob,
        Pen outline)
    {
        // Cases match exact strings. "ranger", null and anything else reach default.
        switch (appearance)
        {
            case "vanguard":
            {
                // The helmet spans x 70..122 and y 62..96, covering the top of the head ellipse.
                dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 1.1f)), outline, new Rect(ox + 70, oy + 62 + bob, 52, 34), 10, 10);
                var g = new StreamGeometry();
                using (var c = g.Open())
                {
                    // Two cubic curves, mirror images around x = 96, rise to the tip at (96, 20)
                    // and return to the start. Closing the figure makes a filled plume.
                    c.BeginFigure(new Point(ox + 96, oy + 58 + bob), true, true);
                    c.BezierTo(new Point(ox + 80, oy + 30 + bob), new Point(ox + 92, oy + 24 + bob), new Point(ox + 96, oy + 20 + bob), true, false);
                    c.BezierTo(new Point(ox + 100, oy + 24 + bob), new Point(ox + 112, oy + 30 + bob), new Point(ox + 96, oy + 58 + bob), true, false);
                }
                g.Freeze();
                dc.DrawGeometry(Palette.Brush(p.Accent), outline, g);
                break;
            }
            case "arcanist":
            {
                // Hood/cape arc
                var g = new StreamGeometry();
                using (var c = g.Open())
                {
                    // The hood starts at the base's left corner and curves up through the apex at
                    // (96, 48).
                    c.BeginFigure(new Point(ox + 70, oy + 95 + bob), true, true);
                    c.QuadraticBezierTo(new Point(ox + 70, oy + 55 + bob), new Point(ox + 96, oy + 48 + bob), true, false);
                    c.QuadraticBezierTo(new Point(ox + 122, oy + 55 + bob), new Point(ox + 122, oy + 95 + bob), true, false);
                    // The straight base line at y 95 closes the dome so it can be filled.
                    c.LineTo(new Point(ox + 70, oy + 95 + bob), true, false);
                }
                g.Freeze();
                dc.DrawGeometry(Palette.Brush(p.Cape), outline, g);
                // beard shape under the face
                var beard = new StreamGeometry();
                using (var c = beard.Open())
                {
                    // For the beard, the quadratic's midpoint is 0.25·100 + 0.5·124 + 0.25·100 =
                    // 112, so the beard hangs 12 px below its top edge at y 100.
                    c.BeginFigure(new Point(ox + 84, oy + 100 + bob), true, true);
                    c.QuadraticBezierTo(new Point(ox + 96, oy + 124 + bob), new Point(ox + 108, oy + 100 + bob), true, false);
                    c.LineTo(new Point(ox + 84, oy + 100 + bob), true, false);
                }
                beard.Freeze();
                // The beard uses a fixed light gray with no pen, not a palette color.
                dc.DrawGeometry(Palette.Brush(Color.FromRgb(221, 221, 221)), null, beard);
                break;
            }
            default:
            {
                var g = new StreamGeometry();
                using (var c = g.Open())
                {
                    // This hood is slightly narrower and lower than the arcanist's: base x 72..120
                    // at y 98, apex at y 50.
                    c.BeginFigure(new Point(ox + 72, oy + 98 + bob), true, true);
                    c.QuadraticBezierTo(new Point(ox + 72, oy + 58 + bob), new Point(ox + 96, oy + 50 + bob), true, false);
                    c.QuadraticBezierTo(new Point(ox + 120, oy + 58 + bob), new Point(ox + 120, oy + 98 + bob), true, false);
                    c.LineTo(new Point(ox + 72, oy + 98 + bob), true, false);
                }
                g.Freeze();
                dc.DrawGeometry(Palette.Brush(p.Cape), outline, g);
                break;
            }
        }
    }

    private static void DrawClassOverlayFront(DrawingContext dc, Pal p, string appearance,
        double ox, double oy, double bob, Pen outline, double swing)
    {
        switch (appearance)
        {
            case "vanguard":
            {
                // Shoulder ellipses sit at x 62 and 130, over the top of each arm.
                dc.DrawEllipse(Palette.Brush(Palette.Shade(p.Body, 1.15f)), outline, new Point(ox + 62, oy + 132 + bob), 11, 9);
                dc.DrawEllipse(Palette.Brush(Palette.Shade(p.Body, 1.15f)), outline, new Point(ox + 130, oy + 132 + bob), 11, 9);
                var shield = new StreamGeometry();
                using (var c = shield.Open())
                {
                    // The shield is a five-point polygon spanning x 26..46 on the character's
                    // left.
                    c.BeginFigure(new Point(ox + 30, oy + 135 + bob), true, true);
                    c.LineTo(new Point(ox + 46, oy + 128 + bob), true, false);
                    c.LineTo(new Point(ox + 46, oy + 185 + bob), true, false);
                    c.LineTo(new Point(ox + 30, oy + 192 + bob), true, false);
                    c.LineTo(new Point(ox + 26, oy + 160 + bob), true, false);
                }
                shield.Freeze();
                dc.DrawGeometry(Palette.Brush(Color.FromRgb(138, 106, 58)), outline, shield);
                dc.DrawEllipse(Palette.Brush(p.Accent), null, new Point(ox + 36, oy + 162 + bob), 4, 4);
                // The blade runs diagonally from (132, 175) to (148, 210), with a trim-colored
                // crossguard just above its start.
                dc.DrawLine(new Pen(Palette.Brush(p.Weapon), 2.5), new Point(ox + 132, oy + 175 + bob), new Point(ox + 148, oy + 210 + bob));
                dc.DrawRectangle(Palette.Brush(p.Trim), null, new Rect(ox + 128, oy + 172 + bob, 10, 4));
                break;
            }
            case "arcanist":
            {
                // The staff spans y 120..250. The orb centred at y 112 with radius 7 touches its
                // top at 119.
                dc.DrawLine(new Pen(Palette.Brush(p.Weapon), 2.5), new Point(ox + 138, oy + 120 + bob), new Point(ox + 138, oy + 250 + bob));
                var orb = new Point(ox + 138, oy + 112 + bob);
                dc.DrawEllipse(Palette.Brush(p.Accent), new Pen(Palette.Brush(Colors.White), 1.2), orb, 7, 7);
                // The halo is drawn after the orb at radius 12 and alpha 120, tinting the orb as
                // well. Its RGB matches the arcanist Accent color.
                dc.DrawEllipse(Palette.Brush(Color.FromArgb(120, 111, 216, 255)), null, orb, 12, 12);
                break;
            }
            default:
            {
                // A weapon-colored rounded bar sits on the right side at x 124..136, behind the
                // bow arc on the left.
                dc.DrawRoundedRectangle(Palette.Brush(p.Weapon), outline, new Rect(ox + 124, oy + 120 + bob, 12, 60), 4, 4);
                var bow = new StreamGeometry();
                using (var c = bow.Open())
                {
                    // The figure is neither filled nor closed. It is drawn with a null brush, so
                    // only the stroked arc appears.
                    c.BeginFigure(new Point(ox + 40, oy + 120 + bob), false, false);
                    c.BezierTo(new Point(ox + 26, oy + 160 + bob), new Point(ox + 26, oy + 200 + bob), new Point(ox + 40, oy + 240 + bob), true, false);
                }
                bow.Freeze();
                dc.DrawGeometry(null, new Pen(Palette.Brush(p.Weapon), 2.5), bow);
                // The string is a straight line joining the arc's two endpoints at x = 40.
                dc.DrawLine(new Pen(Brushes.LightGray, 0.8), new Point(ox + 40, oy + 120 + bob), new Point(ox + 40, oy + 240 + bob));
                break;
            }
        }
    }

    private static void DrawBack(DrawingContext dc, Pal p, string appearance, int frame,
        double ox, double oy, double bob, double swing)
    {
        var outline = new Pen(Brushes.Black, 2.2); outline.Freeze();
        // Swing signs are reversed compared with DrawFront, so each screen-side leg moves the
        // opposite way in the back view.
        double legX1 = ox + 76 + swing, legX2 = ox + 100 - swing, legY = oy + 202;
        double legW = 22, legH = 68;
        // Both legs use the 0.7 shade and have no boot band.
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.7f)), outline, new Rect(legX1, legY, legW, legH), 6, 6);
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.7f)), outline, new Rect(legX2, legY, legW, legH), 6, 6);

        var torso = new Rect(ox + 64, oy + 118 + bob, 64, 92);
        // The torso is filled with Cape rather than Body, since the back view shows the cape over
        // it.
        dc.DrawRoundedRectangle(Palette.Brush(p.Cape), outline, torso, 9, 9);
        var cape = new StreamGeometry();
        using (var c = cape.Open())
        {
            // The lower cape is a trapezoid widening from x 60..132 at y 195 to x 52..140 at y
            // 235.
            c.BeginFigure(new Point(ox + 60, oy + 195 + bob), true, true);
            c.LineTo(new Point(ox + 132, oy + 195 + bob), true, false);
            c.LineTo(new Point(ox + 140, oy + 235 + bob), true, false);
            c.LineTo(new Point(ox + 52, oy + 235 + bob), true, false);
        }
        cape.Freeze();
        dc.DrawGeometry(Palette.Brush(Palette.Shade(p.Cape, 0.85f)), outline, cape);
        // The belt is drawn after the cape so its 190..199 band covers the cape's top edge at 195.
        dc.DrawRectangle(Palette.Brush(p.Trim), outline, new Rect(ox + 64, oy + 190 + bob, 64, 9));

        // Arm angles are also reversed compared with DrawFront.
        DrawArm(dc, p, outline, ox + 46, oy + 130 + bob, swing * 1.1, left: true);
        DrawArm(dc, p, outline, ox + 130, oy + 130 + bob, -swing * 1.1, left: false);

        var head = new Point(ox + 96, oy + 90 + bob);
        // The back view draws no eyes or mouth.
        dc.DrawEllipse(Palette.Brush(p.Skin), outline, head, 24, 26);
        // helmet or hood seen from behind
        if (appearance == "vanguard")
        {
            // Helmet and plume coordinates match DrawHeadgearFront exactly; changing one without
            // the other makes the two views disagree.
            dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 1.1f)), outline, new Rect(ox + 70, oy + 62 + bob, 52, 34), 10, 10);
            var plume = new StreamGeometry();
            using (var c = plume.Open())
            {
                c.BeginFigure(new Point(ox + 96, oy + 58 + bob), true, true);
                c.BezierTo(new Point(ox + 80, oy + 30 + bob), new Point(ox + 92, oy + 24 + bob), new Point(ox + 96, oy + 20 + bob), true, false);
                c.BezierTo(new Point(ox + 100, oy + 24 + bob), new Point(ox + 112, oy + 30 + bob), new Point(ox + 96, oy + 58 + bob), true, false);
            }
            plume.Freeze();
            dc.DrawGeometry(Palette.Brush(p.Accent), outline, plume);
        }
        else if (appearance == "arcanist")
        {
            var hood = new StreamGeometry();
            using (var c = hood.Open())
            {
                // The arcanist hood matches the front one, but the back view draws no beard.
                c.BeginFigure(new Point(ox + 70, oy + 95 + bob), true, true);
                c.QuadraticBezierTo(new Point(ox + 70, oy + 55 + bob), new Point(ox + 96, oy + 48 + bob), true, false);
                c.QuadraticBezierTo(new Point(ox + 122, oy + 55 + bob), new Point(ox + 122, oy + 95 + bob), true, false);
                c.LineTo(new Point(ox + 70, oy + 95 + bob), true, false);
            }
            hood.Freeze();
            dc.DrawGeometry(Palette.Brush(p.Cape), outline, hood);
        }
        else
        {
            var hood = new StreamGeometry();
            using (var c = hood.Open())
            {
                c.BeginFigure(new Point(ox + 72, oy + 98 + bob), true, true);
                c.QuadraticBezierTo(new Point(ox + 72, oy + 58 + bob), new Point(ox + 96, oy + 50 + bob), true, false);
                c.QuadraticBezierTo(new Point(ox + 120, oy + 58 + bob), new Point(ox + 120, oy + 98 + bob), true, false);
                c.LineTo(new Point(ox + 72, oy + 98 + bob), true, false);
            }
            hood.Freeze();
            dc.DrawGeometry(Palette.Brush(p.Cape), outline, hood);
        }
        // Only the exact string "ranger" gets this bar, centred on the back at x 88..104. Other
        // strings that fall to the hood branch above get no back gear.
        if (appearance == "ranger")
        {
            dc.DrawRoundedRectangle(Palette.Brush(p.Weapon), outline, new Rect(ox + 88, oy + 120 + bob, 16, 62), 4, 4);
        }
    }

    private static void DrawSide(DrawingContext dc, Pal p, string appearance, int frame,
        double ox, double oy, double bob, double swing)
    {
        var outline = new Pen(Brushes.Black, 2.2); outline.Freeze();
        // Both legs are centred on ox + 86 and shifted by ±swing, so they fully overlap at frames
        // 0 and 2.
        double legX1 = ox + 86 + swing, legX2 = ox + 86 - swing;
        double legY = oy + 202, legW = 16, legH = 68;
        // The darker leg is drawn first so the lighter one is painted over it where they overlap.
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.7f)), outline, new Rect(legX2, legY, legW, legH), 5, 5);
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.75f)), outline, new Rect(legX1, legY, legW, legH), 5, 5);

        // The side torso is narrower, spanning x 72..120, with a 14-px shade strip.
        var torso = new Rect(ox + 72, oy + 118 + bob, 48, 92);
        dc.DrawRoundedRectangle(Palette.Brush(p.Body), outline, torso, 8, 8);
        var shadow = new Rect(ox + 72, oy + 118 + bob, 14, 92);
        dc.DrawRectangle(Palette.Brush(Color.FromArgb(60, 0, 0, 0)), null, shadow);
        dc.DrawRectangle(Palette.Brush(p.Trim), outline, new Rect(ox + 72, oy + 190 + bob, 48, 9));

        // back arm
        dc.PushTransform(new RotateTransform(-swing * 0.8, ox + 70, oy + 135 + bob));
        // The left arm uses the darker 0.7 shade and pivots at (70, 135). Both arms rotate by
        // ±0.8·swing, which is ±5.6° at frames 1 and 3.
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.7f)), outline, new Rect(ox + 60, oy + 130 + bob, 16, 52), 5, 5);
        dc.Pop();
        // The right arm rotates by the opposite angle around (120, 135).
        dc.PushTransform(new RotateTransform(swing * 0.8, ox + 120, oy + 135 + bob));
        dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 0.85f)), outline, new Rect(ox + 118, oy + 130 + bob, 16, 52), 5, 5);
        dc.Pop();

        // head (profile, slight forward)
        var head = new Point(ox + 96, oy + 90 + bob);
        // The side head is smaller (radii 22×24), with its right edge at ox + 118.
        dc.DrawEllipse(Palette.Brush(p.Skin), outline, head, 22, 24);
        // This small ellipse sticks out at ox + 116 on the right edge, and the eye is placed at ox
        // + 110. The profile therefore faces +x, and the flip in Generate turns row 1 to face −x.
        dc.DrawEllipse(Palette.Brush(Palette.Shade(p.Skin, 0.85f)), null, new Point(ox + 116, oy + 92 + bob), 4, 3);

        if (appearance == "vanguard")
        {
            // A narrower helmet at x 76..116 fits the smaller profile head.
            dc.DrawRoundedRectangle(Palette.Brush(Palette.Shade(p.Body, 1.1f)), outline, new Rect(ox + 76, oy + 64 + bob, 40, 32), 9, 9);
            var plume = new StreamGeometry();
            using (var c = plume.Open())
            {
                // The plume tip is nudged to x 98, so the two curves are not mirror images here.
                c.BeginFigure(new Point(ox + 96, oy + 62 + bob), true, true);
                c.BezierTo(new Point(ox + 88, oy + 34 + bob), new Point(ox + 94, oy + 26 + bob), new Point(ox + 98, oy + 22 + bob), true, false);
                c.BezierTo(new Point(ox + 100, oy + 26 + bob), new Point(ox + 108, oy + 34 + bob), new Point(ox + 96, oy + 62 + bob), true, false);
            }
            plume.Freeze();
            dc.DrawGeometry(Palette.Brush(p.Accent), outline, plume);
            // This bar uses the same brown as the front shield and sits on the left at x 62..72.
            dc.DrawRoundedRectangle(Palette.Brush(Color.FromRgb(138, 106, 58)), outline, new Rect(ox + 62, oy + 128 + bob, 10, 58), 3, 3);
        }
        else if (appearance == "arcanist")
        {
            var hood = new StreamGeometry();
            using (var c = hood.Open())
            {
                // The side hood spans x 74..118 at base y 96.
                c.BeginFigure(new Point(ox + 74, oy + 96 + bob), true, true);
                c.QuadraticBezierTo(new Point(ox + 74, oy + 56 + bob), new Point(ox + 96, oy + 48 + bob), true, false);
                c.QuadraticBezierTo(new Point(ox + 118, oy + 56 + bob), new Point(ox + 118, oy + 96 + bob), true, false);
                c.LineTo(new Point(ox + 74, oy + 96 + bob), true, false);
            }
            hood.Freeze();
            dc.DrawGeometry(Palette.Brush(p.Cape), outline, hood);
            // The staff stands in front at x 124, spanning y 118..252, and its orb has no halo in
            // this view.
            dc.DrawLine(new Pen(Palette.Brush(p.Weapon), 2.5), new Point(ox + 124, oy + 118 + bob), new Point(ox + 124, oy + 252 + bob));
            dc.DrawEllipse(Palette.Brush(p.Accent), new Pen(Brushes.White, 1), new Point(ox + 124, oy + 110 + bob), 7, 7);
        }
        else
        {
            var hood = new StreamGeometry();
            using (var c = hood.Open())
            {
                // The default side hood spans x 76..116 at base y 98.
                c.BeginFigure(new Point(ox + 76, oy + 98 + bob), true, true);
                c.QuadraticBezierTo(new Point(ox + 76, oy + 58 + bob), new Point(ox + 96, oy + 50 + bob), true, false);
                c.QuadraticBezierTo(new Point(ox + 116, oy + 58 + bob), new Point(ox + 116, oy + 98 + bob), true, false);
                c.LineTo(new Point(ox + 76, oy + 98 + bob), true, false);
            }
            hood.Freeze();
            dc.DrawGeometry(Palette.Brush(p.Cape), outline, hood);
            // The weapon bar sits on the left at x 64..76.
            dc.DrawRoundedRectangle(Palette.Brush(p.Weapon), outline, new Rect(ox + 64, oy + 122 + bob, 12, 58), 3, 3);
            var bow = new StreamGeometry();
            using (var c = bow.Open())
            {
                // The open arc on the right bulges out to control points at x 142, and the side
                // view draws no string.
                c.BeginFigure(new Point(ox + 128, oy + 120 + bob), false, false);
                c.BezierTo(new Point(ox + 142, oy + 160 + bob), new Point(ox + 142, oy + 200 + bob), new Point(ox + 128, oy + 240 + bob), true, false);
            }
            bow.Freeze();
            dc.DrawGeometry(null, new Pen(Palette.Brush(p.Weapon), 2.5), bow);
        }
        // eye
        dc.DrawEllipse(Brushes.Black, null, new Point(ox + 110, oy + 88 + bob), 2.5, 3);
    }
}
