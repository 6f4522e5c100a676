/*
 * Nested helper types for Caster. Most are small holders that capture a center, radius, damage and
 * tint and expose Execute methods that run an effect when called. Related holders share one
 * context object (CasterContext, TargetingState, DamageCarrier, MeteorDamageState and others) by
 * reference, so every effect built from it reads the same owner, particle system, tint and tile
 * map. ChainTargetSelector and ChainLightning schedule their follow-up step by adding a
 * DelayedAction to the owner's delayedActions, with the step's Execute as the Callback. Many
 * Execute methods return first when the owner IsDead2, so a queued effect does nothing once the
 * caster has died.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using EvvaBex;
using Microsoft.Xna.Framework;
using App.Rendering;
using App.Strings;
using Effects2;
using Items;
using Menus;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Values come in pairs: a base rank n is stored as 2n and its Alt variant as 2n+1.
        /// Dividing by two gives the tier and the remainder gives the Alt flag, so ThreeAlt = 7
        /// gives 7 / 2 = 3 and 7 % 2 = 1.
        /// </summary>
        private enum SlotRank : int
        {
            Zero = 0,
            ZeroAlt = 1,
            One = 2,
            OneAlt = 3,
            Two = 4,
            TwoAlt = 5,
            Three = 6,
            ThreeAlt = 7,
            Four = 8,
            FourAlt = 9,
        }

        /// <summary>
        /// Plain per-particle record holding position, motion, lifetime, sprite source, frame,
        /// visibility and tint. It has no behavior of its own.
        /// </summary>
        internal struct SpriteParticle
        {
            public Microsoft.Xna.Framework.Vector2 Position;
            public float Scale;
            public float Speed;
            public float Lifetime;
            public Microsoft.Xna.Framework.Graphics.Texture2D Sprite;
            public FrameTextureCache Layer;
            public int Frame;
            public bool IsVisible;
            public Microsoft.Xna.Framework.Color Tint;
            public Microsoft.Xna.Framework.Vector2 Velocity;
        }
                  private struct ArcPoint
        {
            public Vector2 Position;
            public float Angle;
            public float Length;
            public int Segments;
        }
              internal struct PolygonVertex
        {
            public ushort Index;
            public Vector2 Start;
            public Vector2 End;
            public float Width;
            public float Thickness;
            public float Fade;
            public float Brightness;
            public bool IsFilled;
            public bool IsOutlined;
            /// <summary>
            /// Nullable, so a vertex can carry no outline tint at all, separately from the
            /// IsOutlined flag.
            /// </summary>
            public Color? OutlineTint;
        }
                /// <summary>
                /// Auto layout lets the runtime order the fields freely. Such a struct cannot be
                /// marshaled to unmanaged code, so it stays managed-only.
                /// </summary>
                [StructLayout(LayoutKind.Auto)]
        private struct CollisionProbe
        {
            public TileMap Source;
        }

        [StructLayout(LayoutKind.Auto)]
        private struct PositionHandle
        {
            public Vector2 Position;
        }
        private struct QuadSegment
        {
            public Vector2 Start;
            public Vector2 End;
            public float Width;
            public float Padding;
            public float Depth;
            public bool IsActive;
        }
                [StructLayout(LayoutKind.Auto)]
        private struct ThresholdValue
        {
            public float Threshold;
        }
        /// <summary>
        /// Fires a large ring and pulse around the owner's ImplosionCenter. Both calls are skipped
        /// when Particles is null.
        /// </summary>
        private sealed class NovaBurstEffect
        {
            public ParticleSystem Particles;

            public Caster Owner;

            public Color Tint;

            internal void Execute()
            {
                Particles?.SpawnShockwaveRing(Owner.ImplosionCenter, 900f, Tint, 0.8f, 22f);
                // The pulse tint is Tint moved toward white by BetaFactor. A larger factor gives a
                // paler pulse than the ring drawn just before it.
                Particles?.SpawnNovaPulse(Owner.ImplosionCenter, 900f, Color.Lerp(Tint, Color.White, BetaFactor), 80, 540f, 40, 1.3f);
            }
        }

        /// <summary>
        /// Holds the owner and particle system for DivinePillarStrike, which reaches both through
        /// its Targeting field. It also supplies a distance comparison usable as a List.Sort
        /// comparer.
        /// </summary>
        private sealed class DistanceComparer
        {
            public Caster Owner;

            public ParticleSystem Particles;

            internal int CompareByDistance(Enemy ca, Enemy cb)
            {
                // Sorting with this orders enemies from nearest to farthest from the owner's
                // current position. Positions are read at compare time, so the order reflects
                // wherever the owner stands during the sort.
                return Vector2.Distance(Owner.Position, Caster.GetPosition(ca)).CompareTo(Vector2.Distance(Owner.Position, Caster.GetPosition(cb)));
            }
        }

        /// <summary>
        /// Resolves one pillar strike at Center: area damage within 250 units, then pillar, ring
        /// and flame visuals, then a short camera shake.
        /// </summary>
        private sealed class DivinePillarStrike
        {
            public Vector2 Center;

            public long Damage;

            public DistanceComparer Targeting;

            internal void Execute()
            {
                // Damage is applied before any visuals, and the visuals do not depend on whether
                // anything was hit.
                Targeting.Owner.DamageInArea(Center, 250f, Damage, 0f, GameSession.GetInstance().Grid, 8);
                Targeting.Particles?.SpawnDivinePillar(Center, 14, Color.White, new Color(255, 150, 60), 420f, 36f);
                Targeting.Particles?.SpawnShockwaveRing(Center, 250f, new Color(255, 150, 60), 0.4f, 10f);
                Targeting.Particles?.SpawnFlameJet(Center, 8);
                GameSession.GetInstance().Camera2?.StartShake(2f, 0.15f);
            }
        }

        /// <summary>
        /// Shared state for several meteor and area effects. It carries the item stats, owner,
        /// particle system, tile map and an Origin point that distance sorts measure from.
        /// </summary>
        private sealed class TargetingState
        {
            public Items.ItemDefinition Stats;

            public Caster Owner;

            public ParticleSystem Particles;
            public TileMap Source;
            public Vector2 Origin;

            internal long ComputeDamage(float ca)
            {
                // Takes the larger of the item's Weight and the owner's critical damage, scales it
                // by ca, truncates to long and floors the result at 1. For example, Weight 40,
                // crit 55 and ca 2.0 give 110, while ca 0 still gives 1.
                return Math.Max(1L, (long)(Math.Max((double)Stats.Weight, (double)Owner.GetCriticalDamage()) * ca));
            }

            internal int CompareByDistance(Enemy ca, Enemy cb)
            {
                return Vector2.Distance(Owner.Position, Caster.GetPosition(ca)).CompareTo(Vector2.Distance(Owner.Position, Caster.GetPosition(cb)));
            }

            /// <summary>
            /// Squared distance keeps the same ordering as plain distance without a square root. It
            /// measures from Origin rather than from the owner's position.
            /// </summary>
            internal int CompareByDistanceSquared(Enemy ca, Enemy cb)
            {
                return Vector2.DistanceSquared(Origin, Caster.GetPosition(ca)).CompareTo(Vector2.DistanceSquared(Origin, Caster.GetPosition(cb)));
            }
        }

        /// <summary>
        /// Draws a 300-unit ring at the owner's position, tinted halfway between Tint and white.
        /// </summary>
        private sealed class AreaFlashEffect
        {
            public Color Tint;

            public TargetingState Targeting;

            internal void Execute()
            {
                Caster.SpawnRingParticles(Targeting.Owner.Position, 300f, Color.Lerp(Tint, Color.White, 0.5f));
            }
        }

        /// <summary>
        /// Couples a precomputed damage value with the shared TargetingState, so each MeteorStrike
        /// can reach both through one reference.
        /// </summary>
        private sealed class DamageCarrier
        {
            public long Damage;

            public TargetingState Targeting;
        }

        /// <summary>
        /// Two-phase meteor. Execute only draws the fall, and ApplyEffects does the damage, impact
        /// visuals and shake at Center.
        /// </summary>
        private sealed class MeteorStrike
        {
            public Vector2 Center;

            public DamageCarrier Carrier;

            internal void Execute()
            {
                // The fall starts at an offset of (200, -720) from the impact point and ends at
                // Center.
                Carrier.Targeting.Particles?.SpawnMeteorFallParticles(Center + new Vector2(200f, -720f), Center, 6, Color.White, Color.OrangeRed);
            }

            internal void ApplyEffects()
            {
                // Area damage uses the shared TargetingState's tile map. DivinePillarStrike and
                // ChainHitEffect pass the session Grid instead.
                Carrier.Targeting.Owner.DamageInArea(Center, 260f, Carrier.Damage, 0f, Carrier.Targeting.Source, 8);
                Carrier.Targeting.Particles?.SpawnShockwaveRing(Center, 260f, Color.OrangeRed, 0.5f, 12f);
                Carrier.Targeting.Particles?.SpawnMeteorShockwave(Center, 260f, Color.Orange, new Color(150, 60, 20), 1f);
                Carrier.Targeting.Particles?.SpawnFlameJet(Center, 10);
                GameSession.GetInstance().Camera2?.StartShake(3f, 0.2f);
            }
        }

        /// <summary>
        /// Holds two damage values for ChainHitEffect. BaseDamage is used for the single hit on the
        /// target and ScaledDamage for the blast around it.
        /// </summary>
        private sealed class MeteorDamageState
        {
            public long BaseDamage;

            public long ScaledDamage;

            public Color Tint;

            public TargetingState Targeting;
        }

        /// <summary>
        /// Hits one enemy directly, then blasts the area around where it stood.
        /// </summary>
        private sealed class ChainHitEffect
        {
            public Enemy Target;

            public MeteorDamageState State;

            internal void Execute()
            {
                // A target already dead by the time this runs is skipped entirely: no damage,
                // visuals or shake.
                if (!Target.IsAlive())
                {
                    return;
                }
                // The position is read before the hit, so the blast and particles center on where
                // the target stood when struck.
                Vector2 ca = Caster.GetPosition(Target);
                State.Targeting.Owner.ApplyHitDamage(Target, State.BaseDamage);
                // The 220-unit area damage follows the direct hit, on the session Grid.
                State.Targeting.Owner.DamageInArea(ca, 220f, State.ScaledDamage, 0f, GameSession.GetInstance().Grid, 6);
                State.Targeting.Particles?.SpawnShockwaveRing(ca, 220f, State.Tint, 0.4f, 10f);
                State.Targeting.Particles?.SpawnGlowingExplosionParticles(ca, 10, State.Tint, 1f);
                GameSession.GetInstance().Camera2?.StartShake(2f, 0.12f);
            }
        }

        /// <summary>
        /// Context shared by most of the strike classes below. It holds the crit flag, damage
        /// multiplier, owner, tint, particle system and tile map.
        /// </summary>
        private sealed class CasterContext
        {
            public bool IsCritical;

            public float Multiplier;

            public Caster Owner;
            public Color Tint;

            public ParticleSystem Particles;
            public TileMap Source;

            internal float ScaleDamage(float ca)
            {
                // A critical hit takes at least 750 before the multiplier. For example, with
                // Multiplier 1.2, a critical 200 gives max(350, 750) × 1.2 = 900, a critical 1000
                // gives 1750 × 1.2 = 2100, and a normal 200 gives 240.
                return (IsCritical ? Math.Max(ca * 1.75f, 750f) : ca) * Multiplier;
            }
        }

        private sealed class FlashPulseEffect
        {
            public Vector2 Center;

            public CasterContext Context;

            internal void Execute()
            {
                Caster.SpawnBurstEffect(Center, Color.Lerp(Context.Tint, Color.White, 0.5f), 0.9f);
            }
        }

        private sealed class RadialBlastData
        {
            public Vector2 Center;

            public float Radius;

            public long Damage;

            public CasterContext Context;
        }

        /// <summary>
        /// Area damage at Center plus eight radial tracer spokes whose rotation depends on Step.
        /// </summary>
        private sealed class RadialTracerBurst
        {
            public int Step;

            public RadialBlastData Data;

            internal void Execute()
            {
                // Nothing happens once the owner has died, including the damage.
                if (Data.Context.Owner.IsDead2())
                {
                    return;
                }
                Data.Context.Owner.DamageInArea(Data.Center, Data.Radius, Data.Damage, 0f, Data.Context.Source, 60);
                for (int ca = 0; ca < 8; ca++)
                {
                    // The spokes sit 2π/8 (45°) apart, and the whole star is rotated by 0.26 rad
                    // per Step. Step 2 starts the first spoke at 0.52 rad.
                    float cb = (float)Step * 0.26f + 6.2831855f * (float)ca / 8f;
                    Vector2 cc = new Vector2(MathF.Cos(cb), MathF.Sin(cb));
                    // Each spoke runs from 50 units out to Radius, so the core stays clear. Spokes
                    // alternate colors: even indices are white and odd ones use AuraTint.
                    Data.Context.Particles?.SpawnTracerLine(Data.Center + cc * 50f, Data.Center + cc * Data.Radius, ca % 2 == 0 ? Color.White : AuraTint, 10);
                }
                Data.Context.Particles?.SpawnShockwaveRing(Data.Center, Data.Radius, AuraTint, 0.45f, 9f);
                Data.Context.Particles?.SpawnGlowingExplosionParticles(Data.Center, 14, AuraTint, 1.3f);
                GameSession.GetInstance().Camera2?.StartShake(4f, 0.2f);
            }
        }

        /// <summary>
        /// Parameters for one ring-shaped sweep: center, damage, knockback strength and tint, plus
        /// the shared context.
        /// </summary>
        private sealed class AreaSweepData
        {
            public Vector2 Center;

            public long Damage;

            public float Strength;

            public Color Tint;

            public CasterContext Context;
        }

        /// <summary>
        /// Damages every living, targetable enemy whose distance from Center lies in the band from
        /// MinRange to MaxRange.
        /// </summary>
        private sealed class AreaSweepStrike
        {
            public float MinRange;

            public float MaxRange;

            public AreaSweepData Data;

            internal void Execute()
            {
                if (Data.Context.Owner.IsDead2())
                {
                    return;
                }
                // The enemies are walked live from the active level, so only those present when
                // this runs can be hit.
                foreach (Enemy cb in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (cb.IsAlive() && Data.Context.Owner.IsTargetable(cb))
                    {
                        float cc = Vector2.Distance(Data.Center, Caster.GetPosition(cb));
                        // Both limits are inclusive. With MinRange 100 and MaxRange 300, an enemy
                        // at 99 or 301 is skipped, while one at 100 or 300 is hit.
                        if (cc < MinRange || cc > MaxRange)
                        {
                            continue;
                        }
                        Data.Context.Owner.ApplyHitDamage(cb, Data.Damage);
                        // Knockback is applied only to enemies that survived the hit.
                        if (cb.IsAlive())
                        {
                            GameSession.GetInstance().ApplyKnockback(cb, 0.5f, Data.Strength);
                        }
                    }
                }
                // The visuals are drawn at MaxRange whether or not any enemy was hit.
                Caster.SpawnRingParticles(Data.Center, MaxRange, Data.Tint);
                Caster.SpawnRingParticles(Data.Center, MaxRange, Color.White * 0.7f);
                Data.Context.Particles?.SpawnUpwardParticles(Data.Center, 14, Data.Tint, 1.8f, 1f);
                Data.Context.Particles?.SpawnShockwaveRing(Data.Center, MaxRange, ArcaneGlow, 0.4f, 8f);
                GameSession.GetInstance().Camera2?.StartShake(4f, 0.2f);
            }
        }

        /// <summary>
        /// Ring flashes in two stages. Execute draws a tinted ring and a faint white ring at
        /// Radius, and ExecuteSecondary draws a ring at SecondaryRadius with upward particles.
        /// </summary>
        private sealed class BeamFlash
        {
            public Vector2 Center;

            public float Radius;
            public Color Tint;

            public float SecondaryRadius;

            public CasterContext Context;
            internal void Execute()
            {
                Caster.SpawnRingParticles(Center, Radius, Tint);
                Caster.SpawnRingParticles(Center, Radius, Color.White * 0.8f);
            }

            internal void ExecuteSecondary()
            {
                Caster.SpawnRingParticles(Center, SecondaryRadius, Tint);
                Context.Particles?.SpawnUpwardParticles(Center, 18, Tint, 2.2f, 1f);
            }
        }

        private sealed class ChainTargetData
        {
            public long Damage;

            public CasterContext Context;
        }

        /// <summary>
        /// Chooses one target near the owner for a delayed hit. Index picks which of the nearest
        /// enemies is used.
        /// </summary>
        private sealed class ChainTargetSelector
        {
            public int Index;

            public ChainTargetData Data;

            internal void Execute()
            {
                // The hit object is created first so that it can hold the Origin, Target and
                // Session it needs when its Execute is called later.
                ChainTargetHit ca = new ChainTargetHit
                {
                    Parent = this
                };
                // Nothing is scheduled if the owner is dead.
                if (Data.Context.Owner.IsDead2())
                {
                    return;
                }
                ca.Session = GameSession.GetInstance();
                List<Enemy> cb = new List<Enemy>();
                foreach (Enemy ce in ca.Session.ActiveLevel.GetEnemies().Values)
                {
                    if (ce.IsAlive() && Data.Context.Owner.IsTargetable(ce))
                    {
                        cb.Add(ce);
                    }
                }
                // Returning on an empty list also keeps the modulo below from dividing by zero.
                if (cb.Count == 0)
                {
                    return;
                }
                // Origin must be set before the sort, since the comparer measures from it.
                ca.Origin = Data.Context.Owner.Position;
                cb.Sort(ca.CompareByDistanceSquared);
                // Only the eight nearest enemies are eligible, and Index wraps among them. With 12
                // enemies and Index 3, the fourth nearest is chosen; with 5 enemies and Index 10,
                // 10 % 5 = 0 picks the nearest.
                int cc = Math.Min(8, cb.Count);
                ca.Target = cb[Index % cc];
                Caster.SpawnBurst(Caster.GetPosition(ca.Target));
                // The visual burst appears now, and the damage lands 0.22 seconds later through
                // the delayed action.
                Data.Context.Owner.delayedActions.Add(new DelayedAction
                {
                    Delay = 0.22f,
                    Callback = ca.Execute
                });
            }
        }

        /// <summary>
        /// The delayed half of ChainTargetSelector. It damages the chosen enemy, feeds the owner,
        /// and shortens the owner's buff timers.
        /// </summary>
        private sealed class ChainTargetHit
        {
            public Vector2 Origin;

            public Enemy Target;

            public GameSession Session;

            public ChainTargetSelector Parent;

            internal int CompareByDistanceSquared(Enemy ca, Enemy cb)
            {
                return Vector2.DistanceSquared(Origin, Caster.GetPosition(ca)).CompareTo(Vector2.DistanceSquared(Origin, Caster.GetPosition(cb)));
            }

            /// <summary>
            /// Even when the target has already died, the owner still absorbs and the buff timers
            /// still tick down. Only a dead owner stops the whole step.
            /// </summary>
            internal void Execute()
            {
                if (Parent.Data.Context.Owner.IsDead2())
                {
                    return;
                }
                if (Target.IsAlive())
                {
                    Parent.Data.Context.Owner.ApplyHitDamage(Target, Parent.Data.Damage);
                    // The follow-up damage and shock are applied only if the first hit did not
                    // kill the target.
                    if (Target.IsAlive())
                    {
                        // The follow-up is 20% of the damage spread over the 3f value, floored at
                        // 1. For example, Damage 300 gives 300 × 0.2 / 3 = 20.
                        Session.ApplyDamage(Target, 3f, Math.Max(1L, (long)((double)Parent.Data.Damage * 0.2 / 3.0)));
                        Target.ApplyShock(3f, 0.05f);
                    }
                }
                // The owner absorbs 5% of GetSpawnTicks, at least 1. For example, 400 ticks gives
                // 20.
                Parent.Data.Context.Owner.AbsorbDamage(Math.Max(1L, (long)((double)Parent.Data.Context.Owner.GetSpawnTicks() * 0.05)));
                if (Parent.Data.Context.Owner.buffTimers.Count > 0)
                {
                    // The keys are first copied into the owner's reused expiredStatuses list, then
                    // the timers are changed while walking that list instead of the dictionary's
                    // own key collection.
                    Parent.Data.Context.Owner.expiredStatuses.Clear();
                    foreach (string cb in Parent.Data.Context.Owner.buffTimers.Keys)
                    {
                        Parent.Data.Context.Owner.expiredStatuses.Add(cb);
                    }
                    foreach (string cd in Parent.Data.Context.Owner.expiredStatuses)
                    {
                        // Each positive timer drops by 0.5 and is clamped at zero, so 2.0 becomes
                        // 1.5 and 0.3 becomes 0. Timers already at zero are left untouched.
                        if (Parent.Data.Context.Owner.buffTimers[cd] > 0f)
                        {
                            Parent.Data.Context.Owner.buffTimers[cd] = Math.Max(0f, Parent.Data.Context.Owner.buffTimers[cd] - 0.5f);
                        }
                    }
                }
                Session.Camera2?.StartShake(2.5f, 0.12f);
            }
        }

        private sealed class DelayedBurstData
        {
            public long Damage;

            public float Radius;

            public CasterContext Context;
        }

        /// <summary>
        /// When released, fires a bolt at Center with the stored damage and radius, unless the
        /// owner has died.
        /// </summary>
        private sealed class DelayedBurstRelease
        {
            public Vector2 Center;

            public DelayedBurstData Data;

            internal void Execute()
            {
                if (Data.Context.Owner.IsDead2())
                {
                    return;
                }
                Data.Context.Owner.FireBolt(Center, Data.Damage, 1.5f, Data.Radius, 999, false, 0f);
            }
        }

        private sealed class FlashPulseData
        {
            public long Damage;

            public FlashPulseEffect Flash;
        }

        /// <summary>
        /// Execute only draws a heal burst. ExecuteWithEffects deals the area damage on the session
        /// Grid and draws the green burst and pulse.
        /// </summary>
        private sealed class NovaPulseStrike
        {
            public Vector2 Center;

            public float Radius;

            public long Damage;

            public CasterContext Context;

            public Action OnFinished;

            public Action FollowUp;

            internal void Execute()
            {
                Caster.SpawnHealBurst(Center, Radius);
            }

            internal void ExecuteWithEffects()
            {
                Context.Owner.DamageInArea(Center, Radius, Damage, 0f, GameSession.GetInstance().Grid, 5);
                Caster.SpawnBurstEffect(Center, new Color(150, 240, 170), 1.1f);
                GameSession.GetInstance().GetParticleSystem()?.SpawnNovaPulse(Center, Radius, new Color(150, 240, 170), 40, 400f, 20, 0.8f);
            }
        }

        /// <summary>
        /// Area blast with a ring, pulse, inner shockwave, camera shake and a floating text label
        /// that includes the owner's level.
        /// </summary>
        private sealed class ShockwaveTextStrike
        {
            public Vector2 Center;

            public float Radius;

            public long Damage;

            public Color Tint;

            public CasterContext Context;

            internal void Execute()
            {
                if (Context.Owner.IsDead2())
                {
                    return;
                }
                Context.Owner.DamageInArea(Center, Radius, Damage, 0f, GameSession.GetInstance().Grid, 14);
                ParticleSystem cb = GameSession.GetInstance().GetParticleSystem();
                cb?.SpawnShockwaveRing(Center, Radius, Tint, 0.7f, RingWidth);
                cb?.SpawnNovaPulse(Center, Radius, Tint, 50, 480f, 24, 1f);
                // The inner shockwave covers 70% of Radius. Its second color is the context tint
                // moved 40% toward black.
                cb?.SpawnMeteorShockwave(Center, Radius * 0.7f, Tint, Color.Lerp(Context.Tint, Color.Black, 0.4f), 1f);
                GameSession.GetInstance().Camera2?.StartShake(5f, BetaFactor);
                // The label is shown 100 units above Center.
                FloatingTextManager.Show($"{StringTable.GetString6710()}{Context.Owner.GetLevel()}", StringTable.GetString6711(), Center + new Vector2(0f, -100f), Tint, false, false, null, false, false, 1f, false, 0f);
            }
        }

        /// <summary>
        /// Recasts the Status spell at Center as an echo, after showing a label 230 units above the
        /// owner.
        /// </summary>
        private sealed class DamageTextPopup
        {
            public Upgrade Status;

            public Vector2 Center;

            public CasterContext Context;

            internal void Execute()
            {
                if (Context.Owner.IsDead2())
                {
                    return;
                }
                FloatingTextManager.Show($"{StringTable.GetString6712()}{Context.Owner.GetLevel()}", StringTable.GetString6713(), Context.Owner.Position + new Vector2(0f, -230f), new Color(200, 230, 255), false, false, null, false, false, 1.7f, false, 0f);
                // The value read here, before the cast, is written back into this spell's timer
                // entry once the cast returns.
                float ca = Context.Owner.GetTraitMultiplier(Status.Name);
                // The echo flag and the zeroed timer hold only around the CastSpell call. Both are
                // set before it and restored after it, in that order.
                Context.Owner.isEchoCast = true;
                Context.Owner.buffTimers[Status.Name] = 0f;
                Context.Owner.CastSpell(Status, Center, GameSession.GetInstance().Grid);
                Context.Owner.buffTimers[Status.Name] = ca;
                Context.Owner.isEchoCast = false;
            }
        }

        /// <summary>
        /// Turns the owner toward Direction and launches one projectile from the owner's position.
        /// </summary>
        private sealed class BeamProjectileSpawner
        {
            public Vector2 Direction;

            public FlashPulseData Flash;

            internal void Execute()
            {
                if (Flash.Flash.Context.Owner.IsDead2())
                {
                    return;
                }
                Flash.Flash.Context.Owner.Appearance.StartMoving(Caster.ToScreenOffset(Flash.Flash.Context.Owner.Position, Flash.Flash.Context.Owner.Position + Direction), 0.12f);
                // Range comes from ComputeStrike(450), MaxHits is one plus the number of
                // PiercingShots traits, and Bounces comes from ComputeMarkPower. For example, two
                // PiercingShots traits give 3 hits.
                Flash.Flash.Context.Owner.projectiles.Add(new ProjectileData
                {
                    Position = Flash.Flash.Context.Owner.Position,
                    Direction = Direction,
                    Speed = 1650f,
                    Range = Flash.Flash.Context.Owner.ComputeStrike(450f),
                    Damage = Flash.Damage,
                    MaxHits = 1 + Flash.Flash.Context.Owner.CountTrait(ItemTrait.PiercingShots),
                    Bounces = Flash.Flash.Context.Owner.ComputeMarkPower(),
                    Scale = 1.3f
                });
                GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(Flash.Flash.Context.Owner.Position, 6, Flash.Flash.Context.Tint, 0.5f);
            }
        }

        /// <summary>
        /// Single heavy area hit with no visuals other than a strong camera shake.
        /// </summary>
        private sealed class SustainedPulse
        {
            public Vector2 Center;

            public float Radius;
            public long Damage;
            public CasterContext Context;
            internal void Execute()
            {
                Context.Owner.DamageInArea(Center, Radius, Damage, 0f, GameSession.GetInstance().Grid, int.MaxValue);
                GameSession.GetInstance().Camera2?.StartShake(8f, 0.4f);
            }
        }

        /// <summary>
        /// Target description for ProjectileStrike. Exactly one of Target, Minion or Weapon is
        /// meant to be acted on, and Fallback gives the visual point when no target position
        /// applies.
        /// </summary>
        private sealed class ProjectileTargetData
        {
            public Vector2 Fallback;
            public Enemy Target;

            public long Damage;

            public Building Minion;

            public Hero Weapon;

            public CasterContext Context;
        }

        /// <summary>
        /// Resolves a hit against whichever target kind is set. Target is checked first, then
        /// Minion, then Weapon. It then draws the impact, with heavier visuals when IsEmpowered.
        /// </summary>
        private sealed class ProjectileStrike
        {
            public bool IsEmpowered;

            public ProjectileTargetData Data;
            internal void Execute()
            {
                if (Data.Context.Owner.IsDead2())
                {
                    return;
                }
                // The Minion branch keeps this Fallback point for its visuals. The other two
                // branches replace it with the live target position.
                Vector2 ca = Data.Fallback;
                // A dead enemy, a minion without health or a dead hero ends the strike before any
                // visuals.
                if (Data.Target != null)
                {
                    if (!Data.Target.IsAlive())
                    {
                        return;
                    }
                    ca = Caster.GetPosition(Data.Target);
                    Data.Context.Owner.ApplyHitDamage(Data.Target, Data.Damage);
                    Data.Context.Owner.ApplyElements(Data.Target);
                }
                else if (Data.Minion != null)
                {
                    if (!Data.Minion.HasHealth())
                    {
                        return;
                    }
                    Data.Context.Owner.ApplyProjectileDamage(Data.Minion, Data.Damage);
                }
                else
                {
                    // Reached only when Target and Minion are both null, so Weapon has to be set
                    // in that case.
                    if (Data.Weapon.IsDead)
                    {
                        return;
                    }
                    ca = Data.Weapon.Position;
                    Data.Weapon.TakeDamage(Data.Damage);
                    Data.Context.Owner.ProcessPassiveEffects(Data.Damage);
                }
                // The owner's facing, ripple and tracer all aim at the impact point ca chosen
                // above.
                Data.Context.Owner.Appearance.StartMoving(Caster.ToScreenOffset(Data.Context.Owner.Position, ca), 0.18f);
                Data.Context.Owner.SpawnRipple(ca, false);
                Data.Context.Particles?.SpawnTracerLine(Data.Context.Owner.Position, ca, AuraTint, 6);
                Data.Context.Particles?.SpawnGlowingExplosionParticles(ca, IsEmpowered ? 16 : 6, IsEmpowered ? Color.White : AuraTint, IsEmpowered ? 1.2f : 0.7f);
                // Only empowered hits add the burst, the 200-unit ring and the camera shake.
                if (IsEmpowered)
                {
                    Caster.SpawnBurstEffect(ca, Data.Context.Tint, 1.2f);
                    Data.Context.Particles?.SpawnShockwaveRing(ca, 200f, AuraTint, 0.4f, 8f);
                    GameSession.GetInstance().Camera2?.StartShake(3f, 0.15f);
                }
            }
        }

        /// <summary>
        /// Large final blast. Damage covers 70% of Radius, while the visuals use the full Radius,
        /// and it ends by triggering the owner's nova burst.
        /// </summary>
        private sealed class ImplosionBlast
        {
            public Vector2 Center;

            public float Radius;
            public long Damage;

            public CasterContext Context;

            internal void Execute()
            {
                if (Context.Owner.IsDead2())
                {
                    return;
                }
                // Hits inside Radius × 0.7 with 1.5f as the fourth argument. For example, Radius
                // 400 gives 280 units.
                Context.Owner.DamageInArea(Center, Radius * 0.7f, Damage, 1.5f, Context.Source, int.MaxValue);
                Caster.SpawnBurstEffect(Center, Context.Tint, 2.2f);
                Context.Particles?.SpawnNovaPulse(Center, Radius, AuraTint, 70, 500f, 36, 1.2f);
                Context.Particles?.SpawnDivinePillar(Center, 30, Color.White, AuraTint, 520f, 50f);
                Context.Particles?.SpawnGlowingExplosionParticles(Center, 24, ChillColor, 1.6f);
                // The nova burst is triggered after this blast's own damage and visuals, using the
                // same center, radius and tint.
                Context.Owner.TriggerNovaBurst(Center, Radius, Context.Tint);
                GameSession.GetInstance().Camera2?.StartShake(6f, BetaFactor);
            }
        }

        /// <summary>
        /// Dash-and-strike chain. Each hop moves the owner next to the nearest unhit enemy, damages
        /// it and schedules the next hop 0.2 seconds later.
        /// </summary>
        private sealed class ChainLightning
        {
            public HashSet<int> ExcludedIds;

            public Vector2 Origin;

            public float Range;
            public long Damage;

            public CasterContext Context;
            /// <summary>
            /// Returns the closest living, targetable enemy strictly closer than cb that is not yet
            /// in ExcludedIds, or null when there is none. An enemy exactly at distance cb is not
            /// chosen.
            /// </summary>
            internal Enemy FindNearestTarget(Vector2 ca, float cb)
            {
                Enemy cc = null;
                float cd = cb;
                foreach (Enemy cf in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (!cf.IsAlive() || !Context.Owner.IsTargetable(cf) || ExcludedIds.Contains(cf.Id))
                    {
                        continue;
                    }
                    float cg = Vector2.Distance(ca, Caster.GetPosition(cf));
                    if (cg < cd)
                    {
                        cd = cg;
                        cc = cf;
                    }
                }
                return cc;
            }

            /// <summary>
            /// ca is the hop depth. The first hop is called with 0, and each ChainLightningStep
            /// passes the next depth.
            /// </summary>
            internal void ChainTo(int ca)
            {
                ChainLightningStep cb = new ChainLightningStep
                {
                    Chain = this
                };
                // Depths 0 to 3 run, so a chain makes at most four hops. It also stops as soon as
                // the owner dies.
                if (Context.Owner.IsDead2() || ca >= 4)
                {
                    return;
                }
                // The first hop looks within 390 units of Origin, then falls back to a search
                // around the owner, reaching at least past Origin by 260. Later hops search only
                // within Range of the owner's current spot.
                Enemy cc = ((ca == 0) ? (FindNearestTarget(Origin, 390f) ?? FindNearestTarget(Context.Owner.Position, Math.Max(Range, Vector2.Distance(Context.Owner.Position, Origin) + 260f))) : FindNearestTarget(Context.Owner.Position, Range));
                if (cc == null)
                {
                    return;
                }
                // Ids are recorded before the hit so no enemy is chosen twice in one chain.
                // Identity here is the Id value.
                ExcludedIds.Add(cc.Id);
                Vector2 cd = Caster.GetPosition(cc);
                // This is the approach direction from the owner to the target. If the two
                // positions coincide, it defaults to (0, 1) so Normalize is never called on a zero
                // vector.
                Vector2 ce = cd - Context.Owner.Position;
                if (ce != Vector2.Zero)
                {
                    ce.Normalize();
                }
                else
                {
                    ce = new Vector2(0f, 1f);
                }
                // The old position is kept before the move so the leap trail can run from it to
                // the new spot.
                Vector2 cg = Context.Owner.Position;
                // The owner stops short of the target by Level × 0.5 + 60 along the approach line,
                // then the move is slid along walls on Source. For example, Level 40 leaves an
                // 80-unit gap.
                Context.Owner.ResetHeroState(Context.Owner.SlideAlongWalls(Context.Source, cd - ce * (cc.Level * 0.5f + 60f)), Context.Source);
                Caster.SpawnLeapTrail(cg, Context.Owner.Position);
                Context.Owner.Appearance.StartMoving(Caster.ToScreenOffset(Context.Owner.Position, cd), 0.2f);
                Context.Owner.ApplyHitDamage(cc, Damage);
                Context.Owner.ApplyElements(cc);
                Context.Owner.SpawnRipple(cd, false);
                Context.Particles?.SpawnGlowingExplosionParticles(cd, 12, AuraTint, 1f);
                Context.Particles?.SpawnShockwaveRing(cd, 160f, AuraTint, BetaFactor, 6f);
                // The next depth is stored on the step object, so the delayed callback resumes the
                // chain one hop deeper.
                cb.Depth = ca + 1;
                Context.Owner.delayedActions.Add(new DelayedAction
                {
                    Delay = 0.2f,
                    Callback = cb.Execute
                });
            }
        }

        /// <summary>
        /// Carries the depth into the delayed callback, which resumes the chain at that depth.
        /// </summary>
        private sealed class ChainLightningStep
        {
            public int Depth;

            public ChainLightning Chain;

            internal void Execute()
            {
                Chain.ChainTo(Depth);
            }
        }

        /// <summary>
        /// Single-target strike with an implosion effect placed beyond the target and a floating
        /// label showing the owner's level.
        /// </summary>
        private sealed class ImplosionStrike
        {
            public Caster Owner;

            public Enemy Target;

            public long Damage;

            internal void Execute()
            {
                if (Owner.IsDead2() || !Target.IsAlive())
                {
                    return;
                }
                Vector2 ca = Caster.GetPosition(Target);
                Owner.ApplyHitDamage(Target, Damage);
                ParticleSystem ce = GameSession.GetInstance().GetParticleSystem();
                // This is the direction from the owner to the target, falling back to (1, 0) when
                // they overlap.
                Vector2 cb = ca - Owner.Position;
                if (cb != Vector2.Zero)
                {
                    cb.Normalize();
                }
                else
                {
                    cb = new Vector2(1f, 0f);
                }
                // The implosion sits 120 units past the target on the side away from the owner,
                // and the tracer runs from there back to the target.
                Vector2 cc = ca + cb * 120f;
                ce?.SpawnImplosion(cc, 120f, 12, ChillColor);
                ce?.SpawnTracerLine(cc, ca, AuraTint, 8);
                ce?.SpawnGlowingExplosionParticles(ca, 10, AuraTint, 0.9f);
                Owner.SpawnRipple(ca, false);
                FloatingTextManager.Show($"{StringTable.GetString6714()}{Owner.GetLevel()}", StringTable.GetString6715(), ca + new Vector2(0f, -100f), AuraTint, false, false, null, false, false, 1f, false, 0f);
            }
        }

        /// <summary>
        /// Execute draws a ring at 80% of Radius, lightened 45% toward white. ExecuteInstant draws
        /// the full Radius with the raw Tint.
        /// </summary>
        private sealed class ColorFlash
        {
            public Vector2 Center;

            public float Radius;

            public Color Tint;

            internal void Execute()
            {
                Caster.SpawnRingParticles(Center, Radius * 0.8f, Color.Lerp(Tint, Color.White, 0.45f));
            }

            internal void ExecuteInstant()
            {
                Caster.SpawnRingParticles(Center, Radius, Tint);
            }
        }

        private sealed class ShockwaveRingEffect
        {
            public ParticleSystem Particles;

            public Vector2 Center;

            public float Radius;

            public Color Tint;

            internal void Execute()
            {
                // Particles is called here without the null check used elsewhere, so it has to be
                // set before Execute runs.
                Particles.SpawnShockwaveRing(Center, Radius, Tint, 1f, 10f);
            }
        }
    }

}
