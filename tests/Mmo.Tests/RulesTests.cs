using Mmo.Client;
using Mmo.Shared;
using Xunit;

namespace Mmo.Tests;

/// <summary>The rules the walk, see-others, zoom and sprite jobs rest on.</summary>
public sealed class RulesTests
{
    [Fact]
    public void Collision_PushesOutOfWaterAndEdges_AndLeavesFreePoints()
    {
        var map = Maps.Emberfall;
        var pond = map.Water[0];

        var fromWater = Collision.Resolve(map, new Vec2(pond.X + 1f, pond.Y + pond.H / 2), 0.42f);
        // A point 1 unit inside the pond's west edge leaves through that nearest edge, ending one
        // radius outside it at the same Y.
        Assert.Equal(new Vec2(pond.X - 0.42f, pond.Y + pond.H / 2), fromWater);

        var nearShore = Collision.Resolve(map, new Vec2(pond.X - 0.2f, pond.Y + 3f), 0.42f);
        // Standing 0.2 from the shore overlaps the pond by 0.22 and is pushed out to a full 0.42.
        Assert.Equal(pond.X - 0.42f, nearShore.X, 4);

        // Out of bounds on both axes clamps to one radius inside the corner at (0, Height).
        Assert.Equal(new Vec2(0.42f, map.Height - 0.42f), Collision.Resolve(map, new Vec2(-5f, map.Height + 3f), 0.42f));

        var free = new Vec2(60f, 40f);
        Assert.Equal(free, Collision.Resolve(map, free, 0.42f));
    }

    [Fact]
    public void Camera_ClampToMap_KeepsTheCentreInside()
    {
        var map = Maps.Emberfall;
        var camera = new Camera { CenterX = -10f, CenterY = 500f };

        camera.ClampToMap(map.Width, map.Height);

        // The centre is kept 18 units from every edge: -10 becomes 18.
        Assert.Equal((18f, map.Height - 18f), (camera.CenterX, camera.CenterY));
    }

    [Fact]
    public void Camera_AdjustZoom_StepsByTenPercentWithin14To64()
    {
        var camera = new Camera();

        camera.AdjustZoom(1);
        // One step up multiplies by 1.1: 26 × 1.1 = 28.6; one step down divides by 1.1, back to
        // exactly 26 rather than 25.74.
        Assert.Equal(28.6f, camera.Zoom, 3);
        camera.AdjustZoom(-1);
        Assert.Equal(26f, camera.Zoom, 3);

        // Ten steps up already pass 64 (26 × 1.1¹⁰ ≈ 67.4), so it clamps; forty steps down reach
        // the floor of 14.
        for (var i = 0; i < 20; i++) camera.AdjustZoom(1);
        Assert.Equal(64f, camera.Zoom);
        for (var i = 0; i < 40; i++) camera.AdjustZoom(-1);
        Assert.Equal(14f, camera.Zoom);
    }

    [Fact]
    public void CharacterRenderer_DirectionFrom_PicksTheScreenRow()
    {
        var camera = new Camera();
        var yaw = camera.Yaw;
        // World directions of screen up and screen right, as GameController moves.
        var up = new Vec2(MathF.Sin(yaw), MathF.Cos(yaw));
        var right = new Vec2(MathF.Cos(yaw), -MathF.Sin(yaw));

        // Rows: 0 moving screen down, 1 left, 2 up, 3 right.
        Assert.Equal(0, CharacterRenderer.DirectionFrom(up * -1f, camera));
        Assert.Equal(1, CharacterRenderer.DirectionFrom(right * -1f, camera));
        Assert.Equal(2, CharacterRenderer.DirectionFrom(up, camera));
        Assert.Equal(3, CharacterRenderer.DirectionFrom(right, camera));
        // On an exact diagonal the up or down row wins.
        Assert.Equal(2, CharacterRenderer.DirectionFrom(up + right, camera));
        Assert.Equal(0, CharacterRenderer.DirectionFrom(right - up, camera));
    }

    [Fact]
    public void RemotePlayer_Update_InterpolatesHoldsEndsAndTurnsTheShortWay()
    {
        var remote = new RemotePlayer();
        remote.AddSample(1.0, new Vec2(0f, 0f), 3.0f, true);
        remote.AddSample(1.1, new Vec2(1f, 0f), -3.0f, false);

        // The player is drawn 0.12 s behind: now 1.17 is halfway between the samples.
        remote.Update(1.17, 0.016);
        Assert.Equal(0.5f, remote.RenderPos.X, 4);
        // From 3.0 to −3.0 the short way crosses π, a gap of 2π − 6 ≈ 0.283; half of it gives ≈
        // 3.1416, not 0.
        Assert.Equal(3.0f + (2f * MathF.PI - 6f) / 2f, remote.RenderFacing, 4);
        Assert.False(remote.Moving);

        // Before the first sample (1.0 − 0.12 = 0.88) the first sample is held as it is.
        remote.Update(1.0, 0.016);
        Assert.Equal((new Vec2(0f, 0f), 3.0f, true), (remote.RenderPos, remote.RenderFacing, remote.Moving));

        // Past the last sample it is held, with no extrapolation.
        remote.Update(9.0, 0.016);
        Assert.Equal((new Vec2(1f, 0f), -3.0f, false), (remote.RenderPos, remote.RenderFacing, remote.Moving));
    }
}
