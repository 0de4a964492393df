using System.Text.Json.Serialization;

namespace Mmo.Shared;

/// <summary>A 2D world position or direction in world units (+X east, +Y north).</summary>
public readonly record struct Vec2(float X, float Y)
{
    public static Vec2 Zero => default;

    [JsonIgnore]
    public float LengthSquared => X * X + Y * Y;

    /// <summary>Unit vector in the same direction; the zero vector stays zero.</summary>
    public Vec2 Normalized()
    {
        var length = MathF.Sqrt(LengthSquared);
        return length > 0f ? new Vec2(X / length, Y / length) : Zero;
    }

    public static float Distance(Vec2 a, Vec2 b) => MathF.Sqrt((a - b).LengthSquared);

    public static Vec2 Lerp(Vec2 a, Vec2 b, float t) => a + (b - a) * t;

    public static Vec2 operator +(Vec2 a, Vec2 b) => new(a.X + b.X, a.Y + b.Y);
    public static Vec2 operator -(Vec2 a, Vec2 b) => new(a.X - b.X, a.Y - b.Y);
    public static Vec2 operator *(Vec2 a, float s) => new(a.X * s, a.Y * s);

    // Read by the F3 debug line.
    public override string ToString() => $"({X:0.0}, {Y:0.0})";
}
