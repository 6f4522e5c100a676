/*
 * Keeps one shared list of hostile bolts, in the order they were added, and runs each bolt's whole
 * life. FireBolt and AddBolt append bolts, and Update moves, steers, bounces, splits, hits and
 * expires them once per frame. Draw and ContributeLights render whatever bolts are left.
 * AbsorbBoltsNear and SweepBolts let other code delete bolts by area or along a shot path. Each
 * method that removes bolts walks the list backwards, so RemoveAt never shifts an entry not yet
 * visited.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using Core;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// Hostile spell bolts. They can steer toward the target, bounce off the arena
    /// edge, split into smaller pellets and hit the target with an elemental effect.
    /// </summary>
    internal static class BoltEffects
    {
        /// <summary>
        /// Cap on live bolts. When it is reached, AddBolt drops the oldest entry to make room.
        /// </summary>
        private const int MaxProjectiles = 900;

        /// <summary>
        /// Base hit distance from the target's position. Update adds each bolt's Radius, so a
        /// 22-unit bolt hits within 117 units.
        /// </summary>
        private const float HitRange = 95f;
        /// <summary>
        /// Seconds between trail particles. Update resets the timer to zero rather than
        /// subtracting, so a bolt spawns at most one trail particle per frame.
        /// </summary>
        private const float TrailInterval = 0.035f;

        /// <summary>Number of live bolts.</summary>
        public static int GetBoltCount() => SpiralProjectiles.Count;

        /// <summary>Drop all live bolts.</summary>
        public static void Clear() => SpiralProjectiles.Clear();

        /// <summary>
        /// Destroy every live bolt within <paramref name="radius"/> units of
        /// <paramref name="point"/>, drawing a tracer to the first 16 of them.
        /// Returns the number destroyed.
        /// </summary>
        internal static int AbsorbBoltsNear(Vector2 point, float radius, ParticleSystem particles)
        {
            // Only the first 16 removals, counted from the newest end of the list, draw a tracer
            // line. Every bolt in range is removed regardless.
            int killed = 0;
            for (int i = SpiralProjectiles.Count - 1; i >= 0; i--)
            {
                var proj = SpiralProjectiles[i];
                if (Vector2.Distance(proj.Position, point) > radius) { continue; }
                if (killed < 16)
                {
                    particles?.SpawnTracerLine(proj.Position, point, ColorFor(proj.Kind), 6);
                }
                SpiralProjectiles.RemoveAt(i);
                killed++;
            }
            return killed;
        }

        /// <summary>
        /// Destroy live bolts touched anywhere along a shot segment, so a fast shot
        /// does not skip past a bolt between frames. Returns the number destroyed.
        /// </summary>
        internal static int SweepBolts(Vector2 from, Vector2 to, float radius, ParticleSystem particles)
        {
            // The closest point on the segment to each bolt is found by projection, with t clamped
            // to 0..1 so points past the ends measure from the nearest endpoint. Example: from
            // (0,0) to (100,0), a bolt at (50,30) gives t = 0.5, closest point (50,0) and distance
            // 30.
            Vector2 segment = to - from;
            float segmentLengthSq = segment.LengthSquared();
            int killed = 0;
            for (int i = SpiralProjectiles.Count - 1; i >= 0; i--)
            {
                var proj = SpiralProjectiles[i];
                // A zero-length segment falls back to t = 0, so the test becomes a circle around
                // from.
                float t = segmentLengthSq <= 0f
                    ? 0f
                    : MathHelper.Clamp(Vector2.Dot(proj.Position - from, segment) / segmentLengthSq, 0f, 1f);
                // The bolt's own radius widens the hit test.
                if (Vector2.Distance(from + segment * t, proj.Position) > radius + proj.Radius) { continue; }
                particles?.SpawnGlowingExplosionParticles(proj.Position, 5, ColorFor(proj.Kind), 0.6f);
                particles?.SpawnShockedStatic(proj.Position);
                SpiralProjectiles.RemoveAt(i);
                killed++;
            }
            return killed;
        }

        /// <summary>Glow color for a bolt kind.</summary>
        public static Color ColorFor(BoltKind element)
        {
            // Gold and any unnamed value share the default yellow.
            switch (element)
            {
                case BoltKind.Ember: return new Color(255, 120, 40);
                case BoltKind.Frost: return new Color(140, 220, 255);
                case BoltKind.Arcane: return new Color(170, 90, 255);
                case BoltKind.Verdant: return new Color(120, 255, 140);
                case BoltKind.Rose: return new Color(255, 80, 200);
                default: return new Color(255, 245, 120);
            }
        }

        /// <summary>
        /// At the cap, the oldest entry at index 0 is evicted first, which shifts every other index
        /// down by one.
        /// </summary>
        public static void AddBolt(Bolt proj)
        {
            if (SpiralProjectiles.Count >= MaxProjectiles)
            {
                SpiralProjectiles.RemoveAt(0);
            }
            SpiralProjectiles.Add(proj);
        }

        /// <summary>
        /// A zero direction falls back to +X so Normalize has a vector, and damage is raised to at
        /// least 1. Speed is kept apart from Velocity because steering rebuilds the velocity from a
        /// heading and needs the magnitude. A SplitAfter of 0 disables the timed split, but a bolt
        /// with Splits above 0 still bursts when it hits or expires.
        /// </summary>
        public static void FireBolt(Vector2 origin, Vector2 direction, float speed, BoltKind element, long baseDamage, float lifetime = 3.5f, float radius = 22f, byte splits = 0, byte bounces = 0, float turnRate = 0f, float splitAfter = 0f, bool boosted = false)
        {
            if (direction == Vector2.Zero) { direction = new Vector2(1f, 0f); }
            direction.Normalize();
            AddBolt(new Bolt
            {
                Position = origin,
                Velocity = direction * speed,
                Speed = speed,
                Kind = element,
                Damage = Math.Max(1L, baseDamage),
                Lifetime = lifetime,
                Radius = radius,
                Splits = splits,
                Bounces = bounces,
                TurnRate = turnRate,
                SplitAfter = splitAfter,
                Boosted = boosted
            });
        }

        /// <summary>
        /// Each frame runs in a fixed order: age, steer, move, edge bounce or fade, trail, timed
        /// split, hit test, lifetime check, then write-back. Outside an active layout the list is
        /// emptied and nothing else runs.
        /// </summary>
        public static void Update(float elapsedTimeInSeconds)
        {
            var game = GameSession.GetInstance();
            if (!game.HasActiveLayout())
            {
                if (SpiralProjectiles.Count > 0) { Clear(); }
                return;
            }
            var battle = game.player;
            var particles = game.GetParticleSystem();
            var playerShip = game.Grid;
            var playerPos = playerShip.GetOrigin();
            float playerRadius = playerShip.GetParallax();
            // Set while the target lives and holds at least one BulletWard trait. It enables the
            // slowdown near the target below.
            bool defensiveBoon = battle != null && !battle.IsDead2() && battle.CountTrait(EvvaBex.ItemTrait.BulletWard) > 0;

            for (int i = SpiralProjectiles.Count - 1; i >= 0; i--)
            {
                var proj = SpiralProjectiles[i];
                proj.Age += elapsedTimeInSeconds;
                // Steer toward the target, limited by the bolt's turn rate
                // (bolts without a turn rate fly straight).
                if (proj.TurnRate > 0f && battle != null && !battle.IsDead2())
                {
                    Vector2 toTarget = battle.Position - proj.Position;
                    if (toTarget != Vector2.Zero)
                    {
                        toTarget.Normalize();
                        float heading = MathF.Atan2(proj.Velocity.Y, proj.Velocity.X);
                        float want = MathF.Atan2(toTarget.Y, toTarget.X);
                        // The wanted turn is wrapped into -π..π so the bolt turns the short way,
                        // then clamped to TurnRate times the frame time. Example: a TurnRate of 3
                        // rad/s at 0.02 s allows at most 0.06 rad this frame.
                        float turn = MathHelper.Clamp(
                            MathHelper.WrapAngle(want - heading),
                            -proj.TurnRate * elapsedTimeInSeconds,
                             proj.TurnRate * elapsedTimeInSeconds);
                        float newHeading = heading + turn;
                        // The velocity is rebuilt at the stored Speed, so steering changes
                        // direction but never magnitude.
                        proj.Velocity = new Vector2(
                            MathF.Cos(newHeading), MathF.Sin(newHeading)) * proj.Speed;
                    }
                }

                float terrainMul = 1f;
                // 490000 is 700 squared, so bolts within 700 units of the target move at 30%
                // speed.
                if (defensiveBoon && Vector2.DistanceSquared(proj.Position, battle.Position) < 490_000f)
                {
                    terrainMul = 0.3f;
                }
                proj.Position += proj.Velocity * (elapsedTimeInSeconds * terrainMul);

                Vector2 world = proj.Position - playerPos;
                Rectangle locked = playerShip.GetViewBounds2();
                // Bolts within the GetViewBounds2 rectangle's X span, and within its Y span
                // widened by their Radius, are exempt from the circular edge test. A zero-width
                // rectangle disables this exemption.
                bool inLockedZone = locked.Width > 0
                    && proj.Position.X >= locked.Left && proj.Position.X <= locked.Right
                    && proj.Position.Y >= locked.Top - proj.Radius
                    && proj.Position.Y <= locked.Bottom + proj.Radius;

                // Subtracting the bolt's Radius makes the bolt react when its rim, not its centre,
                // crosses the circle of GetParallax radius around GetOrigin.
                if (world.Length() > playerRadius - proj.Radius && !inLockedZone)
                {
                    // Bounce off the arena edge while bounces remain, otherwise fade out.
                    bool horizontalHit = locked.Width > 0
                        && proj.Position.X >= locked.Left && proj.Position.X <= locked.Right;
                    if (proj.Bounces > 0)
                    {
                        proj.Bounces--;
                        // Being inside the rectangle's X span here means the bolt left through its
                        // top or bottom. Only the vertical velocity flips, and Y is clamped 2
                        // units back inside the widened band so the same edge does not catch it
                        // next frame.
                        if (horizontalHit)
                        {
                            proj.Velocity.Y = -proj.Velocity.Y;
                            proj.Position.Y = MathHelper.Clamp(proj.Position.Y,
                                locked.Top - proj.Radius + 2f, locked.Bottom + proj.Radius - 2f);
                        }
                        else
                        {
                            // Otherwise the bolt reflects off the circle, with the outward radial
                            // direction as the normal, and is placed 2 units inside the edge.
                            Vector2 outward = world;
                            outward.Normalize();
                            proj.Velocity = Vector2.Reflect(proj.Velocity, outward);
                            proj.Position = playerPos + outward * (playerRadius - proj.Radius - 2f);
                        }
                        Color bounce = ColorFor(proj.Kind);
                        particles?.SpawnGlowingExplosionParticles(proj.Position, 10, bounce, 0.8f);
                        particles?.SpawnShockwaveRing(proj.Position, 160f, bounce, 0.3f, 5f);
                    }
                    else
                    {
                        // With no bounces left, the bolt fades and skips the rest of the frame,
                        // including the hit test.
                        FadePop(ref proj, particles);
                        SpiralProjectiles.RemoveAt(i);
                        continue;
                    }
                }

                proj.TrailTimer += elapsedTimeInSeconds;
                if (proj.TrailTimer >= TrailInterval && particles != null)
                {
                    proj.TrailTimer = 0f;
                    Color c = ColorFor(proj.Kind);
                    // The trail drifts backwards at 8% of the bolt's velocity plus a slight upward
                    // push. Boosted bolts leave larger particles.
                    particles.SpawnCustomParticle(
                        proj.Position,
                        -proj.Velocity * 0.08f + new Vector2(0, -14f),
                        0.42f, c, proj.Boosted ? 16f : 11f, 1f, 0f);
                }

                // A splitting bolt bursts once its split time is reached.
                if (proj.Splits > 0 && proj.SplitAfter > 0f && proj.Age >= proj.SplitAfter)
                {
                    // A bolt retired by its split time spawns pellets, which are appended at the
                    // end of the list and so are not visited in this backwards pass. It is removed
                    // first, while index i is still its own: AddBolt may evict index 0.
                    SpiralProjectiles.RemoveAt(i);
                    SplitRetire(proj, particles);
                    continue;
                }

                if (battle != null && !battle.IsDead2())
                {
                    float hitDist = Vector2.Distance(proj.Position, battle.Position);
                    float hitGate = HitRange + proj.Radius;
                    if (hitDist <= hitGate)
                    {
                        // The target may block, absorb or deflect the bolt before it lands.
                        if (battle.TryFrostNova(proj.Position))
                        {
                            SpiralProjectiles.RemoveAt(i);
                            continue;
                        }
                        if (battle.TryStrikeNearestWithColor(proj.Position, ColorFor(proj.Kind)))
                        {
                            SpiralProjectiles.RemoveAt(i);
                            continue;
                        }

                        if (battle.TryStrikeNearest(proj.Position, ColorFor(proj.Kind)))
                        {
                            SpiralProjectiles.RemoveAt(i);
                            continue;
                        }

                        // The effect is applied first, and a splitting bolt then also bursts into
                        // pellets at the impact point.
                        ApplyTokenEffect(proj, battle, particles);
                        SpiralProjectiles.RemoveAt(i);
                        if (proj.Splits > 0)
                        {
                            SplitRetire(proj, particles);
                        }
                        continue;
                    }
                    // A one-time mark fires when a bolt comes within 40 units outside its hit
                    // distance and HasPickupBonus is true. Warned stops it from repeating for the
                    // same bolt.
                    if (!proj.Warned && hitDist <= hitGate + 40f && battle.HasPickupBonus())
                    {
                        proj.Warned = true;
                        battle.ApplyMarkAtPoint(proj.Position);
                    }
                }

                // Only bolts that survived every check above reach expiry. A splitter bursts
                // instead of fading.
                if (proj.Age >= proj.Lifetime)
                {
                    SpiralProjectiles.RemoveAt(i);
                    if (proj.Splits > 0)
                    {
                        SplitRetire(proj, particles);
                    }
                    else
                    {
                        FadePop(ref proj, particles);
                    }
                }
                else
                {
                    // Surviving bolts are stored back here because proj is a copy of the struct.
                    // Without this line, the frame's changes would be lost.
                    SpiralProjectiles[i] = proj;
                }
            }
        }

        /// Normal decay pop for a bolt that ran out of life.
        private static void FadePop(ref Bolt proj, ParticleSystem particles)
        {
            // The ref parameter is only read. The pop is 4 glowing particles, or 10 for a boosted
            // bolt.
            Color c = ColorFor(proj.Kind);
            particles?.SpawnGlowingParticles(proj.Position, proj.Boosted ? 10 : 4, c, 0.5f);
        }

        /// <summary>
        /// Retires a splitting bolt in a burst and fans out a ring of pellets with half its
        /// damage and one split fewer, starting at a random angle.
        /// </summary>
        private static void SplitRetire(Bolt proj, ParticleSystem particles)
        {
            Color bCol = ColorFor(proj.Kind);
            // Evaluates to 6 pellets for a plain bolt and 10 for a boosted one.
            int pellets = proj.Boosted ? 10 : Math.Clamp(6, 3, 10);
            particles?.SpawnShockwaveRing(proj.Position, 340f, bCol, 0.5f, 12f);
            particles?.SpawnGlowingExplosionParticles(proj.Position, 26, bCol, 1.5f);
            particles?.SpawnNovaPulse(proj.Position, 220f, bCol, 30, 360f, 12, 0.8f);

            // A random starting angle keeps rings from successive bursts out of line with each
            // other.
            float pelletBase = (float)(GameSession.GetInstance().random.NextDouble() * MathHelper.TwoPi); // jitter off the ring
            float pelletSpeed = proj.Speed * 0.85f;
            float pelletRadius = Math.Max(20f, proj.Radius * 0.75f);
            // Every shown caller checks that Splits is above 0 first, so this subtraction stays in
            // byte range.
            byte pelletSplits = (byte)(proj.Splits - 1);
            for (int p = 0; p < pellets; p++)
            {
                // Pellets are spaced evenly around a full circle; with 6 pellets they are 60
                // degrees apart.
                float heading = pelletBase + MathHelper.TwoPi * p / pellets;
                Vector2 dir = new Vector2(MathF.Cos(heading), MathF.Sin(heading));
                // Pellets get 85% speed, 75% radius with a floor of 20, half damage with a floor
                // of 1, and a 2.2 s life. They have no bounces, no steering and are not boosted,
                // and those with splits left burst again after 0.55 s. Example: a plain bolt with
                // Splits 2 and damage 40 makes 6 pellets of 20, each making 6 of 10, up to 36 in
                // all.
                FireBolt(proj.Position, dir, pelletSpeed,
                    proj.Kind, Math.Max(1L, proj.Damage / 2), 2.2f, pelletRadius, pelletSplits, (byte)0, 0f, proj.Splits - 1 > 0 ? 0.55f : 0f);
            }
        }

        /// <summary>
        /// The splash visuals play even on an invulnerable target; damage and the kind's extra
        /// effect apply only otherwise. Direct damage comes first. Ember then adds fire damage of a
        /// third of it and Verdant a half (floor 1), while the other kinds slow, curse, bind or
        /// knock back.
        /// </summary>
        private static void ApplyTokenEffect(Bolt bolt, Caster battle, ParticleSystem particles)
        {
            Color c = ColorFor(bolt.Kind);
            particles?.SpawnGlowingExplosionParticles(battle.Position, 14, c, 0.9f);
            particles?.SpawnShockwaveRing(battle.Position, 200f, c, 0.35f, 6f);
            if (battle.IsInvulnerable())
            {
                // Splash effect only, no damage.
                return;
            }
            battle.TakeDamage(bolt.Damage, null, (Building)null);
            switch (bolt.Kind)
            {
                case BoltKind.Ember:
                    battle.ApplyFireDamage(Math.Max(1L, bolt.Damage / 3L), 3.0f);
                    break;
                case BoltKind.Frost:
                    battle.ApplySlow(0.45f, 3.0f);
                    break;
                case BoltKind.Arcane:
                    battle.ApplyCurse(3f);
                    break;
                case BoltKind.Verdant:
                    battle.ApplyFireDamage(Math.Max(1L, bolt.Damage / 2L), 4.0f);
                    break;
                case BoltKind.Rose:
                    battle.ApplyBinding(0.4f, 4.0f);
                    break;
                case BoltKind.Gold:
                    // Pushes the target along the bolt's flight direction.
                    Vector2 capDir = bolt.Velocity;
                    // A zero velocity falls back to +X so Normalize has a direction.
                    if (capDir == Vector2.Zero) { capDir = new Vector2(1f, 0f); }
                    capDir.Normalize();
                    battle.ApplyKnockback(capDir, 380f);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Each bolt is drawn as three layers on the shared sprite: a halo twice the glow size at
        /// 22% alpha, a full-colour glow, and a white core half that size. A moving bolt also gets
        /// a nose dot and a streak along its heading.
        /// </summary>
        public static void Draw(SpriteBatch b)
        {
            if (SpiralProjectiles.Count == 0) { return; }
            Texture2D sprite = GameSession.GetInstance().textures.GetTexture01();
            if (sprite == null) { return; }
            // Wall-clock seconds wrapping every 100 s drive the flicker. Adding the bolt's X keeps
            // bolts from pulsing in step. Flicker ranges from 0.7 to 1.0, so a plain glow is 12 to
            // 18 pixels.
            float pulse = (Environment.TickCount64 % 100000L) / 1000f;
            foreach (var proj in SpiralProjectiles)
            {
                var p = proj;
                Vector2 center = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(p.Position.X, p.Position.Y) : p.Position;
                Color core = ColorFor(p.Kind);
                float flicker = 0.85f + 0.15f * MathF.Sin(pulse * 12f + p.Position.X * 0.01f);
                int glow = (int)((p.Boosted ? 30 : 18) * flicker);
                int outer = glow * 2;
                b.Draw(sprite, new Rectangle((int)center.X - outer / 2, (int)center.Y - outer / 2, outer, outer), core * (0.22f));
                b.Draw(sprite, new Rectangle((int)center.X - glow / 2, (int)center.Y - glow / 2, glow, glow), core);
                int hot = Math.Max(2, glow / 2);
                b.Draw(sprite, new Rectangle((int)center.X - hot / 2, (int)center.Y - hot / 2, hot, hot), Color.White * (0.9f));
                // In isometric mode the heading is measured on screen by projecting a point one
                // velocity step ahead and subtracting the projected centre, so the streak matches
                // the drawn angle.
                Vector2 dir = IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(p.Position.X + p.Velocity.X, p.Position.Y + p.Velocity.Y) - center : p.Velocity;
                if (dir != Vector2.Zero)
                {
                    dir.Normalize();
                    Vector2 nose = center + dir * (glow * 0.9f);
                    b.Draw(sprite, new Rectangle((int)nose.X - 2, (int)nose.Y - 2, 4, 4), Color.White);
                    float rot = MathF.Atan2(dir.Y, dir.X);
                    b.Draw(sprite, center, null, core * (0.55f), rot, new Vector2(1f, 0.5f),
                           new Vector2(glow * 2.2f, Math.Max(2f, glow * 0.35f)), SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>Adds a light for every boosted bolt and every other plain bolt,
        /// at most 40 lights.</summary>
        public static void ContributeLights(LightRenderer veil)
        {
            if (veil == null) { return; }
            // n counts lights added and i walks the list. Plain bolts at odd indices are skipped,
            // boosted ones never are, and the loop stops at 40 lights. Example: 100 plain bolts
            // light indices 0, 2, … 78.
            for (int n = 0, i = 0; i < SpiralProjectiles.Count && n < 40; i++)
            {
                var trace = SpiralProjectiles[i];
                if (!trace.Boosted && (i & 1) == 1) { continue; }
                veil.AddLight(trace.Position, trace.Boosted ? 700f : 380f, ColorFor(trace.Kind), trace.Boosted ? 0.9f : 0.6f);
                n++;
            }
        }

        /// <summary>
        /// Oldest bolts sit at the front, which AddBolt's eviction of index 0 relies on.
        /// </summary>
        private static readonly List<Bolt> SpiralProjectiles = new List<Bolt>();

        public enum BoltKind : byte
        {
            Ember = 0,
            Frost = 1,
            Arcane = 2,
            Verdant = 3,
            Rose = 4,
            Gold = 5
        }

        /// <summary>
        /// Mutable value type. Reading an entry from the list yields a copy, so changes persist
        /// only once stored back by index.
        /// </summary>
        public struct Bolt
        {
            public Vector2 Position;
            public Vector2 Velocity;
            public float Age;
            public float Lifetime;
            public float Radius;
            public float Speed;
            public BoltKind Kind;
            public long Damage;
            public byte Splits;
            public byte Bounces;
            public float TurnRate;
            public float SplitAfter;
            public float TrailTimer;
            public bool Boosted;
            public bool Warned;
        }
    }
}
