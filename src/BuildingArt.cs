/*
 * Turns one BuildingDef into a frozen WPF DrawingGroup drawn in a fixed oblique projection. Build
 * puts the anchor at the center of the footprint. It then makes the projection lambda L, which
 * maps a world point (x, y, height) to a drawing point relative to that anchor, and passes L to
 * DrawFace, DrawRoof and DrawChimney, which all add to the same group. Children are painted in the
 * order they are added, so the sequence of shadow, the two near walls with their details, roof and
 * then chimney decides what covers what. Each geometry is frozen right after it is built, and the
 * whole group is frozen before Build returns.
 */
using System.Windows;
using System.Windows.Media;
using Mmo.Shared;

namespace Mmo.Client;

/// <summary>
/// Authors oblique-projection building art as a reusable <see cref="DrawingGroup"/>:
/// box walls with windows and a front door, a flat, hip or gable roof with eaves and ridgeline,
/// and chimneys, styled per <see cref="BuildingDef.Style"/>.
/// Coordinates are measured relative to <see cref="Anchor"/>, so a cached group can be
/// stamped at any world offset without redrawing.
/// </summary>
public sealed class BuildingArt
{
  /// <summary>The world-space anchor points all 3D coordinates are measured from.</summary>
  public required Vec2 Anchor { get; init; }

  /// <summary>
  /// Holds every shape of the building in coordinates local to the anchor. Build fills it and
  /// freezes it, so adding children afterwards throws.
  /// </summary>
  public DrawingGroup Group { get; init; } = new DrawingGroup();

  /// <summary>
  /// Creates a <see cref="BuildingArt"/> anchored at the center of <paramref name="b"/>.
  /// </summary>
  public static BuildingArt Build(BuildingDef b, GameMap map)
  {
    // The anchor is the center of the footprint. For example, X 10, Y 20, W 6, H 4 gives (13, 22);
    // L subtracts it, so that point lands at the drawing origin at ground level.
    var art = new BuildingArt
    {
      Anchor = new Vec2(b.X + b.W * 0.5f, b.Y + b.H * 0.5f)
    };
    var dg = art.Group;
    // With no clip, the shadow, eaves, steps and awning can reach past the projected outline of
    // the footprint.
    dg.ClipGeometry = null;

    // A yaw of a quarter of PI turns the map by 45 degrees, and the pitch sets how much ground
    // depth and height each add to screen Y. Both are constants, so every building shares the same
    // view.
    const float yaw = MathF.PI * 0.25f;
    const float pitch = 0.5759587f;
    float sinY = MathF.Sin(yaw), cosY = MathF.Cos(yaw);
    float sinP = MathF.Sin(pitch), cosP = MathF.Cos(pitch);

    // L is the one world-to-drawing projection, shared with the helper methods. It rotates the
    // offset from the anchor by the yaw and keeps the rotated x as screen X. It mixes the rotated
    // y (scaled by sin pitch) with height (scaled by cos pitch) into screen Y, negated so that
    // larger y and greater height both move a point up on screen. Because L is affine, straight
    // lines stay straight and midpoints stay midpoints.
    Func<float, float, float, Point> L = (float wx, float wy, float wz) =>
    {
      float dx = wx - art.Anchor.X, dy = wy - art.Anchor.Y;
      float rx = dx * cosY - dy * sinY;
      float ry = dx * sinY + dy * cosY;
      return new Point(rx, -(ry * sinP + wz * cosP));
    };

    // Style-driven colors
    Color wallColor = b.Style switch
    {
      "timber" => Palette.Timber,
      "plaster" => Palette.Plaster,
      "stone" => Palette.Stone,
      "brick" => Palette.Brick,
      "wood" => Palette.Wood,
      _ => Palette.Stone
    };
    // Unknown styles get stone walls above and slate roofs here; stone and wood also share slate.
    Color roofColor = b.Style switch
    {
      "timber" => Palette.RoofThatch,
      "plaster" => Palette.RoofTile,
      "brick" => Palette.RoofTile,
      _ => Palette.RoofSlate
    };

    // Large contact shadow offset to the right and down (+x, +y)
    var shadow = new StreamGeometry();
    using (StreamGeometryContext sc = shadow.Open())
    {
      // The shadow is the footprint at ground level, shifted by 30% of the building height in +x
      // and 20% in +y, so taller buildings cast it farther. For example, Height 6 shifts it by 1.8
      // and 1.2.
      float sw = b.Height * 0.2f;
      float off = b.Height * 0.3f;
      Point s1 = L(b.X + off, b.Y + sw, 0f);
      Point s2 = L(b.X + b.W + off, b.Y + sw, 0f);
      Point s3 = L(b.X + b.W + off, b.Y + b.H + sw, 0f);
      Point s4 = L(b.X + off, b.Y + b.H + sw, 0f);

      sc.BeginFigure(s1, true, true);
      sc.LineTo(s2, true, false);
      sc.LineTo(s3, true, false);
      sc.LineTo(s4, true, false);
    }
    // Frozen once so that the three layers below can share the same geometry.
    shadow.Freeze();

    // Static soft shadow layers
    for (int layer = 0; layer < 3; layer++)
    {
      // Each layer is more transparent and shifted farther in drawing units: alphas 55, 41 and 27
      // at offsets (0,0), (0.6,0.4) and (1.2,0.8). Stacked, they give a darker core with a soft
      // edge.
      SolidColorBrush br = Palette.Brush(Color.FromArgb((byte)(55 - layer * 14), 0, 0, 0));
      var st = new TranslateTransform(layer * 0.6, layer * 0.4);
      var dgr = new DrawingGroup();
      dgr.Children.Add(new GeometryDrawing(br, null, shadow));
      dgr.Transform = st;
      dg.Children.Add(dgr);
    }

    // Walls
    DrawFace(dg, b, L, wallColor, roofColor, Face.N, b.W);
    // Only the walls on the low-y (north) and low-x (west) edges are drawn. Under L, lower x and y
    // map lower on screen, so these are the walls nearest the viewer. The length argument sets the
    // window spacing along each face.
    DrawFace(dg, b, L, wallColor, roofColor, Face.W, b.H);

    // Roofs
    DrawRoof(dg, b, L, roofColor, wallColor);

    // Chimneys for some
    if (b.Style == "brick" || b.Style == "plaster" || b.Name.Contains("Flagon"))
    {
      // Added after the roof so that it paints over the roof faces.
      DrawChimney(dg, b, L, wallColor);
    }

    // Freezing makes the whole drawing read-only, which WPF needs before it can be shared across
    // threads or reused under any transform.
    dg.Freeze();
    return art;
  }

  /// <summary>
  /// Names the two walls DrawFace can draw: N lies along y = b.Y and W along x = b.X.
  /// </summary>
  private enum Face { N, W }

  /// <summary>
  /// Draws one wall and everything on it, back to front: base quad, plinth band, windows, style
  /// trim (timber frame or course lines), then steps, door and lanterns on N only, and last the
  /// awning when the style or name asks for one. Details are pushed 0.05 to 0.12 outward from the
  /// wall plane (−y for N, −x for W) so that they sit in front of it.
  /// </summary>
  private static void DrawFace(DrawingGroup group, BuildingDef b,
                               Func<float, float, float, Point> L,
                               Color wallColor, Color roofColor,
                               Face face, float length)
  {
    // Get quad for the face
    Point a, c, d, e;
    // Corners run ground-left, ground-right, top-right, top-left, so the closed figure is a plain
    // quad with no crossing edges.
    if (face == Face.N)
    {
      a = L(b.X, b.Y, 0f);
      c = L(b.X + b.W, b.Y, 0f);
      d = L(b.X + b.W, b.Y, b.Height);
      e = L(b.X, b.Y, b.Height);
    }
    else
    {
      a = L(b.X, b.Y, 0f);
      c = L(b.X, b.Y + b.H, 0f);
      d = L(b.X, b.Y + b.H, b.Height);
      e = L(b.X, b.Y, b.Height);
    }

    // Shade based on angle
    float shade = face == Face.N ? 0.78f : 0.95f;

    // Wall face
    var baseB = Palette.Brush(Palette.Shade(wallColor, shade));
    // The fill above uses 0.78 on N and 0.95 on W, so the two visible walls look differently lit.
    // The outline is a thin, darker edge at 0.45.
    Pen basePen = Palette.Pen(Palette.Shade(wallColor, 0.45f), 0.03);
    var faceG = new StreamGeometry();
    using (StreamGeometryContext context = faceG.Open())
    {
      context.BeginFigure(a, true, true);
      context.LineTo(c, true, false);
      context.LineTo(d, true, false);
      context.LineTo(e, true, false);
    }
    faceG.Freeze();
    group.Children.Add(new GeometryDrawing(baseB, basePen, faceG));

    // Plinth
    {
      // The plinth is a darker band from height 0.05 to 0.55 along the base of the wall. Its
      // corners are listed as f, g, fh, h so that the figure goes round the band rather than
      // across it.
      Point f, g, h, fh;
      if (face == Face.N)
      {
        f = L(b.X, b.Y, 0.05f);
        g = L(b.X + b.W, b.Y, 0.05f);
        h = L(b.X, b.Y, 0.55f);
        fh = L(b.X + b.W, b.Y, 0.55f);
      }
      else
      {
        f = L(b.X, b.Y, 0.05f);
        g = L(b.X, b.Y + b.H, 0.05f);
        h = L(b.X, b.Y, 0.55f);
        fh = L(b.X, b.Y + b.H, 0.55f);
      }
      var plinthG = new StreamGeometry();
      using (StreamGeometryContext context = plinthG.Open())
      {
        context.BeginFigure(f, true, true);
        context.LineTo(g, true, false);
        context.LineTo(fh, true, false);
        context.LineTo(h, true, false);
      }
      plinthG.Freeze();
      group.Children.Add(new GeometryDrawing(
        Palette.Brush(Palette.Shade(wallColor, shade * 0.72f)), null, plinthG));

      // Windows
      int winCount = Math.Max(1, (int)(length / 3.4f));
      // Windows come about one per 3.4 units of wall, with at least one. A 10-unit face gets 2,
      // placed at t = 10/3 and 20/3, which splits the wall into equal gaps. The window size is
      // fixed whatever the wall length.
      float winW = 0.95f;
      float winH = 1.25f;
      // A second row is allowed only on walls at least 5.5 high.
      int rows = (b.Height >= 5.5f) ? 2 : 1;

      for (int r = 0; r < rows; r++)
      {
        float rowBottom = r == 0 ? 1.85f : 3.5f;

        // A row is skipped when its top would come within 0.4 of the eave. The first row needs a
        // height of at least 3.5 (1.85 + 1.25 + 0.4), so a 3-unit wall gets no windows. When a
        // second row is allowed (height 5.5 or more), its need of 3.5 + 1.25 + 0.4 = 5.15 is
        // always met.
        if (rowBottom + winH > b.Height - 0.4f) continue;

        for (int i = 0; i < winCount; i++)
        {
          // Window centers sit at equal fractions of the wall length, never at either end.
          float t = (i + 1f) * length / (winCount + 1f);
          float wx, wy;
          if (face == Face.N)
          {
            wx = b.X + t;
            wy = b.Y;
          }
          else
          {
            wx = b.X;
            wy = b.Y + t;
          }

          float half = winW * 0.5f;

          // The first pair of pane corners is at the bottom of the row (rowBottom) and the second
          // pair at its top (rowBottom + winH). The pane sits 0.05 in front of the wall.
          Point tl, tr, br, bl;
          if (face == Face.N)
          {
            tl = L(wx - half, wy - 0.05f, rowBottom);
            tr = L(wx + half, wy - 0.05f, rowBottom);
            br = L(wx + half, wy - 0.05f, rowBottom + winH);
            bl = L(wx - half, wy - 0.05f, rowBottom + winH);
          }
          else
          {
            tl = L(wx - 0.05f, wy - half, rowBottom);
            tr = L(wx - 0.05f, wy + half, rowBottom);
            br = L(wx - 0.05f, wy + half, rowBottom + winH);
            bl = L(wx - 0.05f, wy - half, rowBottom + winH);
          }

          var winG = new StreamGeometry();
          using (StreamGeometryContext context = winG.Open())
          {
            context.BeginFigure(tl, true, true);
            context.LineTo(tr, true, false);
            context.LineTo(br, true, false);
            context.LineTo(bl, true, false);
          }
          winG.Freeze();

          // Outer frame
          var frameG = new StreamGeometry();
          // The frame is the pane grown by 0.12 on each side and 0.08 at top and bottom, set 0.12
          // out from the wall. It is added before the glass so that the glass covers its middle
          // and only a rim shows.
          using (StreamGeometryContext context = frameG.Open())
          {
            const float rim = 0.12f;
            Point o1, o2, o3, o4;
            if (face == Face.N)
            {
              o1 = L(wx - half - rim, wy - 0.12f, rowBottom - 0.08f);
              o2 = L(wx + half + rim, wy - 0.12f, rowBottom - 0.08f);
              o3 = L(wx + half + rim, wy - 0.12f, rowBottom + winH + 0.08f);
              o4 = L(wx - half - rim, wy - 0.12f, rowBottom + winH + 0.08f);
            }
            else
            {
              o1 = L(wx - 0.12f, wy - half - rim, rowBottom - 0.08f);
              o2 = L(wx - 0.12f, wy + half + rim, rowBottom - 0.08f);
              o3 = L(wx - 0.12f, wy + half + rim, rowBottom + winH + 0.08f);
              o4 = L(wx - 0.12f, wy - half - rim, rowBottom + winH + 0.08f);
            }
            context.BeginFigure(o1, true, true);
            context.LineTo(o2, true, false);
            context.LineTo(o3, true, false);
            context.LineTo(o4, true, false);
          }
          frameG.Freeze();
          group.Children.Add(new GeometryDrawing(
            Palette.Brush(Palette.Shade(wallColor, shade * 0.6f)), null, frameG));

          // Glass
          SolidColorBrush glassFill = Palette.Brush(Color.FromArgb(200, 120, 160, 200));
          group.Children.Add(new GeometryDrawing(glassFill, null, winG));

          // Mullion
          Point midTop, midBottom;
          if (face == Face.N)
          {
            midTop = L(wx, wy - 0.05f, rowBottom);
            midBottom = L(wx, wy - 0.05f, rowBottom + winH);

            Point left = L(wx - half, wy - 0.05f, rowBottom + winH * 0.5f);
            Point right = L(wx + half, wy - 0.05f, rowBottom + winH * 0.5f);

            Pen winPen = Palette.Pen(Palette.Shade(wallColor, 0.4f), 0.025);
            // Mullion and transom share one geometry as two open, unfilled figures: a vertical
            // line through the pane center and a horizontal one at half its height.
            var vertG = new StreamGeometry();
            using (StreamGeometryContext context = vertG.Open())
            {
              context.BeginFigure(midTop, false, false);
              context.LineTo(midBottom, true, false);

              context.BeginFigure(left, false, false);
              context.LineTo(right, true, false);
            }
            vertG.Freeze();
            group.Children.Add(new GeometryDrawing(null, winPen, vertG));
          }
          else
          {
            midTop = L(wx - 0.05f, wy, rowBottom);
            midBottom = L(wx - 0.05f, wy, rowBottom + winH);

            Point left = L(wx - 0.05f, wy - half, rowBottom + winH * 0.5f);
            Point right = L(wx - 0.05f, wy + half, rowBottom + winH * 0.5f);

            Pen winPen = Palette.Pen(Palette.Shade(wallColor, 0.4f), 0.025);
            // The same cross as in the N branch, laid along y on the west wall.
            var vertG = new StreamGeometry();
            using (StreamGeometryContext context = vertG.Open())
            {
              context.BeginFigure(midTop, false, false);
              context.LineTo(midBottom, true, false);

              context.BeginFigure(left, false, false);
              context.LineTo(right, true, false);
            }
            vertG.Freeze();
            group.Children.Add(new GeometryDrawing(null, winPen, vertG));
          }
        }
      }
    }

    // Timber beams
    if (b.Style == "timber")
    {
      // Posts and rails share one geometry as open figures, stroked with a dark timber pen 0.08 in
      // front of the wall.
      Pen beam = Palette.Pen(Palette.Shade(Palette.Timber, 0.35f), 0.06);
      var beamG = new StreamGeometry();
      using (StreamGeometryContext context = beamG.Open())
      {
        // Three posts at t = 0, length/2 and length: both corners and the middle.
        for (int i = 0; i <= 2; i++)
        {
          float t = i * length / 2f;
          Point top, bottom;
          if (face == Face.N)
          {
            top = L(b.X + t, b.Y - 0.08f, b.Height);
            bottom = L(b.X + t, b.Y - 0.08f, 0f);
          }
          else
          {
            top = L(b.X - 0.08f, b.Y + t, b.Height);
            bottom = L(b.X - 0.08f, b.Y + t, 0f);
          }
          context.BeginFigure(bottom, false, false);
          context.LineTo(top, true, false);
        }

        // Rails at the ground, at 1.2, at 55% of the height and at the eave. For Height 4 that is
        // 0, 1.2, 2.2 and 4.
        foreach (float z in new float[] { 0f, 1.2f, b.Height * 0.55f, b.Height })
        {
          Point start, end;
          if (face == Face.N)
          {
            start = L(b.X, b.Y - 0.08f, z);
            end = L(b.X + b.W, b.Y - 0.08f, z);
          }
          else
          {
            start = L(b.X - 0.08f, b.Y, z);
            end = L(b.X - 0.08f, b.Y + b.H, z);
          }
          context.BeginFigure(start, false, false);
          context.LineTo(end, true, false);
        }
      }
      beamG.Freeze();
      group.Children.Add(new GeometryDrawing(null, beam, beamG));

      Pen bracePen = Palette.Pen(Palette.Shade(Palette.Timber, 0.4f), 0.04);
      // Two diagonal braces, one in each half of the wall, rising from 0.1 near the ground to half
      // the height and inset 0.15 from the corners.
      var braces = new StreamGeometry();
      using (StreamGeometryContext context = braces.Open())
      {
        if (face == Face.N)
        {
          context.BeginFigure(L(b.X + 0.15f, b.Y - 0.08f, 0.1f), false, false);
          context.LineTo(L(b.X + b.W * 0.45f, b.Y - 0.08f, b.Height * 0.5f), true, false);

          context.BeginFigure(L(b.X + b.W * 0.55f, b.Y - 0.08f, 0.1f), false, false);
          context.LineTo(L(b.X + b.W - 0.15f, b.Y - 0.08f, b.Height * 0.5f), true, false);
        }
        else
        {
          context.BeginFigure(L(b.X - 0.08f, b.Y + 0.15f, 0.1f), false, false);
          context.LineTo(L(b.X - 0.08f, b.Y + b.H * 0.45f, b.Height * 0.5f), true, false);

          context.BeginFigure(L(b.X - 0.08f, b.Y + b.H * 0.55f, 0.1f), false, false);
          context.LineTo(L(b.X - 0.08f, b.Y + b.H - 0.15f, b.Height * 0.5f), true, false);
        }
      }
      braces.Freeze();
      group.Children.Add(new GeometryDrawing(null, bracePen, braces));
    }

    // Stone course lines
    if (b.Style is "stone" or "brick")
    {
      // Course lines are spaced 0.55 apart for brick and 0.9 for stone.
      float courseH = b.Style == "brick" ? 0.55f : 0.9f;
      Pen coursePen = Palette.Pen(Palette.Shade(wallColor, 0.6f), 0.02);
      var courseG = new StreamGeometry();
      using (StreamGeometryContext context = courseG.Open())
      {
        // Lines start one course up and stop before Height - 0.3. A 4-high stone wall gets lines
        // at 0.9, 1.8, 2.7 and 3.6.
        for (float z = courseH; z < b.Height - 0.3f; z += courseH)
        {
          Point l, r;
          if (face == Face.N)
          {
            l = L(b.X, b.Y - 0.06f, z);
            r = L(b.X + b.W, b.Y - 0.06f, z);
          }
          else
          {
            l = L(b.X - 0.06f, b.Y, z);
            r = L(b.X - 0.06f, b.Y + b.H, z);
          }
          context.BeginFigure(l, false, false);
          context.LineTo(r, true, false);
        }
      }
      courseG.Freeze();
      group.Children.Add(new GeometryDrawing(null, coursePen, courseG));
    }

    // Front door
    if (face == Face.N)
    {
      // Door, steps and lanterns are centered on the N face at its midpoint in x.
      const float doorW = 1.35f, doorH = 2.25f;
      float mid = b.X + b.W * 0.5f;
      float fy = b.Y;
      // stone steps
      for (int li = 0; li < 2; li++)
      {
        // Two flat step slabs, each 0.22 deep. The first is 1.7 wide and starts 0.05 out from the
        // wall at ground level. The second is 1.55 wide, 0.18 farther out and 0.12 higher. Each is
        // one flat quad at its own height.
        float wd = doorW + 0.35f - li * 0.15f;
        const float dh = 0.22f;
        var lg = new StreamGeometry();
        using (StreamGeometryContext context = lg.Open())
        {
          Point b1 = L(mid - wd * 0.5f, fy - 0.05f - li * 0.18f, li * 0.12f);
          Point b2 = L(mid + wd * 0.5f, fy - 0.05f - li * 0.18f, li * 0.12f);
          Point b3 = L(mid + wd * 0.5f, fy - 0.05f - li * 0.18f - dh, li * 0.12f);
          Point b4 = L(mid - wd * 0.5f, fy - 0.05f - li * 0.18f - dh, li * 0.12f);

          context.BeginFigure(b1, true, true);
          context.LineTo(b2, true, false);
          context.LineTo(b3, true, false);
          context.LineTo(b4, true, false);
        }
        lg.Freeze();
        group.Children.Add(new GeometryDrawing(
          Palette.Brush(Palette.Shade(Palette.Stone, 0.85f)),
          Palette.Pen(Palette.StoneDark, 0.02), lg));
      }

      // Frame arch
      var frame = new StreamGeometry();
      // Door outline: a rectangle up to doorH - 0.4 (1.85), closed by an elliptical arc with radii
      // of half the door width and 0.4, so the arch reaches about doorH. It sits 0.12 in front of
      // the wall.
      using (StreamGeometryContext context = frame.Open())
      {
        float half = doorW * 0.5f;
        context.BeginFigure(L(mid - half, fy - 0.12f, 0f), true, true);
        context.LineTo(L(mid + half, fy - 0.12f, 0f), true, false);
        context.LineTo(L(mid + half, fy - 0.12f, doorH - 0.4f), true, false);
        // The arc ends at the top-left corner. Its size is in drawing units, not world units, and
        // closing the figure draws the left side back down to the start.
        context.ArcTo(L(mid - half, fy - 0.12f, doorH - 0.4f), new Size(half, 0.4f),
          0.0, false, SweepDirection.Counterclockwise, true, false);
      }
      frame.Freeze();
      SolidColorBrush woodFill = Palette.Brush(Palette.Shade(Palette.Wood, 0.7f));
      group.Children.Add(new GeometryDrawing(woodFill,
        Palette.Pen(Palette.Shade(Palette.Wood, 0.4f), 0.025), frame));

      // Planks
      Pen grainPen = Palette.Pen(Palette.Shade(Palette.Wood, 0.5f), 0.015);
      // Two vertical lines at 60% of the half-width on each side of center, from 0.2 up to doorH -
      // 0.6, plus one horizontal line at half the door height, inset 0.1 from the edges.
      var gg = new StreamGeometry();
      using (StreamGeometryContext context = gg.Open())
      {
        float half = doorW * 0.5f;
        context.BeginFigure(L(mid - half * 0.6f, fy - 0.12f, 0.2f), false, false);
        context.LineTo(L(mid - half * 0.6f, fy - 0.12f, doorH - 0.6f), true, false);

        context.BeginFigure(L(mid + half * 0.6f, fy - 0.12f, 0.2f), false, false);
        context.LineTo(L(mid + half * 0.6f, fy - 0.12f, doorH - 0.6f), true, false);

        context.BeginFigure(L(mid - half + 0.1f, fy - 0.12f, doorH * 0.5f), false, false);
        context.LineTo(L(mid + half - 0.1f, fy - 0.12f, doorH * 0.5f), true, false);
      }
      gg.Freeze();
      group.Children.Add(new GeometryDrawing(null, grainPen, gg));

      // Lanterns
      foreach (float side in new float[] { -1f, 1f })
      {
        // One lantern on each side of the door, 0.35 beyond its edge (1.025 from center), at 65%
        // of the door height, about 1.46.
        float offX = mid + side * (doorW * 0.5f + 0.35f);
        float offZ = doorH * 0.65f;
        SolidColorBrush halo = Palette.Brush(Color.FromArgb(110, 255, 200, 100));
        Point glowC = L(offX, fy - 0.25f, offZ);
        // The ellipse radii are in drawing units, so halo and bulb stay round after projection.
        // The half-transparent halo (radius 0.35) goes first and the opaque bulb (0.16) on top of
        // it.
        group.Children.Add(new GeometryDrawing(halo, null, new EllipseGeometry(glowC, 0.35, 0.35)));

        // Lantern glow
        SolidColorBrush gl = Palette.Brush(Color.FromArgb(255, 255, 220, 140));
        group.Children.Add(new GeometryDrawing(gl,
          Palette.Pen(Palette.Shade(Palette.Wood, 0.4f), 0.015), new EllipseGeometry(glowC, 0.16, 0.16)));

        // Bracket of the lantern
        var bg = new StreamGeometry();
        using (StreamGeometryContext context = bg.Open())
        {
          // The bracket runs from 0.12 in front of the wall, the plane of the door, out to the
          // lantern center 0.25 from the wall.
          context.BeginFigure(L(offX, fy - 0.12f, offZ), false, false);
          context.LineTo(L(offX, fy - 0.25f, offZ), true, false);
        }
        bg.Freeze();
        group.Children.Add(new GeometryDrawing(null,
          Palette.Pen(Palette.Shade(Palette.Wood, 0.4f), 0.02), bg));
      }
    }

    // Storefronts
    if (b.Style == "plaster" || b.Name.Contains("Flagon"))
    {
      // A quad hanging from the north edge at height 2.6 across the full width b.W, sloping 1.5
      // outward and 0.6 down.
      const float aw = 2.6f, sill = 1.5f;
      var awning = new StreamGeometry();
      using (StreamGeometryContext context = awning.Open())
      {
        Point l = L(b.X, b.Y - 0.05f, aw),
               r = L(b.X + b.W, b.Y - 0.05f, aw),
               s = L(b.X + b.W, b.Y - sill, aw - 0.6f),
               h = L(b.X, b.Y - sill, aw - 0.6f);
        context.BeginFigure(l, true, true);
        context.LineTo(r, true, false);
        context.LineTo(s, true, false);
        context.LineTo(h, true, false);
      }
      awning.Freeze();
      SolidColorBrush awFill = Palette.Brush(Color.FromRgb(200, 80, 58));
      group.Children.Add(new GeometryDrawing(awFill,
        Palette.Pen(Palette.Shade(Palette.Wood, 0.4f), 0.02), awning));

      // Stripes
      Pen awPen = Palette.Pen(Color.FromRgb(240, 232, 216), 0.04);
      var stripes = new StreamGeometry();
      using (StreamGeometryContext context = stripes.Open())
      {
        // Stripes every 0.7 along the awning, skipping both ends. W 5 gives count 7 and stripes at
        // 0.7 through 4.2, six in all; W under 1.4 gives none.
        int count = (int)(b.W / 0.7f);
        for (int i = 1; i < count; i++)
        {
          float t = i * 0.7f;
          context.BeginFigure(L(b.X + t, b.Y - 0.05f, aw), false, false);
          context.LineTo(L(b.X + t, b.Y - sill, aw - 0.6f), true, false);
        }
      }
      stripes.Freeze();
      group.Children.Add(new GeometryDrawing(null, awPen, stripes));
    }
  }

  private static void DrawRoof(DrawingGroup group, BuildingDef b,
                               Func<float, float, float, Point> L,
                               Color roofColor, Color wallColor)
  {
    // Roof height is 42% of the shorter side of the footprint, capped at 3.2. A 6 by 4 footprint
    // gives 1.68; 10 by 9 gives 3.78, cut to 3.2. Flat roofs do not use it.
    float rise = MathF.Min(b.W, b.H) * 0.42f;
    if (rise > 3.2f) rise = 3.2f;

    // One slab 0.15 above the walls, overhanging by 0.3 on every side.
    if (b.Roof == "flat")
    {
      const float e = 0.3f;
      var flatG = new StreamGeometry();
      using (StreamGeometryContext context = flatG.Open())
      {
        Point cornerOne = L(b.X - e, b.Y - e, b.Height + 0.15f);
        Point cornerTwo = L(b.X + b.W + e, b.Y - e, b.Height + 0.15f);
        Point cornerThree = L(b.X + b.W + e, b.Y + b.H + e, b.Height + 0.15f);
        Point cornerFour = L(b.X - e, b.Y + b.H + e, b.Height + 0.15f);

        context.BeginFigure(cornerOne, true, true);
        context.LineTo(cornerTwo, true, false);
        context.LineTo(cornerThree, true, false);
        context.LineTo(cornerFour, true, false);
      }
      flatG.Freeze();
      group.Children.Add(new GeometryDrawing(
        Palette.Brush(Palette.Shade(roofColor, 0.9f)),
        Palette.Pen(Palette.Shade(roofColor, 0.5f), 0.03), flatG));
    }
    else if (b.Roof is "hip" or "pyramid")
    {
      // Four triangles run from the eave corners (0.35 overhang at wall height) up to one peak
      // over the footprint center, rise above the walls.
      float zPeak = b.Height + rise;
      Point peak = L(b.X + b.W * 0.5f, b.Y + b.H * 0.5f, zPeak);
      float eaveZ = b.Height;
      Point p1 = L(b.X - 0.35f, b.Y - 0.35f, eaveZ);
      Point p2 = L(b.X + b.W + 0.35f, b.Y - 0.35f, eaveZ);
      Point p3 = L(b.X + b.W + 0.35f, b.Y + b.H + 0.35f, eaveZ);
      Point p4 = L(b.X - 0.35f, b.Y + b.H + 0.35f, eaveZ);

      // Each triangle carries the mean screen Y of its three corners as a depth key.
      List<(Point, Point, Point, float)> order = new()
    {
      (p1, p2, peak, (float)((p1.Y + p2.Y + peak.Y) / 3)),
      (p2, p3, peak, (float)((p2.Y + p3.Y + peak.Y) / 3)),
      (p3, p4, peak, (float)((p3.Y + p4.Y + peak.Y) / 3)),
      (p4, p1, peak, (float)((p4.Y + p1.Y + peak.Y) / 3))
    };
      // Sorted ascending, so the face highest on screen, which lies farthest back, is added first
      // and nearer faces paint over it; this painter's order stands in for a depth buffer.
      order.Sort((x, y) => x.Item4.CompareTo(y.Item4));

      foreach ((Point u, Point v, Point ap, _) in order)
      {
        var tri = new StreamGeometry();
        using (StreamGeometryContext context = tri.Open())
        {
          context.BeginFigure(u, true, true);
          context.LineTo(v, true, false);
          context.LineTo(ap, true, false);
        }
        tri.Freeze();
        group.Children.Add(new GeometryDrawing(
          Palette.Brush(Palette.Shade(roofColor, 0.85f)),
          Palette.Pen(Palette.Shade(roofColor, 0.5f), 0.02), tri));
      }

      // A finial: a short post 0.6 above the peak, topped by a ball of radius 0.12.
      Point finial = L(b.X + b.W * 0.5f, b.Y + b.H * 0.5f, zPeak + 0.6f);
      var fin = new StreamGeometry();
      using (StreamGeometryContext context = fin.Open())
      {
        context.BeginFigure(peak, false, false);
        context.LineTo(finial, true, false);
      }
      fin.Freeze();
      group.Children.Add(new GeometryDrawing(null,
        Palette.Pen(Palette.Shade(roofColor, 0.4f), 0.03), fin));
      group.Children.Add(new GeometryDrawing(
        Palette.Brush(Palette.Shade(roofColor, 0.7f)),
        null, new EllipseGeometry(finial, 0.12, 0.12)));
    }
    else
    {
      // Every other Roof value, not only a named gable, lands here. The ridge runs along the
      // longer side, and a square footprint takes the x direction. Its ends overhang by 0.35 like
      // the eaves and sit at wall height plus rise.
      bool ridgeAlongX = b.W >= b.H;
      Point endA, endB;
      if (ridgeAlongX)
      {
        endA = L(b.X - 0.35f, b.Y + b.H * 0.5f, b.Height + rise);
        endB = L(b.X + b.W + 0.35f, b.Y + b.H * 0.5f, b.Height + rise);
      }
      else
      {
        endA = L(b.X + b.W * 0.5f, b.Y - 0.35f, b.Height + rise);
        endB = L(b.X + b.W * 0.5f, b.Y + b.H + 0.35f, b.Height + rise);
      }

      Point p1, p2, p3, p4;
      float zE = b.Height;
      if (ridgeAlongX)
      {
        p1 = L(b.X - 0.35f, b.Y - 0.35f, zE);
        p2 = L(b.X + b.W + 0.35f, b.Y - 0.35f, zE);
        p3 = L(b.X + b.W + 0.35f, b.Y + b.H + 0.35f, zE);
        p4 = L(b.X - 0.35f, b.Y + b.H + 0.35f, zE);
      }
      else
      {
        // p1-p2 and p4-p3 run along the Y ridge, so the slopes face -X and +X and the gables
        // stand at both Y ends.
        p1 = L(b.X - 0.35f, b.Y - 0.35f, zE);
        p2 = L(b.X - 0.35f, b.Y + b.H + 0.35f, zE);
        p3 = L(b.X + b.W + 0.35f, b.Y + b.H + 0.35f, zE);
        p4 = L(b.X + b.W + 0.35f, b.Y - 0.35f, zE);
      }

      // Two sloped quads run from an eave edge up to the ridge, and two triangular gables join the
      // eave corners at each end of the ridge. With the ridge along x, slopeA faces −y and slopeB
      // faces +y.
      Point[] slopeA = { p1, p2, endB, endA };
      Point[] slopeB = { p4, p3, endB, endA };
      Point[] gableL = { p1, p4, endA };
      Point[] gableR = { p2, p3, endB };

      var order = new List<(Point[] poly, bool isGable)>
      {
        (slopeA, false), (slopeB, false), (gableL, true), (gableR, true)
      };
      // Ordered by mean screen Y like the hip faces, so farther polygons are painted first.
      // OrderBy is stable, so ties keep the listed order.
      foreach ((Point[] poly, bool gable) in order.OrderBy(
        p =>
        {
          float sum = 0;
          foreach (Point pt in p.poly) sum += (float)pt.Y;
          return sum / p.poly.Length;
        }).ToList())
      {
        var polyG = new StreamGeometry();
        using (StreamGeometryContext context = polyG.Open())
        {
          context.BeginFigure(poly[0], true, true);
          for (int i = 1; i < poly.Length; i++) context.LineTo(poly[i], true, false);
        }
        polyG.Freeze();
        // Gables take the wall color and slopes the roof color; both get the dark roof outline.
        SolidColorBrush fill = gable
          ? Palette.Brush(Palette.Shade(wallColor, 0.85f))
          : Palette.Brush(Palette.Shade(roofColor, 0.85f));
        group.Children.Add(new GeometryDrawing(fill,
          Palette.Pen(Palette.Shade(roofColor, 0.5f), 0.02), polyG));
      }

      // Ridge beam
      var ridge = new StreamGeometry();
      // The ridge line is added after the faces, so it is drawn over their shared edge.
      using (StreamGeometryContext context = ridge.Open())
      {
        context.BeginFigure(endA, false, false);
        context.LineTo(endB, true, false);
      }
      ridge.Freeze();
      group.Children.Add(new GeometryDrawing(null,
        Palette.Pen(Palette.Shade(roofColor, 0.4f), 0.04), ridge));

      Pen sh = Palette.Pen(Palette.Shade(roofColor, 0.6f), 0.015);
      var shingles = new StreamGeometry();
      using (StreamGeometryContext context = shingles.Open())
      {
        const int rows = 6;
        // Five shingle lines on slopeB only, at t = 1/6 through 5/6 from the eave edge toward the
        // ridge; row 3 lies halfway.
        for (int row = 1; row < rows; row++)
        {
          float t = (float)row / rows;
          Point l1 = slopeB[0];
          Point r1 = slopeB[1];
          Point l2 = slopeB[3];
          Point r2 = slopeB[2];

          // Interpolating projected points is exact because L is affine, so each line matches the
          // projection of the same line in world space.
          Point left = new Point(l1.X + (l2.X - l1.X) * t, l1.Y + (l2.Y - l1.Y) * t);
          Point right = new Point(r1.X + (r2.X - r1.X) * t, r1.Y + (r2.Y - r1.Y) * t);
          context.BeginFigure(left, false, false);
          context.LineTo(right, true, false);
        }
      }
      shingles.Freeze();
      group.Children.Add(new GeometryDrawing(null, sh, shingles));
    }
  }

  /// <summary>
  /// Brick chimney: two side faces and a cap.
  /// </summary>
  private static void DrawChimney(DrawingGroup group, BuildingDef b,
                                  Func<float, float, float, Point> L, Color wallColor)
  {
    // A 0.9 by 0.9 stack with its corner at 75% along x and 35% along y of the footprint. It rises
    // from just above the eave (Height + 0.1) to 1.6 higher and uses brick colors whatever the
    // wall style.
    float cx = b.X + b.W * 0.75f, cy = b.Y + b.H * 0.35f;
    const float pw = 0.9f, ph = 0.9f;
    float ch = b.Height + 0.1f, ct = ch + 1.6f;

    var north = new StreamGeometry();
    using (var context = north.Open())
    {
      context.BeginFigure(L(cx, cy, ch), true, true);
      context.LineTo(L(cx + pw, cy, ch), true, false);
      context.LineTo(L(cx + pw, cy, ct), true, false);
      context.LineTo(L(cx, cy, ct), true, false);
    }
    north.Freeze();
    group.Children.Add(new GeometryDrawing(
      Palette.Brush(Palette.Shade(Palette.Brick, 0.85f)),
      Palette.Pen(Palette.Shade(Palette.Brick, 0.5f), 0.02), north));

    // Only the north and west sides are drawn, as with the walls; here west is shaded darker (0.7)
    // than north (0.85).
    var west = new StreamGeometry();
    using (var context = west.Open())
    {
      context.BeginFigure(L(cx, cy, ch), true, true);
      context.LineTo(L(cx, cy + ph, ch), true, false);
      context.LineTo(L(cx, cy + ph, ct), true, false);
      context.LineTo(L(cx, cy, ct), true, false);
    }
    west.Freeze();
    group.Children.Add(new GeometryDrawing(
      Palette.Brush(Palette.Shade(Palette.Brick, 0.7f)),
      Palette.Pen(Palette.Shade(Palette.Brick, 0.5f), 0.02), west));

    // The cap is added last at the top height, so it covers the upper edges of both sides.
    var cap = new StreamGeometry();
    using (var context = cap.Open())
    {
      context.BeginFigure(L(cx, cy, ct), true, true);
      context.LineTo(L(cx + pw, cy, ct), true, false);
      context.LineTo(L(cx + pw, cy + ph, ct), true, false);
      context.LineTo(L(cx, cy + ph, ct), true, false);
    }
    cap.Freeze();
    group.Children.Add(new GeometryDrawing(
      Palette.Brush(Palette.Shade(Palette.Brick, 0.95f)), null, cap));
  }
}
