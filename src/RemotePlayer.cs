/*
 * Other players are drawn slightly in the past so there are always real snapshots to blend
 * between. AddSample appends timestamped server states to a rolling buffer. Update picks the
 * render time 0.12 seconds before now. It then holds the first or last sample outside the buffered
 * range, or blends the two samples around that time. The very first sample seeds the render state
 * at once, so a new player appears in place before Update runs.
 */
using Mmo.Shared;

namespace Mmo.Client;

/// <summary>
/// Renders other players a fixed interpolation delay behind the latest snapshot so motion is smooth
/// regardless of snapshot rate or jitter.
/// </summary>
public sealed class RemotePlayer
{
    private readonly List<Sample> _samples = [];
    public sealed record Sample(double Time, Vec2 Pos, float Facing, bool Moving);

    public int Id;
    public string Name = "";
    public string Appearance = "vanguard";
    public Vec2 RenderPos;
    public float RenderFacing;
    public bool Moving;
    public float AnimTime;
    public string? BubbleText;
    public double BubbleExpiry;

    public void AddSample(double time, Vec2 pos, float facing, bool moving)
    {
        _samples.Add(new Sample(time, pos, facing, moving));
        // Holds at most 40 samples by dropping the oldest; the bracket search in Update assumes
        // samples arrive in increasing time order.
        if (_samples.Count > 40) _samples.RemoveAt(0);
        if (_samples.Count == 1)
        {
            RenderPos = pos;
            RenderFacing = facing;
            Moving = moving;
        }
    }

    public void Update(double now, double dt)
    {
        const float interpDelay = 0.12f;
        double t = now - interpDelay;

        if (_samples.Count == 0) return;

        if (t <= _samples[0].Time)
        {
            RenderPos = _samples[0].Pos;
            RenderFacing = _samples[0].Facing;
            Moving = _samples[0].Moving;
        }
        else if (t >= _samples[^1].Time)
        {
            RenderPos = _samples[^1].Pos;
            RenderFacing = _samples[^1].Facing;
            Moving = _samples[^1].Moving;
        }
        else
        {
            // Find bracketing snapshots.
            int i = 0;
            while (i + 1 < _samples.Count && _samples[i + 1].Time <= t) i++;
            var a = _samples[i];
            var b = _samples[i + 1];
            // For example, a.Time 1.0, b.Time 1.1 and t 1.05 give k 0.5; Math.Max stops a division
            // by zero when two samples share a timestamp.
            float k = (float)((t - a.Time) / Math.Max(1e-6, b.Time - a.Time));
            k = Math.Clamp(k, 0f, 1f);
            RenderPos = Vec2.Lerp(a.Pos, b.Pos, k);
            RenderFacing = LerpAngle(a.Facing, b.Facing, k);
            // A flag cannot be blended, so it is taken from whichever sample k is nearer.
            Moving = k < 0.5f ? a.Moving : b.Moving;
        }

        if (Moving) AnimTime += (float)dt;
    }

    private static float LerpAngle(float a, float b, float t)
    {
        // Wrapping d into [-π, π] makes the turn take the short way: a 3.0 and b -3.0 give d -6.0,
        // wrapped to about +0.28, so facing crosses π instead of swinging through zero.
        float d = b - a;
        while (d > MathF.PI) d -= MathF.PI * 2;
        while (d < -MathF.PI) d += MathF.PI * 2;
        return a + d * t;
    }
}
