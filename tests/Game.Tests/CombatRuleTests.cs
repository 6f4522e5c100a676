using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using EvvaBex;
using Microsoft.Xna.Framework;
using Xunit;

namespace Game.Tests;

/// <summary>Enemy.TakeDamage's order of element, armour and shield, and the neighbour element spread.</summary>
public class DamageAndElementRules
{
    private static Enemy NewEnemy(long health, long armor)
    {
        Enemy enemy = new Enemy(Vector2.Zero, null);
        enemy.SetBaseStats(health, 200, 10, armor);
        return enemy;
    }

    [Fact]
    public void ElementsArmourAndShieldShapeAHit()
    {
        T2.Play(game =>
        {
            // A fire-resistant enemy takes 70% from fire.
            Enemy resistant = NewEnemy(1000, 0);
            resistant.SetElementStatus(LoreKey.a);
            resistant.TakeDamage(100, ElementType.Fire);
            Assert.Equal(930, resistant.Health);

            // Armour 100 halves a hit; pierce is not given without a source.
            Enemy armored = NewEnemy(1000, 100);
            armored.TakeDamage(200, ElementType.None);
            Assert.Equal(900, armored.Health);

            // The shield soaks first, the rest reaches health, which stops at zero.
            Enemy shielded = NewEnemy(20, 0);
            shielded.Shield = 50;
            shielded.TakeDamage(80, ElementType.None);
            Assert.Equal(0, shielded.Shield);
            Assert.Equal(0, shielded.Health);
        });
    }

    [Fact]
    public void TimedBonusAndReductionMultiplyAndNeverGoBelowOne()
    {
        T2.Play(game =>
        {
            Enemy enemy = NewEnemy(100, 0);
            enemy.AddDamageBonus(20f, 5f);
            enemy.AddDamageReduction(30f, 5f);
            Assert.Equal(84, enemy.ModifyDamage(100));
            enemy.AddDamageReduction(150f, 5f);
            Assert.Equal(1, enemy.ModifyDamage(100));
        });
    }

    [Fact]
    public void NeighbourElementsStackUpToTheirCaps()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            Point center = new Point(20, 20);
            Building tower = Place(game, center, StringTable.eT());
            Building fire = Place(game, new Point(21, 20), StringTable.eT());
            fire.PrimaryElement(ElementType.Fire);
            fire.Level3 = 5;
            Building lightning = Place(game, new Point(19, 20), StringTable.eT());
            lightning.PrimaryElement(ElementType.Lightning);
            lightning.Level3 = 3;

            ElementSpread.ElementProfile profile = ElementSpread.BuildElementProfile(tower);
            // Four repeats each (level clamped to 3): fire climbs by 0.1 while under 0.5,
            // lightning by 0.15 while under 0.3.
            Assert.Equal(0.4f, profile.FireLevel, 3);
            Assert.Equal(0.3f, profile.LightningLevel, 3);
            // Neighbours are read in row order, so the left one (lightning) comes first.
            Assert.Equal(new[] { ElementType.Lightning, ElementType.Fire }, profile.Elements);
            Assert.Equal(2, profile.ElementIds.Count);
        });
    }

    [Fact]
    public void FrostZonesHitOnceEveryQuarterSecond()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            PlayTests.PickDifficulty(game, EvvaBex.Interfaces.DifficultyLevel.Normal);
            game.Lobby.Close();
            Caster hero = new Caster(HeroClass.Tank, game.Grid.GetCenterPosition(), null);
            game.ActiveLevel.SpawnEnemy(hero.Position, -1, 1000000, 0, 1, false);
            Enemy enemy = game.ActiveLevel.GetLastEnemy();
            // As the frost spell starts it: four seconds of chill, the first hit due at once.
            T2.Set(hero, "ChillTimer", 4f);
            int hits = 0;
            for (int frame = 0; frame < 60; frame++)
            {
                long health = enemy.Health;
                T2.Call(hero, "Update", 1f / 60f);
                hits += enemy.Health < health ? 1 : 0;
            }
            // One second: a hit at once, then one each 0.25 s.
            Assert.Equal(4, hits);
        });
    }

    internal static Building Place(GameSession game, Point cell, string kind)
    {
        Building building = new Building(cell.X * game.Grid.GetTileSize(), cell.Y * game.Grid.GetTileSize(), kind, null, null);
        building.TilePoint(cell);
        building.Group = game.LocalPlayer.Level;
        building.AssignId();
        game.BuildingsByCell[cell] = building;
        return building;
    }
}

/// <summary>TryPlaceEntity's refusals and the gold-priced upgrades of Building.</summary>
public class BuildingPlacementAndUpgradeRules
{
    [Fact]
    public void PlacementRefusesOutsideWallsAndTakenCells()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowPauseMenu");
            T2.FinishSequence(game);
            int owner = game.LocalPlayer.Level;
            Point open = new Point(20, 6);
            Assert.True(game.Grid.IsFree(open.X, open.Y));
            Assert.False(game.TryPlaceBuilding(new Point(-1, 6), StringTable.fH(), owner, false, out _));
            Assert.False(game.TryPlaceBuilding(new Point(0, 0), StringTable.fH(), owner, false, out _));
            Assert.True(game.TryPlaceBuilding(open, StringTable.fH(), owner, false, out Building placed));
            Assert.Equal(owner, placed.Group);
            Assert.Equal(open, placed.TilePoint());
            Assert.Equal(new Vector2(open.X * game.Grid.GetTileSize(), open.Y * game.Grid.GetTileSize()), placed.Position);
            Assert.False(game.TryPlaceBuilding(open, StringTable.fH(), owner, false, out Building again));
            Assert.Null(again);
        });
    }

    [Fact]
    public void UpgradesChargeGoldRiseInPriceAndStopAtTheirCaps()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            Building tower = DamageAndElementRules.Place(game, new Point(20, 20), StringTable.eT());

            game.LocalPlayer.Gold = 4200;
            long regen = tower.Regen();
            tower.UpgradeDamage();
            tower.UpgradeDamage();
            // 2000, then 2200; each adds Level2 to the building's damage stat.
            Assert.Equal(0, game.LocalPlayer.Gold);
            Assert.Equal(2, tower.DamageLevel);
            Assert.Equal(regen + 2 * tower.Level2, tower.Regen());
            // Without the 2400 the next one costs, nothing changes.
            tower.UpgradeDamage();
            Assert.Equal(2, tower.DamageLevel);
            Assert.Contains(StringTable.aIB() + 2400 + StringTable.Bm(), game.Messages);

            // Range: ten steps of 150 at most, free or not.
            float range = tower.AttackRange();
            for (int i = 0; i < 12; i++)
            {
                tower.UpgradeRange(free: true, silent: true);
            }
            Assert.Equal(10, tower.EnhanceCount);
            Assert.Equal(range + 1500f, tower.AttackRange());

            // Slot upgrades fill only the free slots (10 + Level2).
            int free = tower.GetFreeSlots();
            Assert.Equal(free, tower.TryAddAmount(0, free + 5, true));
            Assert.False(tower.TryAddOne(1, true));
        });
    }

    [Fact]
    public void ChainedLevelStepGivesBackThirtyPercentOfItsCost()
    {
        T2.Play(game =>
        {
            T2.Call(game, "ShowObjectives");
            T2.FinishSequence(game);
            Building tower = DamageAndElementRules.Place(game, new Point(20, 20), StringTable.jI());

            game.LocalPlayer.Gold = 3000;
            game.ChainCharges = 1;
            Assert.True(tower.TryRunAction());
            // 1000 paid, 300 of it given back; the chaining charge is used up.
            Assert.Equal(2300, game.LocalPlayer.Gold);
            Assert.Equal(0, game.ChainCharges);
        });
    }
}

/// <summary>The passive traits that ChainLightning rolls for enemies in a roguelike layout.</summary>
public class KittedEnemyTraitRules
{
    [Fact]
    public void RegenerateStillReturnsAFifthOfTheLossBesideBurning()
    {
        T2.Play(game =>
        {
            T2.Call(game, "StartRoguelikeRun", 0L, false);
            T2.FinishSequence(game);
            Assert.True(game.HasActiveLayout());
            ChainLightning.Reset();
            Enemy enemy = new Enemy(Vector2.Zero, null);
            enemy.SetBaseStats(100000, 200, 10);
            ChainLightning.Attach(enemy);
            object kit = T2.Get<System.Collections.IList>(typeof(ChainLightning), "targets")[0];
            T2.Set(kit, "Traits", new[] { ChainLightning.ChainTrait.Burning, ChainLightning.ChainTrait.Regenerate });

            enemy.TakeDamage(10000, ElementType.None);
            Assert.Equal(90000, enemy.Health);
            ChainLightning.Update(1f / 60f);
            // Regenerate gives back 20% of the 10000 lost, Burning 1.5% of max health a second.
            Assert.Equal(90000 + 2000 + 25, enemy.Health);
        });
    }
}
