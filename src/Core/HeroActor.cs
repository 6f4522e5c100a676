/*
 * Represents one hero on the field. It eases its drawn position toward positions pushed in through
 * ApplyState, animates its sprite, and draws it with a fading trail of afterimage copies and its
 * own projectiles. Projectiles come from two paths: LaunchProjectile adds local ones that expire
 * after a set travel distance, and SyncProjectiles mirrors a list of hits into lingering ones
 * matched by Id. Update runs per frame to advance motion, projectiles, afterimages and the death
 * animation, which starts once IsDead is set and then holds on its last frame.
 */
using System;
using System.Collections.Generic;
using EvvaBex;
using Effects2;
using Items;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public class HeroActor
{
    private const float SpriteSize = 497f;

    private readonly HeroClass heroClass;

    public Vector2 Position;

    /// <summary>
    /// Latest position received from ApplyState or a tracer jump; Update eases Position toward it.
    /// </summary>
    private Vector2 targetPosition;

    public long Charge;

    public long MaxCharge = 300L;

    public long ChargeTick;

    public int Level = 1;

    public bool IsDead;

    public int UpgradePoints;

    public readonly List<string> UpgradeNames = new List<string>();

    public readonly List<Items.ItemDefinition> Equipment = new List<Items.ItemDefinition>();

    private readonly AnimatedSprite sprite;

    private bool wasMoving;

    /// <summary>
    /// Death playback state: the chosen animation name, its current frame, time accumulated toward
    /// the next frame, and whether the choice has been made for the current death.
    /// </summary>
    private string deathAnimation;

    private int deathFrame;

    private float deathTimer;

    private bool deathStarted;

    public bool ForceHighlight;

    public int SlotIndex = -1;

    /// <summary>
    /// Holds both locally launched projectiles and lingering ones mirrored by SyncProjectiles; only
    /// the lingering ones carry a meaningful Id.
    /// </summary>
    private readonly List<Projectile> projectiles = [];

    private bool alternateSpin;

    /// <summary>
    /// Fading sprite copies left behind by movement and tracers, capped at 32 by TrimAfterimages.
    /// </summary>
    private readonly List<Caster.SpriteParticle> afterimages = [];

    private float afterimageTimer;

    private Vector2 lastAfterimagePosition;

    private int lastAfterimageFrame = -1;

    /// <summary>
    /// Unit aim direction, starting straight up; afterimages drift opposite to it.
    /// </summary>
    private Vector2 facing = new(0f, -1f);

    private const float DefaultProjectileSpeed = 1500f;

    private const float DefaultProjectileRange = 900f;

    private bool isRunning;

    public HeroActor(HeroClass heroClass, Vector2 position, int slotIndex = -1)
    {
        this.heroClass = heroClass;
        Position = position;
        targetPosition = position;
        SlotIndex = slotIndex;
        sprite = new AnimatedSprite(Caster.GetPortraitId(heroClass));
    }

    public HeroClass GetHeroClass()
    {
        return heroClass;
    }

    public int GetFacing()
    {
        return sprite.Direction;
    }

    public bool IsSpriteReady()
    {
        return sprite.IsPlaying;
    }

    internal float GetSpriteScale()
    {
        return sprite.Progress;
    }

    internal Vector2 GetSpritePosition()
    {
        return sprite.Position;
    }

    /// <summary>
    /// Replaces both lists with copies of the given contents, so later changes to the caller's
    /// lists do not reach this hero.
    /// </summary>
    public void SetLoadout(int level, int upgradePoints, List<string> upgradeNames, List<Items.ItemDefinition> equipment)
    {
        Level = level;
        UpgradePoints = upgradePoints;
        UpgradeNames.Clear();
        UpgradeNames.AddRange(upgradeNames);
        Equipment.Clear();
        Equipment.AddRange(equipment);
    }

    /// <summary>
    /// True when this hero owns, by name, a special upgrade of the given kind that belongs to its
    /// class.
    /// </summary>
    public bool HasMatchingPlacement(Direction kind)
    {
        foreach (Upgrade item in UpgradeCatalog.SpecialUpgrades)
        {
            if (item.Kind == kind && item.Hero == GetHeroClass() && UpgradeNames.Contains(item.Name))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Every projectile is first marked inactive, each hit with a non-zero End reactivates or
    /// creates the lingering projectile with the same Id, and lingering projectiles left inactive
    /// are then removed. A hit whose End is zero is skipped, so its projectile disappears in this
    /// pass.
    /// </summary>
    internal void SyncProjectiles(List<Caster.PolygonVertex> hits)
    {
        foreach (Projectile projectile in projectiles)
        {
            projectile.IsActive = false;
        }
        foreach (Caster.PolygonVertex item in hits)
        {
            if (!(item.End == Vector2.Zero))
            {
                Projectile match = null;
                foreach (Projectile candidate in projectiles)
                {
                    if (candidate.IsLingering && candidate.Id == item.Index)
                    {
                        match = candidate;
                        break;
                    }
                }
                if (match == null)
                {
                    match = new Projectile
                    {
                        Id = item.Index,
                        IsLingering = true,
                        Position = item.Start
                    };
                    projectiles.Add(match);
                }
                else
                {
                    // A match more than 250 units away (62500 = 250²) snaps to the new start; a
                    // closer one moves halfway, so small corrections look smooth.
                    match.Position = Vector2.DistanceSquared(match.Position, item.Start) > 62500f ? item.Start : Vector2.Lerp(match.Position, item.Start, 0.5f);
                }
                match.IsActive = true;
                match.Velocity = item.End;
                match.Speed = item.Width;
                match.Scale = item.Thickness;
                match.Spin = item.Fade;
                match.IsGlowing = item.IsFilled;
                match.IsFading = item.IsOutlined;
                match.TintColor = item.OutlineTint;
                // Update removes a lingering projectile once Age reaches max(Range + 600, 4000),
                // so this sets its remaining travel from its current Age.
                match.Range = match.Age + item.Brightness;
            }
        }
        for (int i = projectiles.Count - 1; i >= 0; i--)
        {
            if (projectiles[i].IsLingering && !projectiles[i].IsActive)
            {
                projectiles.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// Moves the hero instantly from one point to another, leaving afterimages and three particle
    /// lines along the path; jumps shorter than 40 units do nothing.
    /// </summary>
    public void FireTracer(Vector2 from, Vector2 to)
    {
        if (IsDead)
        {
            return;
        }
        float distance = Vector2.Distance(from, to);
        if (distance < 40f)
        {
            return;
        }
        Vector2 direction = (to - from) / distance;
        sprite.FaceTowards(Caster.ToScreenOffset(from, to));
        var (texture, frames, frame) = sprite.GetFrameInfo();
        Texture2D frameTexture = texture;
        FrameTextureCache frameCache = frames;
        int frameIndex = frame;
        if (frameTexture != null && frameCache != null)
        {
            // One afterimage per 45 units, kept within 4..10: a 300-unit jump gives 300 / 45 =
            // 6.67, truncated to 6.
            int count = Math.Clamp((int)(distance / 45f), 4, 10);
            for (int i = 0; i < count; i++)
            {
                // Afterimages sit strictly between the endpoints at t = 1/7 … 6/7 for six copies.
                // Scale starts at 0.26 + 0.36t and UpdateAfterimages counts it down per second, so
                // copies nearer the destination last longer.
                float t = (i + 1f) / (count + 1f);
                float life = 0.26f + 0.36f * t;
                afterimages.Add(new Caster.SpriteParticle
                {
                    Position = Vector2.Lerp(from, to, t),
                    Scale = life,
                    Speed = life,
                    Lifetime = t,
                    Sprite = frameTexture,
                    Layer = frameCache,
                    Frame = frameIndex
                });
            }
            TrimAfterimages();
        }
        ParticleSystem particleSystem = GameSession.GetInstance().GetParticleSystem();
        if (particleSystem != null)
        {
            Color glow = new Color(190, 120, 255);
            Vector2 normal = new Vector2(0f - direction.Y, direction.X);
            for (int j = -1; j <= 1; j++)
            {
                Vector2 start = from + normal * 60f * j;
                particleSystem.SpawnTracerLine(start, start + direction * (distance * 0.9f), j == 0 ? Color.White : glow, 14);
            }
            particleSystem.SpawnGlowingExplosionParticles(from, 10, glow, 0.9f);
            particleSystem.SpawnGlowingExplosionParticles(to, 14, glow, 1.1f);
        }
        // Setting both fields stops Update from easing the hero back toward the old target.
        Position = to;
        targetPosition = to;
    }

    /// <summary>
    /// Removes the oldest entries from the front so that the newest 32 remain.
    /// </summary>
    private void TrimAfterimages()
    {
        if (afterimages.Count > 32)
        {
            afterimages.RemoveRange(0, afterimages.Count - 32);
        }
    }

    private void UpdateAfterimages(float elapsed)
    {
        for (int i = afterimages.Count - 1; i >= 0; i--)
        {
            Caster.SpriteParticle particle = afterimages[i];
            // Scale doubles as remaining life in seconds, and a copy is dropped once it reaches 0.
            particle.Scale -= elapsed;
            if (particle.Scale <= 0f)
            {
                afterimages.RemoveAt(i);
            }
            else
            {
                afterimages[i] = particle;
            }
        }
        // While the hero is dead, the projector is on, no layout is active or the sprite is not
        // playing, no new copies spawn. Resetting lastAfterimageFrame to -1 makes the first
        // eligible tick afterwards spawn one.
        if (IsDead || IsoGrid.ExternalProjectorEnabled || !GameSession.GetInstance().HasActiveLayout() || !sprite.IsPlaying)
        {
            afterimageTimer = 0f;
            lastAfterimageFrame = -1;
            return;
        }
        afterimageTimer -= elapsed;
        if (afterimageTimer > 0f)
        {
            return;
        }
        // Spawning is throttled to one check every 0.03 seconds.
        afterimageTimer = 0.03f;
        var (texture, cache, frame) = sprite.GetFrameInfo();
        // A copy is skipped when the hero moved less than 3 units (9 = 3²) since the last copy and
        // the frame has not changed.
        if (texture == null || cache == null || (!(Vector2.DistanceSquared(Position, lastAfterimagePosition) >= 9f) && frame == lastAfterimageFrame))
        {
            return;
        }
        lastAfterimagePosition = Position;
        lastAfterimageFrame = frame;
        afterimages.Add(new Caster.SpriteParticle
        {
            Position = Position,
            Scale = 0.42f,
            Speed = 0.42f,
            Lifetime = 0f,
            Sprite = texture,
            Layer = cache,
            Frame = frame,
            IsVisible = true,
            Tint = Caster.GetClassColor(GetHeroClass()),
            Velocity = -facing * 44f
        });
        TrimAfterimages();
    }

    /// <summary>
    /// Turns the hero toward a target and restarts its animation. Targets within 1 unit leave the
    /// facing unchanged, which avoids normalizing a zero vector.
    /// </summary>
    public void SetAimTarget(Vector2 target)
    {
        if (!IsDead)
        {
            if (Vector2.DistanceSquared(target, Position) > 1f)
            {
                facing = Vector2.Normalize(target - Position);
            }
            if (Vector2.DistanceSquared(target, Position) > 1f)
            {
                sprite.FaceTowards(Caster.ToScreenOffset(Position, target));
            }
            sprite.Restart();
        }
    }

    public void LaunchProjectile(Vector2 target, bool spawnProjectile)
    {
        if (IsDead)
        {
            return;
        }
        Vector2 direction = target - Position;
        // A target on the hero's own position would give a zero direction, whose Normalize yields
        // NaN, so +X is used instead.
        if (direction == Vector2.Zero)
        {
            direction = new Vector2(1f, 0f);
        }
        else
        {
            direction.Normalize();
        }
        sprite.FaceTowards(Caster.ToScreenOffset(Position, target));
        sprite.Restart();
        facing = direction;
        if (spawnProjectile)
        {
            if (GetHeroClass() == HeroClass.Holy)
            {
                // Holy shots alternate their spin sign each launch, so consecutive shots curl
                // opposite ways.
                alternateSpin = !alternateSpin;
                projectiles.Add(new Projectile
                {
                    Position = Position,
                    Velocity = direction,
                    Speed = 1250f,
                    Scale = 1.25f,
                    IsGlowing = true,
                    Spin = (alternateSpin ? (-0.5f) : 0.5f),
                    TintColor = Caster.ArcColor
                });
            }
            else
            {
                projectiles.Add(new Projectile
                {
                    Position = Position,
                    Velocity = direction,
                    Speed = 1500f
                });
            }
        }
    }

    /// <summary>
    /// Takes an authoritative snapshot of the hero. The position only becomes the easing target,
    /// and the animation restarts only when movement begins, not on every moving update.
    /// </summary>
    public void ApplyState(Vector2 position, bool running, int direction, bool moving, long charge, long maxCharge, long chargeTick, int level, bool dead)
    {
        targetPosition = position;
        isRunning = running;
        sprite.SetDirection(direction);
        if (moving && !wasMoving)
        {
            sprite.Restart();
        }
        wasMoving = moving;
        Charge = charge;
        MaxCharge = maxCharge;
        ChargeTick = chargeTick;
        Level = level;
        IsDead = dead;
    }

    public void Update(GameTime gameTime)
    {
        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Frame-rate-independent easing: at 60 fps blend = 1 - 0.75 = 0.25 of the remaining gap
        // per frame, and at 30 fps it is 1 - 0.75² = 0.4375, the same as two 60 fps steps.
        float blend = 1f - MathF.Pow(0.75f, elapsed * 60f);
        // Gaps over 400 units (160000 = 400²) snap instead of sliding across the map.
        Position = Vector2.DistanceSquared(Position, targetPosition) > 160000f ? targetPosition : Vector2.Lerp(Position, targetPosition, blend);
        for (int i = projectiles.Count - 1; i >= 0; i--)
        {
            Projectile projectile = projectiles[i];
            // Age accumulates distance travelled, not time, and a projectile with no speed set
            // moves at 1500 units per second.
            float step = (projectile.Speed > 0f ? projectile.Speed : 1500f) * elapsed;
            projectile.Position += projectile.Velocity * step;
            projectile.Age += step;
            // A local shot at 1500 units per second with the default Range of 900 expires after
            // 0.6 seconds; lingering ones get at least 4000 units.
            if (projectile.Age >= (projectile.IsLingering ? Math.Max(projectile.Range + 600f, 4000f) : projectile.Range))
            {
                projectiles.RemoveAt(i);
                continue;
            }
            projectile.Trail.Add(projectile.Position);
            // A trail keeps the last 18 positions.
            if (projectile.Trail.Count > 18)
            {
                projectile.Trail.RemoveAt(0);
            }
            Caster.SpawnTrailParticle(projectile.Position, projectile.Velocity, projectile.Scale, projectile.IsGlowing, projectile.TintColor, ++projectile.FrameCount);
        }
        UpdateAfterimages(elapsed);
        // Clearing the flag while alive makes the next death pick a fresh animation.
        if (!IsDead)
        {
            deathStarted = false;
        }
        if (IsDead)
        {
            if (!deathStarted)
            {
                deathStarted = true;
                string[] animationNames = sprite.Sheet.AnimationNames;
                // The death animation is picked at random from the sheet's animation names.
                deathAnimation = animationNames[GameSession.GetInstance().random.Next(animationNames.Length)];
                deathFrame = 0;
                deathTimer = 0f;
            }
            // EnsureWidth supplies the frame count, and deathFrame stops at frameCount - 1 so the
            // last frame is held.
            int frameCount = SpriteCache.GetEntry(sprite.Index, deathAnimation).EnsureWidth();
            deathTimer += elapsed;
            // Advances one frame per 0.06 seconds, and the loop catches up several frames after a
            // long update.
            while (deathTimer >= 0.06f)
            {
                deathTimer -= 0.06f;
                if (deathFrame < frameCount - 1)
                {
                    deathFrame++;
                }
            }
        }
        else
        {
            // Running animates at speed 250 and any other state at 0.
            sprite.Update(elapsed, isRunning ? 250f : 0f);
        }
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        Caster.Draw(spriteBatch);
        Vector2 screenPosition = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) : Position);
        // A dead hero draws only its death frame, and nothing at all while the external projector
        // is on.
        if (IsDead && deathAnimation != null)
        {
            if (IsoGrid.ExternalProjectorEnabled)
            {
                return;
            }
            FrameTextureCache cache = SpriteCache.GetEntry(sprite.Index, deathAnimation);
            Texture2D resolved = cache.GetFrame(sprite.Direction);
            AnimatedSprite.DrawFrame(spriteBatch, resolved, cache, deathFrame, screenPosition, 497f, Color.White, 1f);
            return;
        }
        // Highlighted heroes get a 35% red tint, others a 35% gold tint.
        Color color = (IsHighlighted() ? Color.Lerp(Color.White, new Color(255, 90, 90), 0.35f) : Color.Lerp(Color.White, Color.Gold, 0.35f));
        if (!IsoGrid.ExternalProjectorEnabled)
        {
            Caster.DrawTrails(spriteBatch, afterimages, 497f);
        }
        if (!IsoGrid.ExternalProjectorEnabled)
        {
            // The afterimages are drawn before the hero so the hero stays on top; projectiles are
            // drawn even with the projector on.
            Caster.DrawOutlined(sprite, spriteBatch, screenPosition, 497f, color, 1f);
        }
        DrawProjectiles(spriteBatch);
    }

    /// <summary>
    /// ForceHighlight overrides the session-based check.
    /// </summary>
    internal bool IsHighlighted()
    {
        if (ForceHighlight)
        {
            return true;
        }
        GameSession session = GameSession.GetInstance();
        // Highlight needs a valid slot, a non-null ActiveDialog and a false IsTransitionActive(), and applies when
        // AutoBuilder.AreAllies rejects this slot.
        return SlotIndex >= 0 && session.ActiveDialog != null && !session.IsTransitionActive() && !Menus.AutoBuilder.AreAllies(SlotIndex, session.LocalPlayer.Level);
    }

    private void DrawProjectiles(SpriteBatch spriteBatch)
    {
        if (projectiles.Count == 0)
        {
            return;
        }
        Texture2D glowTexture = GameSession.GetInstance().textures.GetTexture01();
        Texture2D streakTexture = GameSession.GetInstance().textures.GetTexture282();
        float time = (float)GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        foreach (Projectile item in projectiles)
        {
            Caster.DrawTrailSegment(spriteBatch, glowTexture, streakTexture, time, item.Position, item.Velocity, item.Scale, item.IsGlowing, item.Spin, item.TintColor, item.Trail, item.FrameCount, item.Age, item.Range, item.IsFading);
        }
    }

    /// <summary>
    /// Draws the charge gauge at the hero's screen position, using the same isometric conversion as
    /// Draw, and skips it when the hero is dead.
    /// </summary>
    public void DrawCharge(SpriteBatch spriteBatch)
    {
        if (!IsDead)
        {
            Vector2 screenPosition = (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(Position.X, Position.Y) : Position);
            Caster.DrawGaugeBar(spriteBatch, screenPosition, Charge, MaxCharge, ChargeTick, Level);
        }
    }

    /// <summary>
    /// Per-shot state: movement, Age as distance travelled, Range as the travel limit, look
    /// settings, and a trail of recent positions.
    /// </summary>
    private class Projectile
    {
        public ushort Id;

        public bool IsLingering;

        public bool IsActive;

        public Vector2 Position;

        public Vector2 Velocity;

        public float Age;

        public float Speed;

        public bool IsGlowing;

        public float Spin;

        public Color? TintColor;

        public bool IsFading;

        public int FrameCount;

        public float Range = 900f;

        public float Scale = 1f;

        public readonly List<Vector2> Trail = new List<Vector2>();
    }
}
