/*
 * Turns one decoration definition into a frozen WPF drawing, built from a hand-picked set of flat
 * shapes for each known kind. Build sets up a fixed projection lambda, picks a drawer by the
 * definition's kind string, and passes it the shared DrawingGroup and the projection. Each drawer
 * appends GeometryDrawings in back-to-front order, because WPF paints a group's children in
 * insertion order. Points are given as offsets from the anchor, so the result is positioned by
 * whoever draws the group. Once Build freezes the group, the art can't be changed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using Mmo.Shared;

namespace Mmo.Client;

/// <summary>
/// Placeholder drawn art for world decorations — trees, bushes, flowers, lampposts,
/// stalls, crates, barrels. WPF DrawingGroup / GeometryDrawing / Pen / Brush, anchored
/// at world (x, y) and lifted into 2D by an isometric transform
/// (depth = wx*sinY + wy*cosY, screenX = wx*cosY - wy*sinY,
/// screenY = -(depth*sinPitch + wz*cosPitch)).
/// Build() returns a frozen DrawingGroup.
/// </summary>
public sealed class PropArt
{
    /// <summary>
    /// World position of the decoration, copied from the definition's X and Y; no point in Group is
    /// offset by it.
    /// </summary>
    public Vec2 Anchor { get; init; }
    /// <summary>
    /// Stores the definition's scale factor for callers. The drawers multiply their dimensions by
    /// it directly, and lamp and crate ignore it.
    /// </summary>
    public float Scale { get; init; } = 1f;
    /// <summary>
    /// Each instance gets its own group. Build fills it and then freezes it, so nothing can be
    /// added afterwards without an exception.
    /// </summary>
    public DrawingGroup Group { get; init; } = new DrawingGroup();

    /// <summary>Build frozen, isometric-projected art for a decoration def.</summary>
    public static PropArt Build(DecorationDef d)
    {
        // The drawers work in offsets from the anchor, where WorldView places the group. Scale
        // only records d.Scale here; the drawers receive the scale as a separate argument.
        var art = new PropArt { Anchor = new Vec2(d.X, d.Y), Scale = d.Scale };
        // Every drawer writes into this same group, so their add order is the paint order.
        var group = art.Group;
        // Fixed yaw of a quarter turn, so sinY and cosY are equal (about 0.707) and world x and y
        // axes lean symmetrically on screen.
        float yaw = MathF.PI / 4f;
        // Fixed camera pitch in radians, shared by every prop so they all match one view.
        float pitch = 0.5759587f;
        float sinY = MathF.Sin(yaw), cosY = MathF.Cos(yaw);
        // Computed once per Build and captured by L, so the lambda never recomputes trigonometry
        // per point.
        float sinP = MathF.Sin(pitch), cosP = MathF.Cos(pitch);

        // project world-local (wx,wy,wz) -> 2D screen point, centered on the anchor
        Func<float, float, float, Point> L = (wx, wy, wz) =>
        {
            // Horizontal screen position rotates the ground plane by yaw. For example, L(1, 0, 0)
            // gives sx ≈ 0.707 and L(0, 1, 0) gives sx ≈ -0.707.
            float sx = (wx * cosY) - (wy * sinY);
            // Depth is the rotated ground coordinate pointing away from the viewer; pitch tilts it
            // into the vertical screen axis.
            float depth = (wx * sinY) + (wy * cosY);
            // Negated because WPF's y grows downward, so height and depth move points up on
            // screen. L(0, 0, 1) gives roughly (0, -0.839), and L(1, 0, 0) gives roughly (0.707,
            // -0.385).
            float sy = -(depth * sinP + wz * cosP);
            return new Point(sx, sy);
        };

        // Exact, case-sensitive string match on the kind. A null or unknown kind falls through to
        // the default gold dot, so Build never fails on bad kinds.
        switch (d.Kind)
        {
            case "oak":   DrawOak(group, L, d.Scale); break;
            case "pine":  DrawPine(group, L, d.Scale); break;
            case "bush":  DrawBush(group, L, d.Scale); break;
            case "flowers": DrawFlowers(group, L, d.Scale); break;
            // Lamps and crates get no scale argument and are drawn at a fixed size regardless of
            // d.Scale.
            case "lamp":  DrawLamp(group, L); break;
            case "stall": DrawStall(group, L, d.Scale); break;
            case "crate": DrawCrate(group, L); break;
            case "barrel": DrawBarrel(group, L); break;
            // Fallback marker is a 0.3-radius gold circle centered on the anchor, drawn in screen
            // units without projection.
            default: group.Children.Add(new GeometryDrawing(Palette.Brush(Palette.Gold), null, new EllipseGeometry(new Point(0, 0), 0.3, 0.3))); break;
        }
        // Freezing makes the group and its children immutable. WPF then lets a frozen drawing be
        // shared across threads and skips change tracking.
        group.Freeze();
        return art;
    }

    /// <summary>Soft ground contact shadow under a prop.</summary>
    private static void Shadow(DrawingGroup group, Func<float, float, float, Point> L, float rx, float ry)
    {
        // Drawn directly in screen space at the anchor without calling L. Vertical radius is half
        // of ry, flattening the ellipse to sit on the ground.
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(80, 0, 0, 0)), null,
            new EllipseGeometry(new Point(0, 0), rx, ry * 0.5f)));
    }

    // -------------------- prop drawers --------------------

    private static void DrawOak(DrawingGroup group, Func<float, float, float, Point> L, float scale)
    {
        // All dimensions below are multiplied by s, so a scale of 2 doubles trunk height from 2.4
        // to 4.8 and canopy radii likewise.
        float s = scale;
        // shadow
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(90, 0, 0, 0)), null,
            new EllipseGeometry(new Point(0, 0), 0.9 * s, 0.45 * s)));
        // trunk: thin rectangle approximated as a flared band, ~2.4 units tall
        var trunk = new StreamGeometry();
        using (var ctx = trunk.Open())
        {
            // The four corners lie in the x-z plane (y is 0), so the trunk is a flat band. It is
            // 0.5·s wide at the ground and 0.36·s at the top.
            var a = L(-0.25f * s, 0, 0);
            var b = L(0.25f * s, 0, 0);
            var c = L(0.18f * s, 0, 2.4f * s);
            var d = L(-0.18f * s, 0, 2.4f * s);
            // Filled and closed, so the pen closes the last edge from d back to a.
            ctx.BeginFigure(a, true, true);
            ctx.LineTo(b, true, false);
            ctx.LineTo(c, true, false);
            ctx.LineTo(d, true, false);
        }
        // Freezing each geometry before wrapping it keeps it immutable inside the frozen group.
        trunk.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.9f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), trunk));
        // canopy: a few packed soft ellipses, dark -> light green blob
        Color[] greens = new[] {
            Palette.Shade(Palette.GrassLight, 1.05f),
            Palette.GrassLight,
            Palette.Shade(Palette.GrassDeep, 1.1f)
        };
        // Each tuple is (x, y, height, radius) in unscaled units. Blobs are added in this order,
        // so later ones paint over earlier ones where they overlap.
        var blobs = new[] {
            (0f, 0f, 3.2f, 1.5f),
            (-1f, 0.3f, 2.6f, 1.1f),
            (1.1f, -0.2f, 2.7f, 1.2f),
            (0.4f, 0.9f, 2.4f, 1.0f),
            (-0.5f, -0.8f, 2.5f, 0.9f)
        };
        // Each blob gets its own filled ellipse followed by its highlight, so the next blob can
        // cover the previous highlight.
        foreach (var (bx, by, bz, br) in blobs)
        {
            // Derives a stable color index from position. For (-1, 0.3), -10 + 2.1 = -7.9
            // truncates to -7, abs gives 7, and 7 % 3 = 1 picks GrassLight. Math.Abs matters
            // because C# % keeps the sign of a negative operand.
            var col = greens[Math.Abs((int)((bx * 10) + (by * 7))) % greens.Length];
            // Only the center is projected. The radii stay screen-aligned, with height 0.75 of
            // width, to read as a flattened sphere.
            var center = L(bx * s, by * s, bz * s);
            group.Children.Add(new GeometryDrawing(
                Palette.Brush(col),
                Palette.Pen(Palette.Shade(col, 0.6f), 0.015),
                new EllipseGeometry(center, br * s, br * s * 0.75f)));
            // small highlight dot
            var hi = L((bx * s) - (0.2f * s), (by * s) - (0.2f * s), (bz + 0.3f) * s);
            // Translucent warm dot, offset 0.2 toward -x and -y and 0.3 higher, sized about a
            // third of its blob.
            group.Children.Add(new GeometryDrawing(
                Palette.Brush(Color.FromArgb(90, 255, 255, 220)), null,
                new EllipseGeometry(hi, br * s * 0.35f, br * s * 0.3f)));
        }
    }

    /// <summary>
    /// Shadow, trunk and tiers are added in that order, so the tiers cover the top of the trunk.
    /// </summary>
    private static void DrawPine(DrawingGroup group, Func<float, float, float, Point> L, float scale)
    {
        float s = scale;
        // shadow
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(90, 0, 0, 0)), null,
            new EllipseGeometry(new Point(0, 0), 0.7 * s, 0.35 * s)));
        // trunk: narrow, ~1.6 long
        var trunk = new StreamGeometry();
        using (var ctx = trunk.Open())
        {
            var a = L(-0.18f * s, 0, 0);
            var b = L(0.18f * s, 0, 0);
            // Trunk narrows from 0.36·s at the base to 0.24·s at 1.6·s height and stays flat in
            // the x-z plane.
            var c = L(0.12f * s, 0, 1.6f * s);
            var d = L(-0.12f * s, 0, 1.6f * s);
            ctx.BeginFigure(a, true, true);
            ctx.LineTo(b, true, false);
            ctx.LineTo(c, true, false);
            ctx.LineTo(d, true, false);
        }
        trunk.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.85f)), null, trunk));
        // 4 stacked tiers narrowing upward
        var zs = new[] { 0.6f, 1.5f, 2.4f, 3.2f };
        // Half-widths of each tier's base, paired by index with zs; both arrays must keep the same
        // length.
        var widths = new[] { 1.5f, 1.2f, 0.9f, 0.55f };
        // Each triangle rises 1.1·s above its base, so tiers overlap. For example, the first spans
        // 0.6 to 1.7 and the next starts at 1.5, and higher tiers paint over lower ones.
        for (int i = 0; i < zs.Length; i++)
        {
            float bz = zs[i] * s;
            float bw = widths[i] * s;
            var tri = new StreamGeometry();
            using (var ctx = tri.Open())
            {
                var p1 = L(-bw, 0, bz);
                var p2 = L(bw, 0, bz);
                var p3 = L(0, 0, bz + (1.1f * s));
                ctx.BeginFigure(p1, true, true);
                ctx.LineTo(p2, true, false);
                ctx.LineTo(p3, true, false);
            }
            tri.Freeze();
            // Alternates shade between even and odd tiers (factor 1.0 versus 1.2) so stacked tiers
            // stay distinguishable.
            var col = (i % 2 == 0) ? Palette.Shade(Palette.GrassDeep, 1.0f) : Palette.Shade(Palette.GrassDeep, 1.2f);
            group.Children.Add(new GeometryDrawing(
                Palette.Brush(col),
                Palette.Pen(Palette.Shade(col, 0.6f), 0.015), tri));
        }
    }

    private static void DrawBush(DrawingGroup group, Func<float, float, float, Point> L, float scale)
    {
        float s = scale;
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(80, 0, 0, 0)), null,
            new EllipseGeometry(new Point(0, 0), 0.7 * s, 0.35 * s)));
        // Tuples are (x, y, height, radius), unscaled. The first, largest cluster is drawn first
        // and the smaller ones over it.
        var clusters = new[] { (0f, 0f, 0.5f, 0.6f), (-0.4f, 0.3f, 0.4f, 0.45f), (0.45f, -0.2f, 0.45f, 0.5f) };
        foreach (var (bx, by, bz, br) in clusters)
        {
            var center = L(bx * s, by * s, bz * s);
            // Shade factor varies slightly with position: (0, 0) gives 0.9, (-0.4, 0.3) gives 0.89
            // and (0.45, -0.2) gives 0.925.
            var col = Palette.Shade(Palette.GrassLight, 0.9f + ((bx + by) * 0.1f));
            group.Children.Add(new GeometryDrawing(
                Palette.Brush(col),
                Palette.Pen(Palette.Shade(col, 0.6f), 0.015),
                new EllipseGeometry(center, br * s, br * s * 0.8f)));
        }
    }

    private static void DrawFlowers(DrawingGroup group, Func<float, float, float, Point> L, float scale)
    {
        float s = scale;
        // Five colors, cycled by i % 5 across the 14 flowers.
        Color[] palette = new[] { Colors.Pink, Colors.Gold, Colors.White, Color.FromRgb(0x88, 0x66, 0xCC), Color.FromRgb(0xFF, 0x88, 0x44) };
        // deterministic scatter of 14, up to 0.8 around origin
        for (int i = 0; i < 14; i++)
        {
            // Multiplying by 37 and taking % 100 spreads the index over [0, 99]. That maps to
            // [-0.8, 0.784] before scaling; i = 1 gives 0.37·1.6 - 0.8 = -0.208. Flower 0 sits at
            // (-0.8, -0.8).
            float fx = ((((i * 37) % 100) / 100f) * 1.6f) - 0.8f;
            float fy = ((((i * 73) % 100) / 100f) * 1.6f) - 0.8f;
            // Blossom radius cycles 0.07, 0.09, 0.11 with i % 3.
            float fr = 0.07f + ((i % 3) * 0.02f);
            var col = palette[i % palette.Length];
            // Blossom center sits 0.05·s above ground, within the stem's 0.12·s height.
            var pos = L(fx * s, fy * s, 0.05f * s);
            group.Children.Add(new GeometryDrawing(
                Palette.Brush(col), null, new EllipseGeometry(pos, fr * s, fr * s)));
            // The stem is added after its blossom, so it paints over the blossom's center.
            var stem = new StreamGeometry();
            using (var ctx = stem.Open())
            {
                // Unfilled and open: a two-point line that only the pen draws.
                ctx.BeginFigure(L(fx * s, fy * s, 0), false, false);
                ctx.LineTo(L(fx * s, fy * s, 0.12f * s), true, false);
            }
            stem.Freeze();
            group.Children.Add(new GeometryDrawing(null, Palette.Pen(Palette.Shade(Palette.GrassDeep, 0.7f), 0.012), stem));
        }
    }

    /// <summary>
    /// All sizes here are fixed world units; the lamp does not react to the decoration's scale.
    /// </summary>
    private static void DrawLamp(DrawingGroup group, Func<float, float, float, Point> L)
    {
        // post: 3.2 tall
        var post = new StreamGeometry();
        using (var ctx = post.Open())
        {
            var a = L(-0.06f, 0, 0);
            var b = L(0.06f, 0, 0);
            // Post tapers from 0.12 wide at the base to 0.10 at its 3.2 top and lies in the x-z
            // plane.
            var c = L(0.05f, 0, 3.2f);
            var d = L(-0.05f, 0, 3.2f);
            ctx.BeginFigure(a, true, true);
            ctx.LineTo(b, true, false);
            ctx.LineTo(c, true, false);
            ctx.LineTo(d, true, false);
        }
        post.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.StoneDark, 1.1f)), null, post));
        // arm: short segment going off post at top
        var arm = new StreamGeometry();
        using (var ctx = arm.Open())
        {
            // The arm leaves the post top at x = 0 and ends 0.5 along +x, where the lantern hangs.
            ctx.BeginFigure(L(0, 0, 3.2f), false, false);
            ctx.LineTo(L(0.5f, 0, 3.2f), true, false);
        }
        arm.Freeze();
        group.Children.Add(new GeometryDrawing(null,
            Palette.Pen(Palette.Shade(Palette.StoneDark, 1.1f), 0.04), arm));
        // lantern: emissive soft ring (slightly larger translucent warm ellipse) + solid core
        var lanternPos = L(0.5f, 0, 3.0f);
        // The large translucent glow is drawn before the solid core so the core sits on top of it.
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(70, 255, 210, 120)), null,
            new EllipseGeometry(lanternPos, 0.6, 0.6)));
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromRgb(0xFF, 0xDD, 0x88)),
            Palette.Pen(Palette.Shade(Palette.Stone, 0.5f), 0.015),
            new EllipseGeometry(lanternPos, 0.18, 0.18)));
    }

    private static void DrawStall(DrawingGroup group, Func<float, float, float, Point> L, float scale)
    {
        float s = scale;
        // ground shadow
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(80, 0, 0, 0)), null,
            new EllipseGeometry(new Point(0, 0), 1.4 * s, 0.7 * s)));
        // Counter spans 2.4·s along x and 1.2·s along y, from ground to height 1·s.
        float hy = 0.6f * s; // half-width Y
        float hx = 1.2f * s; // half-length X
        float cz0 = 0f, cz1 = 1f * s;
        // simple box counter
        var counter = new StreamGeometry();
        using (var ctx = counter.Open())
        {
            // Only two counter faces are drawn: the one at y = -hy here and the one at x = -hx
            // next, each a filled, closed quad.
            ctx.BeginFigure(L(-hx, -hy, cz0), true, true);
            ctx.LineTo(L(hx, -hy, cz0), true, false);
            ctx.LineTo(L(hx, -hy, cz1), true, false);
            ctx.LineTo(L(-hx, -hy, cz1), true, false);
        }
        counter.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.9f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), counter));
        var counterSide = new StreamGeometry();
        using (var ctx = counterSide.Open())
        {
            ctx.BeginFigure(L(-hx, -hy, cz0), true, true);
            ctx.LineTo(L(-hx, hy, cz0), true, false);
            ctx.LineTo(L(-hx, hy, cz1), true, false);
            ctx.LineTo(L(-hx, -hy, cz1), true, false);
        }
        counterSide.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.7f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), counterSide));
        // awning: band over it (a thin tilted quad above counter)
        float az0 = 2.3f * s, az1 = 1.6f * s;
        float ax = 1.35f * s, ay = 0.75f * s;
        var awning = new StreamGeometry();
        using (var ctx = awning.Open())
        {
            ctx.BeginFigure(L(-ax, -ay, az0), true, true);
            ctx.LineTo(L(ax, -ay, az0), true, false);
            ctx.LineTo(L(ax, ay, az1), true, false);
            ctx.LineTo(L(-ax, ay, az1), true, false);
        }
        awning.Freeze();
        // Awning fill is added before the stripes, and the stripe pen paints over it.
        var awningBrush = Palette.Brush(Color.FromRgb(0xC8, 0x40, 0x30)); // red canvas
        group.Children.Add(new GeometryDrawing(awningBrush,
            Palette.Pen(Palette.Shade(Palette.Wood, 0.4f), 0.02), awning));
        // stripes: thin lines running down the awning slope
        var stripeLines = new StreamGeometry();
        using (var ctx = stripeLines.Open())
        {
            // Four interior stripes at x = -0.81, -0.27, 0.27, 0.81 divide the 2.7-wide awning
            // into five equal bands of 0.54. Each becomes its own open figure in one geometry.
            for (int i = 1; i < 5; i++)
            {
                float x = -1.35f + (i * 0.54f);
                // Each stripe follows the slope from the high front edge to the low back edge, so
                // it stays on the awning's surface.
                ctx.BeginFigure(L(x * s, -ay, az0), false, false);
                ctx.LineTo(L(x * s, ay, az1), true, false);
            }
        }
        stripeLines.Freeze();
        group.Children.Add(new GeometryDrawing(null,
            Palette.Pen(Color.FromRgb(0xF0, 0xE8, 0xD8), 0.03), stripeLines));
        // four corner posts
        var posts = new[] { (-1.3f, -0.7f), (1.3f, -0.7f), (-1.3f, 0.7f), (1.3f, 0.7f) };
        foreach (var (px, py) in posts)
        {
            var post = new StreamGeometry();
            using (var ctx = post.Open())
            {
                // Each post is 0.12·s wide and rises from the ground to az0, whichever side of the
                // sloped awning it stands on.
                ctx.BeginFigure(L((px - 0.06f) * s, py * s, cz0), true, true);
                ctx.LineTo(L((px + 0.06f) * s, py * s, cz0), true, false);
                ctx.LineTo(L((px + 0.06f) * s, py * s, az0), true, false);
                ctx.LineTo(L((px - 0.06f) * s, py * s, az0), true, false);
            }
            post.Freeze();
            // Posts are added last, so they paint over the counter and awning.
            group.Children.Add(new GeometryDrawing(
                Palette.Brush(Palette.Shade(Palette.Wood, 0.8f)), null, post));
        }
    }

    private static void DrawCrate(DrawingGroup group, Func<float, float, float, Point> L)
    {
        // Cube centered on the anchor footprint, from -0.5 to 0.5 in x and y and from 0 to 1 in
        // height.
        float side = 1f; // 1-unit cube
        // side face facing -Y
        var front = new StreamGeometry();
        // Only three faces are drawn: y = -0.5, x = -0.5 and the top. Each has its own shade
        // factor (0.95, 0.75, 1.05) to separate them.
        using (var ctx = front.Open())
        {
            var p0 = L(-side * 0.5f, -side * 0.5f, 0);
            var p1 = L(side * 0.5f, -side * 0.5f, 0);
            var p2 = L(side * 0.5f, -side * 0.5f, side);
            var p3 = L(-side * 0.5f, -side * 0.5f, side);
            ctx.BeginFigure(p0, true, true);
            ctx.LineTo(p1, true, false);
            ctx.LineTo(p2, true, false);
            ctx.LineTo(p3, true, false);
        }
        front.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.95f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), front));
        // left face (facing -X)
        var left = new StreamGeometry();
        using (var ctx = left.Open())
        {
            var p0 = L(-side * 0.5f, -side * 0.5f, 0);
            var p1 = L(-side * 0.5f, side * 0.5f, 0);
            var p2 = L(-side * 0.5f, side * 0.5f, side);
            var p3 = L(-side * 0.5f, -side * 0.5f, side);
            ctx.BeginFigure(p0, true, true);
            ctx.LineTo(p1, true, false);
            ctx.LineTo(p2, true, false);
            ctx.LineTo(p3, true, false);
        }
        left.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.75f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), left));
        // upper face at cube height
        var top = new StreamGeometry();
        using (var ctx = top.Open())
        {
            var p0 = L(-side * 0.5f, -side * 0.5f, side);
            var p1 = L(side * 0.5f, -side * 0.5f, side);
            var p2 = L(side * 0.5f, side * 0.5f, side);
            var p3 = L(-side * 0.5f, side * 0.5f, side);
            ctx.BeginFigure(p0, true, true);
            ctx.LineTo(p1, true, false);
            ctx.LineTo(p2, true, false);
            ctx.LineTo(p3, true, false);
        }
        top.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 1.05f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), top));
        // two cross diagonals on the upper face in a darker groove
        var cross = new StreamGeometry();
        // Two separate open figures in one geometry, one per diagonal of the top face.
        using (var ctx = cross.Open())
        {
            ctx.BeginFigure(L(-side * 0.5f, -side * 0.5f, side), false, false);
            ctx.LineTo(L(side * 0.5f, side * 0.5f, side), true, false);
            ctx.BeginFigure(L(side * 0.5f, -side * 0.5f, side), false, false);
            ctx.LineTo(L(-side * 0.5f, side * 0.5f, side), true, false);
        }
        cross.Freeze();
        group.Children.Add(new GeometryDrawing(null,
            Palette.Pen(Palette.Shade(Palette.Wood, 0.45f), 0.02), cross));
    }

    private static void DrawBarrel(DrawingGroup group, Func<float, float, float, Point> L)
    {
        float br = 0.45f, bh = 0.9f;
        // Base outline uses eight vertices around a circle of radius br, projected through L so it
        // appears as a flattened octagon.
        int sides = 8;
        // The shadow goes first so the barrel is drawn over it.
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Color.FromArgb(80, 0, 0, 0)), null,
            new EllipseGeometry(new Point(0, 0), br * 1.1f, br * 0.55f)));
        // approximate 8-gon base cap
        var baseCap = new StreamGeometry();
        using (var ctx = baseCap.Open())
        {
            // Runs from 0 to sides inclusive, so the ninth point repeats the first at angle 2π.
            // Index 0 starts the filled, closed figure.
            for (int i = 0; i <= sides; i++)
            {
                float ang = (i * MathF.PI * 2f) / sides;
                // ang measured from +x axis going toward +y; projected cap point
                float px = MathF.Cos(ang) * br;
                float py = MathF.Sin(ang) * br;
                var p = L(px, py, 0);
                if (i == 0) ctx.BeginFigure(p, true, true);
                else ctx.LineTo(p, true, false);
            }
        }
        baseCap.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.7f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), baseCap));
        // side band: quad strip along bulge
        var side = new StreamGeometry();
        using (var ctx = side.Open())
        {
            var a = L(-br, 0, bh);
            var b = L(br, 0, bh);
            var c = L(br, 0, 0);
            var d = L(-br, 0, 0);
            // The band is a flat quad in the x-z plane, 2·br wide and bh tall, listed
            // counter-clockwise from the bottom-left.
            ctx.BeginFigure(d, true, true);
            ctx.LineTo(c, true, false);
            ctx.LineTo(b, true, false);
            ctx.LineTo(a, true, false);
        }
        side.Freeze();
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 0.9f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02), side));
        // top cap
        var top = L(0, 0, bh);
        // The cap is added after the band so it covers the band's upper edge.
        group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(Palette.Wood, 1.05f)),
            Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.02),
            new EllipseGeometry(top, br, br * 0.5f)));
        // 3 dark hoop lines around the bulge
        var hoopPen = Palette.Pen(Palette.Shade(Palette.StoneDark, 1.0f), 0.025);
        // Hoop heights 0.15, 0.45 and 0.75 lie inside the 0.9 barrel height. Each is a straight
        // projected line across the band, drawn over the band and cap.
        foreach (float hz in new[] { 0.15f, 0.45f, 0.75f })
        {
            var hoop = new StreamGeometry();
            using (var ctx = hoop.Open())
            {
                var a = L(-br, 0, hz);
                var b = L(br, 0, hz);
                ctx.BeginFigure(a, false, false);
                ctx.LineTo(b, true, false);
            }
            hoop.Freeze();
            group.Children.Add(new GeometryDrawing(null, hoopPen, hoop));
        }
    }
}
