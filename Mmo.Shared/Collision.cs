namespace Mmo.Shared;

public static class Collision
{
    /// <summary>
    /// Pushes a circle of <paramref name="radius"/> at <paramref name="pos"/> out of every building
    /// footprint and water rect, then keeps it inside the map.
    /// </summary>
    public static Vec2 Resolve(GameMap map, Vec2 pos, float radius)
    {
        foreach (var b in map.Buildings)
            pos = PushOut(pos, radius, b.X, b.Y, b.W, b.H);
        foreach (var w in map.Water)
            pos = PushOut(pos, radius, w.X, w.Y, w.W, w.H);
        return new Vec2(
            Math.Clamp(pos.X, radius, map.Width - radius),
            Math.Clamp(pos.Y, radius, map.Height - radius));
    }

    private static Vec2 PushOut(Vec2 pos, float radius, float x, float y, float w, float h)
    {
        var closest = new Vec2(Math.Clamp(pos.X, x, x + w), Math.Clamp(pos.Y, y, y + h));
        var away = pos - closest;
        var distSq = away.LengthSquared;
        if (distSq >= radius * radius) return pos;
        if (distSq > 0f)
            return closest + away * (radius / MathF.Sqrt(distSq));

        // The centre is inside the rect: leave through the nearest side.
        float left = pos.X - x, right = x + w - pos.X, down = pos.Y - y, up = y + h - pos.Y;
        float min = MathF.Min(MathF.Min(left, right), MathF.Min(down, up));
        if (min == left) return new Vec2(x - radius, pos.Y);
        if (min == right) return new Vec2(x + w + radius, pos.Y);
        if (min == down) return new Vec2(pos.X, y - radius);
        return new Vec2(pos.X, y + h + radius);
    }
}
