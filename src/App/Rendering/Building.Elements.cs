/*
 * Gives a building its per-kind tint, stats and several per-frame visuals. SetElement picks a tint
 * from a kind string, then through a separate if-chain calls at most one Configure method that
 * writes range, health, experience, regen, scale, level, projectile texture and flags. Amplify
 * then scales those stats once, guarded by the IsSummoned flag. DrawLabel2 draws a floating label
 * for one kind while airborne, Detonate deals area damage for another kind, and EmitEmbers spawns
 * converging particles near the end of attackCooldown. FlushBlasts copies this building's
 * Projectiles into the shared Projectile.ActiveProjectiles list.
 */
using System;
using App.Strings;
using Core;
using EvvaBex;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace App.Rendering
{
    public partial class Building
    {
        /// <summary>
        /// Draws only when Kind equals StringTable.ee() and isAirborne is set. The text is chosen
        /// in three steps: when gravity is at least 10 it is one of two fixed strings, depending on
        /// whether frame is 1. Otherwise it is the frame number, kept in the cached LuckStat label.
        /// A Level2 of exactly 50 overrides both.
        /// </summary>
        public void DrawLabel2(SpriteBatch spriteBatch)
        {
            if (Kind == StringTable.ee() && isAirborne)
            {
                var font = GameSession.GetInstance().Font;
                bool usesCachedLabel = false;
                string text;
                if (gravity >= 10f)
                {
                    text = frame == 1 ? StringTable.ahq() : StringTable.ahQ();
                }
                else
                {
                    // The cached label is rebuilt only when IsLabelCurrent reports it stale for
                    // this frame and font, so the number is not reformatted on every draw.
                    if (!IsLabelCurrent(ref LuckStat, 0, frame, font))
                    {
                        UpdateLabel(ref LuckStat, 0, frame, frame.ToString(StringTable.ne()), font);
                    }
                    text = LuckStat.Text;
                    // Lets the size below come from LuckStat.Anchor instead of measuring the
                    // string again.
                    usesCachedLabel = true;
                }
                if (Level2 == 50)
                {
                    text = StringTable.ahR();
                    // The override text is no longer the cached frame label, so its size must be
                    // measured fresh.
                    usesCachedLabel = false;
                }
                // Centered horizontally over the sprite and 40 units above Position.
                var anchor = Position + new Vector2(Sprite.Width / 2f, -40f);
                Vector2 size = usesCachedLabel ? LuckStat.Anchor : GameSession.GetInstance().Font.MeasureString(text);
                // The text is drawn at scale 3.2, so the measured width is scaled by 3.2 before
                // halving, and then shifted right by 22. For example, a width of 20 gives 64, so X
                // becomes anchor.X - 32 + 22 = anchor.X - 10.
                Vector2 drawPosition = anchor - new Vector2(size.X * 3.2f / 2f, 0f) + new Vector2(22f, 0);
                // The first fixed string draws gold and the second orange-red. Frame numbers and
                // the Level2 override draw white.
                Color color = text == StringTable.ahq() ? Color.Gold : text == StringTable.ahQ() ? Color.OrangeRed : Color.White;
                if (text == StringTable.ahq())
                {
                    // This runs on every draw call while that text is showing, so particles keep
                    // spawning for as long as it stays up.
                    GameSession.GetInstance().GetParticleSystem().SpawnUpwardParticles(anchor, 30, Color.Gold, 2f, 1f);
                }
                spriteBatch.DrawString(GameSession.GetInstance().Font, text, drawPosition, color, 0f, Vector2.Zero, 3.2f, SpriteEffects.None, 0f);
            }
        }
        /// <summary>
        /// spriteBatch is not used here. Each call adds every entry of Projectiles to the static
        /// list and leaves Projectiles itself unchanged.
        /// </summary>
        public void FlushBlasts(SpriteBatch spriteBatch)
        {
            if (Projectiles != null)
            {
                foreach (var projectile in Projectiles)
                {
                    Projectile.ActiveProjectiles.Add(projectile);
                }
            }
        }
        /// <summary>
        /// Each effect is drawn in list order with the HUD font rather than the label font.
        /// </summary>
        public void DrawLayers(SpriteBatch spriteBatch)
        {
            foreach (var text in Effects)
            {
                text.Draw(spriteBatch, GameSession.GetInstance().HudFont);
            }
        }
        /// <summary>
        /// The when-guards are tried top to bottom, so only the first match sets the tint. A string
        /// that matches no guard gets white.
        /// </summary>
        public void SetElement(string element = "")
        {
            tint = element switch
            {
                _ when element == StringTable.ja() => Color.Yellow,
                _ when element == StringTable.jj() => Color.Cyan,
                _ when element == StringTable.je() => Color.Aqua,
                _ when element == StringTable.jk() => Color.LimeGreen,
                _ when element == StringTable.jF() => Color.LightBlue,
                _ when element == StringTable.jD() => Color.OrangeRed,
                _ when element == StringTable.jJ() => Color.Purple,
                _ when element == StringTable.jf() => Color.RosyBrown,
                _ when element == StringTable.ER() => Color.BlueViolet,
                _ when element == StringTable.ee() => Color.Gold,
                _ when element == StringTable.eT() => Color.Goldenrod,
                _ when element == StringTable.fa() => Color.Gold,
                _ when element == StringTable.jB() => Color.Pink,
                _ when element == StringTable.jb() => Color.SandyBrown,
                _ when element == StringTable.jG() => Color.OrangeRed,
                _ when element == StringTable.JZ() => Color.MediumPurple,
                _ when element == StringTable.Ek() => Color.SaddleBrown,
                _ when element == StringTable.EL() => Color.DarkOliveGreen,
                _ when element == StringTable.El() => Color.IndianRed,
                _ when element == StringTable.jd() => Color.Gray,
                _ when element == StringTable.jE() => Color.MediumSlateBlue,
                _ when element == StringTable.hP() => Color.SkyBlue,
                _ when element == StringTable.jC() => Color.DeepSkyBlue,
                _ when element == StringTable.jK() => Color.White,
                _ when element == StringTable.jg() => Color.Crimson,
                _ when element == StringTable.jh() => Color.Orange,
                _ when element == StringTable.fB() => Color.OrangeRed,
                _ when element == StringTable.jc() => new Color(140, 210, 255),
                _ when element == StringTable.jI() => Color.Pink,
                _ when element == StringTable.jA() => Color.Gold,
                _ when element == StringTable.ji() => Color.MediumPurple,
                _ when element == StringTable.HP() => new Color(120, 205, 255),
                _ when element == StringTable.fb() => new Color(255, 150, 60),
                _ when element == StringTable.fC() => new Color(150, 235, 170),
                _ when element == StringTable.fc() => Color.Gold,
                _ when element == StringTable.ed() => new Color(255, 110, 220),
                _ when element == StringTable.eE() => new Color(120, 230, 170),
                _ => Color.White
            };
            // This chain is separate from the tint switch, and only the first matching branch
            // runs. StringTable.fH(), ahH(), HO(), jH(), HV() and Hu() appear only here, so those
            // kinds are configured but keep the white tint. A string matching no branch leaves
            // every stat as it was.
            if (element == StringTable.fH() || element == StringTable.ahH())
                ConfigureNatureSpell();
            else if (element == StringTable.HO())
                ConfigureCannon();
            else if (element == StringTable.ER())
                ConfigureNatureGrowth();
            else if (element == StringTable.jB())
                ConfigurePoisonSpell();
            else if (element == StringTable.jb())
                ConfigureChargedEnergy();
            else if (element == StringTable.jC())
                ConfigureEnergy();
            else if (element == StringTable.jc())
                ConfigureLightningSpell();
            else if (element == StringTable.jA())
                ConfigureHolySpell();
            else if (element == StringTable.Ek())
                ConfigureBeacon();
            else if (element == StringTable.jJ())
                ConfigurePoisonCloud();
            else if (element == StringTable.fa())
                ConfigureBarricade();
            else if (element == StringTable.JZ())
                ConfigureEthereal();
            else if (element == StringTable.hP())
                ConfigureSpirit();
            else if (element == StringTable.fC())
                ConfigureInert();
            else if (element == StringTable.ed())
                ApplyFallbackStats();
            else if (element == StringTable.EL())
                ConfigureSpiritSpell();
            else if (element == StringTable.jf())
                ConfigureEarthShard();
            else if (element == StringTable.jG())
                ConfigureFireBlast();
            else if (element == StringTable.ee())
                ConfigureMortar();
            else if (element == StringTable.jg())
                ConfigureBlood();
            else if (element == StringTable.jH())
                ConfigureEtherealBurst();
            else if (element == StringTable.jh())
                ConfigureEmber();
            else if (element == StringTable.jI())
                ConfigureIceSpell();
            else if (element == StringTable.ji())
                ConfigureArcher();
            else if (element == StringTable.El())
                ConfigureEarthSpell();
            else if (element == StringTable.je())
                ConfigureEnergySpell();
            else if (element == StringTable.jF())
                ConfigureFrostSpell();
            else if (element == StringTable.eT())
                ConfigureWatchtower();
            else if (element == StringTable.ja())
                ConfigureEnergyPulse();
            else if (element == StringTable.HV())
                ConfigureFireShard();
            else if (element == StringTable.eE())
                ApplyDefaultStats();
            else if (element == StringTable.jj())
                ConfigureChainLightning();
            else if (element == StringTable.jK())
                ConfigureHeavyEnergy();
            else if (element == StringTable.fB())
                ConfigureNeutral();
            else if (element == StringTable.fb())
                ConfigureNeutralBoost();
            else if (element == StringTable.jD())
                ConfigureFireSpell();
            else if (element == StringTable.Hu())
                ConfigureIceShard();
            else if (element == StringTable.jd())
                ConfigureSniper();
            else if (element == StringTable.jE())
                ConfigureFire();
            else if (element == StringTable.HP())
                ConfigureSentry();
            else if (element == StringTable.fc())
                ApplyBaselineStats();
            else if (element == StringTable.jk())
                ConfigureRadiation();
        }
        /// <summary>
        /// Amplify runs at most once per building: the IsSummoned flag is set before any scaling,
        /// so later calls return at the top. Each stat is multiplied and then truncated by the
        /// cast. For example, with the default 1.45, a MaxHealth of 150 becomes 217, since 217.5 is
        /// truncated. HealAmount is scaled only for the StringTable.ER() kind.
        /// </summary>
        public void Amplify(float multiplier = 1.45f)
        {
            if (IsRunning())
            {
                return;
            }
            SetRunning(true);
            // A multiplier below 1 becomes 1, so stats are never shrunk. A call with 0.5 leaves
            // them unchanged but still uses up the single run.
            multiplier = Math.Max(1f, multiplier);
            // The applied multiplier is stored in Threshold, where Cooldown() later reads it.
            SetCooldown(multiplier);
            MaxHealth((long)(MaxHealth() * multiplier));
            Health((long)(Health() * multiplier));
            Experience((int)(Experience() * multiplier));
            Regen((long)(Regen() * multiplier));
            BaseDamage2 = (int)(BaseDamage2 * multiplier);
            if (Kind == StringTable.ER())
            {
                HealAmount = (long)(HealAmount * multiplier);
            }
        }

        /// <summary>
        /// IsRunning and Cooldown expose IsSummoned and Threshold. Their private setters are used
        /// only by Amplify.
        /// </summary>
        public bool IsRunning() => IsSummoned;
        private void SetRunning(bool value) => IsSummoned = value;
        public float Cooldown() => Threshold;
        private void SetCooldown(float value) => Threshold = value;
        /// <summary>
        /// Each Configure method sets Health equal to MaxHealth, so the building starts at full
        /// health. Any field a method does not write keeps its earlier value.
        /// </summary>
        private void ConfigureSpirit()
        {
            AttackRange(1400f);
            MaxHealth(1500L);
            Health(1500L);
            Experience(5L);
            Regen(5L);
            Scale = 0.5f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture282();
            IsSelected(true);
            PrimaryElement(ElementType.Spirit);
            Level(800);
            HasSpecialAttack = true;
            IsBlocking = true;
        }
        /// <summary>
        /// Speed is zeroed, which is unique to this configuration. The high Regen of 165 is paired
        /// with a small MaxHealth of 50.
        /// </summary>
        private void ConfigureFire()
        {
            AttackRange(1200f);
            MaxHealth(50L);
            Health(50L);
            Experience(0L);
            Regen(165L);
            Scale = 3f;
            IsHiddenState(false);
            projectileTexture = GameSession.GetInstance().textures.GetSprite20();
            IsSelected(true);
            PrimaryElement(ElementType.Fire);
            Speed(0f);
            HasSpecialAttack = true;
            Level(5000);
            IsBlocking = true;
        }
        private void ConfigureEthereal()
        {
            AttackRange(1400f);
            MaxHealth(50L);
            Health(50L);
            Experience(0L);
            Regen(5L);
            Scale = 1f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture282();
            IsSelected(true);
            PrimaryElement(ElementType.Ethereal);
            Level(5000);
            HasSpecialAttack = true;
            IsBlocking = false;
        }
        private void ConfigureEnergy()
        {
            AttackRange(1100f);
            MaxHealth(100L);
            Health(100L);
            Experience(0L);
            Regen(6L);
            Scale = 1f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture282();
            IsSelected(false);
            PrimaryElement(ElementType.Energy);
            Level(500);
            HasSpecialAttack = true;
            IsBlocking = true;
        }
        /// <summary>
        /// Of the shown configurations, this has the largest scale at 20 and the longest attack
        /// range at 1800. It also sets DetectRange to 500.
        /// </summary>
        private void ConfigureHeavyEnergy()
        {
            AttackRange(1800f);
            MaxHealth(150L);
            Health(150L);
            Experience(5L);
            Regen(200L);
            Scale = 20f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture01();
            IsSelected(true);
            DetectRange(500f);
            PrimaryElement(ElementType.Energy);
            Level(7500);
            HasSpecialAttack = true;
            IsBlocking = true;
        }
        private void ConfigureBlood()
        {
            AttackRange(1200f);
            MaxHealth(60L);
            Health(60L);
            Experience(0L);
            Regen(2L);
            Scale = 1f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetSprite20();
            IsSelected(false);
            PrimaryElement(ElementType.Blood);
            Level(500);
            HasSpecialAttack = true;
            IsBlocking = true;
        }
        /// <summary>
        /// Besides the usual stats, this sets BaseDamage to 100 and BasePower to 2.
        /// </summary>
        private void ConfigureEtherealBurst()
        {
            AttackRange(1000f);
            MaxHealth(80L);
            Health(80L);
            Experience(0L);
            Regen(105L);
            Scale = 1.2f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture282();
            IsSelected(false);
            PrimaryElement(ElementType.Ethereal);
            Level(5000);
            HasSpecialAttack = true;
            IsBlocking = true;
            BaseDamage(100);
            BasePower = 2;
        }
        private void ConfigureEmber()
        {
            AttackRange(1400f);
            MaxHealth(70L);
            Health(70L);
            Experience(0L);
            Regen(110L);
            Scale = 1.5f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture01();
            IsSelected(false);
            PrimaryElement(ElementType.Fire);
            Level(500);
            HasSpecialAttack = true;
            IsBlocking = false;
        }
        /// <summary>
        /// Damage is 20% of Damage() times Level2, with a Level2 below 1 counted as 1, then
        /// truncated and raised to at least 1. A null building gives 0. For example, Damage 37 with
        /// Level2 3 gives 22.2, which becomes 22. Damage 3 with Level2 0 gives 0.6, which truncates
        /// to 0 and is lifted to 1.
        /// </summary>
        internal static long ComputeBlastDamage(Building building)
        {
            return building == null ? 0L : Math.Max(1L, (long)(building.Damage() * 0.2 * Math.Max(1, building.Level2)));
        }

        /// <summary>
        /// Only buildings whose Kind is StringTable.fB() detonate. If HitTester or its Entries is
        /// null, the method returns before dealing damage or spawning particles.
        /// </summary>
        internal void Detonate(Vector2 position, float height)
        {
            if (Kind != StringTable.fB() || IsGrounded) return;
            var list = GameSession.GetInstance()?.HitTester?.Entries;
            if (list == null) return;

            // Damage is computed once, before the loop, so every target hit receives the same
            // value.
            long damage = ComputeBlastDamage(this);
            // Comparing squared distances avoids a square root. 250000 corresponds to a radius of
            // 500 units.
            float radiusSquared = 500f * 500f;
            IsGrounded = true; // 재진입 방지
            try
            {
                // 역순 순회
                for (int i = list.Count - 1; i >= 0; i--)
                {
                    if (i >= list.Count) continue; // 삭제로 인한 인덱스 보호
                    var target = list[i];
                    // Null entries and entries that are not alive are skipped.
                    if (target == null || !target.IsAlive) continue;
                    if (AutoBuilder.AreAllies(target.Team, Group)) continue;
                    if (Vector2.DistanceSquared(target.Position, position) > radiusSquared) continue;

                    // Every enemy within 500 units takes the same damage, with no falloff by
                    // distance. Targets for which AutoBuilder.AreAllies returns true for this building's
                    // Group are skipped.
                    target.TakeHit(damage, this, false);
                }
            }
            finally
            {
                // The flag is cleared even if TakeHit throws, so one failed detonation does not
                // block later ones.
                IsGrounded = false;
            }

            var particle = GameSession.GetInstance()?.GetParticleSystem();
            if (particle != null)
            {
                // The burst is lifted by ApplyHeightOffset, while the damage test above used the
                // unshifted position.
                var burstPosition = Projectile.ApplyHeightOffset(position, height);
                particle.SpawnExplosionParticles(burstPosition, 30, Color.OrangeRed, 1.6f);
                particle.SpawnExplosionParticles(burstPosition, 18, Color.Gold, 1.1f);
                particle.SpawnFireNova(burstPosition, 250f, 46);
            }
        }
        /// <summary>
        /// SetElement routes StringTable.fB() here, which is the same string Detonate checks
        /// against Kind.
        /// </summary>
        private void ConfigureNeutral()
        {
            AttackRange(2000f);
            MaxHealth(150L);
            Health(150L);
            Experience(0L);
            Regen(5L);
            Scale = 1.5f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture01();
            IsSelected(false);
            PrimaryElement(ElementType.None);
            Level(150);
            HasSpecialAttack = true;
            IsBlocking = true;
        }
        /// <summary>
        /// Unlike the others, this also sets Scale2 to 1.5 and DetectRange to 300, and it turns
        /// HasSpecialAttack off.
        /// </summary>
        private void ConfigureNeutralBoost()
        {
            AttackRange(1200f);
            MaxHealth(750L);
            Health(750L);
            Experience(5L);
            Regen(10L);
            Scale = 1.2f;
            IsHiddenState(true);
            projectileTexture = GameSession.GetInstance().textures.GetTexture01();
            IsSelected(true);
            DetectRange(300f);
            PrimaryElement(ElementType.None);
            Level(100);
            HasSpecialAttack = false;
            IsBlocking = true;
            Scale2 = 1.5f;
        }
        /// <summary>
        /// No projectileTexture, IsBlocking or Speed is written here, so those keep whatever values
        /// they had before. The attack range and regen are both zero.
        /// </summary>
        private void ConfigureInert()
        {
            AttackRange(0f);
            MaxHealth(2000L);
            Health(2000L);
            Experience(10L);
            Regen(0L);
            Scale = 999f;
            IsHiddenState(false);
            IsSelected(false);
            PrimaryElement(ElementType.None);
            Level(100);
            HasSpecialAttack = false;
        }
        /// <summary>
        /// Particles appear only while attackCooldown is above 0 and at most 0.45. Progress rises
        /// from 0 to 1 as the cooldown runs out. For example, 0.09 remaining gives a progress of
        /// 0.8.
        /// </summary>
        private void EmitEmbers()
        {
            float remaining = attackCooldown;
            if (remaining <= 0f || remaining > 0.45f)
            {
                return;
            }
            // Nothing is emitted for a building without health, when no level is active, or while
            // the session reports it is interactive.
            if (!HasHealth() || !GameSession.GetInstance().IsLevelActive || GameSession.GetInstance().IsInteractive())
            {
                return;
            }
            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
            if (particles == null)
            {
                return;
            }
            Random random = GameSession.GetInstance().random;
            Vector2 center = GetCenter();
            // In isometric mode the origin is taken in screen space and raised by 306. The offsets
            // are applied in screen space and converted back to world space before spawning.
            Vector2 origin = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(center.X, center.Y) - new Vector2(0f, 306f) : center;
            float progress = 1f - remaining / 0.45f;
            for (int i = 0; i < 3; i++)
            {
                float angle = (float)(random.NextDouble() * MathHelper.TwoPi);
                float distance = 90f + (float)random.NextDouble() * 90f;
                // Scaling the sine by 0.6 flattens the ring into an ellipse, with each particle
                // placed between 90 and 180 units out.
                Vector2 offset = new Vector2((float)Math.Cos(angle), (float)Math.Sin(angle) * 0.6f) * distance;
                Vector2 screenPosition = origin + offset;
                Vector2 spawnPosition = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(screenPosition.X, screenPosition.Y) : screenPosition;
                // Lifetime is the remaining cooldown, floored at 0.08. The velocity of
                // -offset/lifetime points back at the origin, with its size scaled so a particle
                // covers its offset over its lifetime. For example, a 120-unit offset with 0.3
                // remaining gives a speed of 400.
                float lifetime = Math.Max(0.08f, remaining);
                Color color;
                // Adding the tenths of progress to i rotates the three colors as progress
                // advances. At a progress of 0.8 the added value is 8, so i=0 gets white, i=1 gets
                // the pale gold and i=2 gets the orange.
                switch ((i + (int)(progress * 10f)) % 3)
                {
                    case 0:
                        color = new Color(255, 214, 120);
                        break;
                    case 1:
                        color = new Color(255, 150, 60);
                        break;
                    default:
                        color = Color.White;
                        break;
                }
                // Particle size grows from 6 to 12 as progress goes from 0 to 1.
                particles.SpawnCustomParticle(spawnPosition, -offset / lifetime, lifetime, color, 6f + 6f * progress, 1f, 0f);
            }
            Vector2 corePosition = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(origin.X, origin.Y) : origin;
            // Two short core particles of 0.1 seconds grow and brighten with progress. The orange
            // one goes from size 14 to 40 and from an alpha factor of 0.3 to 0.7. The white one
            // goes from size 8 to 28, with a random drift of up to 5 on each axis.
            particles.SpawnCustomParticle(corePosition, Vector2.Zero, 0.1f, new Color(255, 150, 60) * (0.3f + 0.4f * progress), 14f + 26f * progress, 1f, 0f);
            particles.SpawnCustomParticle(corePosition, new Vector2(((float)random.NextDouble() - 0.5f) * 10f, ((float)random.NextDouble() - 0.5f) * 10f), 0.1f, Color.White * (0.5f + 0.5f * progress), 8f + 20f * progress, 1f, 0f);
        }
    }
}
