using System.Collections.Generic;
using App.Rendering;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// The names other classes read the spawner by; each forwards to the member that does the
    /// work.
    /// </summary>
    internal partial class EnemySpawner
    {

        internal Dictionary<int, Enemy>.ValueCollection d() => ActiveEnemies;

        internal Dictionary<int, Enemy>.ValueCollection GetActiveEnemies() => ActiveEnemies;

        internal Dictionary<int, Enemy>.ValueCollection AliveEnemies() => ActiveEnemies;

        internal Dictionary<int, Enemy>.ValueCollection EnumerateEnemies() => ActiveEnemies;

        internal Dictionary<Point, Creature> e() => GetSlotMap;

        internal bool E() => HasEnemies;

        internal void AddEnemy(Enemy enemy, int id) => AddEnemyWithId(enemy, id);

        internal void AddBoss(Enemy boss) => AddEnemyDirect(boss);

        internal Enemy SpawnCustom(Texture2D bossTexture, int frames, int frameWidth, int frameHeight, bool large, long health, int speed, long damage, long extra) => SpawnBoss(bossTexture, frames, frameWidth, frameHeight, large, health, speed, damage, extra);

        internal void UpdateIdle(GameTime gameTime, Vector2 focus) => UpdateEnemiesOnly(gameTime, focus);

        internal void RemoveCreature(Creature slot) => ClearTargetsAt(slot);

        // The floor modifiers set these five spawn bonuses in declaration order.
        internal void SetChainCount(int value) => ArmorBonus = value;

        internal void SetExtraChains(int value) => ArmorBonus = value;

        internal void SetCooldown(float value) => ShieldBonus = value;

        internal void SetHoming(bool value) => ExplodeOnDeath = value;

        internal void SetLifetime(long value) => ExplosionPercent = value;

        internal void SetExplosive(bool value) => ForceElite = value;

        internal float GetCritChance() => ShieldBonus;

        internal bool RemoveCell(Point cell) => RemoveSpawnArea(cell);

        internal Vector2 GetLanePosition(int lane) => SpawnPointAt(lane);

        internal bool RemoveSpawnPoint(Point cell) => RemoveSpawnArea(cell);

        internal Enemy SpawnGuardian(Vector2 position, long health, long damage, int size = 300) => QueuePoisonCloud(position, health, damage, size);

        internal void SpawnMinion(Vector2 position, int owner, long health, int speed, long damage, bool broadcast = true, int tier = 0, long bonusExtra = 0, float resistance = 0f, ElementType primary = ElementType.None, ElementType secondary = ElementType.None, float critChance = 0f, float critMultiplier = 1.75f, string effectName = null, float effectDuration = 5f, bool elite = false, float eliteValue = 750f, string ownerName = null, Building source = null, int extraArmor = 0, int extraValue = 0, bool isDuplicate = false)
            => SpawnEnemy(position, owner, health, speed, damage, broadcast, tier, bonusExtra, resistance, primary, secondary, critChance, critMultiplier, effectName, effectDuration, elite, eliteValue, ownerName, source, extraArmor, extraValue, isDuplicate);

        internal void LaunchVolley(Vector2 position, int owner, long health, int speed, long damage, bool broadcast = true, int tier = 0, long bonusExtra = 0, float resistance = 0f, ElementType primary = ElementType.None, ElementType secondary = ElementType.None, float critChance = 0f, float critMultiplier = 1.75f, string effectName = null, float effectDuration = 5f, bool elite = false, float eliteValue = 750f, string ownerName = null, Building source = null, int extraArmor = 0, int extraValue = 0, bool isDuplicate = false)
            => SpawnEnemy(position, owner, health, speed, damage, broadcast, tier, bonusExtra, resistance, primary, secondary, critChance, critMultiplier, effectName, effectDuration, elite, eliteValue, ownerName, source, extraArmor, extraValue, isDuplicate);

        internal Color GetElementColor(LoreKey key) => KeyColor(key);

        internal string GetElementHint(LoreKey key) => KeyLabel(key);
    }
}
