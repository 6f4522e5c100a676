using App.Strings;
using Core;
using Difficulty;
using DifficultyProfiles;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Xunit;

namespace Game.Tests;

/// <summary>The generated layouts are connected where the game needs them and PathFinder's steps.</summary>
public class LevelGenerationAndPathRules
{
    private static HashSet<Point> Reachable(TileMap map, Point from)
    {
        HashSet<Point> seen = new HashSet<Point> { from };
        Queue<Point> queue = new Queue<Point>(seen);
        while (queue.Count > 0)
        {
            Point cell = queue.Dequeue();
            foreach (Point next in new[] { new Point(cell.X + 1, cell.Y), new Point(cell.X - 1, cell.Y), new Point(cell.X, cell.Y + 1), new Point(cell.X, cell.Y - 1) })
            {
                if (next.X >= 0 && next.Y >= 0 && next.X < map.GetWidth() && next.Y < map.GetHeight() && map.grid[next.X, next.Y] == 0 && seen.Add(next))
                {
                    queue.Enqueue(next);
                }
            }
        }
        return seen;
    }

    private static Point Cell(TileMap map, Vector2 position) => new Point((int)(position.X / map.GetTileSize()), (int)(position.Y / map.GetTileSize()));

    [Fact]
    public void GeneratedLevelsConnectTheirSpawnsToTheHome()
    {
        T2.Play(game =>
        {
            // Maze: the spiral leads from its entrance spawner to the goal room; the rim stays solid.
            TileMap maze = new TileMap(game.Content, game.GraphicsDevice);
            maze.GenerateMazeLevel();
            HashSet<Point> fromHome = Reachable(maze, Cell(maze, maze.GetCenterPosition()));
            Assert.Contains(new Point(3, 3), fromHome);
            Assert.All(maze.DecorBounds.Keys, spawner => Assert.Contains(spawner, fromHome));
            for (int i = 0; i < 30; i++)
            {
                Assert.NotEqual(0, maze.grid[i, 0]);
                Assert.NotEqual(0, maze.grid[0, i]);
            }

            // Four-corridor level: every zone's chambers and spawner reach the home area.
            TileMap rooms = new TileMap(game.Content, game.GraphicsDevice);
            rooms.GenerateRoomLevel();
            HashSet<Point> roomHome = Reachable(rooms, Cell(rooms, rooms.GetCenterPosition()));
            Assert.Equal(4, rooms.GetZones().Count);
            Assert.All(rooms.GetZones(), zone =>
            {
                Assert.Contains(zone.Origin, roomHome);
                Assert.Contains(zone.Corner, roomHome);
            });

            // Standard generated level: the hero's start is open ground.
            TileMap standard = new TileMap(game.Content, game.GraphicsDevice);
            standard.Generate();
            Point start = Cell(standard, standard.GetCenterPosition());
            Assert.True(standard.IsFree(start.X, start.Y));
        });
    }

    [Fact]
    public void PathFinderStepsTowardTheTargetAroundWallsAndBuildings()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            TileMap map = new TileMap(game.Content, game.GraphicsDevice);
            int[,] tiles = new int[30, 30];
            // A wall on column 10 from row 0 to 8: the way from (8,2) to (12,2) goes under it.
            for (int y = 0; y <= 8; y++)
            {
                tiles[10, y] = 1;
            }
            map.LoadTiles(tiles);
            game.Grid = map;
            int size = map.GetTileSize();
            Vector2 At(int x, int y) => new Vector2(x * size + size / 2f, y * size + size / 2f);
            PathFinder.ClearCache();

            Assert.True(PathFinder.TryGetNextStep(9001, At(8, 2), At(9, 2), map, out Vector2 step));
            Assert.Equal(At(8, 2), step);
            Assert.True(PathFinder.TryGetNextStep(9002, At(8, 2), At(11, 9), map, out step));
            Assert.Equal(At(10, 9), step);
            // A wall, or a cell beyond the 12-tile window, gives no step.
            Assert.False(PathFinder.TryGetNextStep(9003, At(8, 2), At(10, 2), map, out _));
            Assert.False(PathFinder.TryGetNextStep(9004, At(8, 2), At(8, 20), map, out _));
            // A standing building closes its cell: the way to (9,1) now goes round by (8,1).
            App.Rendering.Building tower = DamageAndElementRules.Place(game, new Point(9, 2), StringTable.eT());
            Assert.True(tower.HasHealth());
            Assert.False(PathFinder.TryGetNextStep(9005, At(8, 2), At(9, 2), map, out _));
            Assert.True(PathFinder.TryGetNextStep(9006, At(8, 2), At(9, 1), map, out step));
            Assert.Equal(At(8, 1), step);
        });
    }

    [Fact]
    public void LightSpreadsAlongOpenFloorAndNotThroughWalls()
    {
        T2.Play(game =>
        {
            // The top corridor is rows 4..8 under solid rows 0..3; the hero stands at (20,6).
            TileMap rooms = new TileMap(game.Content, game.GraphicsDevice);
            rooms.GenerateRoomLevel();
            int size = rooms.GetTileSize();
            rooms.UpdateLighting(new Vector2(20 * size + size / 2f, 6 * size + size / 2f), new List<App.Rendering.Building>());
            // Floor one step past the cast's reach is lit by the spread; the wall behind the
            // corridor's wall is not.
            Assert.Equal(TileKind.Visible, rooms.Cells[27, 6]);
            Assert.NotEqual(TileKind.Visible, rooms.Cells[20, 2]);
        });
    }
}

/// <summary>What each difficulty profile hands the auto builder for a level.</summary>
public class DifficultyProfileRules
{
    [Fact]
    public void ProfilesChangeTheirSettingsWithTheLevel()
    {
        EasyLevelProfile easy = new EasyLevelProfile();
        WaveSettings three = easy.BuildSettings(3);
        Assert.Same(three, easy.BuildSettings(3));
        Assert.Equal(new[] { StringTable.Ek(), StringTable.fB() }, three.Exclusions);
        Assert.Equal(new[] { StringTable.eT(), StringTable.ER(), StringTable.jF() }, easy.BuildSettings(10).Exclusions);
        Assert.Empty(easy.BuildSettings(26).Exclusions);
        // Capacity grows by one every ten levels.
        Assert.Equal(5, easy.BuildSettings(9).Capacity);
        Assert.Equal(7, easy.BuildSettings(25).Capacity);

        LegendaryProfile legendary = new LegendaryProfile();
        Assert.False(legendary.BuildSettings(2).IsEnabled);
        WaveSettings late = legendary.BuildSettings(3);
        Assert.True(late.IsEnabled);
        Assert.True(late.IsRepeating);
        Assert.Equal(4, late.Priority);
        Assert.Equal(4, late.Cooldown);
        Assert.Equal(4, late.Entries.Count);
        Assert.Equal(DifficultyLevel(legendary), EvvaBex.Interfaces.DifficultyLevel.Legendary);
    }

    private static EvvaBex.Interfaces.DifficultyLevel DifficultyLevel(LevelProviderBase profile) => profile.Difficulty;
}

/// <summary>EnemySpawner's spawn floors, cap, ids and Skinchanger copies.</summary>
public class WaveAndSpawnRules
{
    [Fact]
    public void SpawnedEnemiesGetFloorsIdsAndACap()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            EnemySpawner spawner = game.ActiveLevel;
            spawner.SetTexture(game.textures.GetTexture31());
            Vector2 at = spawner.RandomSpawnPoint();

            spawner.SpawnEnemy(at, -1, 0, 10, -5, false, critMultiplier: 0.5f);
            Enemy weak = spawner.GetLastEnemy();
            Assert.Equal(1, weak.MaxHealth);
            Assert.Equal(80, weak.BaseSpeed);
            Assert.Equal(1, weak.BaseDamage);
            Assert.Equal(1.75f, weak.critMultiplier);

            int before = spawner.GetEnemies().Count;
            for (int i = 0; i < 250; i++)
            {
                spawner.SpawnEnemy(at, -1, 100, 300, 5, false);
            }
            // Single player stops at 200 enemies.
            Assert.Equal(200, spawner.GetEnemies().Count);
            Assert.True(before < 200);
            Assert.Equal(spawner.GetEnemies().Count, spawner.GetEnemies().Keys.Distinct().Count());

            // Without spawn areas there is no boss.
            EnemySpawner empty = new EnemySpawner(new Dictionary<Point, Rectangle>());
            Assert.Null(empty.SpawnBoss(game.textures.GetTexture31()));
            T2.Frames(game, 5);
        });
    }

    [Fact]
    public void SkinchangerCopiesGetTheItemBonusOnce()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            EnemySpawner spawner = game.ActiveLevel;
            spawner.SetTexture(game.textures.GetTexture31());
            // A Quartermaster item of range 5 adds half the health; with a Skinchanger item every
            // fifth spawn is cut to 60 percent and followed by one copy.
            App.Rendering.Building source = new App.Rendering.Building(0, 0, StringTable.eT(), null, null);
            source.Effects2.Add(new Items.ItemDefinition(1, null, EvvaBex.Interfaces.rarity.COMMON, 0, null, range: 5f) { Traits = EvvaBex.ItemTrait.Quartermaster });
            source.Effects2.Add(new Items.ItemDefinition(1, null, EvvaBex.Interfaces.rarity.COMMON, 0, null) { Traits = EvvaBex.ItemTrait.CloningVat });
            for (int i = 0; i < 5; i++)
            {
                spawner.SpawnEnemy(spawner.RandomSpawnPoint(), -1, 1000, 300, 10, false, source: source);
            }
            Enemy[] lastTwo = spawner.GetEnemies().OrderBy(pair => pair.Key).Select(pair => pair.Value).TakeLast(2).ToArray();
            Assert.Equal(900, lastTwo[0].MaxHealth);
            Assert.Equal(900, lastTwo[1].MaxHealth);
        });
    }
}
