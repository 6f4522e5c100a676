/*
 * Hero targeting and its visual effects: choosing a unit or building under the aim point, locking
 * onto it, moving into range, firing held attacks and steering homing projectiles toward the
 * queued target. FindBestTarget feeds TryAcquireTarget, RefreshTargetMark and Aim. UpdateLock and
 * TryFireHeld call TryAttack and, when it succeeds, record the target through SetQueued;
 * RefreshHomingShots and UpdateHomingShot then read that queued target. The static drawing helpers
 * render beams, arcs, sparks, a heal pulse and status text, and share two small static string
 * caches across every Hero instance.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Game;
using Boss;
using Gameplay.Ui;

namespace Gameplay
{
    public partial class Hero
    {

        public Vector2 Position;
        /// <summary>
        /// Seconds left on the immune popup; DrawPopupText treats 1.8 as its full length when
        /// computing fade and rise.
        /// </summary>
        private float ImmunityTimer;
        private readonly SpriteAnimator AttackController;
        /// <summary>
        /// When set, the hero is walking to this point; UpdateLock, ResetLock and ComputeAimPoint
        /// all read or clear it.
        /// </summary>
        private Vector2? MoveTarget;
        private List<Creature.PathNode> AttachedMarks;
        private float CastCooldown;
        private bool CastPending = false;
        private bool ComboArmed = false;
        private float CleanseTimer;
        /// <summary>
        /// RingThickness, GlowAlpha, AngleSpread and ArcSegmentCount are reused below as plain
        /// numbers in unrelated roles (colour darkening, fade thresholds, time limits, pulse
        /// frequency), so changing one changes every place that uses it.
        /// </summary>
        internal const float RingThickness = 0.45f;
        internal const float GlowAlpha = 0.6f;
        private const float AngleSpread = 0.26f;
        private const float CurveExponent = 1.15f;
        private const float GlowHeight = 2.6f;
        private const float RingRadius = 140f;
        private float holdTimer;
        private const float ArcSegmentCount = 16f;
        /// <summary>
        /// Evaluates to -12, so DrawArcSegments starts its first segment behind the origin.
        /// </summary>
        private const float TrailStartOffset = 7f - 19f;
        private const float CurveStart = 0.16f;
        /// <summary>
        /// Evaluates to 13.5, the peak thickness returned by EvaluateFalloff.
        /// </summary>
        private const float CurveMax = 9f + 4.5f;
        /// <summary>
        /// At most one of lockedEnemy and lockedBuilding is set: LockEnemy and LockBuilding each
        /// clear the other, and UpdateLock only checks the building when no valid enemy remains.
        /// </summary>
        private Creature lockedEnemy;
        private GameContext lockedBuilding;
        private float retargetTimer;
        /// <summary>
        /// Set by SetQueued when a successful attack had a target; queuedEnemy and queuedBuilding
        /// are read only while this is true.
        /// </summary>
        private bool ShouldRedirect;
        private double lockStartTime;
        private Creature queuedEnemy;
        private GameContext queuedBuilding;
        /// <summary>
        /// Set once UpdateLock has started a move toward the lock, so that losing the lock also
        /// cancels that movement through ResetLock.
        /// </summary>
        private bool PathBlocked;
        private Vector2 lastAimPoint;
        private Creature aimedEnemy;
        private GameContext aimedBuilding;
        private Vector2 pulseOrigin;
        private float AimWindup;
        private readonly List<ProjectileSettings> Projectiles;
        /// <summary>
        /// Starts at negative infinity so DrawPulse sees an infinite elapsed time and draws nothing
        /// until SetPulseOrigin is called.
        /// </summary>
        private double lastHealTime = double.NegativeInfinity;

        /// <summary>
        /// Cooldowns, Timers and Labels are parallel arrays forming an 8-slot cache for
        /// GetCachedKey, and this index is the next slot to overwrite in round-robin order.
        /// </summary>
        private static int nextCacheSlot;
        private static readonly long[] Cooldowns = new long[8];
        private static readonly long[] Timers = new long[8];
        private static readonly string[] Labels = new string[8];
        /// <summary>
        /// Caches the invariant-culture text of the integers 0 to 63 for GetCachedIntText.
        /// </summary>
        private static readonly string[] Tooltips = new string[64];

        internal static readonly Color OrangeColor = new Color(225, 155, 60);
        private static readonly Color MintColor = new Color(255, 55, 45);
        private static readonly Color DeepGreenColor = new Color(120, 0, 0);

        /// <summary>
        /// Draws one of three effects at de, projected when the camera is: a bolt handed to
        /// DrawBolt when dh is true, a layered arc cone when the strip texture db exists, or glow
        /// sprites when only dc exists. Before that it draws the fading trail through the dk points
        /// and adds a light.
        /// </summary>
        internal static void DrawChargedBeam(SpriteBatch da, Texture2D db, Texture2D dc,
                              float dd, Vector2 de, Vector2 df, float dg, bool dh, float di, Color? dj,
                              List<Vector2> dk, int dl, float dm, float dn, bool @do)
        {
            // Without a colour in dj, fixed default colours are used; with one, the darker trail
            // tail is that colour moved 45% toward black.
            var dp = dj ?? new Color(140, 235, 170);
            var dq = dj.HasValue ? Color.Lerp(dj.Value, Color.Black, RingThickness) : new Color(60, 170, 130);

            // The trail needs at least two points and is skipped in bolt mode.
            if (db != null && dk != null && dk.Count >= 2 && !dh)
            {
                var du = Camera.IsProjected ? Camera.Project(dk[0].X, dk[0].Y) : dk[0];
                for (int dv = 1; dv < dk.Count; dv++)
                {
                    // Weight rises along the list, so older points are drawn thinner and fainter;
                    // with 4 points it runs 0.5, 0.75, 1.0.
                    float dw = (dv + 1f) / dk.Count;
                    var et = Camera.IsProjected ? Camera.Project(dk[dv].X, dk[dv].Y) : dk[dv];
                    var dx = et - du;
                    float dy = dx.Length();
                    // Segments under half a pixel are skipped, but du still advances, so the next
                    // segment starts from the correct point.
                    if (dy > 0.5f)
                    {
                        float dz = MathF.Atan2(dx.Y, dx.X);
                        // Width grows from 3 to 18 units along the trail, scaled by dg; the white
                        // core drawn next is 30% of that width, but at least 2.
                        float ea = (3f + 15f * dw) * dg;
                        var eb = Color.Lerp(dq, dp, dw);
                        da.Draw(db, du, null, eb * (0.55f * dw),
                            dz, new Vector2(0f, 0.5f), new Vector2(dy, ea),
                            SpriteEffects.None, 0f);
                        da.Draw(db, du, null, Color.White * (GlowAlpha * dw),
                            dz, new Vector2(0f, 0.5f), new Vector2(dy, Math.Max(2f, ea * 0.3f)),
                            SpriteEffects.None, 0f);
                    }
                    du = et;
                }
            }

            var dr = Camera.IsProjected ? Camera.Project(de.X, de.Y) : de;

            LightRenderer.AddLight(dr, 105f * dg, 4.5f);

            // Angle of the unprojected direction df, used only by the glow-sprite branch.
            float ds = (float)Math.Atan2(df.Y, df.X);

            if (dh && db != null)
            {
                // In projected mode the direction is rebuilt as the projected difference between
                // de and de plus df.
                var ed = Camera.IsProjected
                    ? Camera.Project(de.X + df.X, de.Y + df.Y) - dr
                    : df;
                // Worked values: dm 65 gives 0.5, and anything under 45.5 is clamped up to 0.35.
                // With @do false, dn 300 and dm 200 give 100/260, about 0.38.
                float ee = MathHelper.Clamp(dm / 130f, 0.35f, 1f);
                float ef = @do
                    ? 1f
                    : MathHelper.Clamp((dn - dm) / 260f, 0f, 1f);

                // dl adds 0.01 per step to the time argument, and strands double once dg reaches
                // 2.5.
                DrawBolt(da, db, dc, dr, ed, dg, dp, dd + dl * 0.01f, ef, di, ee,
                     dg >= 2.5f ? 2 : 1, dl);
                return;
            }

            if (db != null)
            {
                var eg = Camera.IsProjected
                    ? Camera.Project(de.X + df.X, de.Y + df.Y) - dr
                    : df;
                // A zero-length direction would make Normalize produce NaN, so it falls back to
                // +X.
                if (eg.LengthSquared() < 1e-6f)
                    eg = new Vector2(1f, 0f);
                eg.Normalize();
                float eh = MathF.Atan2(eg.Y, eg.X);

                // A pulse of ±12% at a frequency of 16 times dd; the integer dl shifts its phase.
                float ei = 1f + 0.12f * MathF.Sin(dd * ArcSegmentCount + dl);
                if (dc != null)
                {
                    var ej = new Vector2(dc.Width / 2f, dc.Height / 2f);
                    da.Draw(dc, dr + eg * (10f * dg), null, dp * 0.22f, eh, ej,
                        new Vector2(6.5f, 2.6f) * (dg * ei), SpriteEffects.None, 0f);
                }
                // Three passes from a wide faint halo down to a narrow white core: width factors
                // 1.75 (pulsing), 1.0 and 0.4, and length factors 1.12, 1.0 and 0.94.
                DrawArcSegments(da, db, dr, eg, eh, dg, 1.75f * ei, 1.12f, dp * 0.3f);
                DrawArcSegments(da, db, dr, eg, eh, dg, 1.0f, 1.0f, Color.Lerp(dp, Color.White, 0.3f) * 0.92f);
                DrawArcSegments(da, db, dr, eg, eh, dg, 0.4f, 0.94f, Color.White);
                return;
            }

            if (dc != null)
            {
                var ek = new Vector2(dc.Width / 2f, dc.Height / 2f);
                // The glow branch pulses more strongly, at ±18%.
                float el = 1f + 0.18f * MathF.Sin(dd * ArcSegmentCount + dl);
                da.Draw(dc, dr, null, dp * 0.25f, ds, ek, (3.8f * dg) * el,
                       SpriteEffects.None, 0f);
                da.Draw(dc, dr, null, dp * 0.55f, ds, ek, (2.4f * dg),
                       SpriteEffects.None, 0f);
                float em = dd * 10f + dl * 0.4f;
                // Two white dots half a turn apart orbit at 26×dg, with the vertical axis squashed
                // by GlowAlpha into an ellipse.
                for (int en = 0; en < 2; en++)
                {
                    float eo = em + en * (float)Math.PI;
                    var ep = dr + new Vector2(MathF.Cos(eo), MathF.Sin(eo) * GlowAlpha) * 26f * dg;
                    da.Draw(dc, ep, null, Color.White * 0.8f, 0f, ek, RingThickness * dg,
                        SpriteEffects.None, 0f);
                }
                // A bright sprite eight units of the raw direction df ahead of the centre, plus a
                // white core at the centre.
                da.Draw(dc, dr + df * 8f, null, Color.White * 0.85f, ds, ek, 1.5f * dg,
                       SpriteEffects.None, 0f);
                da.Draw(dc, dr, null, Color.White, ds, ek, 1.25f * dg,
                       SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Thickness profile over t in 0 to 1. It rises linearly from 9 to 13.5 up to t = 0.16,
        /// then falls as 13.5·(1−u)^1.15 with u remapped to 0..1 over the rest. Example: t = 0.58
        /// gives u = 0.5 and about 6.1; t = 1 gives 0.
        /// </summary>
        private static float EvaluateFalloff(float da)
        {
            if (da < CurveStart)
                return MathHelper.Lerp(9f, CurveMax, da / CurveStart);
            float db = (da - CurveStart) / (1f - CurveStart);
            return CurveMax * MathF.Pow(1f - db, CurveExponent);
        }

        /// <summary>
        /// Lays 12 strip segments along direction dd from dc at angle de. Each segment's thickness
        /// is the average falloff at its two ends times df and dg, so the shape tapers toward the
        /// far end.
        /// </summary>
        private static void DrawArcSegments(SpriteBatch da, Texture2D db, Vector2 dc,
                               Vector2 dd, float de,
                               float df, float dg, float dh, Color di)
        {
            // With df = dh = 1, the start is −12 and each segment is 62/12 ≈ 5.17 long, so the
            // cone spans −12 to 50 along dd.
            float dj = TrailStartOffset * df * dh;
            float dk = 62f * df * dh / 12f;
            var dl = new Vector2(0f, 0.5f);
            for (int dm = 0; dm < 12; dm++)
            {
                float dn = dm / 12f;
                float @do = (dm + 1f) / 12f;
                float dp = 0.5f * (EvaluateFalloff(dn) + EvaluateFalloff(@do)) * df * dg;
                // Segments thinner than 0.4 are not drawn, which trims the tail where the falloff
                // nears zero.
                if (dp < 0.4f) continue;
                // Each segment is drawn 0.6 longer than its step so neighbours overlap without
                // gaps.
                da.Draw(db, dc + dd * (dj + dk * dm), null, di, de, dl,
                    new Vector2(dk + GlowAlpha, dp * 2f), SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Spawns at most one spark per call, moving back along db at 120 and jittered sideways by
        /// a random amount.
        /// </summary>
        internal static void SpawnSparkParticles(Vector2 da, Vector2 db, float dc, bool dd, Color? de, int df)
        {
            // Only even values of df spawn a spark; of those, multiples of 6 are white and the
            // rest use de or the default colour.
            if (df % 2 != 0) return;
            // Side jitter spans ±95·dc when dd is true, otherwise ±45 regardless of dc.
            var dg = new Vector2(-db.Y, db.X) * ((float)MainGame.Instance().Rng.NextDouble() - 0.5f) * (dd ? 190f * dc : 90f);
            var dk = MainGame.Instance().Particles();
            if (dk == null) return;
            var dm = df % 6 != 0 ? (de ?? new Color(150, 240, 170)) : Color.White;
            dk.SpawnCustomParticle(da, dg - db * 120f, 0.35f, dm,
                                   5f * dc, 1f, 0f);
        }

        /// <summary>
        /// Draws the immune label above db while ImmunityTimer is positive, with a dark shadow
        /// offset by 2 pixels.
        /// </summary>
        private void DrawPopupText(SpriteBatch da, Vector2 db)
        {
            if (ImmunityTimer <= 0f)
            {
                return;
            }

            SpriteFont dc = MainGame.Instance().Font;
            if (dc == null)
            {
                return;
            }

            // Example: ImmunityTimer 0.9 gives dd 0.5, alpha 0.65, a rise of 35 pixels and scale
            // 1.5. As the timer runs down, the text climbs, grows and fades.
            float dd = ImmunityTimer / 1.8f;
            float de = MathHelper.Clamp(dd * 1.3f, 0f, 1f);
            float df = (1f - dd) * 70f;
            string dg = Localization.LocalizedText.ImmuneText();
            float dh = 1.3f + (1f - dd) * 0.4f;
            var di = dc.MeasureString(dg) * dh;
            // Centred horizontally on db using the measured width at the current scale.
            var dj = new Vector2(db.X - di.X / 2f, db.Y - 308.14f - df);
            da.DrawString(dc, dg, dj + new Vector2(2f, 2f), Color.Black * (GlowAlpha * de), 0f, Vector2.Zero, dh, SpriteEffects.None, 0f);
            da.DrawString(dc, dg, dj, new Color(255, 230, 120) * de, 0f, Vector2.Zero, dh, SpriteEffects.None, 0f);
        }

        /// <summary>
        /// Returns the label da, separator, db, reusing a string built earlier for the same pair if
        /// it is still among the 8 cached slots.
        /// </summary>
        private static string GetCachedKey(long da, long db)
        {
            for (int de = 0; de < 8; de++)
            {
                var df = Labels[de];
                if (df == null || Cooldowns[de] != da || Timers[de] != db) continue;
                return df;
            }

            // On a miss the next slot in rotation is overwritten, whether or not the old entry is
            // still in use.
            int dg = nextCacheSlot;
            nextCacheSlot = (dg + 1) % 8;
            var dh = $"{da}{Localization.LocalizedText.ValueSeparator()}{db}";
            Cooldowns[dg] = da;
            Timers[dg] = db;
            Labels[dg] = dh;
            return dh;
        }

        private static string GetCachedIntText(int da)
        {
            // The unsigned cast sends negatives out of range, so only 0 to 63 are cached; other
            // values are formatted on every call.
            if ((uint)da < (uint)Tooltips.Length)
            {
                return Tooltips[da] ?? (Tooltips[da] = da.ToString(CultureInfo.InvariantCulture));
            }
            return da.ToString(CultureInfo.InvariantCulture);
        }

        internal static float GetLaneY(Vector2 da)
        {
            // Truncated to a whole number, so the bar lands on integer pixel rows.
            return (int)(da.Y - 233.59f);
        }

        internal static void DrawStatusPanel(SpriteBatch da, Vector2 db, long dc, long dd, long de, int df, bool dg = false, TrailingBar dh = null)
        {
            MainGame dl = MainGame.Instance();
            // The cached label text is skipped when dg is true.
            HealthBar.DrawHealthBar(da, dl.pixelTexture2.Get(), dl.Font, db.X, GetLaneY(db), dc, dd, de, dg ? null : GetCachedKey(dc, dd), GetCachedIntText(df), dg, dh, dl.Elapsed().TotalSeconds);
        }

        internal bool HasLock()
        {
            return lockedEnemy != null || lockedBuilding != null;
        }

        /// <summary>
        /// Seconds since lockStartTime, clamped at zero; only LockEnemy sets that start time.
        /// </summary>
        internal float GetLockDuration()
        {
            return (float)Math.Max(0.0, MainGame.Instance().Elapsed().TotalSeconds - lockStartTime);
        }

        /// <summary>
        /// True only while the locked enemy is still valid and its LastFrame equals da; negative
        /// ids never match.
        /// </summary>
        internal bool IsTargetingId(int da)
        {
            if (IsDead() || da < 0) return false;
            var df = GetValidLockedEnemy();
            return df != null && df.LastFrame == da;
        }

        internal bool IsLockedOn(Creature da)
        {
            if (IsDead() || da == null || lockedEnemy != da) return false;
            return GetValidLockedEnemy() != null;
        }

        public void ClearLocks()
        {
            lockedEnemy = null;
            lockedBuilding = null;
        }

        /// <summary>
        /// Revalidates the locked enemy and clears the lock once it has no health, is no longer a
        /// valid target, is solid or is ignored.
        /// </summary>
        private Creature GetValidLockedEnemy()
        {
            var da = lockedEnemy;
            if (da == null) return null;
            if (!da.HasHealth() || !IsValidTarget(da) || da.IsSolid || IsIgnored(da))
            {
                lockedEnemy = null;
                return null;
            }
            return da;
        }

        private GameContext GetValidLockedBuilding()
        {
            var da = lockedBuilding;
            if (da == null) return null;
            if (!da.IsStanding() || !HasAbility(da))
            {
                lockedBuilding = null;
                return null;
            }
            return da;
        }

        /// <summary>
        /// Locks onto the best enemy under the aim point, or onto a building when no enemy matched.
        /// </summary>
        internal bool TryAcquireTarget(Vector2 da, Vector2 db, DungeonMap dc)
        {
            if (!FindBestTarget(da, db, dc, out var dd, out var de)) return false;
            if (dd != null) LockEnemy(dd);
            else LockBuilding(de);
            return true;
        }

        /// <summary>
        /// Only units refresh the mark. A non-negative LastFrame is used as a key into the active
        /// battle's hero dictionary, and that hero's burn time is set; otherwise the unit's own
        /// Clock is set.
        /// </summary>
        internal void RefreshTargetMark(Vector2 da, Vector2 db, DungeonMap dc)
        {
            if (!FindBestTarget(da, db, dc, out var dd, out var de) || dd == null) return;
            // The deadline is only 0.09 seconds ahead, and each call moves it forward again.
            double df = MainGame.Instance().Elapsed().TotalSeconds + 0.09;
            if (dd.LastFrame >= 0)
            {
                Battle dh = MainGame.Instance().ActiveBattle;
                Hero2 di;
                if (dh != null && dh.GetHeroesById().TryGetValue(dd.LastFrame, out di) && di != null)
                {
                    di.burnEndTime = df;
                    return;
                }
            }
            else
            {
                dd.Clock = df;
            }
        }

        /// <summary>
        /// Picks a unit first and falls back to a building only when no unit matched. It returns
        /// false when the hero is dead or there is no map.
        /// </summary>
        private bool FindBestTarget(Vector2 da, Vector2 db, DungeonMap dc, out Creature dd, out GameContext de)
        {
            dd = null;
            de = null;
            if (IsDead() || dc == null) return false;

            ActiveFlag df;
            // Projected, non-overhead cameras use screen-space hit tests with the da point;
            // otherwise an ellipse test around db is used.
            df.Active = Camera.IsProjected && !Camera.IsOverhead;
            var dg = df.Active ? da : db;
            int dh = dc.TileSize();
            var di = dc.Tiles2;
            // Zoom is clamped to at least 0.05, so the 11/zoom tolerance never exceeds 220.
            float dj = Math.Max(0.05f, MainGame.Instance().Camera?.GetZoom() ?? 1f);
            float dk = 11f / dj;
            var dl = MainGame.Instance().ActiveBattle?.GetHeroesById();
            float dm = float.MinValue;
            float dn = 1f;

            foreach (var dq in GetUnitsById().Values)
            {
                if (dq == null || !dq.HasHealth() || !IsValidTarget(dq) || dq.IsSolid || IsIgnored(dq)) continue;
                var dr = GetAnchorPosition(dq);
                // When a tile grid exists, units whose anchor is off the grid or not on a Floor
                // tile are skipped.
                if (di != null)
                {
                    int dx = (int)(dr.X / dh);
                    int dy = (int)(dr.Y / dh);
                    if (dx < 0 || dy < 0 || dx >= di.GetLength(0) || dy >= di.GetLength(1) || di[dx, dy] != Tile.Floor)
                        continue;
                }
                bool ds = dq.LastFrame >= 0;
                if (df.Active)
                {
                    bool dz;
                    if (ds)
                    {
                        Hero2 eb = null;
                        dz = dl != null && dl.TryGetValue(dq.LastFrame, out eb) && eb != null
                             && eb.CanMoveTo(dg, dk);
                    }
                    else
                    {
                        dz = dq.IsTargetInRange(dg, dk);
                    }
                    if (dz)
                    {
                        // Among units hit in projected mode, the one with the largest X+Y anchor
                        // wins.
                        float ea = dr.X + dr.Y;
                        if (ea > dm)
                        {
                            dm = ea;
                            dd = dq;
                        }
                    }
                    continue;
                }

                // Ellipse half-width is at least 70, vertical radius 1.3 times that. Example:
                // width 200 for a hero-linked unit gives 100 by 130, and an offset of (50, 65)
                // scores 0.25 + 0.25 = 0.5.
                float dt = Math.Max(70f, dq.GetWidth() * (ds ? 0.5f : 0.35f));
                float du = dt * 1.3f;
                var dv = dg - ApplyAnchor(dr, ref df);
                float dw = (dv.X * dv.X) / (dt * dt) + (dv.Y * dv.Y) / (du * du);
                // dn starts at 1, so only offsets inside the ellipse count, and the smallest
                // normalized distance wins.
                if (dw < dn)
                {
                    dn = dw;
                    dd = dq;
                }
            }

            if (dd != null) return true;
            // Buildings must lie within max(125, 40/zoom) of the aim point; zoom 0.2 gives 200.
            float ed = Math.Max(125f, 40f / dj);
            foreach (var ee in MainGame.Instance().Cells.Values)
            {
                if (!HasAbility(ee)) continue;
                // Building positions are measured from the centre of their tile.
                var ef = ee.Origin + new Vector2(dh / 2f, dh / 2f);
                float eh = Vector2.Distance(dg, ApplyAnchor(ef, ref df));
                if (eh < ed)
                {
                    ed = eh;
                    de = ee;
                }
            }
            return de != null;
        }

        /// <summary>
        /// Cancels any move and path through ResetLock and starts the lock clock. It also marks the
        /// target 0.45 seconds ahead, on its linked battle hero or its own Phase, and plays a ring
        /// and a flash.
        /// </summary>
        public void LockEnemy(Creature da)
        {
            if (da == null) return;

            ResetLock();
            lockedEnemy = da;
            lockedBuilding = null;
            retargetTimer = 0f;
            lockStartTime = MainGame.Instance().Elapsed().TotalSeconds;
            double di = MainGame.Instance().Elapsed().TotalSeconds + 0.45f;
            if (da.LastFrame >= 0)
            {
                Battle dh = MainGame.Instance().ActiveBattle;
                Hero2 dj;
                if (dh != null && dh.GetHeroesById().TryGetValue(da.LastFrame, out dj) && dj != null)
                {
                    dj.shieldEndTime = di;
                }
            }
            else
            {
                da.Phase = di;
            }

            var dl = MainGame.Instance().Particles();
            var dm = GetAnchorPosition(da);
            // Ring radius is at least 110; a 300-wide unit gets 180.
            dl?.SpawnShockwaveRing(dm, Math.Max(110f, da.GetWidth() * 0.6f), OrangeColor, 0.28f, 5f);
            MainGame.Instance().GetLighting()?.AddFlash(dm, 420f, OrangeColor, 0.25f);
        }

        public void LockBuilding(GameContext da)
        {
            if (da == null) return;

            ResetLock();
            lockedBuilding = da;
            lockedEnemy = null;
            retargetTimer = 0f;

            // Tile size falls back to 300 when there is no tile map; the same fallback is used
            // everywhere building centres are computed.
            int df = MainGame.Instance().tileMap?.TileSize() ?? 300;
            var dg = da.Origin + new Vector2(df / 2f, df / 2f);
            var di = MainGame.Instance().Particles();
            di?.SpawnShockwaveRing(dg, df * 0.7f, OrangeColor, 0.3f, 7f);
            di?.SpawnShockwaveRing(dg, df * RingThickness, Color.White, 0.22f, 4f);
            MainGame.Instance().GetLighting()?.AddFlash(dg, 520f, OrangeColor, 0.3f);
        }

        /// <summary>
        /// Each tick, either attacks the locked target when in reach or walks toward it, re-issuing
        /// the move every 0.25 seconds.
        /// </summary>
        private void UpdateLock(float da)
        {
            Creature dc = GetValidLockedEnemy();
            GameContext dd = dc == null ? GetValidLockedBuilding() : null;
            if (dc == null && dd == null)
            {
                ClearLocks();
                // If the hero was walking toward the lost target, that walk is cancelled too.
                if (PathBlocked) ResetLock();
                return;
            }

            int df = MainGame.Instance().tileMap?.TileSize() ?? 300;
            var dg = dc != null ? GetAnchorPosition(dc) : dd.Origin + new Vector2(df / 2f, df / 2f);
            float di = dc != null ? dc.GetWidth() * 0.5f : df * 0.5f;
            float dj = CanUseSkill() ? MoveSpeed() : GetTotalMoveSpeed();
            // Reach is measured to the target's edge. Example: distance 500, half-width 100 and a
            // value of 450 from the speed call give 400 ≤ 450, so the hero attacks.
            if (Vector2.Distance(Position, dg) - di <= dj)
            {
                if (MoveTarget.HasValue)
                {
                    MoveTarget = null;
                    AttachedMarks?.Clear();
                }
                Aim(dg);

                // Only a successful attack queues the target for homing and redirect; otherwise
                // the hero keeps aiming next tick.
                if (TryAttack(dg))
                {
                    SetQueued(dc, dd);
                    return;
                }
            }
            else
            {
                retargetTimer -= da;
                if (retargetTimer <= 0f)
                {
                    retargetTimer = 0.25f;
                    BeginMove(dg);
                    PathBlocked = true;
                }
            }
        }

        private void SetQueued(Creature da, GameContext db)
        {
            ShouldRedirect = da != null || db != null;
            queuedEnemy = da;
            // A building is queued only when there is no enemy, keeping the two queued fields
            // exclusive.
            queuedBuilding = da == null ? db : null;
        }

        private Creature ValidateEnemy(Creature da)
        {
            if (da == null || !da.HasHealth() || !IsValidTarget(da) || da.IsSolid || IsIgnored(da)) return null;
            return da;
        }

        private GameContext ValidateBuilding(GameContext da)
        {
            return da != null && da.IsStanding() && HasAbility(da) ? da : null;
        }

        private Creature GetQueuedEnemyInRange(float da)
        {
            if (!ShouldRedirect) return null;
            Creature dc = ValidateEnemy(queuedEnemy);
            if (dc == null) return null;
            // The queued enemy counts only if its edge is within da plus RingRadius (140).
            if (Vector2.Distance(Position, GetAnchorPosition(dc)) - dc.GetWidth() * 0.5f > da + RingRadius) return null;
            return dc;
        }

        private GameContext GetQueuedBuildingInRange(float da)
        {
            if (!ShouldRedirect) return null;
            GameContext dc = ValidateBuilding(queuedBuilding);
            if (dc == null) return null;
            int de = MainGame.Instance().tileMap?.TileSize() ?? 300;
            return Vector2.Distance(Position, dc.Origin + new Vector2(de / 2f, de / 2f))
                    - de * 0.5f > da + RingRadius
                ? null
                : dc;
        }

        /// <summary>
        /// Retargets only the newest projectile toward the revalidated queued target, enemy first.
        /// </summary>
        private void RefreshHomingShots()
        {
            if (!ShouldRedirect || Projectiles.Count == 0) return;
            ProjectileSettings da = Projectiles[Projectiles.Count - 1];
            da.TargetEnemy = ValidateEnemy(queuedEnemy);
            da.TargetBuilding = da.TargetEnemy == null ? ValidateBuilding(queuedBuilding) : null;
        }

        /// <summary>
        /// Records the aim point and, when dd is true, the best target, marking an aimed enemy for
        /// 0.45 seconds. It then arms holdTimer and immediately tries to fire.
        /// </summary>
        internal void Aim(Vector2 da, Vector2 db, DungeonMap dc, bool dd)
        {
            if (IsDead()) return;
            if (MainGame.Instance().IsEndlessMode())
            {
                // In endless mode every aim cancels any current move or path.
                ResetLock();
            }

            lastAimPoint = db;
            aimedEnemy = null;
            aimedBuilding = null;
            if (dd && FindBestTarget(da, db, dc, out var de, out var df))
            {
                aimedEnemy = de;
                aimedBuilding = de == null ? df : null;
                if (de != null)
                {
                    double dg = MainGame.Instance().Elapsed().TotalSeconds + 0.45f;
                    if (de.LastFrame >= 0)
                    {
                        Battle di = MainGame.Instance().ActiveBattle;
                        Hero2 dj;
                        if (di != null && di.GetHeroesById().TryGetValue(de.LastFrame, out dj) && dj != null)
                        {
                            dj.shieldEndTime = dg;
                        }
                    }
                    else
                    {
                        de.Phase = dg;
                    }
                }
            }
            // A held aim lasts at least 0.6 seconds, or the remaining cooldown plus 0.35 if that
            // is longer; cooldown 0.5 gives 0.85.
            holdTimer = dd ? Math.Max(GlowAlpha, Math.Max(0f, CastCooldown) + 0.35f) : GlowAlpha;
            TryFireHeld();
        }

        internal void ClearHoldTimer()
        {
            holdTimer = 0f;
        }

        internal void ResetLock()
        {
            MoveTarget = null;
            AttachedMarks?.Clear();
            PathBlocked = false;
        }

        /// <summary>
        /// Cancels a pending cast only if one is pending with a non-negative windup. It resets the
        /// cast state and cuts the remaining cooldown to at most 0.08.
        /// </summary>
        internal bool TryRelease()
        {
            ClearHoldTimer();
            if (!CastPending || AimWindup < 0f) return false;
            CastPending = false;
            AimWindup = -1f;
            ComboArmed = false;
            ShouldRedirect = false;
            AttackController?.ReturnToIdle();
            CastCooldown = Math.Min(CastCooldown, 0.08f);
            return true;
        }

        /// <summary>
        /// While holdTimer is positive, retries the attack each tick until one succeeds or the
        /// window runs out.
        /// </summary>
        private void TickHold(float da)
        {
            if (holdTimer <= 0f) return;
            holdTimer -= da;
            TryFireHeld();
        }

        private void TryFireHeld()
        {
            if (holdTimer <= 0f) return;

            Creature da = ValidateEnemy(aimedEnemy);
            GameContext dc = da == null ? ValidateBuilding(aimedBuilding) : null;
            int dd = MainGame.Instance().tileMap?.TileSize() ?? 300;
            // The target falls back from a valid enemy, to a valid building centre, to the raw aim
            // point.
            Vector2 df = da != null
                ? GetAnchorPosition(da)
                : dc != null
                    ? dc.Origin + new Vector2(dd / 2f, dd / 2f)
                    : lastAimPoint;
            if (!TryAttack(df)) return;

            // Success ends the hold window so the same press does not fire again.
            holdTimer = 0f;
            SetQueued(da, dc);
        }

        /// <summary>
        /// Steers a projectile toward its target and returns false once it is detached, has no
        /// target, or its target is dead, solid or already hit. A failed check clears that target.
        /// </summary>
        private bool UpdateHomingShot(ProjectileSettings da)
        {
            if (da.Detached)
            {
                da.TargetEnemy = null;
                da.TargetBuilding = null;
                return false;
            }

            Vector2 df;
            if (da.TargetEnemy != null)
            {
                if (!da.TargetEnemy.HasHealth() || da.TargetEnemy.IsSolid || da.HitEnemies.Contains(da.TargetEnemy.Id()))
                {
                    da.TargetEnemy = null;
                    return false;
                }
                df = GetAnchorPosition(da.TargetEnemy);
            }
            else if (da.TargetBuilding != null)
            {
                if (!da.TargetBuilding.IsStanding() || da.HitBuildings.Contains(da.TargetBuilding.Id))
                {
                    da.TargetBuilding = null;
                    return false;
                }
                int dg = MainGame.Instance().tileMap?.TileSize() ?? 300;
                df = da.TargetBuilding.Origin + new Vector2(dg / 2f, dg / 2f);
            }
            else
            {
                return false;
            }

            var dh = df - da.Position;
            if (dh.LengthSquared() > 1f)
            {
                da.Direction = Vector2.Normalize(dh);
            }
            // Keeps at least 300 units of range ahead while homing, up to 6000 travelled. Example:
            // Distance 1000 and Range 1200 give a new Range of 1300.
            if (da.Distance + 300f > da.Range && da.Distance < 6000f)
            {
                da.Range = da.Distance + 300f;
            }
            return true;
        }

        internal void SetPulseOrigin(Vector2 da)
        {
            pulseOrigin = da;
            lastHealTime = MainGame.Instance().Elapsed().TotalSeconds;
        }

        /// <summary>
        /// Plays a 0.5-second effect at pulseOrigin: a ring of 22 diamonds contracting from radius
        /// 130 to 38, a dropping and bouncing arrow, and a brief flash.
        /// </summary>
        private void DrawPulse(SpriteBatch da)
        {
            float db = (float)(MainGame.Instance().Elapsed().TotalSeconds - lastHealTime);
            if (db < 0f || db >= 0.5f) return;
            var dengar = MainGame.Instance().pixelTexture2.Get();
            if (dengar == null) return;

            float dd = db / 0.5f;
            // Full opacity for the first 60% of the effect, then a linear fade to zero at the end.
            float de = dd < GlowAlpha ? 1f : 1f - (dd - GlowAlpha) / 0.4f;
            var df = Camera.IsProjected
                ? Camera.Project(pulseOrigin.X, pulseOrigin.Y)
                : pulseOrigin;

            // Ease-out cubic, so the ring contracts quickly at first and then settles.
            float dg = 1f - (1f - dd) * (1f - dd) * (1f - dd);
            float dh = MathHelper.Lerp(130f, 38f, dg);
            for (int di = 0; di < 22; di++)
            {
                float dj = 6.2831855f * di / 22f + dd * 1.6f;
                var dk = df + new Vector2(MathF.Cos(dj) * dh, MathF.Sin(dj) * dh * 0.5f);
                // The pixel texture is rotated 45 degrees, so each square reads as a diamond.
                da.Draw(dengar, dk, null, DeepGreenColor * (0.7f * de), 0.7853982f,
                    new Vector2(0.5f, 0.5f), 13f, SpriteEffects.None, 0f);
                da.Draw(dengar, dk, null, (di % 2 == 0 ? MintColor : Color.White) * (0.9f * de),
                    0.7853982f, new Vector2(0.5f, 0.5f), 8f, SpriteEffects.None, 0f);
            }

            float di2 = MathHelper.Clamp(db / 0.14f, 0f, 1f);
            float dj2 = 1f - (1f - di2) * (1f - di2) * (1f - di2);
            // After landing at 0.14 seconds, the arrow bounces up by at most 16 on a half sine
            // over the remaining 0.36 seconds.
            float dk2 = db > 0.14f
                ? MathF.Sin((db - 0.14f) / 0.36f * (float)Math.PI) * ArcSegmentCount
                : 0f;
            // Before landing, the arrow falls from 210 above the origin with ease-out.
            float dl = df.Y - (1f - dj2) * 210f - dk2;
            DrawVerticalBeam(da, dengar, new Vector2(df.X, dl + 5f), 54f, 40f, 30f, 46f, DeepGreenColor * (0.9f * de));
            DrawVerticalBeam(da, dengar, new Vector2(df.X, dl), 46f, 33f, 20f, 44f, MintColor * de);
            DrawVerticalBeam(da, dengar, new Vector2(df.X, dl - 9f), 26f, 17f, 8f, 40f, Color.White * (0.85f * de));

            // The flash lasts from 0.14 to 0.26 seconds, shrinking from size 30 to 8 as it fades.
            if (db >= 0.14f && db < AngleSpread)
            {
                float dr = 1f - (db - 0.14f) / 0.12f;
                da.Draw(dengar, df, null, Color.White * (0.8f * dr), 0.7853982f,
                    new Vector2(0.5f, 0.5f), 22f * dr + 8f, SpriteEffects.None, 0f);
            }
        }

        /// <summary>
        /// Draws a downward-pointing arrow with its tip at dc. Stacked 2-pixel strips narrow from a
        /// half-width of de at dc.Y − dd toward the tip, and a stem df wide and dg tall sits above.
        /// Example: dd 46 gives 23 strips.
        /// </summary>
        private static void DrawVerticalBeam(SpriteBatch da, Texture2D db, Vector2 dc, float dd, float de, float df, float dg, Color dh)
        {
            int di = (int)dc.X;
            int dj = Math.Max(1, (int)(dd / 2f));
            for (int dk = 0; dk < dj; dk++)
            {
                float dl = dk / (float)dj;
                int dm = Math.Max(1, (int)(de * (1f - dl)));
                int dn = (int)(dc.Y - dd + dk * 2f);
                da.Draw(db, new Rectangle(di - dm, dn, dm * 2, 2), dh);
            }
            da.Draw(db, new Rectangle(di - (int)(df / 2f), (int)(dc.Y - dd - dg), (int)df, (int)dg + 1), dh);
        }

        /// <summary>
        /// Samples the segment about every 45 units, from the first step through the end point. At
        /// each sample it checks the centre line and points 46 units to either side, so a
        /// 92-unit-wide corridor must be open. Example: length 100 gives 3 samples, at 1/3, 2/3 and
        /// the end.
        /// </summary>
        private static bool HasClearLine(DungeonMap da, Vector2 db, Vector2 dc)
        {
            var dd = dc - db;
            float de = dd.Length();
            // Points under one unit apart count as clear without touching the map.
            if (de < 1f)
                return true;

            var df = dd / de;
            var dg = new Vector2(-df.Y, df.X) * 46f;
            int dh = Math.Max(1, (int)MathF.Ceiling(de / 45f));
            for (int di = 1; di <= dh; di++)
            {
                var dj = db + dd * ((float)di / dh);
                if (da.IsBlockedAt(dj.X, dj.Y) || da.IsBlockedAt(dj.X + dg.X, dj.Y + dg.Y) || da.IsBlockedAt(dj.X - dg.X, dj.Y - dg.Y))
                    return false;
            }
            return true;
        }

        internal Vector2 ComputeAimPoint()
        {
            // Aims from the move destination when one is set, otherwise from the current position.
            return (MoveTarget ?? Position) + HeroOffset();
        }

        private static bool IsSuspended()
        {
            return MainGame.Instance().ActiveBattle == null || MainGame.Instance().IsEndlessMode();
        }

        /// <summary>
        /// Checks the point and four corners at ±40 horizontally and ±28 vertically around it.
        /// </summary>
        private static bool IsClearOfWalls(DungeonMap da, Vector2 db)
        {
            return !da.IsBlockedAt(db.X, db.Y)
                && !da.IsBlockedAt(db.X - 40f, db.Y - 28f)
                && !da.IsBlockedAt(db.X + 40f, db.Y - 28f)
                && !da.IsBlockedAt(db.X - 40f, db.Y + 28f)
                && !da.IsBlockedAt(db.X + 40f, db.Y + 28f);
        }
    }
}
