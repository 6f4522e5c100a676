using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace EvvaBex.MapEditor
{
    /// <summary>
    /// A custom map as MapEditorSaveLoad writes it to JSON and reads it back. Two-dimensional
    /// arrays do not serialise, so the wall grid and the quarter-wall layer are kept flat, row by
    /// row (index y * GridWidth + x), and rebuilt by GetGridAsArray / GetSubGridAsArray.
    /// </summary>
    public class CustomMapData
    {
        public string   Name       { get; set; } = "Untitled Map";
        public string   Author     { get; set; } = "";
        public DateTime CreatedAt  { get; set; } = DateTime.UtcNow;
        public DateTime ModifiedAt { get; set; } = DateTime.UtcNow;
        public string   TmxPath    { get; set; } = "";

        public int GridWidth  { get; set; }
        public int GridHeight { get; set; }
        public int TileSize   { get; set; } = 300;

        // 1 = wall, 0 = walkable, one entry per tile.
        public int[]  Grid    { get; set; }
        // Quarter-wall bits per tile (1, 2, 4, 8); null for a map saved without them.
        public byte[] SubGrid { get; set; }

        public List<PointData>         PlayerSpawns { get; set; } = new List<PointData>();
        public List<PointData>         MobSpawners  { get; set; } = new List<PointData>();
        public List<MapDecoration>     Decorations  { get; set; } = new List<MapDecoration>();
        public List<PlacedTowerData>   Towers       { get; set; } = new List<PlacedTowerData>();
        public List<CustomItemData>    CustomItems  { get; set; } = new List<CustomItemData>();
        public List<PlacedMonsterData> Monsters     { get; set; } = new List<PlacedMonsterData>();
        public List<PlacedHeroData>    Heroes       { get; set; } = new List<PlacedHeroData>();
        public List<PointData>         LavaTiles    { get; set; } = new List<PointData>();
        public string                  LavaStyle    { get; set; } = "Lava";
        public List<MapTriggerData>    Triggers     { get; set; } = new List<MapTriggerData>();

        public void SetGridFromArray(int[,] grid)
        {
            GridWidth = grid.GetLength(0);
            GridHeight = grid.GetLength(1);
            Grid = new int[GridWidth * GridHeight];
            for (int y = 0; y < GridHeight; y++)
                for (int x = 0; x < GridWidth; x++)
                    Grid[y * GridWidth + x] = grid[x, y];
        }

        public int[,] GetGridAsArray()
        {
            int[,] grid = new int[GridWidth, GridHeight];
            if (Grid == null) return grid;
            for (int y = 0; y < GridHeight; y++)
                for (int x = 0; x < GridWidth; x++)
                    if (y * GridWidth + x < Grid.Length)
                        grid[x, y] = Grid[y * GridWidth + x];
            return grid;
        }

        public void SetSubGridFromArray(byte[,] subGrid)
        {
            if (subGrid == null) { SubGrid = null; return; }
            int w = subGrid.GetLength(0), h = subGrid.GetLength(1);
            SubGrid = new byte[GridWidth * GridHeight];
            for (int y = 0; y < Math.Min(h, GridHeight); y++)
                for (int x = 0; x < Math.Min(w, GridWidth); x++)
                    SubGrid[y * GridWidth + x] = subGrid[x, y];
        }

        public byte[,] GetSubGridAsArray()
        {
            if (SubGrid == null) return null;
            byte[,] subGrid = new byte[GridWidth, GridHeight];
            for (int y = 0; y < GridHeight; y++)
                for (int x = 0; x < GridWidth; x++)
                    if (y * GridWidth + x < SubGrid.Length)
                        subGrid[x, y] = SubGrid[y * GridWidth + x];
            return subGrid;
        }
    }

    /// <summary>A tile coordinate in a form JSON can store (Point's fields do not serialise).</summary>
    public class PointData
    {
        public int X { get; set; }
        public int Y { get; set; }

        public PointData() { }
        public PointData(Point p) { X = p.X; Y = p.Y; }

        public Point ToPoint() => new Point(X, Y);
    }

    /// <summary>
    /// A tower placed in the editor. Negative stat values mean "not set": the tower keeps its own.
    /// Id is the unit id that triggers reference (0 = none yet).
    /// </summary>
    public class PlacedTowerData
    {
        public int    Id             { get; set; }
        public int    TileX          { get; set; }
        public int    TileY          { get; set; }
        public string Type           { get; set; }
        public string CustomName     { get; set; } = "";
        public bool   EnemyOwned     { get; set; }
        public int    Tier           { get; set; } = 1;
        public long   Damage         { get; set; } = -1;
        public long   MaxHealth      { get; set; } = -1;
        public float  Range          { get; set; } = -1;
        public float  AttackCooldown { get; set; } = -1;
        public float  CritChance     { get; set; } = -1;
        public string Element        { get; set; } = "None";
        public string SubElement     { get; set; } = "None";
        public string AttackType     { get; set; } = "Default";
        public List<string>         Abilities { get; set; } = new List<string>();
        public List<CustomItemData> Items     { get; set; } = new List<CustomItemData>();
    }

    /// <summary>
    /// A monster placed in the editor (or spawned by a trigger action). TypeId is a MonsterType
    /// value; the stats start at the spawner's base stats.
    /// </summary>
    public class PlacedMonsterData
    {
        public int    Id          { get; set; }
        public int    TileX       { get; set; }
        public int    TileY       { get; set; }
        public int    TypeId      { get; set; }
        public long   Health      { get; set; } = 50;
        public long   Damage      { get; set; } = 1;
        public int    Speed       { get; set; } = 400;
        public long   Armor       { get; set; }
        public string BossType    { get; set; } = "None";
        public string SpecialType { get; set; } = "None";
        public string Element     { get; set; } = "None";
        public string SubElement  { get; set; } = "None";
    }

    /// <summary>
    /// A hero placed in the editor: the player's hero, or an enemy guard when EnemyOwned.
    /// HeroClass is a HeroClass name.
    /// </summary>
    public class PlacedHeroData
    {
        public int    Id             { get; set; }
        public int    TileX          { get; set; }
        public int    TileY          { get; set; }
        public string HeroClass      { get; set; } = "Tank";
        public bool   EnemyOwned     { get; set; }
        public int    Level          { get; set; } = 1;
        public bool   AllowLeveling  { get; set; } = true;
        public long   BonusHealth    { get; set; }
        public long   BonusDamage    { get; set; }
        public long   BonusArmor     { get; set; }
        public float  BonusMoveSpeed { get; set; }
        public List<string>         Abilities { get; set; } = new List<string>();
        public List<CustomItemData> Items     { get; set; } = new List<CustomItemData>();
    }

    /// <summary>
    /// A map trigger: when Event fires (with its Event* parameters) and every condition holds,
    /// the actions run in order. TriggerRunner evaluates it during play.
    /// </summary>
    public class MapTriggerData
    {
        public string Name         { get; set; } = "New Trigger";
        public bool   Enabled      { get; set; } = true;
        public string Event        { get; set; } = "GameStart";
        public float  EventSeconds { get; set; } = 10f;
        public int    EventWave    { get; set; }
        public int    EventTileX   { get; set; }
        public int    EventTileY   { get; set; }
        public int    EventUnitId  { get; set; }
        public List<TriggerConditionData> Conditions { get; set; } = new List<TriggerConditionData>();
        public List<TriggerActionData>    Actions    { get; set; } = new List<TriggerActionData>();
    }

    /// <summary>One condition of a trigger: A is its number (wave, gold, seconds), UnitId its unit.</summary>
    public class TriggerConditionData
    {
        public string Type   { get; set; } = "WaveAtLeast";
        public int    A      { get; set; }
        public int    UnitId { get; set; }
    }

    /// <summary>
    /// One action of a trigger. Text is the chat message or effect name; A and B are the action's
    /// numbers (radius, intensity, gold, buff percentages); TileX/TileY its target tile.
    /// </summary>
    public class TriggerActionData
    {
        public string Type          { get; set; } = "ChatMessage";
        public string Text          { get; set; } = "";
        public int    MonsterTypeId { get; set; } = (int)MonsterType.LavaSlime;
        public int    Count         { get; set; } = 1;
        public long   Health        { get; set; } = 50;
        public long   Damage        { get; set; } = 1;
        public int    TileX         { get; set; }
        public int    TileY         { get; set; }
        public long   A             { get; set; }
        public long   B             { get; set; }
    }
}
