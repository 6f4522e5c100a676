/*
 * Gives the spawner extra entry points. Five setters each copy their argument into one spawn-bonus
 * property, and two spawn methods hand every argument, defaults included, straight to SpawnEnemy.
 * Nothing here keeps state of its own.
 */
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

        // The floor modifiers set these five spawn bonuses in declaration order.
        internal void SetChainCount(int value) => ArmorBonus = value;

        /// <summary>
        /// This writes the same ArmorBonus as SetChainCount, so when both are called, the later
        /// call decides the value.
        /// </summary>
        internal void SetExtraChains(int value) => ArmorBonus = value;

        /// <summary>
        /// The value is stored as given: no clamping or range check happens on this path.
        /// </summary>
        internal void SetCooldown(float value) => ShieldBonus = value;

        internal void SetHoming(bool value) => ExplodeOnDeath = value;

        internal void SetLifetime(long value) => ExplosionPercent = value;

        internal void SetExplosive(bool value) => ForceElite = value;

        /// <summary>
        /// This adds no logic, but its own defaults are what SpawnEnemy receives. A caller who
        /// leaves out critMultiplier or eliteValue passes 1.75 and 750 explicitly, whatever
        /// SpawnEnemy's own defaults say.
        /// </summary>
        internal void SpawnMinion(Vector2 position, int owner, long health, int speed, long damage, bool broadcast = true, int tier = 0, long bonusExtra = 0, float resistance = 0f, ElementType primary = ElementType.None, ElementType secondary = ElementType.None, float critChance = 0f, float critMultiplier = 1.75f, string effectName = null, float effectDuration = 5f, bool elite = false, float eliteValue = 750f, string ownerName = null, Building source = null, int extraArmor = 0, int extraValue = 0, bool isDuplicate = false)
            => SpawnEnemy(position, owner, health, speed, damage, broadcast, tier, bonusExtra, resistance, primary, secondary, critChance, critMultiplier, effectName, effectDuration, elite, eliteValue, ownerName, source, extraArmor, extraValue, isDuplicate);

        /// <summary>
        /// This has the same body and defaults as SpawnMinion. A default changed in one of the two
        /// stays unchanged in the other.
        /// </summary>
        internal void LaunchVolley(Vector2 position, int owner, long health, int speed, long damage, bool broadcast = true, int tier = 0, long bonusExtra = 0, float resistance = 0f, ElementType primary = ElementType.None, ElementType secondary = ElementType.None, float critChance = 0f, float critMultiplier = 1.75f, string effectName = null, float effectDuration = 5f, bool elite = false, float eliteValue = 750f, string ownerName = null, Building source = null, int extraArmor = 0, int extraValue = 0, bool isDuplicate = false)
            => SpawnEnemy(position, owner, health, speed, damage, broadcast, tier, bonusExtra, resistance, primary, secondary, critChance, critMultiplier, effectName, effectDuration, elite, eliteValue, ownerName, source, extraArmor, extraValue, isDuplicate);

    }
}
