namespace Mmo.Shared;

/// <summary>A building footprint from its low corner (X, Y), W by H, walls Height tall.</summary>
public sealed record BuildingDef(string Name, string Style, string Roof, float X, float Y, float W, float H, float Height);

/// <summary>A prop standing at (X, Y); Kind picks the art.</summary>
public sealed record DecorationDef(string Kind, float X, float Y, float Scale = 1f);

/// <summary>A road rectangle; Kind "dirt" or cobble for anything else.</summary>
public sealed record RoadDef(string Kind, float X, float Y, float W, float H);

/// <summary>A round cobbled plaza of radius R.</summary>
public sealed record PlazaDef(float X, float Y, float R);

/// <summary>A water rectangle; nobody walks into it.</summary>
public sealed record WaterDef(float X, float Y, float W, float H);

/// <summary>The world shared by client and server, in world units.</summary>
public sealed class GameMap
{
    public float Width { get; init; }
    public float Height { get; init; }
    public List<BuildingDef> Buildings { get; init; } = [];
    public List<DecorationDef> Decorations { get; init; } = [];
    public List<RoadDef> Roads { get; init; } = [];
    public List<PlazaDef> Plazas { get; init; } = [];
    public List<WaterDef> Water { get; init; } = [];
}
