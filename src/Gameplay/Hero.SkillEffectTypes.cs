/*
 * These are the data carriers and small effect classes behind the Hero's skill effects: area hits,
 * ring strikes, chained jumps, bolts, projectiles and the particles that go with them. Most effect
 * classes pair their own values with a shared data object, and nearly all of them reach a
 * DamageScaling. Its Owner is the acting Hero, and its Map and Particles feed the hit calls and
 * the visuals. Many effect methods first check that the Owner is not dead and do nothing if it is.
 * ChainSeeker and ChainJumper add follow-up work to Owner.DelayedActions, and ChainJumper's later
 * hops run through that queue.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Gameplay;
using Boss;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Game;
using Gameplay.Ui;
using EvvaBex;

namespace Gameplay;

public partial class Hero
{
    /// <summary>
    /// Value record grouping a particle's position, motion values, sprite and animation settings,
    /// and tint.
    /// </summary>
    internal struct VisualParticle
    {
        public Vector2 Position;

        public float Radius;

        public float Speed;

        public float Angle;

        public Texture2D Sprite;

        public FrameCache Renderer;

        public int Frames;

        public bool Looping;

        public Color Tint;

        public Vector2 Velocity;
    }

    private struct RingShape
    {
        public Vector2 Center;

        public float Radius;

        public float Thickness;

        public int Segments;
    }

    private struct BeamSegment
    {
        public Vector2 Start;

        public Vector2 End;

        public float MinWidth;

        public float MaxWidth;

        public float Life;

        public bool Fading;
    }

    /// <summary>
    /// Value record for a single live particle: its index, motion, size, drag, lifetime and age,
    /// flags, and an optional overlay colour that may be null.
    /// </summary>
    internal struct ParticleInstance
    {
        public ushort Index;

        public Vector2 Position;

        public Vector2 Velocity;

        public float Size;

        public float Drag;

        public float Lifetime;

        public float Age;

        public bool Visible;

        public bool Collides;

        public Color? Overlay;
    }

    private sealed partial class DamageScaling
    {
        internal float Apply(float value)
        {
            // When Boosted, the value becomes the larger of 1.75 times itself and 750, and only
            // then is it multiplied. With Multiplier 2: 200 becomes max(350, 750) = 750, then
            // 1500; 1000 becomes 1750, then 3500. When not boosted, 200 just becomes 400.
            return ((!Boosted) ? value : Math.Max(value * 1.75f, 750f)) * Multiplier;
        }
    }

    private sealed class FlashEffect
    {
        public Vector2 Origin;

        public DamageScaling Scaling;

        internal void Flash()
        {
            // The explosion colour is AccentColor blended halfway toward white, and there is no
            // check on whether the Owner is dead.
            PlayExplosionEffect(Origin, Color.Lerp(Scaling.AccentColor, Color.White, 0.5f), 0.9f);
        }
    }

    private sealed class PulseData
    {
        public Vector2 Center;

        public float Radius;

        /// <summary>
        /// Duration is the long value passed to ApplyAreaHit, and it is used the same way by the
        /// other data classes in this file.
        /// </summary>
        public long Duration;

        public DamageScaling Scaling;
    }

    private sealed class PulseEffect
    {
        /// <summary>
        /// Step offsets the starting angle, so pulses with different Step values place their eight
        /// spokes at different angles.
        /// </summary>
        public int Step;

        public PulseData Data;

        internal void Pulse()
        {
            if (!Data.Scaling.Owner.IsDead())
            {
                Data.Scaling.Owner.ApplyAreaHit(Data.Center, Data.Radius, Data.Duration, 0f, Data.Scaling.Map, 60);
                for (int i = 0; i < 8; i++)
                {
                    // Spoke angle is Step*AngleSpread plus an even share of a full turn. With Step
                    // 0 and i = 2, that is 2π·2/8 = π/2. Spokes start BaseSpeed from the centre
                    // and reach out to Radius.
                    float num = (float)Step * AngleSpread + (float)Math.PI * 2f * (float)i / 8f;
                    Vector2 vector = new Vector2(MathF.Cos(num), MathF.Sin(num));
                    // Even spokes are white and odd spokes are ShadowColor, so the two colours
                    // alternate around the ring.
                    Data.Scaling.Particles?.SpawnTracerLine(Data.Center + vector * BaseSpeed, Data.Center + vector * Data.Radius, (i % 2 == 0) ? Color.White : ShadowColor, 10);
                }
                Data.Scaling.Particles?.SpawnShockwaveRing(Data.Center, Data.Radius, ShadowColor, RingThickness, 9f);
                Data.Scaling.Particles?.SpawnGlowingExplosionParticles(Data.Center, 14, ShadowColor, 1.3f);
                MainGame.Instance().Camera?.A(4f, 0.2f);
            }
        }
    }

    private sealed class RingData
    {
        public Vector2 Center;

        public long Duration;

        public float Radius;

        public Color Tint;

        public DamageScaling Scaling;
    }

    /// <summary>
    /// Strikes a band around Data.Center, not a filled circle. A creature is hit only when its
    /// anchor distance d satisfies MinDistance ≤ d ≤ MaxDistance. With 100 and 300, distances 99
    /// and 301 are skipped, while 100 and 300 are hit.
    /// </summary>
    private sealed class LightningStrike
    {
        public float MinDistance;

        public float MaxDistance;

        public RingData Data;

        internal void Strike()
        {
            if (!Data.Scaling.Owner.IsDead())
            {
                foreach (Creature value in GetUnitsById().Values)
                {
                    if (value.HasHealth() && Data.Scaling.Owner.IsValidTarget(value))
                    {
                        float value2 = Vector2.Distance(Data.Center, GetAnchorPosition(value));
                        if (!(value2 < MinDistance) && !(value2 > MaxDistance))
                        {
                            Data.Scaling.Owner.ApplyDamage(value, Data.Duration);
                            // Only creatures that survive the hit go to MoveEntity, and they get
                            // RingData.Radius, not MaxDistance.
                            if (value.HasHealth())
                            {
                                MainGame.Instance().MoveEntity(value, 0.5f, Data.Radius);
                            }
                        }
                    }
                }
                // Two bursts of the same size are laid over each other: the tint first, then white
                // at 70 percent.
                SpawnRadialBurst(Data.Center, MaxDistance, Data.Tint);
                SpawnRadialBurst(Data.Center, MaxDistance, Color.White * 0.7f);
                Data.Scaling.Particles?.SpawnUpwardParticles(Data.Center, 14, Data.Tint, 1.8f, 1f);
                Data.Scaling.Particles?.SpawnShockwaveRing(Data.Center, MaxDistance, EmberColor, 0.4f, 8f);
                MainGame.Instance().Camera?.A(4f, 0.2f);
            }
        }
    }

    private sealed class GlowEffect
    {
        public Vector2 Center;

        public float Radius;

        public Color Tint;

        public float SecondaryRadius;

        public DamageScaling Scaling;

        /// <summary>
        /// Glow and Ripple use separate radii, Radius and SecondaryRadius, and neither checks
        /// whether the Owner is dead.
        /// </summary>
        internal void Glow()
        {
            SpawnRadialBurst(Center, Radius, Tint);
            SpawnRadialBurst(Center, Radius, Color.White * 0.8f);
        }

        internal void Ripple()
        {
            SpawnRadialBurst(Center, SecondaryRadius, Tint);
            Scaling.Particles?.SpawnUpwardParticles(Center, 18, Tint, 2.2f, 1f);
        }
    }

    private sealed class CooldownData
    {
        public long Duration;

        public DamageScaling Scaling;
    }

    private sealed class ChainSeeker
    {
        public int Index;

        public CooldownData Data;

        /// <summary>
        /// Picks one of the up to eight creatures nearest the Owner and hits it after the queued
        /// action runs. Healing and timer reduction for the Owner happen in that same action.
        /// </summary>
        internal void Seek()
        {
            if (!Data.Scaling.Owner.IsDead())
            {
                MainGame game = MainGame.Instance();
                List<Creature> list = new List<Creature>();
                foreach (Creature value2 in GetUnitsById().Values)
                {
                    if (value2.HasHealth() && Data.Scaling.Owner.IsValidTarget(value2))
                    {
                        list.Add(value2);
                    }
                }
                // With no live valid target there is no flash and nothing is queued, so the Owner
                // is not healed either.
                if (list.Count == 0)
                {
                    return;
                }
                // The Owner's position is captured once, so every comparison during the sort
                // measures from the same point. Squared distance keeps the same order as plain
                // distance.
                Vector2 origin = Data.Scaling.Owner.Position;
                list.Sort((Creature first, Creature second) => Vector2.DistanceSquared(origin, GetAnchorPosition(first)).CompareTo(Vector2.DistanceSquared(origin, GetAnchorPosition(second))));
                int num = Math.Min(8, list.Count);
                // Index wraps over the nearest min(8, count) creatures. With 5 targets and Index 7
                // it picks 7 % 5 = 2, the third nearest. With 12 targets and Index 9 it picks 9 %
                // 8 = 1, the second nearest.
                Creature target = list[Index % num];
                SpawnFlash(GetAnchorPosition(target));
                Data.Scaling.Owner.DelayedActions.Add(new DelayedAction
                {
                    A = 0.22f,
                    jyd = delegate
                    {
                        // The captured Owner and target are checked again here, because either may
                        // have died since Seek queued this action.
                        if (!Data.Scaling.Owner.IsDead())
                        {
                            if (target.HasHealth())
                            {
                                Data.Scaling.Owner.ApplyDamage(target, Data.Duration);
                                if (target.HasHealth())
                                {
                                    // Survivors take an extra hit of Duration*0.2/3, truncated and
                                    // never below 1. Duration 900 gives 60, while Duration 10
                                    // gives 0.66, which truncates to 0 and is raised to 1.
                                    game.ApplyDamage(target, 3f, Math.Max(1L, (long)((double)Data.Duration * 0.2 / 3.0)));
                                    target.ApplyShock(3f, 0.05f);
                                }
                            }
                            // This runs whether or not the target was still alive. It heals 5
                            // percent of max health, at least 1, so a max of 1000 heals 50.
                            Data.Scaling.Owner.ApplyHealing(Math.Max(1L, (long)((double)Data.Scaling.Owner.GetMaxHealth() * 0.05)));
                            if (Data.Scaling.Owner.statusTimers.Count > 0)
                            {
                                // The keys are copied into the Owner's expiredKeys list first, and
                                // the second loop walks that copy while it writes into
                                // statusTimers.
                                Data.Scaling.Owner.expiredKeys.Clear();
                                foreach (string key in Data.Scaling.Owner.statusTimers.Keys)
                                {
                                    Data.Scaling.Owner.expiredKeys.Add(key);
                                }
                                foreach (string key2 in Data.Scaling.Owner.expiredKeys)
                                {
                                    // Each positive timer drops by 0.5 but not below zero, so 2.0
                                    // becomes 1.5 and 0.3 becomes 0. Timers at zero or below are
                                    // left as they are.
                                    if (Data.Scaling.Owner.statusTimers[key2] > 0f)
                                    {
                                        Data.Scaling.Owner.statusTimers[key2] = Math.Max(0f, Data.Scaling.Owner.statusTimers[key2] - 0.5f);
                                    }
                                }
                            }
                            game.Camera?.A(2.5f, 0.12f);
                        }
                    }
                });
            }
        }
    }

    private sealed class BlastData
    {
        public long Duration;

        public float Spread;

        public DamageScaling Scaling;
    }

    private sealed class BlastEffect
    {
        public Vector2 Position;

        public BlastData Data;

        internal void Blast()
        {
            if (!Data.Scaling.Owner.IsDead())
            {
                // Fires from Position using the shared Duration and Spread, with the remaining
                // arguments fixed.
                Data.Scaling.Owner.LaunchBolt(Position, Data.Duration, 1.5f, Data.Spread, 999, false, 0f);
            }
        }
    }

    private sealed class FlashData
    {
        public long Duration;

        public FlashEffect Flash;
    }

    private sealed class NovaSequence
    {
        public Vector2 Position;

        public float Radius;

        public long Duration;

        public DamageScaling Scaling;

        public Action OnHit;

        public Action OnFinish;

        internal void Shatter()
        {
            SpawnHealingSparkles(Position, Radius);
        }

        /// <summary>
        /// Uses the game's tileMap rather than Scaling.Map and a fixed pale green colour. It does
        /// not check whether the Owner is dead.
        /// </summary>
        internal void Nova()
        {
            Scaling.Owner.ApplyAreaHit(Position, Radius, Duration, 0f, MainGame.Instance().tileMap, 5);
            PlayExplosionEffect(Position, new Color(150, 240, 170), 1.1f);
            MainGame.Instance().Particles()?.SpawnNovaPulse(Position, Radius, new Color(150, 240, 170), 40, 400f, 20, 0.8f);
        }
    }

    private sealed class MeteorImpact
    {
        public Vector2 Position;

        public float Radius;

        public long Duration;

        public Color Tint;

        public DamageScaling Scaling;

        internal void Play()
        {
            if (!Scaling.Owner.IsDead())
            {
                // Damages the full Radius with 14 as the last argument, then stacks three
                // shockwave visuals of the same tint.
                Scaling.Owner.ApplyAreaHit(Position, Radius, Duration, 0f, MainGame.Instance().tileMap, 14);
                ParticleSystem particleSystem = MainGame.Instance().Particles();
                particleSystem?.SpawnShockwaveRing(Position, Radius, Tint, 0.7f, ArcSegmentCount);
                particleSystem?.SpawnNovaPulse(Position, Radius, Tint, 50, 480f, 24, 1f);
                // The inner shockwave uses 70 percent of Radius, and its second colour is
                // AccentColor moved 40 percent toward black.
                particleSystem?.SpawnMeteorShockwave(Position, Radius * 0.7f, Tint, Color.Lerp(Scaling.AccentColor, Color.Black, 0.4f), 1f);
                MainGame.Instance().Camera?.A(5f, 0.3f);
                // Floating text is the localized string followed by the Owner's level, placed 100
                // units above the impact.
                FloatingText.A($"{Localization.LocalizedText.BVK()}{Scaling.Owner.GetLevel()}", Localization.LocalizedText.BVk(), Position + new Vector2(0f, -100f), Tint, false, false, null, false, false, 1f, false, 0f);
            }
        }
    }

    private sealed class RecastEffect
    {
        public SpellData Skill;

        public Vector2 Position;

        public DamageScaling Scaling;

        internal void Recast()
        {
            if (Scaling.Owner.IsDead())
            {
                return;
            }
            FloatingText.A($"{Localization.LocalizedText.BVL()}{Scaling.Owner.GetLevel()}", Localization.LocalizedText.BVl(), Scaling.Owner.Position + new Vector2(0f, -230f), new Color(200, 230, 255), false, false, null, false, false, 1.7f, false, 0f);
            // The value read from GetTraitValue under Skill.jeg is written back into statusTimers
            // after the cast. It is not the timer's earlier value.
            float val = Scaling.Owner.GetTraitValue(Skill.jeg);
            // CastSkill runs with this timer at zero and stackingDisabled set. Both are changed
            // back right after, so the order of these lines matters.
            Scaling.Owner.stackingDisabled = true;
            Scaling.Owner.statusTimers[Skill.jeg] = 0f;
            Scaling.Owner.CastSkill(Skill, Position, MainGame.Instance().tileMap);
            Scaling.Owner.statusTimers[Skill.jeg] = val;
            Scaling.Owner.stackingDisabled = false;
        }
    }

    private sealed class ProjectileEffect
    {
        public Vector2 Offset;

        public FlashData Data;

        internal void SpawnProjectile()
        {
            if (!Data.Flash.Scaling.Owner.IsDead())
            {
                Data.Flash.Scaling.Owner.AttackController.A(ComputeDisplacement(Data.Flash.Scaling.Owner.Position, Data.Flash.Scaling.Owner.Position + Offset), 0.12f);
                // Launches from the Owner's current position along Offset. The count is one plus
                // the number of SprintOrbCountBonus traits, and the cooldown-scaled value starts
                // from 450.
                Data.Flash.Scaling.Owner.Projectiles.Add(new ProjectileSettings
                {
                    jyy = Data.Flash.Scaling.Owner.Position,
                    a = Offset,
                    jyz = 3300f,
                    jza = Data.Flash.Scaling.Owner.ScaledCooldown(450f),
                    jzb = Data.Duration,
                    jzc = 1 + Data.Flash.Scaling.Owner.CountTrait(ItemTrait.SprintOrbCountBonus),
                    jzk = Data.Flash.Scaling.Owner.PierceCount(),
                    b = 1.3f
                });
                MainGame.Instance().Particles()?.SpawnGlowingExplosionParticles(Data.Flash.Scaling.Owner.Position, 6, Data.Flash.Scaling.AccentColor, 0.5f);
            }
        }
    }

    private sealed class SustainPulse
    {
        public Vector2 Position;

        public float Radius;

        public long Duration;

        public DamageScaling Scaling;

        internal void Sustain()
        {
            // int.MaxValue is passed as the last ApplyAreaHit argument, and there is no check on
            // whether the Owner is dead.
            Scaling.Owner.ApplyAreaHit(Position, Radius, Duration, 0f, MainGame.Instance().tileMap, int.MaxValue);
            MainGame.Instance().Camera?.A(8f, 0.4f);
        }
    }

    /// <summary>
    /// LayoutKind.Auto lets the runtime order these fields as it likes, so the struct must not be
    /// used where a fixed memory layout is needed.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct TrackedPoint
    {
        public Vector2 Position;

        public DungeonMap Owner;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct AnchorPoint2
    {
        public Vector2 Position;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ActiveFlag
    {
        public bool Active;
    }

    [StructLayout(LayoutKind.Auto)]
    private struct ScalarValue
    {
        public float Value;
    }

    /// <summary>
    /// Resolve gives precedence to Target when it is non-null, then to Structure; only when both
    /// are null does it use Minion.
    /// </summary>
    private sealed class TargetingData
    {
        public Vector2 Position;

        public Creature Target;

        public long Duration;

        public GameContext Structure;

        public H Minion;

        public DamageScaling Scaling;
    }

    private sealed class ResolveEffect
    {
        public bool Empowered;

        public TargetingData Data;

        internal void Resolve()
        {
            if (!Data.Scaling.Owner.IsDead())
            {
                // The effect point starts at Data.Position. The Target branch replaces it with the
                // anchor, the Minion branch with hdr, and the Structure branch keeps it.
                Vector2 vector = Data.Position;
                if (Data.Target != null)
                {
                    if (!Data.Target.HasHealth())
                    {
                        // A dead target, a Structure for which W() is false, or a Minion for which
                        // F() is true ends Resolve before any visuals.
                        return;
                    }
                    vector = GetAnchorPosition(Data.Target);
                    Data.Scaling.Owner.ApplyDamage(Data.Target, Data.Duration);
                    Data.Scaling.Owner.ApplyHitEffects(Data.Target);
                }
                else if (Data.Structure != null)
                {
                    if (!Data.Structure.W())
                    {
                        return;
                    }
                    Data.Scaling.Owner.ApplyMinionDamage(Data.Structure, Data.Duration);
                }
                else
                {
                    if (Data.Minion.F())
                    {
                        return;
                    }
                    vector = Data.Minion.hdr;
                    Data.Minion.b(Data.Duration);
                    Data.Scaling.Owner.ApplyOnHitEffects(Data.Duration);
                }
                Data.Scaling.Owner.AttackController.A(ComputeDisplacement(Data.Scaling.Owner.Position, vector), 0.18f);
                Data.Scaling.Owner.SpawnPulse(vector, false);
                Data.Scaling.Particles?.SpawnTracerLine(Data.Scaling.Owner.Position, vector, ShadowColor, 6);
                // An empowered hit spawns 16 white particles at scale 1.2 and adds an explosion, a
                // ring and camera work. Otherwise it spawns 6 ShadowColor particles at 0.7.
                Data.Scaling.Particles?.SpawnGlowingExplosionParticles(vector, Empowered ? 16 : 6, Empowered ? Color.White : ShadowColor, Empowered ? 1.2f : 0.7f);
                if (Empowered)
                {
                    PlayExplosionEffect(vector, Data.Scaling.AccentColor, 1.2f);
                    Data.Scaling.Particles?.SpawnShockwaveRing(vector, 200f, ShadowColor, 0.4f, 8f);
                    MainGame.Instance().Camera?.A(3f, 0.15f);
                }
            }
        }
    }

    private sealed class EruptionEffect
    {
        public Vector2 Position;

        public float Radius;

        public long Duration;

        public DamageScaling Scaling;

        internal void Erupt()
        {
            if (!Scaling.Owner.IsDead())
            {
                // Damage covers only 70 percent of Radius, while the visuals use the full Radius,
                // so 400 gives a 280 hit area.
                Scaling.Owner.ApplyAreaHit(Position, Radius * 0.7f, Duration, 1.5f, Scaling.Map, int.MaxValue);
                PlayExplosionEffect(Position, Scaling.AccentColor, 2.2f);
                Scaling.Particles?.SpawnNovaPulse(Position, Radius, ShadowColor, 70, 500f, 36, 1.2f);
                Scaling.Particles?.SpawnDivinePillar(Position, 30, Color.White, ShadowColor, 520f, BaseSpeed);
                Scaling.Particles?.SpawnGlowingExplosionParticles(Position, 24, GlowColor, 1.6f);
                Scaling.Owner.SpawnAftershock(Position, Radius, Scaling.AccentColor);
                MainGame.Instance().Camera?.A(6f, 0.3f);
            }
        }
    }

    private sealed class ChainJumper
    {
        public HashSet<int> HitIds;

        public Vector2 Origin;

        public float Range;

        public long Duration;

        public DamageScaling Scaling;

        /// <summary>
        /// Returns the closest live valid target not yet in HitIds that lies strictly within range,
        /// or null if there is none. Because the test is strict, a creature exactly at range is
        /// ignored, and on ties the first one found is kept.
        /// </summary>
        internal Creature FindNearest(Vector2 from, float range)
        {
            Creature result = null;
            float num = range;
            foreach (Creature value in GetUnitsById().Values)
            {
                // Creatures whose Id() is already in HitIds are skipped, so a chain never picks
                // the same one twice.
                if (value.HasHealth() && Scaling.Owner.IsValidTarget(value) && !HitIds.Contains(value.Id()))
                {
                    float num2 = Vector2.Distance(from, GetAnchorPosition(value));
                    if (num2 < num)
                    {
                        num = num2;
                        result = value;
                    }
                }
            }
            return result;
        }

        internal void Jump(int depth)
        {
            // Depths 0 to 3 run, so one chain hits at most four creatures. It stops earlier when
            // the Owner dies or no target is found.
            if (!Scaling.Owner.IsDead() && depth < 4)
            {
                // The first hop looks within 390 of Origin. Failing that, it looks from the Owner
                // out to max(Range, distance to Origin + 260). With Range 300 and the Owner 500
                // from Origin, that is 760. Later hops search Range around the Owner's new
                // position.
                Creature target = ((depth != 0) ? FindNearest(Scaling.Owner.Position, Range) : (FindNearest(Origin, 390f) ?? FindNearest(Scaling.Owner.Position, Math.Max(Range, Vector2.Distance(Scaling.Owner.Position, Origin) + 260f))));
                if (target != null)
                {
                    // The target is recorded before any damage, so later hops skip it even if it
                    // survives.
                    HitIds.Add(target.Id());
                    Vector2 vector = GetAnchorPosition(target);
                    Vector2 vector2 = vector - Scaling.Owner.Position;
                    if (vector2 != Vector2.Zero)
                    {
                        vector2.Normalize();
                    }
                    else
                    {
                        // A zero offset cannot be normalized, so a target exactly at the Owner
                        // falls back to the unit vector (0, 1).
                        vector2 = new Vector2(0f, 1f);
                    }
                    // The start is saved before BeginCast moves the Owner, so the beam runs from
                    // the old position to the new one.
                    Vector2 start = Scaling.Owner.Position;
                    // The landing point is short of the target by half its width plus BeamLength,
                    // and it is passed through ResolveMovement against Scaling.Map.
                    Scaling.Owner.BeginCast(Scaling.Owner.ResolveMovement(Scaling.Map, vector - vector2 * (target.GetWidth() * 0.5f + (float)BeamLength)), Scaling.Map);
                    SpawnChainBeamEffect(start, Scaling.Owner.Position);
                    Scaling.Owner.AttackController.A(ComputeDisplacement(Scaling.Owner.Position, vector), 0.2f);
                    Scaling.Owner.ApplyDamage(target, Duration);
                    Scaling.Owner.ApplyHitEffects(target);
                    Scaling.Owner.SpawnPulse(vector, false);
                    Scaling.Particles?.SpawnGlowingExplosionParticles(vector, 12, ShadowColor, 1f);
                    Scaling.Particles?.SpawnShockwaveRing(vector, 160f, ShadowColor, 0.3f, 6f);
                    // The next hop is queued rather than called directly, and it goes one level
                    // deeper each time.
                    Scaling.Owner.DelayedActions.Add(new DelayedAction
                    {
                        A = 0.2f,
                        jyd = delegate
                        {
                            Jump(depth + 1);
                        }
                    });
                }
            }
        }
    }

    /// <summary>
    /// Ten values from 0 to 9, where each even value is a tier and the odd value after it is its
    /// Alt.
    /// </summary>
    private enum Tier
    {
        First,
        FirstAlt,
        Second,
        SecondAlt,
        Third,
        ThirdAlt,
        Fourth,
        FourthAlt,
        Fifth,
        FifthAlt
    }
}
