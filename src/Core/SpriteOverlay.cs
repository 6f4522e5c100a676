/*
 * Keeps a list of seekers created from buildings, plus the set of buildings that have already
 * produced them. Update runs only on the host or when there is no network session. It clears
 * everything while a board or layout is open or the session cannot act; otherwise it adds seekers
 * for unclaimed targetable buildings, then steps each seeker and drops dead ones. Drawing
 * refreshes hover, then draws bases, bodies through the effect, and the rest. HoverAt and HitTest
 * resolve a world point to a seeker, with the last matching entry winning.
 */
using System.Collections.Generic;
using App.Rendering;
using Effects2;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Core;

/// <summary>
/// Holds the seekers launched from active buildings, updates them on the host,
/// tracks mouse hover and targeting, and draws their bodies through the session's
/// seeker effect.
/// </summary>
public class SpriteOverlay {
    private readonly List<Seeker> seekers = new List<Seeker>();
    /// <summary>
    /// Buildings that already produced seekers; a building gets seekers only once until Clear
    /// empties this set.
    /// </summary>
    private readonly HashSet<Building> claimed = new HashSet<Building>();
    /// <summary>
    /// Round-robin counter for auto-team targets; it keeps growing across updates and buildings.
    /// </summary>
    private int nextTarget;
    private static int passCount;

    /// <summary>
    /// Allows at most two passes between Update calls, which reset this static counter; the count
    /// is shared by every instance.
    /// </summary>
    internal static bool TryBeginPass() {
        if (passCount >= 2) return false;
        passCount++;
        return true;
    }

    internal List<Seeker> Entries => seekers;

    internal void Update(GameTime gameTime, List<Enemy> enemies, Dictionary<Point, Rectangle> blockers, TileMap map) {
        GameSession session = GameSession.GetInstance();
        if (map == null || blockers == null) return;
        passCount = 0;
        GameNetwork network = session.ActiveDialog;
        if (network != null && !network.IsHost) return;
        if (session.HasBoard() || session.HasActiveLayout()) {
            if (seekers.Count > 0 || claimed.Count > 0) Clear();
            return;
        }
        if (!session.CanAct()) {
            if (seekers.Count > 0 || claimed.Count > 0) Clear();
            return;
        }
        foreach (Building first in session.BuildingsByCell.Values) {
            if (first != null && first.CanBeTargeted() && !claimed.Contains(first)) {
                Vector2? second = null;
                // Without player agents each building gets a single seeker with no target. With
                // them, a building whose group has no cells is skipped and left unclaimed, so it
                // is tried again next update.
                if (session.HasPlayerAgents()) {
                    List<Building> targets = session.GetCellsAt(first.Group);
                    if (targets.Count == 0) continue;
                    // Groups that are not auto teams get one seeker per target; auto teams get a
                    // single seeker aimed at the next target in rotation, e.g. nextTarget 4 with 3
                    // targets picks index 1.
                    if (!AutoBuilder.IsAutoTeam(first.Group)) {
                        claimed.Add(first);
                        foreach (Building target in targets) seekers.Add(new Seeker(first, target.GetAnchorPoint()));
                        continue;
                    }
                    second = targets[nextTarget++ % targets.Count].GetAnchorPoint();
                }
                claimed.Add(first);
                seekers.Add(new Seeker(first, second));
            }
        }
        // Walking backwards lets RemoveAt drop dead seekers without shifting the entries still to
        // be visited.
        for (int count = seekers.Count - 1; count >= 0; count--) {
            Seeker seeker = seekers[count];
            seeker.Update(gameTime, enemies, blockers, map, seekers);
            if (!seeker.IsAlive) seekers.RemoveAt(count);
        }
    }

    internal void DrawItems(SpriteBatch spriteBatch) {
        if (seekers.Count == 0) return;
        UpdateHover();
        for (int i = 0; i < seekers.Count; i++) seekers[i].DrawBase(spriteBatch);
    }

    private void UpdateHover() {
        GameCamera camera = GameSession.GetInstance()?.Camera2;
        Seeker hovered = null;
        if (camera != null) {
            MouseState mouseState = ScaledMouse.GetScaledState();
            Vector2 primaryScreenVector = camera.ScreenToWorld(new Vector2(mouseState.X, mouseState.Y));
            // When isometric mode is on, the camera-transformed point is converted again from
            // isometric screen space, so the hit test gets world coordinates.
            Vector2 primaryWorldVector = IsoGrid.IsometricEnabled ? IsoGrid.ScreenToWorld(primaryScreenVector.X, primaryScreenVector.Y) : primaryScreenVector;
            hovered = HitTest(primaryWorldVector);
        }
        // Only the hovered seeker stays highlighted; every other seeker is cleared.
        foreach (Seeker seeker in seekers) seeker.IsHighlighted = seeker == hovered;
    }

    internal void Draw(SpriteBatch spriteBatch) {
        DrawBodies(spriteBatch);
        for (int i = 0; i < seekers.Count; i++) {
            seekers[i].Draw(spriteBatch);
            // Each seeker's blasts are flushed right after that seeker is drawn.
            seekers[i].Body.FlushBlasts(spriteBatch);
        }
    }

    private void DrawBodies(SpriteBatch spriteBatch) {
        if (seekers.Count == 0) return;
        // With no effect loaded, bodies are skipped entirely.
        Effect effect = GameSession.GetInstance().textures?.postEffect01;
        if (effect == null) return;
        // The caller's batch must already be begun. It is ended, reopened in Immediate mode with
        // the effect for the bodies, and then left begun in Deferred mode with the camera
        // transform and no effect, whatever settings the caller used.
        spriteBatch.End();
        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, effect, GameSession.GetInstance().Camera2.Transform);
        for (int i = 0; i < seekers.Count; i++) seekers[i].DrawBody(spriteBatch, effect);
        spriteBatch.End();
        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetInstance().Camera2.Transform);
    }

    internal void Clear() {
        seekers.Clear();
        claimed.Clear();
    }

    /// <summary>
    /// Unlike hover highlighting, this sets IsTargeted, and it returns whether any seeker is under
    /// the point.
    /// </summary>
    internal bool HoverAt(Vector2 worldPosition) {
        Seeker hit = HitTest(worldPosition);
        foreach (Seeker seeker in seekers) seeker.IsTargeted = seeker == hit;
        return hit != null;
    }

    internal Seeker HitTest(Vector2 worldPosition) {
        Seeker hit = null;
        foreach (Seeker seeker in seekers) {
            // There is no early exit, so the last alive seeker in list order that contains the
            // point wins, which is the one drawn last.
            if (seeker.IsAlive && seeker.ContainsPoint(worldPosition)) hit = seeker;
        }
        return hit;
    }

    internal void ClearHover() {
        foreach (Seeker seeker in seekers) seeker.IsTargeted = false;
    }
}
