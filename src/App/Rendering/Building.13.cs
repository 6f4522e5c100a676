using System;
using System.Collections.Generic;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using ItemDefinition = Items.ItemDefinition;

namespace App.Rendering
{
    /// <summary>
    /// The short names that callers outside this class still use, each forwarding to the member
    /// of this class it stands for.
    /// </summary>
    public partial class Building
    {

        internal void lzs(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> blockedCells) => Update(gameTime, enemies, blockedCells);

        internal void SetSubElement(EvvaBex.ElementType element) => SecondaryElement(element);

        internal void SetTile(Point tile) => TilePoint(tile);

        internal int TraitCount(EvvaBex.ItemTrait trait) => CountItemTrait(trait);

        internal bool TryEquip(ItemDefinition item) => TryAddEffect(item);

        internal void SpawnProjectile(Projectile projectile) => AddProjectile(projectile);

        internal void RespondTo(Vector2 point) => ScheduleBurstTo(point);

        internal void SelectEffect(string name, bool silent) => SetTargetName(name, silent);

        internal void SetLabelText(string name, bool silent) => SetTargetName(name, silent);

        internal void SetExits(int[] counts) => SetCounts(counts);

        internal bool TryUpgrade(int index, bool silent) => TryAddOne(index, silent);

        internal int UpgradeMany(int index, int amount, bool silent) => TryAddAmount(index, amount, silent);

        internal void ResetUpgrades(bool silent) => ClearCounts(silent);

        internal void SetBaseHealth(long value) => Health(value);

        internal void SetMaxHealth(long value) => Health(value);

        internal void SetHealth(long value) => MaxHealth(value);

        internal void SetDamage(long value) => Regen(value);

        internal void SetAttack(long value) => Experience(value);

        internal void SetPower(long value) => Power = value;

        internal void SetArmor(long value) => Experience(value);

        internal long BaseArmor() => Experience();

        internal void SetRange(float value) => AttackRange(value);

        internal void SetCritChance(float value) => Speed(value);

        internal int ShotCount() => Ammo;

        internal void SetShotCount(int value) => Ammo = value;

        internal void SetEnergy(int value) => ArmorValue(value);

        internal void LevelUp(bool isPreviewCheck, bool isUpgradeCheck) => TryRunAction(isPreviewCheck, isUpgradeCheck);

        internal bool TryLevelUp(bool isPreviewCheck, bool isUpgradeCheck) => TryRunAction(isPreviewCheck, isUpgradeCheck);

        internal void UpgradeTier(bool free, bool silent) => UpgradeDamage(free, silent);

        internal void UpgradeHealth(bool free, bool silent) => UpgradeFirepower(free, silent);

        internal void UpgradeAttack(bool free) => Upgrade(free);

        internal void UpgradeAttackSpeed(bool free) => UpgradeSpeed(free);

        internal void UpgradeCooldown(bool free, bool silent) => UpgradeSpeed(free, silent);

        internal void UpgradeCritChance(bool free, bool silent) => UpgradeSpeed(free, silent);

        internal void UpgradeArmor(bool free, bool silent) => Upgrade(free);

        internal void UpgradeBonus(bool free) => UpgradeYield(free);

        internal static Building FindTemplate(string type) => Create(type);

        /// <summary>
        /// Damage this building has dealt, for the end-of-game tally.
        /// </summary>
        private long damageDealt;

        internal void RecordDamage(long amount) => damageDealt += amount;

        internal float AttackCooldown { get => Threshold; set => Threshold = value; }

        internal long TotalDamage { get => damageDealt; set => damageDealt = value; }
    }
}
