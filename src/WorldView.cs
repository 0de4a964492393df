/*
 * Draws a tilted 2.5D view of a game map with WPF's DrawingContext whenever the element renders.
 * OnRender first makes sure the building and prop art is cached for the current Map, passes the
 * element's size to the camera, and fills the background. It then draws the ground layers in world
 * space through one affine matrix. Next come buildings, props, remote players and the local
 * player, sorted by camera depth, then the fountain above all of them, a screen vignette and an
 * optional debug line. Cached art is keyed on the Map reference, and all text goes through
 * TextCache, whose DPI is refreshed at most once a second.
 */
using System.Windows;
using System.Windows.Media;
using Mmo.Shared;

namespace Mmo.Client;

public sealed class WorldView : FrameworkElement
{
    public Camera? Camera { get; set; }
    public GameMap Map { get; set; } = Maps.Emberfall;
    public GameController? Controller { get; set; }
    public bool Debug { get; set; }
    public TextCache TextCache { get; } = new();

    /// <summary>
    /// Art for the buildings and non-fountain decorations of the map in _builtFor. It is replaced
    /// as a whole by EnsureArt and never edited in place.
    /// </summary>
    private List<BuildingArt> _buildings = new();
    private List<PropArt> _props = new();
    /// <summary>
    /// Compared by reference, so the cached art is rebuilt when a different GameMap object is
    /// assigned to Map, even one with equal contents.
    /// </summary>
    private GameMap? _builtFor;

    private static readonly Typeface _typeface = new("Segoe UI");
    private static readonly Typeface _typefaceBold = new(new FontFamily("Segoe UI"), FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
    /// <summary>
    /// MinValue makes the first render refresh the DPI, because the elapsed time is then far over
    /// one second.
    /// </summary>
    private DateTime _lastDpiCheck = DateTime.MinValue;

    public WorldView()
    {
        // Sprites, name plates and bubbles near the edges can extend past the element, and this
        // cuts them off at its bounds.
        ClipToBounds = true;
        IsHitTestVisible = true;
    }

    /// <summary>
    /// Called at the start of every render. The work is done only on the first render and after Map
    /// points to a new object.
    /// </summary>
    private void EnsureArt()
    {
        if (ReferenceEquals(_builtFor, Map)) return;
        _buildings = Map.Buildings.Select(b => BuildingArt.Build(b, Map)).ToList();
        // Fountains are left out here because OnRender draws them separately with animation after
        // the sorted scene.
        _props = Map.Decorations.Where(d => d.Kind != "fountain").Select(d => PropArt.Build(d)).ToList();
        _builtFor = Map;
    }

    protected override void OnRender(DrawingContext dc)
    {
        EnsureArt();
        var cam = Camera;
        // With no camera nothing is drawn, not even the background.
        if (cam is null) return;
        double w = ActualWidth, h = ActualHeight;
        // A zero-sized element returns before SetViewport, so the camera never receives a zero
        // viewport.
        if (w <= 0 || h <= 0) return;
        // Called before DrawGround, which reads ViewportW and ViewportH back from the camera.
        cam.SetViewport(w, h);

        if (DateTime.UtcNow - _lastDpiCheck > TimeSpan.FromSeconds(1))
        {
            _lastDpiCheck = DateTime.UtcNow;
            TextCache.SetDpi(VisualTreeHelper.GetDpi(this).PixelsPerDip);
        }

        // Background
        dc.DrawRectangle(Palette.Brush(Palette.Night), null, new Rect(0, 0, w, h));

        // Ground
        DrawGround(dc, cam);

        // Collect drawable entries with depth sort
        var entries = new List<SceneEntry>(64 + _buildings.Count + _props.Count);
        // Subtracting 0.5 makes a building draw over characters just in front of its anchor. With
        // anchor depth 10 the entry gets 9.5, so a player at depth 9.8 sorts earlier and ends up
        // behind the building.
        foreach (var b in _buildings)
            entries.Add(new SceneEntry(cam.DepthOf(b.Anchor.X, b.Anchor.Y) - 0.5f, 0, b));
        foreach (var p in _props)
            entries.Add(new SceneEntry(cam.DepthOf(p.Anchor.X, p.Anchor.Y), 1, p));
        // Kind 2 covers both remote players and the local player. For the local player the
        // controller itself is stored as Obj, and the switch below tells the two apart by type.
        if (Controller is not null)
        {
            foreach (var p in Controller.Players.Values)
                entries.Add(new SceneEntry(cam.DepthOf(p.RenderPos.X, p.RenderPos.Y), 2, p));
            entries.Add(new SceneEntry(cam.DepthOf(Controller.SelfPos.X, Controller.SelfPos.Y), 2, Controller));
        }
        // Sorted in descending order, so larger depths are painted first and smaller depths are
        // painted over them.
        entries.Sort((a, b) => b.Depth.CompareTo(a.Depth));

        foreach (var entry in entries)
        {
            switch (entry.Kind)
            {
                case 0: DrawBuilding(dc, cam, (BuildingArt)entry.Obj); break;
                case 1: DrawProp(dc, cam, (PropArt)entry.Obj); break;
                // Remote players pass isSelf false and the local player passes true, which selects
                // the gold name colour in DrawCharacter.
                case 2:
                    if (entry.Obj is RemotePlayer rp)
                        DrawCharacter(dc, cam, rp.Id, rp.Name, rp.Appearance, rp.RenderPos, rp.RenderFacing, rp.Moving, rp.AnimTime, false, rp.BubbleText, rp.BubbleExpiry);
                    else if (entry.Obj is GameController gc)
                        DrawCharacter(dc, cam, gc.SelfId, gc.SelfName, gc.SelfAppearance, gc.SelfPos, gc.SelfFacing, gc.SelfMoving, gc.SelfAnimTime, true, gc.SelfBubbleText, gc.SelfBubbleExpiry);
                    break;
            }
        }

        // Fountain (animated)
        var fountain = Map.Decorations.FirstOrDefault(d => d.Kind == "fountain");
        // Drawn after every sorted entry, so the fountain appears above any building, prop or
        // character that overlaps it on screen.
        if (fountain is not null) DrawFountain(dc, cam, fountain, DateTime.UtcNow);

        // Atmospheric overlays
        DrawVignette(dc, w, h);

        // Drawn last so the debug text is not darkened by the vignette.
        if (Debug) DrawDebug(dc, cam, w, h);
    }

    private void DrawGround(DrawingContext dc, Camera cam)
    {
        double w = cam.ViewportW, h = cam.ViewportH;

        // Ground plane rendered as a geometry-group brush with diamond transform.
        // Build a transform that maps world [0..Width, 0..Height] -> screen diag-projection.
        var m = new System.Windows.Media.Matrix();
        // WPF maps a point as x' = x*M11 + y*M21 + OffsetX and y' = x*M12 + y*M22 + OffsetY. With
        // CosYaw 1 and SinYaw 0 this becomes x' = Zoom*x, y' = -Zoom*SinPitch*y, so world y grows
        // upward on screen and is squashed by the pitch.
        m.M11 = cam.Zoom * cam.CosYaw;
        m.M12 = (-cam.Zoom * cam.SinPitch * cam.SinYaw);
        m.M21 = -cam.Zoom * cam.SinYaw;
        m.M22 = (-cam.Zoom * cam.SinPitch * cam.CosYaw);
        // CenterOffsetX and CenterOffsetY read M11..M22, so they must run after those are set.
        // Together they map world (CenterX, CenterY) to screen (ViewportW / 2, ViewportH * AnchorFrac).
        m.OffsetX = CenterOffsetX(cam, m);
        // Example: viewport 800x600, AnchorFrac 0.6, Zoom 10, SinPitch 0.5, yaw 0, center (50,40).
        // OffsetX = 400 - 500 = -100 and OffsetY = 360 + 200 = 560, so world (50,40) lands on
        // screen (400,360).
        m.OffsetY = CenterOffsetY(cam, m);
        // Everything up to the matching Pop is drawn in world units. This is why the tile brushes
        // below use absolute viewports measured in world units.
        dc.PushTransform(new MatrixTransform(m));

        var grass = CreateGrassBrush();
        dc.DrawRectangle(grass, null, new Rect(0, 0, Map.Width, Map.Height));

        // Roads
        foreach (var rd in Map.Roads)
        {
            // Only dirt roads use the tiled dirt texture. Every other road kind is filled with the
            // flat cobble colour, unlike plazas, which use the tiled cobble brush.
            Brush b = rd.Kind == "dirt" ? CreateDirtBrush() : Palette.Brush(Palette.Cobble);
            dc.DrawRectangle(b, null, new Rect(rd.X, rd.Y, rd.W, rd.H));
        }

        // Plazas (cobblestone circles)
        var cobble = CreateCobbleBrush();
        foreach (var pz in Map.Plazas)
        {
            var geom = new EllipseGeometry(new Point(pz.X, pz.Y), pz.R, pz.R);
            dc.DrawGeometry(cobble, null, geom);
        }

        // Shore (lighter ground-coloured rim)
        foreach (var wt in Map.Water)
        {
            // The rim reaches 1.1 world units past each side of the water rectangle.
            var shoreRect = new Rect(wt.X - 1.1f, wt.Y - 1.1f, wt.W + 2.2f, wt.H + 2.2f);
            // Every sand rim is drawn in its own pass before any water, so a rim never covers a
            // neighbouring water body that overlaps it.
            dc.DrawRectangle(Palette.Brush(Palette.Sand), null, shoreRect);
        }

        // Water
        foreach (var wt in Map.Water)
        {
            // Water rect with gradient
            var rc = new Rect(wt.X, wt.Y, wt.W, wt.H);
            var grad = new LinearGradientBrush(Palette.WaterShallow, Palette.WaterDeep,
                new Point(0, 0), new Point(1, 1));
            grad.Freeze();
            dc.DrawRectangle(grad, null, rc);
            // Subtle highlight ellipses
            var t = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
            for (int i = 0; i < 4; i++)
            {
                // Sin*0.5+0.5 stays within 0..1, so each of the four highlights wanders inside its
                // water rectangle. Their different phases per index keep them apart.
                float hx = wt.X + (float)((Math.Sin(t * 0.7 + i * 1.3) * 0.5 + 0.5) * wt.W);
                float hy = wt.Y + (float)((Math.Cos(t * 0.5 + i * 0.9) * 0.5 + 0.5) * wt.H);
                var hBrush = Palette.Brush(Color.FromArgb(90, 255, 255, 255));
                dc.DrawEllipse(hBrush, null, new Point(hx, hy), 1.6, 0.9);
            }
        }

        // Ends the world transform, so the vignette below is sized in screen pixels. It is drawn
        // under the buildings and characters and so darkens only the ground.
        dc.Pop();

        // Warm vignette around the world edges (subtle)
        var vig = new RadialGradientBrush()
        {
            GradientOrigin = new Point(0.5, 0.5),
            Center = new Point(0.5, 0.5),
            RadiusX = 0.72,
            RadiusY = 0.72,
        };
        vig.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 0.55));
        vig.GradientStops.Add(new GradientStop(Color.FromArgb(180, 5, 6, 10), 1.0));
        vig.Freeze();
        dc.DrawRectangle(vig, null, new Rect(0, 0, w, h));
    }

    /// <summary>
    /// Solves x' = ViewportW/2 for the world point (CenterX, CenterY) using the matrix's linear
    /// terms.
    /// </summary>
    private static double CenterOffsetX(Camera cam, System.Windows.Media.Matrix m) =>
        cam.ViewportW * 0.5 - cam.CenterX * m.M11 - cam.CenterY * m.M21;

    private static double CenterOffsetY(Camera cam, System.Windows.Media.Matrix m) =>
        cam.ViewportH * cam.AnchorFrac - cam.CenterX * m.M12 - cam.CenterY * m.M22;

    private static DrawingBrush CreateGrassBrush()
    {
        // Tile: 5x5 world units (one world tile)
        var geo = new GeometryGroup();
        // Subtle blades
        for (int i = 0; i < 18; i++)
        {
            // Pseudo-random blade positions from modular steps, each in 0..4.9 inside the 5-unit
            // tile. For example, i = 1 gives (3.7, 2.3).
            double rx = (i * 37 % 50) / 10.0;
            double ry = (i * 73 % 50) / 10.0;
            geo.Children.Add(new EllipseGeometry(new Point(rx, ry), 0.08, 0.12));
        }
        // The drawing given to this constructor is replaced by baseBrush on the assignment further
        // down, so what gets painted is the dark base plus the translucent blades.
        var tile = new DrawingBrush(new GeometryDrawing(Palette.Brush(Palette.GrassLight), null, geo))
        {
            Viewport = new Rect(0, 0, 5, 5),
            ViewportUnits = BrushMappingMode.Absolute,
            TileMode = TileMode.Tile,
            Transform = new ScaleTransform(1, 1),
        };
        var baseBrush = new DrawingGroup();
        // The base square overhangs the 5x5 tile by 0.08 on every side.
        baseBrush.Children.Add(new GeometryDrawing(Palette.Brush(Palette.GrassDeep), null,
            new RectangleGeometry(new Rect(-0.08, -0.08, 5 + 0.16, 5 + 0.16))));
        baseBrush.Children.Add(new GeometryDrawing(Palette.Brush(Color.FromArgb(120, 79, 138, 72)), null, geo));
        tile.Drawing = baseBrush;
        tile.Freeze();
        return tile;
    }

    private static DrawingBrush CreateDirtBrush()
    {
        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing(Palette.Brush(Palette.Dirt), null,
            new RectangleGeometry(new Rect(-0.08, -0.08, 4 + 0.16, 4 + 0.16))));
        var spotGeo = new GeometryGroup();
        for (int i = 0; i < 24; i++)
        {
            // 24 dark specks spread over the 4-unit tile, each coordinate in 0..3.9.
            double x = (i * 41 % 40) / 10.0;
            double y = (i * 67 % 40) / 10.0;
            spotGeo.Children.Add(new EllipseGeometry(new Point(x, y), 0.06, 0.05));
        }
        group.Children.Add(new GeometryDrawing(Palette.Brush(Color.FromArgb(90, 60, 40, 24)), null, spotGeo));
        var tile = new DrawingBrush(group)
        {
            Viewport = new Rect(0, 0, 4, 4),
            ViewportUnits = BrushMappingMode.Absolute,
            TileMode = TileMode.Tile,
        };
        tile.Freeze();
        return tile;
    }

    private static DrawingBrush CreateCobbleBrush()
    {
        var group = new DrawingGroup();
        group.Children.Add(new GeometryDrawing(Palette.Brush(Palette.CobbleDark), null,
            new RectangleGeometry(new Rect(-0.08, -0.08, 3 + 0.16, 3 + 0.16))));
        for (int i = 0; i < 6; i++)
        {
            // Six stones in three columns and two rows: x = 0.15, 1.15, 2.15 and y = 0.15, 1.65,
            // each 0.7 by 0.6 with 0.18 corner radius, over a dark mortar square.
            double x = (i % 3) * 1.0 + 0.15;
            double y = (i / 3) * 1.5 + 0.15;
            var sq = RoundedRect(new Rect(x, y, 0.7, 0.6), 0.18, 0.18);
            group.Children.Add(new GeometryDrawing(Palette.Brush(Palette.Cobble), null, sq));
        }
        var tile = new DrawingBrush(group)
        {
            Viewport = new Rect(0, 0, 3, 3),
            ViewportUnits = BrushMappingMode.Absolute,
            TileMode = TileMode.Tile,
        };
        tile.Freeze();
        return tile;
    }

    private void DrawBuilding(DrawingContext dc, Camera cam, BuildingArt art)
    {
        // Building art is laid out around its own origin. It is moved to the projected ground
        // anchor and scaled by zoom, and the two Pops undo both pushes in reverse order.
        var anchor = cam.WorldToScreen(art.Anchor.X, art.Anchor.Y, 0);
        dc.PushTransform(new TranslateTransform(anchor.X, anchor.Y));
        dc.PushTransform(new ScaleTransform(cam.Zoom, cam.Zoom));
        dc.DrawDrawing(art.Group);
        dc.Pop();
        dc.Pop();
    }

    private void DrawProp(DrawingContext dc, Camera cam, PropArt art)
    {
        var anchor = cam.WorldToScreen(art.Anchor.X, art.Anchor.Y, 0);
        dc.PushTransform(new TranslateTransform(anchor.X, anchor.Y));
        // Same as buildings, plus a per-prop size multiplier applied on top of zoom.
        dc.PushTransform(new ScaleTransform(cam.Zoom * art.Scale, cam.Zoom * art.Scale));
        dc.DrawDrawing(art.Group);
        dc.Pop();
        dc.Pop();
    }

    private void DrawCharacter(DrawingContext dc, Camera cam, int id, string name, string appearance,
        Vec2 pos, float facing, bool moving, float animTime, bool isSelf, string? bubble, double bubbleExpiry)
    {
        var anchor = cam.WorldToScreen(pos.X, pos.Y, 0);
        double scale = cam.Zoom;
        // The sprite is 2.35 world units tall, shortened by CosPitch as the view tilts.
        double spriteHeight = 2.35 * scale * cam.CosPitch;

        // Choose animation direction from facing vs camera.
        var forward = new Vec2(MathF.Cos(facing), MathF.Sin(facing));
        int dir = CharacterRenderer.DirectionFrom(forward, cam);
        // Moving characters step through four frames at 7.5 per second; idle ones stay on frame 0.
        // For example, animTime 0.5 gives 3.75, so frame 3.
        int frame = moving ? (int)((animTime * 7.5f)) % 4 : 0;

        var sheet = SpriteLibrary.GetSheet(appearance);
        var (cellWDevice, cellHDevice) = SpriteLibrary.CellSize(appearance);
        // Scales the sheet cell so its height equals spriteHeight. The same factor is applied to
        // the width, which keeps the cell's aspect ratio.
        double pixelScale = spriteHeight / cellHDevice;
        double cellW = cellWDevice * pixelScale;
        double cellH = cellHDevice * pixelScale;

        double x = anchor.X - cellW * 0.5;
        // The sprite's bottom edge sits 4 pixels below the ground anchor, and it is centred
        // horizontally on it.
        double y = anchor.Y - cellH + 4;

        // Shadow
        double shadowW = 0.55 * scale;
        // The shadow is a ground ellipse 0.55 zoom wide, flattened by SinPitch and centred 2
        // pixels below the anchor.
        double shadowH = shadowW * cam.SinPitch;
        var shadowBrush = Palette.Brush(Color.FromArgb(95, 0, 0, 0));
        dc.DrawEllipse(shadowBrush, null,
            new Point(anchor.X, anchor.Y + 2), shadowW, shadowH);

        // Sprite frame
        var crop = SpriteLibrary.GetFrame(appearance, dir, frame);
        dc.DrawImage(crop, new Rect(x, y, cellW, cellH));

        // Name plate
        double plateY = y - 4;
        var color = isSelf ? Palette.Gold : Colors.White;
        var formatted = TextCache.Get(name, 12.5, color, FontWeights.SemiBold, _typeface);
        double textX = anchor.X - formatted.Width * 0.5;
        double textY = plateY - formatted.Height;
        for (int ox = -1; ox <= 1; ox++)
            for (int oy = -1; oy <= 1; oy++)
                if (ox != 0 || oy != 0)
                    dc.DrawText(formatted, new Point(textX + ox, textY + oy));
        // The black copies go on the same eight one-pixel offsets after the coloured ones, so the
        // ring around the centred label shows black.
        var black = TextCache.Get(name, 12.5, Colors.Black, FontWeights.SemiBold, _typeface);
        for (int ox = -1; ox <= 1; ox++)
            for (int oy = -1; oy <= 1; oy++)
                if (ox != 0 || oy != 0)
                    dc.DrawText(black, new Point(textX + ox, textY + oy));
        dc.DrawText(formatted, new Point(textX, textY));

        // Speech bubble
        double now = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        // bubbleExpiry is compared with Unix-epoch seconds, so the bubble disappears once that
        // moment passes.
        if (!string.IsNullOrEmpty(bubble) && now < bubbleExpiry)
        {
            // The bubble's bottom edge is 6 pixels above the name, and its tail spans that gap.
            DrawBubble(dc, anchor.X, textY - 6, bubble!);
        }
    }

    private void DrawBubble(DrawingContext dc, double cx, double topY, string text)
    {
        var formatted = TextCache.Get(text, 12, Colors.White, FontWeights.Normal, _typeface);
        var wrapped = WrapText(text, 200, formatted, TextCache, _typeface);
        double lineH = 15;
        // Each wrapped line is measured at the same size, weight and typeface used to draw it.
        double w = wrapped.Count == 0 ? 0 : wrapped.Max(l => TextCache.Get(l, 12, Colors.White, FontWeights.Normal, _typeface).Width);
        // Adds 16 pixels of padding and clamps to 40..200. A widest line of 60 gives 76, and one
        // of 10 gives 40.
        w = Math.Max(40, Math.Min(200, w + 16));
        // 15 pixels per line plus 10 of vertical padding. The text starts 5 pixels below the top.
        double h = wrapped.Count * lineH + 10;
        double bx = cx - w * 0.5;
        double by = topY - h;
        var rect = new Rect(bx, by, w, h);
        var bg = Palette.Brush(Color.FromArgb(220, 12, 16, 24));
        var pen = Palette.Pen(Color.FromArgb(160, 255, 255, 255), 1);
        dc.DrawRoundedRectangle(bg, pen, rect, 8, 8);
        // Small tail
        var tailGeo = new StreamGeometry();
        using (var ctx = tailGeo.Open())
        {
            // A filled triangle 12 pixels wide whose tip points 6 pixels below the box, centred on
            // cx.
            ctx.BeginFigure(new Point(cx - 6, by + h), true, true);
            ctx.LineTo(new Point(cx, by + h + 6), true, false);
            ctx.LineTo(new Point(cx + 6, by + h), true, false);
        }
        tailGeo.Freeze();
        dc.DrawGeometry(bg, pen, tailGeo);

        for (int i = 0; i < wrapped.Count; i++)
        {
            var ft = TextCache.Get(wrapped[i], 12, Colors.White, FontWeights.Normal, _typeface);
            dc.DrawText(ft, new Point(cx - ft.Width * 0.5, by + 5 + i * lineH));
        }
    }

    /// <summary>
    /// Greedy word wrap at 12 pt. A word joins the current line if the result fits within maxWidth,
    /// otherwise it starts a new line. Text is split only on spaces, so other whitespace stays
    /// inside words.
    /// </summary>
    private static List<string> WrapText(string text, double maxWidth, FormattedText sample, TextCache cache, Typeface tf)
    {
        var list = new List<string>();
        var words = text.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        string current = "";
        foreach (var word in words)
        {
            string test = string.IsNullOrEmpty(current) ? word : current + " " + word;
            // When the current line is empty the word is taken even if it is wider than maxWidth.
            // An oversized word therefore gets a line of its own and is never broken.
            if (cache.Get(test, 12, Colors.White, FontWeights.Normal, tf).Width <= maxWidth || string.IsNullOrEmpty(current))
                current = test;
            else
            {
                list.Add(current);
                current = word;
            }
        }
        if (!string.IsNullOrEmpty(current)) list.Add(current);
        // Text with no words still yields one empty line, so the caller's count and Max work on a
        // non-empty list.
        if (list.Count == 0) list.Add("");
        return list;
    }

    private void DrawFountain(DrawingContext dc, Camera cam, DecorationDef def, DateTime now)
    {
        var anchor = cam.WorldToScreen(def.X, def.Y, 0);
        double scale = cam.Zoom;
        // The fountain radius is 3.6 world units. The rim draws at 1.05 of it and the water at
        // 0.92, so a stone band shows between them.
        double radius = 3.6 * scale;

        // Outer stone ring - ellipse in ground plane (perspective)
        var ringBrush = Palette.Brush(Palette.Stone);
        // The vertical radius is flattened by SinPitch.
        dc.DrawEllipse(ringBrush, Palette.Pen(Palette.StoneDark, 1.5), anchor, radius * 1.05, radius * 1.05 * cam.SinPitch);
        // Water fill (visible from above)
        var waterBrush = Palette.Brush(Palette.WaterShallow);
        dc.DrawEllipse(waterBrush, null, anchor, radius * 0.92, radius * 0.92 * cam.SinPitch);

        // Center post + basin (vertical)
        var postAnchor = cam.WorldToScreen(def.X, def.Y, 3.2f);
        dc.DrawLine(Palette.Pen(Palette.StoneDark, Math.Max(1, scale * 0.12)), anchor, postAnchor);
        dc.DrawEllipse(ringBrush, null, postAnchor, radius * 0.35, radius * 0.35 * cam.SinPitch);

        // Animated water drops orbiting the post (purely cosmetic)
        var t = (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
        for (int i = 0; i < 10; i++)
        {
            // 0.628 is about a tenth of a full turn, so the ten drops are spread evenly around the
            // circle while it rotates.
            double ang = t * 2.2 + i * 0.628;
            // The orbit radius pulses between 0.4 and 1.0 of 0.6 zoom.
            double r = 0.6 * scale * (0.4 + 0.6 * (Math.Sin(t * 3.0 + i) + 1) * 0.5);
            var dx = anchor.X + Math.Cos(ang) * r;
            // Each drop is lifted above the ground anchor by (1.5 ± 0.6) zoom, scaled by CosPitch
            // and halved, so the drops bob up and down.
            var dy = anchor.Y - Math.Sin(ang) * r * cam.SinPitch - (1.5 + Math.Sin(t * 4 + i) * 0.6) * scale * cam.CosPitch * 0.5;
            var dropBrush = Palette.Brush(Color.FromArgb(170, 200, 230, 255));
            double rr = Math.Max(1, scale * 0.05);
            dc.DrawEllipse(dropBrush, null, new Point(dx, dy), rr, rr);
        }
    }

    private void DrawVignette(DrawingContext dc, double w, double h)
    {
        // Relative to the element's size: fully clear out to 62% of the radius, darkening to alpha
        // 150 at the edge. The corners lie at about 0.91 of the radius, roughly three quarters of
        // the way into that fade.
        var vig = new RadialGradientBrush()
        {
            GradientOrigin = new Point(0.5, 0.5),
            Center = new Point(0.5, 0.5),
            RadiusX = 0.78,
            RadiusY = 0.78,
            MappingMode = BrushMappingMode.RelativeToBoundingBox,
        };
        vig.GradientStops.Add(new GradientStop(Color.FromArgb(0, 0, 0, 0), 0.62));
        vig.GradientStops.Add(new GradientStop(Color.FromArgb(150, 0, 0, 0), 1.0));
        vig.Freeze();
        dc.DrawRectangle(vig, null, new Rect(0, 0, w, h));
    }

    private void DrawDebug(DrawingContext dc, Camera cam, double w, double h)
    {
        var lines = new[]
        {
            $"pos {Controller?.SelfPos} zoom {cam.Zoom:0.0} players {Controller?.Players.Count ?? 0} ping {Controller?.PingMs:0}ms",
        };
        var ft = TextCache.Get(string.Join("\n", lines), 11, Colors.LimeGreen, FontWeights.Normal, _typeface);
        dc.DrawText(ft, new Point(12, h - 26));
    }

    /// <summary>
    /// Builds a closed, filled outline: four straight edges joined by clockwise quarter arcs of
    /// radii rx and ry, starting just after the top-left corner. It is frozen before being
    /// returned.
    /// </summary>
    private static StreamGeometry RoundedRect(Rect rect, double rx, double ry)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            ctx.BeginFigure(new Point(rect.Left + rx, rect.Top), true, true);
            ctx.LineTo(new Point(rect.Right - rx, rect.Top), true, false);
            ctx.ArcTo(new Point(rect.Right, rect.Top + ry), new Size(rx, ry), 0, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(rect.Right, rect.Bottom - ry), true, false);
            ctx.ArcTo(new Point(rect.Right - rx, rect.Bottom), new Size(rx, ry), 0, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(rect.Left + rx, rect.Bottom), true, false);
            ctx.ArcTo(new Point(rect.Left, rect.Bottom - ry), new Size(rx, ry), 0, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(rect.Left, rect.Top + ry), true, false);
            ctx.ArcTo(new Point(rect.Left + rx, rect.Top), new Size(rx, ry), 0, false, SweepDirection.Clockwise, true, false);
        }
        g.Freeze();
        return g;
    }

    /// <summary>
    /// Kind selects the branch in OnRender: 0 for BuildingArt, 1 for PropArt, and 2 for a
    /// RemotePlayer or the GameController. Obj is cast to match.
    /// </summary>
    private sealed record SceneEntry(float Depth, int Kind, object Obj);
}
