using System;
using System.Collections.Generic;
using Effects2;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using App.Rendering;

namespace Core
{
    public partial class Caster
    {
        /// <summary>
        /// Tint of this hero's class; see GetClassColor.
        /// </summary>
        private Color GetHeroColor() => GetClassColor(GetHeroClass());

        /// <summary>
        /// Holy shares ArcColor and Shadow AuraTint with the spell effects; any class not listed
        /// falls back to a pale green.
        /// </summary>
        internal static Color GetClassColor(HeroClass heroClass)
        {
            return heroClass switch
            {
                HeroClass.Shadow => AuraTint,
                HeroClass.Warrior => EmberColor,
                HeroClass.Tank => new Color(255, 140, 60),
                HeroClass.Holy => ArcColor,
                _ => new Color(140, 235, 170)
            };
        }

        /// <summary>
        /// A small impact where a hit lands. Holy gets a faint white puff, melee classes a
        /// class-coloured burst with white sparks, ranged classes a larger burst. A heavy ripple
        /// plays the heavy impact sound, any other the ordinary hit sound.
        /// </summary>
        private void SpawnRipple(Vector2 position, bool heavy = false)
        {
            bool isHoly = GetHeroClass() == HeroClass.Holy;
            Color color = GetHeroColor();
            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
            if (heavy && !isHoly)
            {
                particles?.SpawnGlowingExplosionParticles(position, 3, color, 0.8f);
            }
            else if (isHoly)
            {
                particles?.SpawnExplosionParticles(position, 3, Color.White, 0.5f);
            }
            else if (IsNotSupportClass())
            {
                particles?.SpawnGlowingExplosionParticles(position, 7, color, 0.8f);
                particles?.SpawnExplosionParticles(position, 5, Color.White, 0.5f);
            }
            else
            {
                particles?.SpawnGlowingExplosionParticles(position, 8, color, 0.9f);
                particles?.SpawnExplosionParticles(position, 4, Color.White, 0.5f);
            }
            if (heavy)
            {
                PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects05(), position, 0.9f);
            }
            else
            {
                PlayHitSound(position, 0.8f);
            }
        }

        /// <summary>
        /// Queues one melee slash arc towards target and throws five sparks along the swing.
        /// Consecutive slashes alternate sides; at most six arcs are kept, the oldest dropped
        /// first.
        /// </summary>
        private void SpawnSlash(Vector2 target, float duration)
        {
            Vector2 displacement = ToScreenOffset(Position, target);
            if (displacement == Vector2.Zero)
            {
                displacement = new Vector2(1f, 0f);
            }
            slashFlipped = !slashFlipped;
            Slashes.Add(new ArcBolt
            {
                Duration = Math.Max(0.24f, duration * 0.95f),
                Angle = MathF.Atan2(displacement.Y, displacement.X),
                Reversed = slashFlipped,
                Tint = GetHeroColor()
            });
            if (Slashes.Count > 6)
            {
                Slashes.RemoveAt(0);
            }
            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            Vector2 offset = target - Position;
            if (offset == Vector2.Zero)
            {
                offset = new Vector2(1f, 0f);
            }
            float baseAngle = MathF.Atan2(offset.Y, offset.X);
            for (int index = 0; index < 5; index++)
            {
                // Five sparks from -0.56 to +0.56 radians in 0.28 steps; the middle one is white.
                float angle = baseAngle + (index - 2f) * 0.28f;
                Vector2 direction = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                particles.SpawnCustomParticle(Position + direction * 60f, direction * 420f, 0.22f, index == 2 ? Color.White : GetHeroColor(), 6f, 1f, 0f);
            }
        }

        private bool slashFlipped;

        /// <summary>
        /// While set, the hero fights on its own: it picks targets during a level and returns to
        /// its anchor when the level ends. AutoCastEnabled is the same switch.
        /// </summary>
        public bool AutoAttack;

        public bool AutoCastEnabled
        {
            get => AutoAttack;
            set => AutoAttack = value;
        }

        /// <summary>
        /// Set while an echo recast runs, so the recast cannot roll another echo.
        /// </summary>
        internal bool isEchoCast;

        private bool wasLevelActive;
        private bool wasShiftDown;
        private bool chargeLocked;

        /// <summary>
        /// Counts 0 to 5 and wraps, so stacked labels get distinct keys.
        /// </summary>
        private int labelCounter;

        /// <summary>
        /// Fractional regeneration and bleed time carried between frames.
        /// </summary>
        private float regenAccumulator;
        private float bleedTimer;

        private float vulnerableTimer;
        private float RallyTimer;
        private float empowerBonus;

        /// <summary>
        /// Radius of the running solar flare, set when it is cast and read by its ticks.
        /// </summary>
        private float flareRadius;

        /// <summary>
        /// Only the local player's hero plays attack sounds, at most one per 0.18 s; a critical
        /// hit uses the critical set.
        /// </summary>
        private void TryPlayCastSound(bool critical)
        {
            if (this != GameSession.GetInstance().player)
            {
                return;
            }
            float now = (float)CurrentTimeSeconds;
            if (now - LastSoundTime < 0.18f)
            {
                return;
            }
            LastSoundTime = now;
            SoundBank bank = GameSession.GetInstance().EffectHost;
            SoundEffect[] sounds = critical ? bank?.Effects07() : bank?.Effects06();
            PlaySoundAt(sounds, Position, critical ? 0.7f : 0.85f);
        }

        /// <summary>
        /// Plays one sound picked at random from the set, heard from the camera centre and
        /// silent beyond 5000 units. A null or empty set plays nothing.
        /// </summary>
        internal static void PlaySoundAt(SoundEffect[] sounds, Vector2 position, float volume = 0.8f)
        {
            if (sounds != null && sounds.Length != 0)
            {
                GameSession session = GameSession.GetInstance();
                AudioManager.PlaySoundAt(sounds[session.random.Next(sounds.Length)], volume, position, session.Camera2?.GetCenter(), 5000f);
            }
        }

        /// <summary>
        /// Hit sounds play at 1.45 times the requested volume, so 0.8 becomes 1.16.
        /// </summary>
        internal static void PlayHitSound(Vector2 position, float volume = 0.8f)
        {
            PlaySoundAt(GameSession.GetInstance().EffectHost?.Effects01(), position, volume * 1.45f);
        }
        /// <summary>
        /// Extra bolts on a basic attack, one per ExtraStrikes. A melee class spends one on a
        /// straight bolt along the swing; each other bolt seeks the nearest enemy not yet claimed
        /// within ScaledDamage + 400, or fans out on alternating sides when none is left.
        /// </summary>
        private void LaunchHomingOrbs(Vector2 direction, long damage)
        {
            if (ExtraStrikes <= 0)
            {
                return;
            }
            if (IsNotSupportClass())
            {
                projectiles.Add(new ProjectileData
                {
                    Position = Position,
                    Direction = direction,
                    Speed = 2800f,
                    Range = ComputeStrike(300f),
                    Damage = damage,
                    MaxHits = 1 + CountTrait((ItemTrait)18),
                    Bounces = ComputeMarkPower()
                });
            }
            int extraCount = IsNotSupportClass() ? ExtraStrikes - 1 : ExtraStrikes;
            if (extraCount <= 0)
            {
                return;
            }
            // Each enemy is claimed by its id, so two bolts never seek the same one.
            HashSet<int> taken = new HashSet<int>();
            float searchRange = ScaledDamage() + 400f;
            for (int index = 0; index < extraCount; index++)
            {
                Enemy nearest = null;
                float nearestDistance = searchRange;
                foreach (Enemy candidate in GameSession.GetInstance().ActiveLevel.GetEnemies().Values)
                {
                    if (candidate.IsAlive() && IsTargetable(candidate) && !taken.Contains(candidate.Id))
                    {
                        float distance = Vector2.Distance(Position, GetPosition(candidate));
                        if (distance < nearestDistance)
                        {
                            nearestDistance = distance;
                            nearest = candidate;
                        }
                    }
                }
                Vector2 heading;
                if (nearest != null)
                {
                    taken.Add(nearest.Id);
                    heading = GetPosition(nearest) - Position;
                    // A target standing on the hero falls back to the swing direction.
                    if (heading == Vector2.Zero)
                    {
                        heading = direction;
                    }
                    heading.Normalize();
                }
                else
                {
                    // +0.22, -0.44, +0.66 radians and so on from the swing direction.
                    float angle = MathF.Atan2(direction.Y, direction.X) + (index + 1) * 0.22f * (index % 2 == 0 ? 1f : -1f);
                    heading = new Vector2(MathF.Cos(angle), MathF.Sin(angle));
                }
                projectiles.Add(new ProjectileData
                {
                    Position = Position,
                    Direction = heading,
                    Speed = 2800f,
                    Range = ComputeStrike(300f),
                    Damage = damage,
                    MaxHits = 1 + CountTrait((ItemTrait)18),
                    Bounces = ComputeMarkPower(),
                    Scale = 0.9f
                });
            }
            GameSession.GetInstance().GetParticleSystem()?.SpawnGlowingExplosionParticles(Position, 5, GetHeroColor(), 0.5f);
        }

        /// <summary>
        /// The order abilities unlock in: by level, with ordinary abilities before special ones
        /// at the same level. The delegate is created once and cached.
        /// </summary>
        [Serializable]
        private sealed class Comparers
        {
            public static readonly Comparers Instance = new Comparers();

            public static Comparison<Upgrade> CompareBySortKey;

            internal int Compare(Upgrade first, Upgrade second)
            {
                int result = first.Level.CompareTo(second.Level);
                if (result == 0)
                {
                    return first.IsSpecial.CompareTo(second.IsSpecial);
                }
                return result;
            }
        }
    }
}
