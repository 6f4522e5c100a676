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
        internal int lqo { get => Group; set => Group = value; }

        internal int lqp { get => CurrentIndex; set => CurrentIndex = value; }

        internal Vector2 lqz { get => Position; set => Position = value; }

        internal string lrb { get => Kind; set => Kind = value; }

        internal Texture2D lrd { get => Sprite; set => Sprite = value; }

        internal Vector2? lro { get => Destination; set => Destination = value; }

        internal bool lrw { get => IsPinned; set => IsPinned = value; }

        internal float lrx { get => Scale; set => Scale = value; }

        internal int lsz { get => ChargeStacks; set => ChargeStacks = value; }

        internal int ltr { get => Streak; set => Streak = value; }

        internal int lum { get => GoldPerTick; set => GoldPerTick = value; }

        internal bool luv { get => HasSpecialAttack; set => HasSpecialAttack = value; }

        internal int lux { get => DamageLevel; set => DamageLevel = value; }

        internal int luy { get => Level2; set => Level2 = value; }

        internal long luz { get => startTick; set => startTick = value; }

        internal long lva { get => endTick; set => endTick = value; }

        internal float lve { get => Growth; set => Growth = value; }

        internal bool lvg { get => IsDisabled; set => IsDisabled = value; }

        internal int lvh { get => EnhanceCount; set => EnhanceCount = value; }

        internal List<ItemDefinition> lvp { get => Effects2; set => Effects2 = value; }

        internal bool lwk { get => IsInvulnerable; set => IsInvulnerable = value; }

        internal string lwl { get => MergedFromType; set => MergedFromType = value; }

        internal int lws { get => Level3; set => Level3 = value; }

        internal bool lxg { get => IsMoving; set => IsMoving = value; }

        internal float lxh { get => OrbitRadius; set => OrbitRadius = value; }

        internal Seeker lxi { get => Profile; set => Profile = value; }

        internal int lxo { get => cycle; set => cycle = value; }

        internal int[] lxx { get => Counts; set => Counts = value; }

        internal bool lze { get => IsCollidable; set => IsCollidable = value; }

        internal bool W() => HasHealth();

        internal EvvaBex.ElementType K() => PrimaryElement();

        internal EvvaBex.ElementType k() => SecondaryElement();

        internal Vector2 ah() => GetAnchorPoint();

        internal Vector2 bO() => GetCenter2();

        internal void A(Point value) => TilePoint(value);

        internal void A(Vector2 position, float height) => Detonate(position, height);

        internal void A(Building targetBuilding, Seeker seeker, float startHeight, Caster caster, Core.Hero hero) => FireAt(targetBuilding, seeker, startHeight, caster, hero);

        internal int A(EvvaBex.ItemTrait trait) => CountItemTrait(trait);

        internal void A(bool free, bool silent) => UpgradeFirepower(free, silent);

        internal bool A(int index, bool silent) => TryAddOne(index, silent);

        internal void A(int startIndex, float height) => ChargeProjectiles(startIndex, height);

        internal long A(long damage, out bool isCritical, Enemy enemy) => ComputeDamageFull(damage, out isCritical, enemy);

        internal void A(long damage, Enemy attacker) => TakeDamage(damage, attacker);

        internal void B(bool free, bool silent) => UpgradeSpeed(free, silent);

        internal void B(long value) => Health(value);

        internal long B(long damage, Enemy enemy) => ComputeDamageAgainst(damage, enemy);

        internal void b(bool free, bool silent) => UpgradeRange(free, silent);

        internal void b(long value) => Regen(value);

        internal void b(int value) => BaseDamage(value);

        internal long C() => MaxHealth();

        internal void C(long value) => Experience(value);

        internal void C(int value) => Stacks(value);

        internal bool C(bool isPreviewCheck, bool isUpgradeCheck) => TryRunAction(isPreviewCheck, isUpgradeCheck);

        internal void C(SpriteBatch spriteBatch) => FlushBlasts(spriteBatch);

        internal long c() => Health();

        internal void c(int amount) => AbsorbArmor(amount);

        internal void c(long value) => NextActionTick(value);

        internal long e() => ComputeSurvivability();

        internal int f() => Damage2();

        internal long f(long amount) => ApplyIncomingDamage(amount);

        internal int F() => ArmorValue();

        internal long h() => Regen();

        internal float i() => Speed();

        internal long I() => Experience();

        internal float J() => AttackRange();

        internal int l() => Stacks();

        internal bool m() => IsDefaultType();

        internal string N() => DescribeElement();

        internal bool M() => IsSelected();

        internal ElementSpread.ElementProfile o() => Stats();

        internal bool p() => IsFlagged();

        internal float Q() => ComputeDamage();

        internal float R() => GetScaledRange();

        internal bool v() => IsHiddenState();

        internal long z() => NextActionTick();

        internal long aA() => GetHalfSurvivability();

        internal float aa() => GetStageMultiplier();

        internal float ab() => GetChargeRatio();

        internal bool aB() => IsFullyCharged();

        internal float ac() => GetShakeWave();

        internal float aC() => GetShakeRatio();

        internal Color ad() => ComputeTint();

        internal Color aD() => Tint();

        internal string ae() => GetRarityName();

        internal Color aE() => GetRarityColor();

        internal float aF() => GetProgress();

        internal bool aI() => CanBeTargeted();

        internal bool aJ() => IsReloaded();

        internal void aM() => ResetReload();

        internal int am() => GetProjectileCount();

        internal bool aK() => IsRecoiling();

        internal float ak() => RecoilProgress();

        internal Color aL() => GetElementColor();

        internal float al() => GetRecoilScale();

        internal Building ai() => Clone();

        internal bool aO() => CanAct();

        internal int au() => GetFreeSlots();

        internal double aw() => GetElementRate();

        internal long bF() => Damage();

        internal long bg() => Attack();

        internal float bG() => AuraPower();

        internal long bH() => EnergyRegen();

        internal float bi() => AttackInterval();

        internal int bk() => GetNearbyAllyCount();

        internal bool bK() => CanUseSpirit();

        internal string bp() => GetDescription();

        internal Point lzs() => TilePoint();

        internal void lzs(long value) => MaxHealth(value);

        internal void lzs(float value) => Speed(value);

        internal long lzs(long damage, Enemy enemy) => ResistedDamage(damage, enemy);

        internal void lzs(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> blockedCells) => Update(gameTime, enemies, blockedCells);

        internal void lzs(Enemy target, List<Enemy> enemies) => AttackEnemies(target, enemies);

        internal void lzs(bool free, bool silent) => UpgradeDamage(free, silent);

        internal void lzs(Projectile projectile) => AddProjectile(projectile);

        internal static Building lzs(string type) => Create(type);

        internal bool lxa { get => IsBlocking; set => IsBlocking = value; }

        internal string Name => Kind;

        internal string TypeKey => Kind;

        internal int Id => CurrentIndex;

        internal int Team => Group;

        internal int OwnerId { get => Group; set => Group = value; }

        internal int InstanceLevel => Level2;

        internal int UpgradeLevel => Level3;

        internal int RangeLevel => EnhanceCount;

        internal int EnhanceLevel => EnhanceCount;

        internal bool IsLocked => IsDisabled;

        internal bool IsDormant => IsDisabled;

        internal List<ItemDefinition> Loot => Effects2;

        internal List<ItemDefinition> StoredItems => Effects2;

        internal List<ItemDefinition> Items => Effects2;

        internal List<ItemDefinition> Sockets => Effects2;

        internal int[] UpgradeLevels => Counts;

        internal int[] Exits => Counts;

        internal HashSet<string> Abilities { get => Tags; set => Tags = value; }

        internal string CustomName { get => CustomLabel; set => CustomLabel = value; }

        internal float AttackCooldown { get => Threshold; set => Threshold = value; }

        internal float SpeedScale { get => Scale2; set => Scale2 = value; }

        internal Color AltColor => AccentColor;

        internal Building Companion => Link;

        internal int UpgradeCost { get => GoldPerTick; set => GoldPerTick = value; }

        internal Texture2D Texture { get => Sprite; set => Sprite = value; }

        internal long BonusCounter { get => Bonus; set => Bonus = value; }

        internal int BonusStacks { get => BonusValue; set => BonusValue = value; }

        internal long Score => Experience();

        internal bool IsAlive() => HasHealth();

        internal bool IsActive() => HasHealth();

        internal bool IsPlaced() => HasHealth();

        internal bool IsRipEnemy() => HasHealth();

        internal EvvaBex.ElementType Element() => PrimaryElement();

        internal EvvaBex.ElementType GetPrimaryElement() => PrimaryElement();

        internal EvvaBex.ElementType GetSecondaryElement() => SecondaryElement();

        internal EvvaBex.ElementType AuraElement() => SecondaryElement();

        internal void SetSubElement(EvvaBex.ElementType element) => SecondaryElement(element);

        internal Point GridCell() => TilePoint();

        internal Point GridPosition() => TilePoint();

        internal void SetTile(Point tile) => TilePoint(tile);

        internal Vector2 WorldPosition() => GetCenter();

        internal Vector2 GetSpawnPosition() => GetCenter();

        internal int TraitCount(EvvaBex.ItemTrait trait) => CountItemTrait(trait);

        internal int SlotCount() => GetCapacity();

        internal int SocketCapacity() => GetCapacity();

        internal int GetItemSlotCount() => GetCapacity();

        internal bool TryEquip(ItemDefinition item) => TryAddEffect(item);

        internal void SpawnProjectile(Projectile projectile) => AddProjectile(projectile);

        internal void RespondTo(Vector2 point) => ScheduleBurstTo(point);

        internal string SelectedEffect() => TargetName();

        internal void SelectEffect(string name, bool silent) => SetTargetName(name, silent);

        internal List<string> EffectOptions() => CollectTargetNames();

        internal string LabelText() => TargetName();

        internal void SetLabelText(string name, bool silent) => SetTargetName(name, silent);

        internal void SetExits(int[] counts) => SetCounts(counts);

        internal bool UsesDefaultSprite() => IsDefaultType();

        internal bool TryUpgrade(int index, bool silent) => TryAddOne(index, silent);

        internal int UpgradeMany(int index, int amount, bool silent) => TryAddAmount(index, amount, silent);

        internal void ResetUpgrades(bool silent) => ClearCounts(silent);

        internal int SpentPoints() => GetUsedSlots();

        internal int AvailablePoints() => GetFreeSlots();

        internal int MaxPoints() => GetMaxAmmo();

        internal long HealthBonus() => GetBaseDamage();

        internal long DamageBonus() => GetElementalDamage();

        internal long ExtraDamageBonus() => GetHealingPower();

        internal float RangeBonusPercent() => GetRangePercent();

        internal float CritBonus() => GetBlockPercent();

        internal int TargetCount() => GetRoundedStatPercent();

        internal float SpeedBonusPercent() => GetRoundedDefensePercent();

        internal long BaseHealth() => Health();

        internal long BaseMaxHealth() => Health();

        internal void SetBaseHealth(long value) => Health(value);

        internal void SetMaxHealth(long value) => Health(value);

        internal void SetHealth(long value) => MaxHealth(value);

        internal long GetMaxHealth() => ComputeSurvivability();

        internal void SetDamage(long value) => Regen(value);

        internal void SetAttack(long value) => Experience(value);

        internal void SetPower(long value) => Power = value;

        internal void SetArmor(float value) => Armor = value;

        internal float BaseArmor() => Armor;

        internal void SetRange(float value) => AttackRange(value);

        internal float CritChance() => Speed();

        internal void SetCritChance(float value) => Speed(value);

        internal float AttackSpeed => Speed();

        internal int ShotCount() => Ammo;

        internal void SetShotCount(int value) => Ammo = value;

        internal int GetEnergy() => ArmorValue();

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

        internal Vector2 Center => GetCenter();

        internal bool IsStanding => HasHealth();

        internal bool IsIdle() => IsReloaded();

        internal float EnhanceReadiness() => GetChargeRatio();

        internal void Initialize() => AssignId();

        /// <summary>
        /// Damage this building has dealt, for the end-of-game tally.
        /// </summary>
        private long damageDealt;

        internal long TotalDamage { get => damageDealt; set => damageDealt = value; }

        internal long DamageDealt => damageDealt;

        internal long HealingDone => TotalHealing;

        internal long DamageTaken => AccumulatedDamage;

        internal void RecordDamage(long amount) => damageDealt += amount;
    }
}
