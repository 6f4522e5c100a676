/*
 * Computes a building's derived combat figures and drives its attacks, support auras and healing.
 * UpdateAttack runs once per frame through a series of gates and a timer, then either queues
 * actions against targets or hands a fully parameterised volley to the level's EnemySpawner
 * through FireShot. The other launchers aim at an enemy, roll damage and crit through
 * ComputeDamageFull, add the projectile to Projectiles, and mirror the launch through
 * ActiveDialog?.SendWaveSpawn when a dialog exists. The aura, heal and neighbour-count updates
 * each keep their own seconds accumulator (acceleration, drag, brake) and act once it reaches one
 * second. All of them read and write shared state through GameSession.GetInstance(), mostly
 * BuildingsByCell and its random source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Strings;
using Core;
using EvvaBex;
using Effects;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Myra;

namespace App.Rendering;

public partial class Building
{
    /// <summary>
    /// The result is used as a (1 + rate) factor by GetElementalDamage and ScaleByPowerRatio, so a
    /// rate of 0 leaves those values unscaled.
    /// </summary>
    internal double GetElementRate()
    {
        var value = this.PrimaryElement() switch
        {
            ElementType.Fire => 0.15,
            ElementType.Poison => 0.1,
            ElementType.Blood => 0.5,
            _ => 0
        };
        // Elements with no listed rate return 0 and skip the multiplier. Fire at 0.15 with
        // ArmorRating 0.2 and PoisonLevel 0.1 gives 0.15 × 1.3 = 0.195.
        return value <= 0 ? 0 : value * (1 + ArmorRating() + this.Stats().PoisonLevel);
    }

    /// <summary>
    /// Example: survivability 200 with a weighted base count of 1.5 gives 300 before the ToSafeLong
    /// conversion.
    /// </summary>
    internal long GetBaseDamage() => ToSafeLong(this.ComputeSurvivability() * this.GetWeightedCount(StatKind.Base));
    /// <summary>
    /// Example: Damage 100, element rate 0.195 and elemental weighted count 2 give 100 × 1.195 × 2
    /// = 239.
    /// </summary>
    internal long GetElementalDamage() => ToSafeLong(Damage() * (1 + GetElementRate()) * this.GetWeightedCount(StatKind.Elemental));

    /// <summary>
    /// A non-positive dt returns 0. Otherwise dt is scaled by survivability over current health,
    /// using 1 when health is not positive. Example: dt 10, survivability 200, health 100 and base
    /// count 1.5 give 10 × 2 × 1.5 = 30. Max clamps any negative product to 0.
    /// </summary>
    internal double ScaleByCurrentHealth(long dt)
    {
        if (dt <= 0) return 0;
        double m = this.Health() > 0 ? (double)this.ComputeSurvivability() / this.Health() : 1;
        return Math.Max(0, dt * m * this.GetWeightedCount(StatKind.Base));
    }

    /// <summary>
    /// Works like ScaleByCurrentHealth but uses the ratio Damage / Regen (1 when Regen is not
    /// positive), the element factor and the elemental weighted count. Example: dt 10, Damage 60,
    /// Regen 30, rate 0 and count 1 give 20.
    /// </summary>
    internal double ScaleByPowerRatio(long dt)
    {
        if (dt <= 0) return 0;
        double m = this.Regen() > 0 ? (double)Damage() / this.Regen() : 1;
        return Math.Max(0, dt * m * (1 + GetElementRate()) * this.GetWeightedCount(StatKind.Elemental));
    }

    internal long GetHealingPower() => ToSafeLong(Attack() * this.GetWeightedCount(StatKind.Healing));
    /// <summary>
    /// Example: a range count of 0.3 with AttackInterval 0.5 gives 30 / 0.5 = 60. An interval of 0
    /// is treated as 0.1, giving 300.
    /// </summary>
    internal float GetRangePercent() => (float)(this.GetWeightedCount(StatKind.Range) * 100) / Math.Max(0.1f, AttackInterval()); // Prevent DivideByZero
    internal float GetBlockPercent() => (float)(this.GetWeightedCount(StatKind.Block) * 100);
    /// <summary>
    /// Math.Round uses banker's rounding by default, so a count of 0.125 (12.5) rounds to 12 and
    /// 0.135 (13.5) rounds to 14.
    /// </summary>
    internal int GetRoundedStatPercent() => (int)Math.Round(this.GetWeightedCount(StatKind.Critical) * 100);
    internal int GetRoundedDefensePercent() => (int)Math.Round(this.GetWeightedCount(StatKind.Defense) * 100);

    /// <summary>
    /// Called each frame. The gates run in order: session-mode exits, group and CanAct checks, then
    /// firing permission, an active level, level state, the telegraph timer and the group capacity
    /// check. Only after all of these does it act.
    /// </summary>
    public void UpdateAttack(GameTime gameTime)
    {
        if (GameSession.GetInstance().HasBoard() || GameSession.GetInstance().HasActiveLayout()) return;
        var solo = GameSession.GetInstance().HasPlayerAgents();
        var gauntletDead = GameSession.GetInstance().CanSpawnEnemies();
        // A negative Group may attack only when the session has player agents (solo).
        if ((Group < 0 && !solo) || !CanAct())
            return;
        // Firing is allowed when there is no dialog, or when the session is ready and the dialog
        // is host. Failing that, it is allowed only when CanSpawnEnemies is true, the dialog is
        // host and HasStartTime is set.
        bool canFire;
        if (GameSession.GetInstance().ActiveDialog == null
            || (GameSession.GetInstance().GetIsReady() && GameSession.GetInstance().ActiveDialog.IsHost))
            canFire = true;
        else if (gauntletDead && GameSession.GetInstance().ActiveDialog.IsHost)
            canFire = GameSession.GetInstance().HasStartTime;
        else
            canFire = false;
        if (!canFire || GameSession.GetInstance().ActiveLevel == null)
            return;
        // This level-state check applies only outside the CanSpawnEnemies branch.
        if (!gauntletDead && (!GameSession.GetInstance().IsLevelActive || GameSession.GetInstance().ActionTaken))
            return;
        // MinDistance serves here as a seconds accumulator toward the telegraph duration.
        MinDistance += (float)gameTime.ElapsedGameTime.TotalSeconds;
        EnemySpawner dm = GameSession.GetInstance().ActiveLevel;
        // The spawn interval is multiplied by 10 and clamped to 2 to 12 seconds. Example: 0.5
        // gives 5 s, while 0.1 gives 1, which is raised to 2.
        float telegraphDuration = Microsoft.Xna.Framework.MathHelper.Clamp((float)(dm.GetSpawnInterval * 10.0), 2.0f, 12.0f);
        if (MinDistance < telegraphDuration)
            return;
        // The timer is reset before the capacity check, so a group at capacity still waits another
        // full telegraph before trying again.
        MinDistance = 0f;
        if (dm.CountOfKind(Group) >= GameSession.GetInstance().GetCapacity(Group))
            return;
        // In this branch the building targets what sits at its group's tile index. It queues one
        // action, and a second one with 20% probability when the group has upgrade 10.
        if (gauntletDead)
        {
            var killer = GameSession.GetInstance().FindTargetAt(GameSession.ToTileIndex(Group));
            if (killer == null)
                return;
            GameSession.GetInstance().QueueAction(this, killer);
            if (GameSession.GetInstance().HasUpgrade(Group, 10) && GameSession.GetInstance().random.NextDouble() < 0.2)
                GameSession.GetInstance().QueueAction(this, killer);
            return;
        }
        // In solo mode the building queues one action per cell returned for its group. A negative
        // group calls FillSlots first.
        if (solo)
        {
            var aliveAttackers = GameSession.GetInstance().GetCellsAt(Group);
            if (aliveAttackers == null || aliveAttackers.Count == 0)
                return;
            if (Group < 0)
                FillSlots();
            foreach (var target in aliveAttackers)
                GameSession.GetInstance().QueueAction(this, target);
        }
        else this.FireShot(dm, GetAnchorPoint());
    }

    /// <summary>
    /// Volley health is max(10, baseHealth) plus GetBaseDamage, and volley damage is max(1,
    /// baseDamage) plus GetElementalDamage, each combined with SaturatingAdd. Speed is max(120,
    /// baseSpeed) × (1 + block% / 100); for example 150 with 20% block gives 180. The building
    /// passes itself as owner only when Group ≥ 0.
    /// </summary>
    internal void FireShot(EnemySpawner dm, Vector2 origin)
    {
        dm.LaunchVolley(origin, this.Group, EnemySpawner.SaturatingAdd(System.Math.Max(10L, dm.baseHealth), GetBaseDamage()), (int)(System.Math.Max(120, dm.baseSpeed) * (1f + GetBlockPercent() / 100f)), EnemySpawner.SaturatingAdd(System.Math.Max(1L, dm.baseDamage), GetElementalDamage()), true, 0, GetHealingPower(), GetRangePercent(), this.PrimaryElement(), this.SecondaryElement(), AuraPower(), this.ComputeOutgoingDamage(), this.TargetName(), this.FindTargetRange(), !IsBombardType(), 750f, Kind, this.Group >= 0 ? this : null, GetRoundedStatPercent(), GetRoundedDefensePercent(), false);
    }

    /// <summary>
    /// Acts only for the volley tower kind when it has health, lacks the FoundationStone trait and
    /// has ArmorValue ≥ 10. The 10 passed to AbsorbArmor matches that threshold.
    /// </summary>
    public void StrikeNearestTarget(GameTime gameTime, List<Enemy> enemies)
    {
        if (this.Kind != StringTable.VolleyTowerName() || !this.HasHealth() || this.HasTrait(ItemTrait.FoundationStone) || this.ArmorValue() < 10f)
            return;
        Enemy nearest = null;
        // num holds the distance to the current nearest enemy. The strict comparison below keeps
        // the earlier enemy in the list when two are equally close.
        float num = 0f;
        if (enemies != null)
            for (var i = 0; i < enemies.Count; i++)
            {
                var candidate = enemies[i];
                if (!candidate.IsAlive()) continue;
                var result = Vector2.Distance(this.Position, candidate.Position);
                if (result <= this.AttackRange() && (nearest == null || result < num))
                {
                    nearest = candidate;
                    num = result;
                }
            }

        if (nearest == null)
            return;
        this.AbsorbArmor(10);
        var screenCenter = this.GetAnchorPoint();
        var v = nearest.Position - screenCenter;
        // Normalizing a zero vector would produce NaN components, so an enemy exactly at the
        // anchor leaves the direction at zero.
        if (v != Vector2.Zero)
            v.Normalize();
        var pp = this.Regen();
        // Adds 1% per Level2. Example: Level2 20 and Regen 50 pass (long)(50 × 1.2) = 60 to
        // ComputeDamageFull.
        var discPierceScale = 1f + this.Level2 * 0.01f;
        var volleyDamage = this.ComputeDamageFull((long)(pp * discPierceScale), out var volleyCrit, nearest);
        this.RefreshLabels();
        // The caption shows raw Regen(), not the rolled volleyDamage.
        FloatingTextManager.Show(this.captionText, $"{StringTable.VolleyLabelPrefix()}{this.Regen()}", screenCenter + new Vector2(0f, 30f), Color.Orange,
            false, false, null, false, false, 1f, false, 0f);
        var volley = new Projectile(screenCenter, v, 2000f, this.GetScaledRange(), volleyDamage, GameSession.GetInstance().textures.GetTexture282(), this);
        volley.SetPrecise(true);
        volley.SetBlocking(true);
        volley.SetElement(this.PrimaryElement());
        volley.SetCritical(volleyCrit);
        this.Projectiles.Add(volley);
        GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, screenCenter, v, volleyDamage, true, false, 0, (int)PrimaryElement(), 3, volleyCrit);
    }

    /// <summary>
    /// Fires five bolts at random angles within roughly ±20° of the target direction, because
    /// (NextDouble − 0.5) is in [−0.5, 0.5) and is multiplied by a 40° cone. Each bolt rolls its
    /// own damage and crit. The first bolt and its damage seed SpawnFireProjectiles. Afterwards the
    /// method applies tick effects and resets attackCooldown.
    /// </summary>
    private void FireSpreadVolley(Enemy enemy)
    {
        var center = this.GetAnchorPoint();
        var v = enemy.Position - center;
        // A zero direction is replaced with +X so that Normalize and Atan2 get a valid vector.
        if (v == Vector2.Zero) v = new Vector2(1, 0);
        v.Normalize();
        var numBolts = 5;
        var coneAngle = MathHelper.ToRadians(40);
        Projectile first = null;
        // This initial value is always overwritten, because the loop runs at least once with five
        // bolts.
        var firstDamage = Damage();
        for (var i = 0; i < numBolts; i++)
        {
            var offset = (float)(GameSession.GetInstance().random.NextDouble() - 0.5) * coneAngle;
            var angle = (float)Math.Atan2(v.Y, v.X) + offset;
            var dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            long boltDamage;
            bool boltCrit;
            boltDamage = this.ComputeDamageFull(Damage(), out boltCrit, enemy);
            var bolt = new Projectile(center, dir, 700f, this.GetScaledRange(), boltDamage,
                GameSession.GetInstance().textures.GetTexture282(), this);
            bolt.SetPiercing(false);
            bolt.SetElement(ElementType.Radiation);
            bolt.SetCritical(boltCrit);
            this.Projectiles.Add(bolt);
            if (first == null)
            {
                first = bolt;
                firstDamage = boltDamage;
            }
            GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, center, dir, boltDamage, false, false, 0, 5, 0, boltCrit);
        }

        if (first != null) this.SpawnFireProjectiles(first, center, v, firstDamage, false, 0f);
        ApplyTickEffects();
        this.attackCooldown = AttackInterval();
    }

    /// <summary>
    /// Same pattern as FireSpreadVolley, but with three shards at speed 600 instead of five bolts
    /// at 700.
    /// </summary>
    private void FireTripleVolley(Enemy enemy)
    {
        var center = this.GetAnchorPoint();
        var v = enemy.Position - center;
        if (v == Vector2.Zero) v = new Vector2(1, 0);
        v.Normalize();
        var numC = 3;
        var cone = MathHelper.ToRadians(40);
        Projectile first = null;
        var firstDamage = Damage();
        for (var i = 0; i < numC; i++)
        {
            float offset = (float)(GameSession.GetInstance().random.NextDouble() - 0.5) * cone;
            var angle = (float)Math.Atan2(v.Y, v.X) + offset;
            var dir = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle));
            long cDamage;
            bool crl;
            cDamage = this.ComputeDamageFull(Damage(), out crl, enemy);
            var shard = new Projectile(center, dir, 600f, this.GetScaledRange(), cDamage,
                GameSession.GetInstance().textures.GetTexture282(), this);
            shard.SetPiercing(false);
            shard.SetElement(ElementType.Radiation);
            shard.SetCritical(crl);
            this.Projectiles.Add(shard);
            if (first == null)
            {
                first = shard;
                firstDamage = cDamage;
            }
            GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, center, dir, cDamage, false, false, 0, 5, 0, crl);
        }

        if (first != null) this.SpawnFireProjectiles(first, center, v, firstDamage, false, 0f);
        ApplyTickEffects();
        this.attackCooldown = AttackInterval();
    }

    /// <summary>
    /// Returns early for a null or dead enemy without touching attackCooldown, so the building can
    /// try again on a later tick.
    /// </summary>
    private void LaunchExplosiveShell(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive()) return;
        var center = this.GetAnchorPoint();
        var v = enemy.Position - center;
        if (v == Vector2.Zero) v = new Vector2(1, 0);
        v.Normalize();

        // Example: Damage 1000 and Level2 10 give 1000 × 1.5 = 1500, and with an active layout ×
        // 0.027 = 40.5, which the cast truncates to 40. Without an active layout the scale is 1.0.
        var discPierceScale = 1f + 0.05f * Level2;
        double hardmodeScale = GameSession.GetInstance().HasActiveLayout() ? 0.027 : 1.0;
        var scaledDamage = (long)(Damage() * discPierceScale * hardmodeScale);
        long depthDamage;
        bool depthCrit;
        depthDamage = this.ComputeDamageFull(scaledDamage, out depthCrit, enemy);
        var wave = new NovaOrbProjectile(center, v, 350f, this.GetScaledRange(), depthDamage, GameSession.GetInstance().textures.GetTexture282(), this);
        wave.SetPiercing(true);
        // The piercing orb's Duration is taken from DetectRange, and the same value is sent as the
        // range in SendWaveSpawn.
        wave.Duration(this.DetectRange());
        wave.SetElement(this.PrimaryElement());
        wave.SetCritical(depthCrit);
        this.Projectiles.Add(wave);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 16, this.tint, 1f);
        GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(center, 8, this.tint, 1.4f, 1f);
        GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, center, v, depthDamage, false, true, DetectRange(), (int)PrimaryElement(), 0, depthCrit);
        this.attackCooldown = AttackInterval();
    }

    /// <summary>
    /// Among the launchers here, only this one calls ApplyProjectileBuffs. It does so after the
    /// projectile is already in Projectiles and before fire projectiles are spawned from it.
    /// </summary>
    private void LaunchHomingOrb(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive()) return;
        var center = this.GetAnchorPoint();
        var v = enemy.Position - center;
        if (v == Vector2.Zero) v = new Vector2(1, 0);
        v.Normalize();
        long damage;
        bool crit;
        damage = this.ComputeDamageFull(Damage(), out crit, enemy);
        var tidal = new ArcSlashProjectile(center, v, 620f, this.GetScaledRange(), damage, GameSession.GetInstance().textures.GetTexture282(), this);
        tidal.SetElement(PrimaryElement());
        tidal.SetPiercing(true);
        tidal.Duration(DetectRange());
        tidal.SetCritical(crit);
        tidal.SetBlocking(this.IsBlocking);
        this.Projectiles.Add(tidal);
        this.ApplyProjectileBuffs(tidal);
        this.SpawnFireProjectiles(tidal, center, v, damage, true, this.DetectRange());
        ApplyTickEffects();
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 14, tint, 0.9f);
        GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(center, 8, Color.LightBlue, 1.2f, 1f);
        GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, center, v, damage, false, true, DetectRange(), (int)PrimaryElement(), 0, crit);
        this.attackCooldown = AttackInterval();
    }

    /// <summary>
    /// Piercing follows IsSelected(), and the same flag is echoed in SendWaveSpawn so that the
    /// mirrored bolt matches.
    /// </summary>
    private void LaunchPiercingBolt(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive()) return;
        var center = this.GetAnchorPoint();
        var v = enemy.Position - center;
        if (v == Vector2.Zero) v = new Vector2(1, 0);
        v.Normalize();
        long damage;
        bool crit;
        damage = this.ComputeDamageFull(Damage(), out crit, enemy);
        var current = new FireBoltElement(center, v, 280f, this.GetScaledRange(), damage, GameSession.GetInstance().textures.GetTexture282(), this);
        current.SetPiercing(this.IsSelected());
        ((Projectile)current).Duration(this.DetectRange());
        current.SetElement(this.PrimaryElement());
        current.Duration(3f);
        current.GrowthRate(0.05f);
        current.BonusDamage(0.2f);
        current.LowHealthThreshold(0.5f);
        current.SetCritical(crit);
        this.Projectiles.Add(current);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 10, this.tint, 0.7f);
        GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, center, v, damage, false, this.IsSelected(), DetectRange(), (int)PrimaryElement(), 0, crit);
        this.attackCooldown = AttackInterval();
    }

    /// <summary>
    /// Builds an arcing projectile from the anchor to the enemy's position at launch. knockback is
    /// used as ArcDuration (1) and dashDistance as ArcHeight (150). Later movement by the enemy
    /// does not change ArcEnd.
    /// </summary>
    internal void LaunchSeeker(Enemy enemy)
    {
        if (enemy == null || !enemy.IsAlive()) return;
        var arcStart = this.GetAnchorPoint();
        var target = enemy.Position;
        var knockback = 1f;
        var dashDistance = 150f;
        var origin = this.GetAnchorPoint();
        var v = enemy.Position - origin;
        v.Normalize();
        long damage;
        bool crit;
        damage = this.ComputeDamageFull(Damage(), out crit, enemy);
        var slam = new Projectile(origin, v, 600f, this.GetScaledRange(), damage, GameSession.GetInstance().textures.GetTexture282(), this);
        slam.IsArc = true;
        slam.ArcStart = arcStart;
        slam.ArcEnd = target;
        slam.ArcDuration = knockback;
        slam.ArcHeight = dashDistance;
        slam.Duration(DetectRange());
        slam.SetElement(PrimaryElement());
        slam.SetCritical(crit);
        this.Projectiles.Add(slam);
        this.SpawnFireProjectiles(slam, origin, v, damage, true, this.DetectRange());
        ApplyTickEffects();
        GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, origin, v, damage, false, true, DetectRange(), (int)PrimaryElement(), 2, crit);
    }

    /// <summary>
    /// Fans out `waves` homing projectiles evenly across `spread` radians centred on the target.
    /// Example: 3 waves with a spread of 0.3 give offsets −0.15, 0 and 0.15.
    /// </summary>
    internal void FireBeamFan(Enemy enemy, int waves = 1, float spread = 0.3f, float spawnOff = 8f, float maxD = 500f, float speed = 1200f, float radius = 100f)
    {
        if (enemy == null || !enemy.IsAlive()) return;
        var center = this.GetAnchorPoint();
        var v = enemy.Position - center;
        if (v == Vector2.Zero) v = new Vector2(1, 0);
        v.Normalize();
        var centerAngle = (float)Math.Atan2(v.Y, v.X);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(center, 12, this.tint, 0.8f);
        for (var i = 0; i < waves; i++)
        {
            var offset = 0f;
            // With a single wave the offset stays 0, which also avoids dividing by waves − 1 = 0.
            if (waves > 1)
                offset = spread * ((float)i / (waves - 1) - 0.5f);
            var finalAngle = centerAngle + offset;
            var dir = new Vector2((float)Math.Cos(finalAngle), (float)Math.Sin(finalAngle));
            long waveDamage;
            bool crit;
            waveDamage = this.ComputeDamageFull(Damage(), out crit, enemy);
            // The scaled range is extended by 1.5×. Duration is set from spawnOff first and then,
            // through the Projectile type, from DetectRange.
            var tsunami = new HomingProjectile(center, dir, enemy, maxD, this.GetScaledRange() * 1.5f, waveDamage, this.projectileTexture, this);
            tsunami.Duration(spawnOff);
            tsunami.MaxSpeed = speed;
            tsunami.SetSeekRadius(radius);
            tsunami.SetPiercing(this.IsSelected());
            ((Projectile)tsunami).Duration(this.DetectRange());
            tsunami.SetElement(this.PrimaryElement());
            tsunami.SetHoming(true);
            tsunami.SetRange(this.AttackRange());
            tsunami.SetTrackingDelay(0.15f);
            tsunami.SetBlocking(this.IsBlocking);
            tsunami.SetCritical(crit);
            this.Projectiles.Add(tsunami);
            GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, center, dir, waveDamage, false, this.IsSelected(), this.DetectRange(), (int)this.PrimaryElement(), 4, crit);
        }
    }

    /// <summary>
    /// Spawns `waves` homing projectiles side by side and launches each upward with a small random
    /// tilt. Their tracking delays are staggered so they peel off toward the enemy one after
    /// another.
    /// </summary>
    internal void FireNova(Enemy enemy, int waves = 4, float spread = 80, bool randomColors = false, Color[] colors = null)
    {
        if (enemy == null || !enemy.IsAlive()) return;
        var spawn = this.GetAnchorPoint();
        var sounds = GameSession.GetInstance().EffectHost;
        var camera = GameSession.GetInstance().Camera2;
        AudioManager.PlaySoundAt(sounds.Effect10(), .5f, this.Position, camera.Position, 5000);
        GameSession.GetInstance().GetParticleSystem().SpawnExplosionParticles(spawn, 18, tint, 1f);
        GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(spawn, 10, tint, 1.5f, 1);
        for (var i = 0; i < waves; i++)
        {
            // Example: 4 waves across 80 px give horizontal offsets of −40, −13.3, 13.3 and 40.
            var offset = waves > 1 ? spread * ((float)i / (waves - 1) - 0.5f) : 0f;
            var origin = spawn + new Vector2(offset, 0);
            // −PiOver2 points toward negative Y, which is up on screen. The jitter adds up to ±0.2
            // rad.
            var jitter = -MathHelper.PiOver2 + (float)(GameSession.GetInstance().random.NextDouble() - 0.5) * 0.4f;
            var dir = new Vector2((float)Math.Cos(jitter), (float)Math.Sin(jitter));
            long depthDamage;
            bool crit;
            depthDamage = this.ComputeDamageFull(Damage(), out crit, enemy);
            Color? baseColor = null;
            // A null or empty array leaves Tint null. Otherwise each wave takes either a random
            // entry or always the first one.
            if (colors is { Length: > 0 })
                baseColor = randomColors ? colors[GameSession.GetInstance().random.Next(colors.Length)] : colors[0];
            var tsunami = new HomingProjectile(origin, dir, enemy, 400f, this.GetScaledRange() * 2f, depthDamage, this.projectileTexture, this);
            tsunami.Duration(6f);
            tsunami.MaxSpeed = 1000f;
            tsunami.SetSeekRadius(150f);
            tsunami.SetPiercing(this.IsSelected());
            ((Projectile)tsunami).Duration(this.DetectRange());
            tsunami.SetElement(this.PrimaryElement());
            tsunami.SetHoming(true);
            tsunami.SetRange(this.AttackRange());
            // Example: the delays are 0.2, 0.28, 0.36 and 0.44 s for i = 0 to 3.
            tsunami.SetTrackingDelay(0.2f + i * 0.08f);
            tsunami.SetBlocking(this.IsBlocking);
            tsunami.Tint = baseColor;
            tsunami.SetCritical(crit);
            this.Projectiles.Add(tsunami);
            GameSession.GetInstance().ActiveDialog?.SendWaveSpawn(this.CurrentIndex, origin, dir, depthDamage, false, this.IsSelected(), this.DetectRange(), (int)this.PrimaryElement(), 4, crit);
        }
    }

    /// <summary>
    /// Once per second, an inspire tower pushes a bonus of 0.0025 × Level2 (0.05 at Level2 20) to
    /// every other living building within its own AttackRange. The accumulator is reset to 0 rather
    /// than reduced, so leftover time is dropped.
    /// </summary>
    public void UpdateAura2(GameTime gameTime)
    {
        if (this.Kind != StringTable.InspireTowerName() || !this.HasHealth()) return;
        this.acceleration += (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (this.acceleration >= 1)
        {
            this.acceleration = 0;
            var num = 0.0025f * this.Level2;
            foreach (var b in GameSession.GetInstance().BuildingsByCell.Values)
                if (b != this && b.HasHealth() && Vector2.Distance(this.Position, b.Position) <= AttackRange())
                {
                    // Buildings with a positive NextActionTick have their Bonus2 raised only,
                    // never lowered here. The others go through RefreshAuraBonus, which sets their
                    // bonus to 0.
                    if (b.NextActionTick() > 0)
                    {
                        if (num > b.Bonus2)
                            b.Bonus2 = num;
                    }
                    else
                        b.RefreshAuraBonus();
                }
        }
    }

    /// <summary>
    /// Recomputes Bonus2 from scratch as the highest 0.0025 × Level2 among living inspire towers
    /// (other than this building) whose own AttackRange reaches it. The bonus is 0 when
    /// NextActionTick is not positive.
    /// </summary>
    public void RefreshAuraBonus()
    {
        if (this.NextActionTick() <= 0)
        {
            this.Bonus2 = 0;
            return;
        }

        var num = 0f;
        foreach (var b in GameSession.GetInstance().BuildingsByCell.Values)
            if (b.Kind == StringTable.InspireTowerName() && b.HasHealth() && b != this && Vector2.Distance(this.Position, b.Position) <= b.AttackRange())
            {
                var num2 = 0.0025f * b.Level2;
                if (num2 > num)
                    num = num2;
            }

        this.Bonus2 = num;
    }

    /// <summary>
    /// Rebuilds the bonus of every living building, which also lowers any Bonus2 that UpdateAura2
    /// only ever raises.
    /// </summary>
    public static void RefreshAllAuras()
    {
        foreach (var player in GameSession.GetInstance().BuildingsByCell.Values)
            if (player.HasHealth())
                player.RefreshAuraBonus();
    }

    /// <summary>
    /// Raises NextActionTick of each living building in range, including this one, by max(1, Damage
    /// × 1%), capped at GetHalfSurvivability. Example: 90 with a gain of 20 and a cap of 100
    /// becomes 100 and shows 10.
    /// </summary>
    public void HealAllies()
    {
        if (this.Kind != StringTable.InspireTowerName() || !this.HasHealth()) return;
        var num = Math.Max(1L, (long)(Damage() * 0.01f));
        foreach (var p in GameSession.GetInstance().BuildingsByCell.Values)
        {
            if (!p.HasHealth() || Vector2.Distance(this.Position, p.Position) > AttackRange())
                continue;
            var newHp = Math.Min(p.NextActionTick() + num, p.GetHalfSurvivability());
            var taken = newHp - p.NextActionTick();
            // Buildings already at or above the cap are skipped, so no particles or text appear
            // for them.
            if (taken <= 0) continue;
            p.NextActionTick(newHp);
            var spark = GetCenter();
            var recipient = p.GetAnchorPoint();
            GameSession.GetInstance().GetParticleSystem().SpawnHealingBoltParticles(spark, recipient, 8, Color.DeepSkyBlue);
            var recipientTop = p.GetAnchorPoint();
            FloatingTextManager.Show($"{p.CurrentIndex}{StringTable.ShieldTextKey()}", $"{taken}", recipientTop + new Vector2(0f, -30f),
                Color.DeepSkyBlue, false, true, GameSession.GetInstance().textures.GetTexture26(), false, false, 1f, false, 0f);
        }
    }

    /// <summary>
    /// A healer tower heals once per second. The loading and level-active checks apply only when
    /// there is no dialog or the session is ready.
    /// </summary>
    public void Stat(GameTime gameTime)
    {
        if (this.Kind != StringTable.HealerTowerName() || !this.HasHealth()) return;
        var session = GameSession.GetInstance();
        if (session.IsCursed(this.Group))
            return;
        if (session.ActiveDialog == null || session.GetIsReady())
        {
            if (session.IsLoading || !session.IsLevelActive)
                return;
        }

        this.drag += (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (this.drag >= 1)
        {
            this.drag = 0;
            foreach (var healed in GameSession.GetInstance().BuildingsByCell.Values)
            {
                if (!healed.HasHealth()) continue;
                var isSelf = healed == this;
                // The healer includes itself, with its distance forced to 0.
                var dist = isSelf ? 0f : Vector2.Distance(this.Position, healed.Position);
                if (dist > AttackRange()) continue;
                var amount = Math.Max(1L, (long)(this.HealAmount * this.Growth));
                // The return value of ApplyIncomingDamage is taken as the amount actually healed.
                // Only a positive result is added to TotalHealing and displayed.
                var delta = healed.ApplyIncomingDamage(amount);
                if (delta <= 0) continue;
                this.TotalHealing += delta;
                if (!isSelf)
                {
                    var spark = this.GetCenter();
                    var recipient = healed.GetAnchorPoint();
                    GameSession.GetInstance().GetParticleSystem().SpawnHealingBoltParticles(spark, recipient, 12, Color.LightGreen);
                    var spell = this.GetAnchorPoint() + new Vector2(0, -10);
                    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(spell, 10, Color.SpringGreen, 1f, 1f);
                }
                var numTop = healed.GetAnchorPoint() + new Vector2(0f, -20f);
                var recipientTop0 = healed.GetAnchorPoint();
                GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(recipientTop0, 15, Color.GreenYellow, 2f, 1f);
                FloatingTextManager.Show($"{CurrentIndex}{StringTable.HealTextKey()}{healed.CurrentIndex}",
                    $"{StringTable.PlusPrefix()}{delta}",
                    numTop + new Vector2(0f, -10),
                    Color.Lime, false, false, null, false, false, 1f, false, 0f);
            }

            var gate = session.player;
            if (gate != null && !gate.IsDead2() && gate.GetElapsedTicks() < gate.GetSpawnTicks() && !AutoBuilder.IsAutoTeam(this.Group)
                && Vector2.Distance(this.GetAnchorPoint(), gate.Position) <= AttackRange())
            {
                // The heal is capped by the ticks still remaining. Example: spawn 100, elapsed 95
                // and a heal of 20 add only 5.
                var amount = Math.Min(Math.Max(1L, (long)(this.HealAmount * this.Growth)), gate.GetSpawnTicks() - gate.GetElapsedTicks());
                gate.SetElapsedTicks(gate.GetElapsedTicks() + amount);
                this.TotalHealing += amount;
                GameSession.GetInstance().GetParticleSystem().SpawnHealingBoltParticles(this.GetCenter(), gate.Position, 12, Color.LightGreen);
                GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(gate.Position, 12, Color.GreenYellow, 1.5f, 1f);
                FloatingTextManager.Show($"{CurrentIndex}{StringTable.PlayerHealTextKey()}", $"{StringTable.PlusPrefix()}{amount}",
                    gate.Position + new Vector2(0f, -60f), Color.Lime, false, false, null, false, false, 1f, false, 0f);
            }
        }
    }

    /// <summary>
    /// Once per second, counts the buildings for which IsWithinReach is true. Slot, Tier and
    /// BonusMultiplier are updated only when that count changes, so a Level2 change alone takes
    /// effect at the next count change.
    /// </summary>
    public void UpdateNeighborCount(GameTime gameTime)
    {
        if (this.Kind != StringTable.EmpowerTowerName() || !this.HasHealth())
            return;
        this.brake += (float)gameTime.ElapsedGameTime.TotalSeconds;
        if (this.brake >= 1)
        {
            this.brake = 0;
            var count = GameSession.GetInstance().BuildingsByCell.Values.Count(p => this.IsWithinReach(p));
            if (count != this.Slot)
            {
                this.Slot = count;
                this.Tier(count);
                var num = 0.0006f * this.Level2;
                // Example: count 5 and Level2 10 give 5 × 0.006 = 0.03.
                this.BonusMultiplier = count * num;
            }
        }
    }

    /// <summary>
    /// Builds the 64×64 texture once and caches it in SharedSprite. The first call needs the
    /// session's GraphicsDevice.
    /// </summary>
    private static Texture2D CreateGlowTexture()
    {
        if (SharedSprite != null)
            return SharedSprite;
        var array = new Color[4096];
        for (var i = 0; i < 64; i++)
        for (var j = 0; j < 64; j++)
        {
            // Pixel centres (+0.5) are normalised to a radius of 32, so num and num2 run from
            // about −1 to 1.
            var num = (j - 32f + 0.5f) / 32f;
            var num2 = (i - 32f + 0.5f) / 32f;
            var num3 = (float)Math.Sqrt(num * num + num2 * num2);
            var num4 = MathHelper.Clamp(1f - num3, 0f, 1f);
            // The falloff is (1 − distance)³. Example: a pixel 16 px from the centre has distance
            // 0.5 and gets 0.125, and the corners beyond radius 1 get 0.
            num4 *= num4 * num4;
            // The index is row-major, with i as the row. Multiplying White scales every channel
            // including alpha.
            array[i * 64 + j] = Color.White * num4;
        }

        SharedSprite = new Texture2D(GameSession.GetInstance().GraphicsDevice, 64, 64);
        SharedSprite.SetData(array);
        return SharedSprite;
    }
}
