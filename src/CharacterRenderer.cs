using System.Windows;
using Mmo.Shared;

namespace Mmo.Client;

/// <summary>
/// Maps a world facing to the character's art row: 0 = down, 1 = left, 2 = up,
/// 3 = right in screen space.
/// </summary>
public static class CharacterRenderer
{
    /// <summary>Maps a world-space facing to the art row (0 = down, 1 = left, 2 = up, 3 = right).</summary>
    public static int DirectionFrom(Vec2 worldFacing, Camera cam)
    {
        // Project the facing onto the screen axes; the bias favours the vertical
        // rows on near-diagonal moves.
        float screenRight = worldFacing.X * cam.CosYaw - worldFacing.Y * cam.SinYaw;
        float sn = worldFacing.X * cam.SinYaw + worldFacing.Y * cam.CosYaw;
        // screenDown is negated because n grows toward screen-up.
        float screenDown = -sn;
        const float bias = 1.15f;
        // A horizontal row is chosen only when that component wins by 15%. An exact diagonal, or a
        // zero facing, gets a vertical row.
        if (MathF.Abs(screenRight) > MathF.Abs(screenDown) * bias)
            return screenRight > 0 ? 3 : 1;
        return screenDown < 0 ? 2 : 0;
    }
}
