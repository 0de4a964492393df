namespace Mmo.Shared;

public static class Maps
{
    /// <summary>
    /// The village. One instance for the whole program: WorldView rebuilds its art when the
    /// instance changes. Each side stays well over the camera's 36-unit clamp margin.
    /// </summary>
    public static GameMap Emberfall { get; } = new()
    {
        Width = 120f,
        Height = 96f,
        Plazas = [new PlazaDef(60f, 48f, 9f)],
        Roads =
        [
            new RoadDef("cobble", 0f, 45.5f, 120f, 5f),
            // Runs north from the south edge to the chapel door.
            new RoadDef("cobble", 57.5f, 8f, 5f, 72f),
            new RoadDef("dirt", 24f, 50.5f, 3f, 5.5f),
            new RoadDef("dirt", 62.5f, 64f, 23.5f, 3f),
        ],
        Water = [new WaterDef(86f, 62f, 16f, 10f)],
        Buildings =
        [
            new BuildingDef("The Gilded Flagon", "plaster", "gable", 38f, 30f, 11f, 8f, 5.5f),
            new BuildingDef("Smithy", "brick", "flat", 70f, 30f, 8f, 7f, 4f),
            new BuildingDef("Chapel", "stone", "pyramid", 55f, 80f, 10f, 8f, 6f),
            new BuildingDef("Cottage", "timber", "gable", 40f, 60f, 8f, 6f, 4f),
            new BuildingDef("Mill House", "wood", "hip", 22f, 56f, 7f, 6f, 3.5f),
        ],
        Decorations =
        [
            new DecorationDef("fountain", 60f, 48f),
            new DecorationDef("oak", 15f, 15f, 1.2f),
            new DecorationDef("oak", 100f, 86f, 1.1f),
            new DecorationDef("oak", 30f, 75f),
            new DecorationDef("pine", 10f, 82f),
            new DecorationDef("pine", 106f, 20f, 1.1f),
            new DecorationDef("pine", 112f, 40f, 0.9f),
            new DecorationDef("bush", 52f, 38f),
            new DecorationDef("bush", 74f, 57f, 0.9f),
            new DecorationDef("flowers", 44f, 40f),
            new DecorationDef("flowers", 36f, 62f),
            new DecorationDef("lamp", 53f, 42f),
            new DecorationDef("lamp", 67f, 54f),
            new DecorationDef("stall", 65f, 41f),
            new DecorationDef("crate", 69f, 38.5f),
            new DecorationDef("barrel", 71f, 38.8f),
        ],
    };
}
