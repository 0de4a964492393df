using System.Windows;
using Mmo.Shared;

namespace Mmo.Client;

/// <summary>
/// Orthographic, isometric-style camera. World coordinates are +X east / +Y north;
/// the rendering canvas has +X right / +Y down. The camera is fixed and angled:
/// world +X projects toward the top-right and world +Y toward the top-left,
/// so east/north movement reads as a diagonal scroll rather than a purely vertical one,
/// with constant foreshortening (no perspective convergence).
/// </summary>
public sealed class Camera
{
    public float SinYaw { get; private set; }
    public float CosYaw { get; private set; }
    public float SinPitch { get; private set; }
    public float CosPitch { get; private set; }

    public double ViewportW { get; private set; }
    public double ViewportH { get; private set; }

    public float CenterX { get; set; } = 60f;
    public float CenterY { get; set; } = 48f;
    public float Zoom { get; set; } = 26f; // fixed framing (window-size independent)
    /// <summary>
    /// Yaw and Pitch are get-only, so the trig values cached from the constructor stay valid and
    /// never need recomputing.
    /// </summary>
    public float Yaw { get; } = MathF.PI / 4f;
    /// <summary>
    /// Pitch is in radians. SinPitch scales ground depth on screen and CosPitch scales height (z).
    /// </summary>
    public float Pitch { get; } = 0.5759587f;
    public double AnchorFrac { get; set; } = 0.58; // player sits a bit below center

    public Camera()
    {
        RecomputeTrig();
    }

    private void RecomputeTrig()
    {
        SinYaw = MathF.Sin(Yaw);
        CosYaw = MathF.Cos(Yaw);
        SinPitch = MathF.Sin(Pitch);
        CosPitch = MathF.Cos(Pitch);
    }

    /// <summary>The framing is fixed; only the viewport size (for centering) tracks the window.</summary>
    public void SetViewport(double w, double h)
    {
        ViewportW = w;
        ViewportH = h;
    }

    /// <summary>Ground to screen. Convention: +X projects toward the top-right (east), +Y toward the top-left (north).</summary>
    public Point WorldToScreen(float x, float y, float z)
    {
        float rx = x - CenterX, ry = y - CenterY;
        float a = rx * CosYaw - ry * SinYaw;   // screen-right component
        float n = rx * SinYaw + ry * CosYaw;   // screen-up (ground depth) component
        return new Point(
            ViewportW * 0.5 + a * Zoom,
            ViewportH * AnchorFrac - (n * SinPitch + z * CosPitch) * Zoom);
    }

    /// <summary>Inverse of <see cref="WorldToScreen"/> for z = 0, used for click-to-move.</summary>
    public Vec2 ScreenToGround(float sx, float sy)
    {
        // This only inverts for z = 0, and it needs SinPitch × Zoom to be non-zero.
        float upGround = (float)((ViewportH * AnchorFrac - sy) / (SinPitch * Zoom)); // = n
        float a = (float)((sx - ViewportW * 0.5) / Zoom);
        // The rotation is orthonormal, so its transpose undoes it.
        return new Vec2(CenterX + a * CosYaw + upGround * SinYaw, CenterY - a * SinYaw + upGround * CosYaw);
    }

    /// <summary>
    /// Screen-space offset from a ground anchor point to a world position (used to
    /// keep avatars, labels and vignettes pinned to the isometric ground plane).
    /// </summary>
    public Vec2 GroundToLocal(float x, float y, float anchorX, float anchorY, float z = 0f)
    {
        float rx = x - anchorX, ry = y - anchorY;
        float a = rx * CosYaw - ry * SinYaw;
        float n = rx * SinYaw + ry * CosYaw;
        return new Vec2(a, -(n * SinPitch + z * CosPitch));
    }

    /// <summary>Depth key for painter's ordering: larger = farther from the camera.</summary>
    public float DepthOf(float x, float y) => (x - CenterX) * SinYaw + (y - CenterY) * CosYaw;

    /// <summary>
    /// Each delta step scales zoom by 1.1, e.g. 26 × 1.1² ≈ 31.5, and the result is kept within
    /// 14..64.
    /// </summary>
    public void AdjustZoom(float delta) => Zoom = Math.Clamp(Zoom * MathF.Pow(1.1f, delta), 14f, 64f);

    public void SmoothFollow(Vec2 target, Vec2 velocity, float dt)
    {
        const float LookAhead = 0.35f;
        // This aims 0.35 s ahead, e.g. 4.6 units/s × 0.35 ≈ 1.6 units in front.
        var aim = target + velocity * LookAhead;
        // Exponential smoothing is frame-rate independent. At dt = 1/60 the lerp is about 0.103
        // per frame.
        float lerp = 1f - MathF.Exp(-dt * 6.5f);
        CenterX += (aim.X - CenterX) * lerp;
        CenterY += (aim.Y - CenterY) * lerp;
    }

    public void ClampToMap(float mapW, float mapH)
    {
        // Math.Clamp throws when min > max, so each map side must be at least 36 units.
        const float m = 18f;
        CenterX = Math.Clamp(CenterX, m, mapW - m);
        CenterY = Math.Clamp(CenterY, m, mapH - m);
    }
}
