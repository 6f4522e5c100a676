/*
 * Shows a full-screen map of level rows and lanes taken from a LevelPlanner, lets the player pick
 * a node on the current row, and then either passes the row and chosen slot to the Confirmed
 * callback or starts a hero wave for that row. Open resets the per-visit state and, in choice
 * mode, preselects the node when the current row has exactly one visible slot. Each Draw rebuilds
 * the layout, repaints the map, and refills slotHitAreas and confirmButton. Update hit-tests
 * clicks against the rectangles from the most recent Draw, so input always reflects the last drawn
 * frame. The shared selection uses int.MinValue in selectedLane to mean nothing is chosen.
 */
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Hud;

internal class ChoiceOverlay
{
    /// <summary>
    /// Clicks in the first 0.35 s after Open are ignored by Update, even after the held button has
    /// been released.
    /// </summary>
    private const float InputGuardSeconds = 0.35f;

    /// <summary>
    /// Vertical pixel distance between consecutive rows in RowY; it also bounds scrolling, because
    /// Update clamps scroll to ±30 rows, which is ±5400 px.
    /// </summary>
    private const int RowSpacing = 180;

    /// <summary>
    /// int.MinValue is the no-selection sentinel: while it holds, the confirm button is drawn
    /// disabled and the confirm branch of Update returns without acting.
    /// </summary>
    private int selectedLane = int.MinValue;

    public ChoiceOverlay()
    {
    }

    /// <summary>
    /// Gates Update and Draw; both return immediately while it is false.
    /// </summary>
    private bool open;

    /// <summary>
    /// The only row whose nodes can be selected; it is passed to Confirmed or StartHeroWave on
    /// confirm.
    /// </summary>
    private int currentRow;

    private float animTime;                                 // anim clock

    private float openTime;                                 // time since open (input guard)

    private float scroll;                                   // map scroll offset (world px), adjusted by mouse wheel

    private bool waitForRelease;                            // waits for the left button to be released

    private MouseState previousMouse;

    private Rectangle confirmButton;                        // confirm button

    /// <summary>
    /// When null, CurrentTree falls back to the session's Lighting planner.
    /// </summary>
    internal LevelPlanner Tree;

    /// <summary>
    /// When set, the overlay runs in choice mode: nodes become clickable and confirming requires a
    /// selection. When null, confirming starts a hero wave instead.
    /// </summary>
    internal Action<int, LevelPlanner.Slot> Confirmed;

    /// <summary>
    /// Kept in step with selectedLane; this slot value is what Confirmed receives.
    /// </summary>
    private LevelPlanner.Slot selectedSlot;

    /// <summary>
    /// Rebuilt on every Draw, holding only the selectable nodes and only in choice mode; Update
    /// walks it in insertion order and acts on the first rectangle that contains the cursor.
    /// </summary>
    private readonly List<(Rectangle Rect, LevelPlanner.Slot Node)> slotHitAreas = new();

    private LevelPlanner CurrentTree => Tree ?? GameSession.GetInstance().Lighting;

    private bool HasChoiceHandler => Confirmed != null;

    public bool IsOpen => open;

    // blocks world input while the map is up
    public bool IsOpenAt(Point position) => open;

    public void Open(int row)
    {
        // Opening is refused when the session has no active layout and no explicit Tree is set; in
        // that case all state is left untouched.
        GameSession session = GameSession.GetInstance();
        if (!session.HasActiveLayout() && Tree == null)
        {
            return;
        }

        currentRow = row;
        open = true;
        animTime = 0f;
        openTime = 0f;
        scroll = 0f;
        // Any click still held from the action that opened the overlay must be released before a
        // new press counts.
        waitForRelease = true;

        // ignore the click that is still held when the overlay opens
        previousMouse = ScaledMouse.GetScaledState();
        // Clears any earlier pick, then auto-selects in choice mode when there is a single visible
        // slot. For example, one slot in lane 3 gives selectedLane 3, so the button is enabled at
        // once.
        selectedLane = int.MinValue;
        if (HasChoiceHandler)
        {
            LevelPlanner.Slot[] slots = CurrentTree.GetVisibleSlots(row);
            if (slots.Length == 1)
            {
                selectedLane = slots[0].Lane;
                selectedSlot = slots[0];
            }
        }

        session.Hud?.Collapse();
        AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 0.7f, null, null, 5000f);
    }

    /// <summary>
    /// Only the flag is cleared; the selection, hit areas and button rectangle keep their values
    /// until the next Open or Draw.
    /// </summary>
    public void Close() => open = false;

    // ---- update ---------------------------------------------------------------

    public void Update(GameTime gameTime)
    {
        if (!open)
        {
            return;
        }

        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        animTime += elapsed;
        openTime += elapsed;

        MouseState mouse = ScaledMouse.GetScaledState();
        // The wheel delta is taken before the release wait, so scrolling works while a click is
        // still held. A 120-unit notch moves the map by 72 px.
        int wheelDelta = mouse.ScrollWheelValue - previousMouse.ScrollWheelValue;
        if (wheelDelta != 0)
        {
            scroll += (float)wheelDelta * 0.6f;
        }

        int maxRows = 30;
        // With 30 rows of 180 px, scroll stays within -5400 to 5400.
        scroll = MathHelper.Clamp(scroll, -maxRows * RowSpacing, maxRows * RowSpacing);

        // Until the left button is seen up, no click is processed. previousMouse is still
        // refreshed so the next press is detected as a fresh Released-to-Pressed edge.
        if (waitForRelease)
        {
            if (mouse.LeftButton == ButtonState.Released)
            {
                waitForRelease = false;
            }
            previousMouse = mouse;
            return;
        }

        // Only the frame in which the button goes down counts as a click, so holding the button
        // never repeats the action.
        bool clicked = mouse.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
        previousMouse = mouse;
        if (!clicked || openTime < InputGuardSeconds)
        {
            return;
        }

        // Node hits are checked before the confirm button. A click on the already selected lane
        // confirms straight away; a click on another lane only moves the selection. Either way the
        // method returns, so the button is not checked that frame.
        if (HasChoiceHandler)
        {
            foreach (var area in slotHitAreas)
            {
                var rect = area.Rect;
                var node = area.Node;
                if (!rect.Contains(mouse.Position))
                {
                    continue;
                }
                if (node.Lane == selectedLane)
                {
                    AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1.0f, null, null, 5000f);
                    // Close runs before the callback, so a handler that reopens the overlay is not
                    // undone by a later Close.
                    Close();
                    Confirmed(currentRow, selectedSlot);
                    return;
                }

                selectedLane = node.Lane;
                selectedSlot = node;
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 0.8f, null, null, 5000f);
                return;
            }
        }

        // confirmButton is the rectangle stored by the last Draw; before any Draw it is empty and
        // contains no point.
        if (confirmButton.Contains(mouse.Position))
        {
            GameSession session = GameSession.GetInstance();
            if (HasChoiceHandler)
            {
                if (selectedLane == int.MinValue)
                {
                    return;               // no node chosen yet
                }
                AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1.0f, null, null, 5000f);
                Close();
                Confirmed(currentRow, selectedSlot);
            }
            else
            {
                AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 1.0f, null, null, 5000f);
                Close();
                // Without a choice handler, confirming hands the current row to the session to
                // start a hero wave.
                session.StartHeroWave(currentRow);
            }
        }
    }

    // ---- draw -----------------------------------------------------------------

    public void Draw(SpriteBatch spriteBatch)
    {
        // Per-frame geometry is gathered in this struct and passed by ref to RowY, LaneX, EdgeFade
        // and IsSelectable.
        var layout = new OverlayLayout();
        layout.Owner = this;
        if (!open)
        {
            return;
        }

        GameSession session = GameSession.GetInstance();
        Texture2D pixel = session.textures?.GetTexture01();
        SpriteFont font = session.Font;
        // Without the pixel texture or the font nothing is drawn, and slotHitAreas and
        // confirmButton keep their previous values.
        if (pixel == null || font == null)
        {
            return;
        }

        layout.ViewWidth = session.ScreenWidth;
        int viewHeight = session.ScreenHeight;
        // Reaches full opacity at animTime 0.25, because 0.25 × 4 = 1; every later colour is
        // scaled by it.
        layout.Alpha = Math.Min(1f, animTime * 4f);             // quick 0.25s fade-in

        Point mousePos = ScaledMouse.GetScaledState().Position;

        // darken the world behind the map
        spriteBatch.Draw(pixel, new Rectangle(0, 0, layout.ViewWidth, viewHeight), Color.Black * (0.82f * layout.Alpha));

        // map panel
        int panelWidth = MathHelper.Clamp(layout.ViewWidth - 40, 760, 1240);
        // The panel width is the view width minus 40, clamped to 760–1240. A 1920-wide view gives
        // 1240; an 800-wide view gives 760.
        var panel = new Rectangle((layout.ViewWidth - panelWidth) / 2, 24, panelWidth, viewHeight - 48);
        int lanesPerSide = 3;                                   // lanes on each side of the centre
        // Three lanes sit on each side of centre lane 3. A panel of 1240 gives (620 - 84) / 3 ≈
        // 178.7, clamped to 150; a panel of 760 gives about 98.7.
        layout.ColumnGap = MathHelper.Clamp((panelWidth / 2f - 84f) / lanesPerSide, 92f, 150f);
        LootPicker.DrawVerticalGradient(spriteBatch, pixel, panel, new Color(20, 16, 36), PanelShade, 0.96f * layout.Alpha);

        // backdrop spans the whole panel
        Texture2D backdrop = session.textures?.LoadTexture(StringTable.BEs());
        if (backdrop != null)
        {
            // aspect-fill crop inside the panel
            float scale = Math.Max((float)panel.Width / backdrop.Width, (float)panel.Height / backdrop.Height);
            int cropWidth = (int)(panel.Width / scale);
            int cropHeight = (int)(panel.Height / scale);
            Rectangle source = new Rectangle((backdrop.Width - cropWidth) / 2, (backdrop.Height - cropHeight) / 2, cropWidth, cropHeight);
            spriteBatch.Draw(backdrop, panel, source, Color.White * (0.95f * layout.Alpha));
            // A 28% black wash over the backdrop keeps nodes and text readable.
            spriteBatch.Draw(pixel, panel, Color.Black * (0.28f * layout.Alpha));
        }
        else
        {
            // fallback haze
            for (int m = 0; m < 90; m++)
            {
                // Positions come from fixed multipliers taken modulo the inner panel size, so the
                // 90 stars stay in place from frame to frame while only their brightness changes.
                int starX = (m * 733 % (panel.Width - 12)) + panel.X + 6;
                int starY = (m * 389 % (panel.Height - 12)) + panel.Y + 6;
                // Brightness swings between 0.05 and 0.45. Each star's speed depends on m % 5 and
                // its phase on m, so the stars do not twinkle together.
                float twinkle = 0.25f + 0.2f * MathF.Sin(animTime * (1.1f + (m % 5) * 0.6f) + m);
                int starSize = ((m % 11 == 0) ? 2 : 1);
                spriteBatch.Draw(pixel, new Rectangle(starX, starY, starSize, starSize), TextLight * (twinkle * layout.Alpha));
            }

            for (int n = 0; n < 8; n++)
            {
                // Eight centred bands, each 34 px wider than the last, overlap at low alpha so the
                // haze is brightest down the middle.
                int halfWidth = 40 + n * 34;
                spriteBatch.Draw(pixel, new Rectangle(layout.ViewWidth / 2 - halfWidth, panel.Y + 4, halfWidth * 2, panel.Height - 8), new Color(60, 45, 110) * (0.035f * layout.Alpha));
            }
        }

        // The top and bottom borders are drawn at 0.8 alpha and the sides at 0.3.
        spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, panel.Width, 2), Gold * (0.8f * layout.Alpha));
        spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Bottom - 2, panel.Width, 2), Gold * (0.8f * layout.Alpha));
        spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, 2, panel.Height), Gold * (0.3f * layout.Alpha));
        spriteBatch.Draw(pixel, new Rectangle(panel.Right - 2, panel.Y, 2, panel.Height), Gold * (0.3f * layout.Alpha));

        LevelPlanner tree = CurrentTree;
        // Cleared before the node pass, so clicks only ever match nodes drawn in this frame.
        slotHitAreas.Clear();                    // candidate nodes, hit-tested this frame
        int firstRow = LevelPlanner.BlockStart(currentRow);     // first row of the block
        int lastRow = firstRow + 30 - 1;                        // last visible level
        // Each block spans 30 rows. For example, firstRow 31 gives rows 31–60 and chapter (31 - 1)
        // / 30 + 1 = 2.
        int chapter = (firstRow - 1) / 30 + 1;                  // current block
        string title = StringTable.BET();
        string subtitle = $"{StringTable.BEt()}{ChapterName(chapter)}{StringTable.BEU()}{firstRow}{StringTable.aZA()}{lastRow}";

        Vector2 titleSize = font.MeasureString(title) * 1.5f;
        DrawShadowedText(spriteBatch, font, title, new Vector2(layout.ViewWidth / 2f - titleSize.X / 2f, panel.Y + 16), 1.5f, Gold * layout.Alpha);
        Vector2 subtitleSize = font.MeasureString(subtitle) * 0.8f;
        DrawShadowedText(spriteBatch, font, subtitle, new Vector2(layout.ViewWidth / 2f - subtitleSize.X / 2f, panel.Y + 20 + titleSize.Y), 0.8f, TextDim * layout.Alpha);

        // Rows are placed inside this band. BaseY, 62% of the way down the band, is where the
        // current row sits at zero scroll. For example, TopLimit 110 and BottomLimit 960 give
        // BaseY 637.
        layout.TopLimit = panel.Y + 86;
        layout.BottomLimit = panel.Bottom - 96;
        layout.BaseY = layout.TopLimit + (layout.BottomLimit - layout.TopLimit) * 0.62f;
        // The visible slots of the current row; IsSelectable checks lanes against this list.
        layout.RowNodes = tree.GetVisibleSlots(currentRow);
        int anchorLane = tree.GetAnchor(currentRow);
        // Edge pass: it stops before lastRow because each edge joins a row to the next one. Edges
        // are drawn before nodes so the nodes cover the line ends.
        for (int row = firstRow; row < lastRow; row++)
        {
            float rowY = RowY(row, ref layout);
            float nextRowY = RowY(row + 1, ref layout);
            // Edges with an end well beyond the band (180 px margin) are skipped before any fade
            // is computed.
            if (rowY < layout.TopLimit - 180 || nextRowY > layout.BottomLimit + 180)
            {
                continue;
            }

            // An edge takes the weaker of its two endpoint fades, so it disappears as soon as
            // either end reaches a limit.
            float edgeAlpha = Math.Min(EdgeFade(rowY, ref layout), EdgeFade(nextRowY, ref layout));
            if (edgeAlpha <= 0.01f)
            {
                continue;
            }

            int? fromCheckpoint = tree.GetCheckpoint(row);
            int? toCheckpoint = tree.GetCheckpoint(row + 1);
            bool leadsToCurrent = row + 1 == currentRow;
            foreach (LevelPlanner.Slot slot in tree.GetSlots(row))
            {
                IReadOnlyList<int> targets = tree.GetChoices(row, slot.Lane);
                for (int i = 0; i < targets.Count; i++)
                {
                    int target = targets[i];
                    Vector2 from = new Vector2(LaneX(slot.Lane, row, ref layout), rowY);
                    Vector2 to = new Vector2(LaneX(target, row + 1, ref layout), nextRowY);
                    // the first row starts from the centre lane when no checkpoint is stored
                    int? pathLane = fromCheckpoint ?? (row == firstRow ? 3 : (int?)null);
                    // An edge is highlighted as travelled only when it links the stored checkpoint
                    // lane of this row to the stored checkpoint lane of the next.
                    bool onPath = pathLane == slot.Lane && toCheckpoint == target;
                    // Active edges are those leaving the anchor lane of the row just before the
                    // current one, leading into the current choices.
                    bool active = leadsToCurrent && slot.Lane == anchorLane;
                    DrawEdge(spriteBatch, pixel, from, to, edgeAlpha, onPath, active);
                    if (active)
                    {
                        // Setting.A is used when no slot in the next row has the target lane.
                        Setting kind = Setting.A;
                        foreach (LevelPlanner.Slot next in tree.GetSlots(row + 1))
                        {
                            if (next.Lane == target)
                            {
                                kind = next.Kind;
                                break;
                            }
                        }

                        Color flowColor = (LevelPlanner.IsMilestone(row + 1) ? MilestoneRed : ShrinePanel.GetAccent(kind));
                        for (int p = 0; p < 3; p++)
                        {
                            // Three dots sit a third of the edge apart, and each target is offset
                            // by 0.17 so sibling edges are out of step. A dot crosses the edge
                            // about every 2.86 s (1 / 0.35); its alpha peaks at 0.9 mid-edge and
                            // falls to 0.4 at the ends.
                            float t = (animTime * 0.35f + (float)p / 3f + i * 0.17f) % 1f;
                            Vector2 dot = Vector2.Lerp(from, to, t);
                            spriteBatch.Draw(pixel, new Rectangle((int)dot.X - 4, (int)dot.Y - 4, 8, 8), Color.Lerp(flowColor, Color.White, 0.4f) * (edgeAlpha * (0.9f - 0.5f * MathF.Abs(t - 0.5f) * 2f)));
                        }
                    }
                }
            }
        }

        // Oscillates between 0.4 and 1.0 and drives the size and brightness of selectable nodes
        // and milestone spikes.
        float pulse = 0.7f + 0.3f * MathF.Sin(animTime * 3.4f);      // selectable pulse
        // -1 means nothing is hovered. The tooltip is only drawn for a hovered row above zero.
        int hoveredRow = -1;
        LevelPlanner.Slot hoveredSlot = default(LevelPlanner.Slot);
        for (int row = firstRow; row <= lastRow; row++)
        {
            float rowY = RowY(row, ref layout);
            // Nodes use a tighter 90 px cull margin than edges, and this pass includes lastRow.
            if (rowY < layout.TopLimit - 90f || rowY > layout.BottomLimit + 90f)
            {
                continue;
            }

            float rowAlpha = EdgeFade(rowY, ref layout);
            if (rowAlpha <= 0.01f)
            {
                continue;
            }

            List<LevelPlanner.Slot> slots = tree.GetSlots(row);
            int? checkpoint = tree.GetCheckpoint(row);
            bool milestone = LevelPlanner.IsMilestone(row);
            bool passed = row < currentRow;
            bool isCurrent = row == currentRow;
            if (milestone)
            {
                // A milestone row gets a faint red band 112 px tall, centred on the row, with thin
                // lines at its top and bottom.
                spriteBatch.Draw(pixel, new Rectangle(panel.X + 6, (int)rowY - 56, panel.Width - 12, 112), MilestoneRed * (0.07f * rowAlpha));
                spriteBatch.Draw(pixel, new Rectangle(panel.X + 6, (int)rowY - 56, panel.Width - 12, 1), MilestoneRed * (0.25f * rowAlpha));
                spriteBatch.Draw(pixel, new Rectangle(panel.X + 6, (int)rowY + 55, panel.Width - 12, 1), MilestoneRed * (0.25f * rowAlpha));
            }

            DrawShadowedText(spriteBatch, font, $"{StringTable.BEu()}{row}", new Vector2(panel.X + 26, rowY - 12f), 0.9f, (isCurrent ? Gold : TextDim) * rowAlpha);
            foreach (LevelPlanner.Slot slot in slots)
            {
                float slotX = LaneX(slot.Lane, row, ref layout);
                Point point = new Point((int)slotX, (int)rowY);
                Color slotColor = (milestone ? MilestoneRed : ShrinePanel.GetAccent(slot.Kind));
                // A node counts as visited only on a passed row whose stored checkpoint is this
                // node's lane.
                bool visited = passed && checkpoint.HasValue && checkpoint.Value == slot.Lane;
                bool selectable = IsSelectable(row, slot.Lane, ref layout);
                float slotAlpha = rowAlpha;
                // On passed rows that have a checkpoint, the other nodes drop to 30% opacity;
                // current-row nodes that cannot be picked drop to 40%.
                if (passed && checkpoint.HasValue && !visited)
                {
                    slotAlpha *= 0.3f;
                }

                if (isCurrent && !selectable)
                {
                    slotAlpha *= 0.4f;
                }

                // Milestone nodes are larger; selectable nodes grow by up to 7 px with the pulse.
                int radius = (milestone ? 68 : 44);
                if (selectable)
                {
                    radius += (int)(7f * pulse);
                }

                float glow = (selectable ? (0.16f + 0.08f * pulse) : (visited ? 0.14f : 0.07f));
                LootPicker.DrawDisc(spriteBatch, pixel, point, radius + 26, slotColor * (glow * slotAlpha), Color.Transparent);
                LootPicker.DrawDisc(spriteBatch, pixel, point, radius + 13, slotColor * (glow * 1.6f * slotAlpha), Color.Transparent);
                if (visited)
                {
                    float visitedPulse = 0.5f + 0.5f * MathF.Sin(animTime * 2.6f + row * 0.5f);
                    LootPicker.DrawDisc(spriteBatch, pixel, point, radius + 30, Gold * ((0.1f + 0.12f * visitedPulse) * slotAlpha), Color.Transparent);
                    LootPicker.DrawDisc(spriteBatch, pixel, point, radius + 16, Gold * ((0.16f + 0.14f * visitedPulse) * slotAlpha), Color.Transparent);
                }

                // The drop shadow is offset 4 px right and 5 px down and drawn before the node
                // body.
                LootPicker.DrawDisc(spriteBatch, pixel, new Point(point.X + 4, point.Y + 5), radius, Color.Black * (0.45f * slotAlpha), Color.Transparent);
                LootPicker.DrawDisc(spriteBatch, pixel, point, radius, slotColor * (0.9f * slotAlpha), Color.Lerp(slotColor, Color.White, 0.5f) * slotAlpha);
                DrawDiamond(spriteBatch, pixel, point, radius, Color.Lerp(slotColor, Color.White, 0.45f) * (0.8f * slotAlpha), 3);
                if (visited)
                {
                    float ringPulse = 0.6f + 0.4f * MathF.Sin(animTime * 2.6f + row * 0.5f);
                    DrawDiamond(spriteBatch, pixel, point, radius + 8, Gold * (slotAlpha * ringPulse), 5);
                }

                if (selectable)
                {
                    DrawDiamond(spriteBatch, pixel, point, radius + 12 + (int)(5f * pulse), Gold * (0.8f * slotAlpha * pulse), 3);
                }

                if (selectable && HasChoiceHandler)
                {
                    // The click area is the node radius plus 10 px on each side. It is only
                    // registered in choice mode, so with no handler nodes cannot be clicked.
                    Rectangle hitArea = new Rectangle(point.X - radius - 10, point.Y - radius - 10, (radius + 10) * 2, (radius + 10) * 2);
                    slotHitAreas.Add((hitArea, slot));
                    if (slot.Lane == selectedLane)
                    {
                        DrawDiamond(spriteBatch, pixel, point, radius + 20, Color.Lerp(Gold, Color.White, 0.5f) * slotAlpha, 5);
                        string selectedText = StringTable.BEV();
                        Vector2 selectedSize = font.MeasureString(selectedText) * 0.7f;
                        // The selection label sits 30 px above the top of the selected node.
                        DrawShadowedText(spriteBatch, font, selectedText, new Vector2(slotX - selectedSize.X / 2f, rowY - (float)radius - 30f), 0.7f, Color.White * slotAlpha);
                    }
                }

                if (milestone)
                {
                    // Four spikes run along the diagonals, from just outside the disc to radius +
                    // 28 plus up to 9 px of pulse.
                    float spikeLength = (float)radius + 28f + 9f * pulse;
                    Vector2[] diagonals = new Vector2[4]
                    {
                        new Vector2(1f, 1f),
                        new Vector2(-1f, 1f),
                        new Vector2(1f, -1f),
                        new Vector2(-1f, -1f)
                    };
                    foreach (Vector2 diagonal in diagonals)
                    {
                        Vector2 direction = Vector2.Normalize(diagonal);
                        Vector2 spikeStart = new Vector2(slotX, rowY) + direction * (radius + 6);
                        Vector2 spikeEnd = new Vector2(slotX, rowY) + direction * spikeLength;
                        DrawLine(spriteBatch, pixel, spikeStart, spikeEnd, MilestoneRed * (0.7f * slotAlpha * pulse), 5);
                    }
                }

                // A slot without a stored reward falls back to PickBossKind for its row;
                // DrawTooltip uses the same fallback so the node and its tooltip agree.
                BossController.BossKind reward = slot.Reward ?? BossController.PickBossKind(row);
                string iconKey = (milestone ? BossController.GetRewardIcon(reward) : ShrinePanel.GetIconKey(slot.Kind));
                Texture2D icon = session.textures?.LoadTexture(iconKey);
                if (icon != null)
                {
                    int iconHalf = radius - 10;
                    spriteBatch.Draw(icon, new Rectangle(point.X - iconHalf, point.Y - iconHalf, iconHalf * 2, iconHalf * 2), Color.White * slotAlpha);
                }

                if (selectable || milestone)
                {
                    string label = (milestone ? BossController.GetBossTitle(reward) : ShrinePanel.GetName(slot.Kind));
                    float labelScale = (milestone ? 0.95f : 0.9f);
                    Vector2 labelSize = font.MeasureString(label) * labelScale;
                    DrawShadowedText(spriteBatch, font, label, new Vector2(slotX - labelSize.X / 2f, point.Y + (float)radius + 8f), labelScale, (milestone ? MilestoneRed : TextLight) * slotAlpha);
                }

                Rectangle hoverArea = new Rectangle(point.X - radius - 6, point.Y - radius - 6, (radius + 6) * 2, (radius + 6) * 2);
                // Hovering only counts inside the vertical band. Because the loop keeps going, the
                // last matching node wins when hover areas overlap.
                if (!hoverArea.Contains(mousePos) || mousePos.Y <= layout.TopLimit || mousePos.Y >= layout.BottomLimit)
                {
                    continue;
                }

                hoveredRow = row;
                hoveredSlot = slot;
            }
        }

        // The hint text differs between choice mode and hero-wave mode.
        string hintText = (HasChoiceHandler ? StringTable.BEW() : StringTable.BEv());
        Vector2 hintSize = font.MeasureString(hintText) * 0.62f;
        DrawShadowedText(spriteBatch, font, hintText, new Vector2(layout.ViewWidth / 2f - hintSize.X / 2f, layout.BottomLimit + 8), 0.62f, TextDim * layout.Alpha);

        // button
        confirmButton = new Rectangle(layout.ViewWidth / 2 - 130, panel.Bottom - 62, 260, 46);
        bool hovered = confirmButton.Contains(mousePos);
        // The button is only disabled in choice mode while nothing is selected.
        bool disabled = HasChoiceHandler && selectedLane == int.MinValue;
        LootPicker.DrawVerticalGradient(spriteBatch, pixel, confirmButton, (disabled ? new Color(26, 24, 20) : (hovered ? new Color(60, 48, 14) : new Color(38, 32, 12))) * layout.Alpha, (disabled ? TextDim : Gold) * (((hovered && !disabled) ? 1f : 0.7f) * layout.Alpha));
        string buttonText = (disabled ? StringTable.BEX() : StringTable.BEw());
        Vector2 buttonTextSize = font.MeasureString(buttonText) * 0.95f;
        DrawShadowedText(spriteBatch, font, buttonText, new Vector2(confirmButton.Center.X - buttonTextSize.X / 2f, confirmButton.Center.Y - buttonTextSize.Y / 2f), 0.95f, (disabled ? TextDim : (hovered ? Color.White : Gold)) * layout.Alpha);

        // The tooltip is drawn last so it sits on top of every node and the button.
        if (hoveredRow > 0)
        {
            DrawTooltip(spriteBatch, pixel, font, layout.ViewWidth, viewHeight, mousePos, hoveredRow, hoveredSlot);
        }
    }

    private static void DrawTooltip(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, int viewWidth, int viewHeight, Point anchor, int row, LevelPlanner.Slot slot)
    {
        string title;
        Color color;
        string hint;
        string[] lines;
        string footer;
        if (LevelPlanner.IsMilestone(row))
        {
            BossController.BossKind reward = slot.Reward ?? BossController.PickBossKind(row);
            // The Ultimate boss kind switches to a different hint and set of effect lines.
            bool special = reward == BossController.BossKind.Ultimate;
            title = BossController.GetBossTitle(reward);
            color = MilestoneRed;
            hint = (special ? StringTable.BEY() : StringTable.BEx());
            lines = (special ? new string[4]
            {
                StringTable.BEy(),
                StringTable.Bea(),
                StringTable.BeB(),
                StringTable.Beb()
            } : new string[4]
            {
                StringTable.BEy(),
                StringTable.BEZ(),
                StringTable.BEz(),
                StringTable.BeA()
            });
            footer = StringTable.BeC();
        }
        else
        {
            title = ShrinePanel.GetName(slot.Kind);
            color = ShrinePanel.GetAccent(slot.Kind);
            hint = ShrinePanel.GetSubtitle(slot.Kind);
            lines = ShrinePanel.GetEffects(slot.Kind);
            footer = ShrinePanel.GetQuip(slot.Kind);
        }

        // The box width fits the widest line: the title at scale 1.23, and the hint, effect lines
        // and footer at 0.99.
        float textWidth = font.MeasureString(title).X * 1.23f;
        textWidth = Math.Max(textWidth, font.MeasureString(hint).X * 0.99f);
        foreach (string line in lines)
        {
            textWidth = Math.Max(textWidth, font.MeasureString(line).X * 0.99f);
        }

        textWidth = Math.Max(textWidth, font.MeasureString(footer).X * 0.99f);
        float lineStep = font.LineSpacing * 0.99f + 2f;
        int boxWidth = (int)textWidth + 28;
        // The height holds the title line plus lineStep for the hint, each effect line and the
        // footer, plus 26 px padding. For example, LineSpacing 20 and four lines give 24.6 + 21.8
        // × 6 + 26 ≈ 181.
        int boxHeight = (int)(font.LineSpacing * 1.23f + lineStep * (lines.Length + 2)) + 26;
        // The box opens 22 px right of the cursor and flips to the left side when it would come
        // within 8 px of the right edge.
        int boxX = anchor.X + 22;
        int boxY = anchor.Y - boxHeight / 2;
        if (boxX + boxWidth > viewWidth - 8)
        {
            boxX = anchor.X - boxWidth - 22;
        }

        // The box is kept 8 px clear of the top and bottom of the view.
        boxY = Math.Clamp(boxY, 8, viewHeight - boxHeight - 8);
        var box = new Rectangle(boxX, boxY, boxWidth, boxHeight);
        LootPicker.DrawVerticalGradient(spriteBatch, pixel, box, new Color(26, 22, 44), new Color(12, 10, 22), 0.97f);
        spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, box.Width, 2), color * 0.9f);
        spriteBatch.Draw(pixel, new Rectangle(box.X, box.Bottom - 2, box.Width, 2), color * 0.5f);
        spriteBatch.Draw(pixel, new Rectangle(box.X, box.Y, 2, box.Height), color * 0.35f);
        spriteBatch.Draw(pixel, new Rectangle(box.Right - 2, box.Y, 2, box.Height), color * 0.35f);
        float textY = (float)box.Y + 10f;
        spriteBatch.DrawString(font, $"{StringTable.BEu()}{row}{StringTable.ajZ()}{title}", new Vector2(box.X + 14, textY), color, 0f, Vector2.Zero, 1.23f, SpriteEffects.None, 0f);
        textY += (float)font.LineSpacing * 1.23f + 4f;
        spriteBatch.DrawString(font, hint, new Vector2(box.X + 14, textY), TextDim, 0f, Vector2.Zero, 0.99f, SpriteEffects.None, 0f);
        textY += lineStep;
        foreach (string line in lines)
        {
            spriteBatch.DrawString(font, line, new Vector2(box.X + 14, textY), TextLight, 0f, Vector2.Zero, 0.99f, SpriteEffects.None, 0f);
            textY += lineStep;
        }

        spriteBatch.DrawString(font, footer, new Vector2(box.X + 14, textY), new Color(130, 235, 150), 0f, Vector2.Zero, 0.99f, SpriteEffects.None, 0f);
    }

    private void DrawEdge(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, float alpha, bool onPath, bool active)
    {
        Vector2 delta = to - from;
        float length = delta.Length();
        // Edges shorter than one pixel have no direction and are skipped.
        if (length < 1f)
        {
            return;
        }

        Vector2 direction = delta / length;
        // The unit perpendicular is used to offset the two rails 12 px to each side of the centre
        // line.
        Vector2 normal = new Vector2(0f - direction.Y, direction.X);
        // Active edges are brightened by 25%.
        float boost = (active ? 1.25f : 1f);
        Color color = (onPath ? PathEdgeColor : EdgeColor);
        if (onPath)
        {
            // soft glow first, then the denser golden core on top
            float glowPulse = 0.5f + 0.5f * MathF.Sin(animTime * 2.6f + (from.Y + from.X) * 0.012f);
            DrawLine(spriteBatch, pixel, from, to, Gold * ((0.22f + 0.16f * glowPulse) * alpha), 52);
            DrawLine(spriteBatch, pixel, from, to, Gold * (0.3f * alpha), 34);
            DrawLine(spriteBatch, pixel, from, to, Color.Lerp(Gold, Color.White, 0.35f) * ((0.28f + 0.22f * glowPulse) * alpha), 18);
        }

        // The shadow is offset (4, 5) and drawn beneath the 26 px body.
        DrawLine(spriteBatch, pixel, from + new Vector2(4f, 5f), to + new Vector2(4f, 5f), Color.Black * (0.4f * alpha), 30);
        DrawLine(spriteBatch, pixel, from, to, color * ((onPath ? 0.95f : 0.85f) * alpha * boost), 26);
        Color railColor = (onPath ? Color.Lerp(Gold, Color.White, 0.25f) * alpha : TextDim * (0.55f * alpha * boost));
        DrawLine(spriteBatch, pixel, from + normal * 12f, to + normal * 12f, railColor, 4);
        DrawLine(spriteBatch, pixel, from - normal * 12f, to - normal * 12f, railColor, 4);
        // There is one tie per 40 px, with at least two, each centred in an equal segment. A 200
        // px edge gets five ties at t = 0.1, 0.3, 0.5, 0.7 and 0.9.
        int tieCount = Math.Max(2, (int)(length / 40f));
        Color tieColor = (onPath ? Color.Lerp(Gold, Color.White, 0.3f) : TextLight) * (0.4f * alpha * boost);
        for (int i = 0; i < tieCount; i++)
        {
            float t = (i + 0.5f) / tieCount;
            Vector2 tie = Vector2.Lerp(from, to, t);
            spriteBatch.Draw(pixel, new Rectangle((int)tie.X - 4, (int)tie.Y - 2, 8, 5), tieColor);
        }
    }

    private static void DrawShadowedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 position, float scale, Color color)
    {
        // The black copy, 1 px down and right at 80% opacity, is drawn first so the coloured text
        // lands on top.
        spriteBatch.DrawString(font, text, position + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, position, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }

    private static void DrawDiamond(SpriteBatch spriteBatch, Texture2D pixel, Point center, int radius, Color color, int thickness)
    {
        // The four corners sit radius pixels above, right of, below and left of the centre.
        Vector2 top = new Vector2(center.X, center.Y - radius);
        Vector2 right = new Vector2(center.X + radius, center.Y);
        Vector2 bottom = new Vector2(center.X, center.Y + radius);
        Vector2 left = new Vector2(center.X - radius, center.Y);
        DrawLine(spriteBatch, pixel, top, right, color, thickness);
        DrawLine(spriteBatch, pixel, right, bottom, color, thickness);
        DrawLine(spriteBatch, pixel, bottom, left, color, thickness);
        DrawLine(spriteBatch, pixel, left, top, color, thickness);
    }

    private static void DrawLine(SpriteBatch spriteBatch, Texture2D pixel, Vector2 from, Vector2 to, Color color, int thickness)
    {
        Vector2 delta = to - from;
        float length = delta.Length();
        // Segments shorter than one pixel are skipped, as in DrawEdge.
        if (!(length < 1f))
        {
            float angle = MathF.Atan2(delta.Y, delta.X);
            // Stretches the pixel texture: scale X becomes the length and scale Y the thickness,
            // rotated to the segment's angle. Origin (0, 0.5) centres the thickness on the line,
            // and these sizes are in pixels only for a 1×1 texture.
            spriteBatch.Draw(pixel, from, null, color, angle, new Vector2(0f, 0.5f), new Vector2(length, thickness), SpriteEffects.None, 0f);
        }
    }

    private static string ChapterName(int chapter)
    {
        // Chapters 1–10 have named strings; any other chapter shows its number.
        return chapter switch
        {
            1 => StringTable.aGJ(),
            2 => StringTable.aGj(),
            3 => StringTable.aGK(),
            4 => StringTable.aGk(),
            5 => StringTable.aGL(),
            6 => StringTable.atp(),
            7 => StringTable.atQ(),
            8 => StringTable.Bec(),
            9 => StringTable.BeD(),
            10 => StringTable.awl(),
            _ => chapter.ToString()
        };
    }

    // ---- layout ---------------------------------------------------------------

    // panel
    private static readonly Color PanelShade = new Color(12, 10, 22);

    private static readonly Color TextLight = new Color(200, 190, 230);

    private static readonly Color TextDim = new Color(140, 130, 170);

    private static readonly Color Gold = new Color(255, 215, 0);

    private static readonly Color MilestoneRed = new Color(255, 70, 45);

    private static readonly Color EdgeColor = new Color(60, 52, 82);

    private static readonly Color PathEdgeColor = new Color(96, 80, 34);

    // rows ahead of the current one sit higher on screen, shifted by the scroll offset
    private float RowY(int row, ref OverlayLayout layout)
    {
        // Rows after the current one sit higher on screen. For example, currentRow 12 and row 14
        // give BaseY - 360, and a positive scroll moves the whole map down.
        return layout.BaseY + (float)((currentRow - row) * RowSpacing) + scroll;
    }

    // lanes spread around the centre, slightly off for a more hand-made feel
    private float LaneX(int lane, int row, ref OverlayLayout layout)
    {
        // Lane 3 is centred. The jitter ((row × 53 + lane × 97) % 29 - 14) lies in -14..14 for
        // non-negative inputs; row 5, lane 3 gives 556 % 29 = 5, so -9. It is deterministic, so
        // nodes and their edges line up and stay put between frames.
        return (float)layout.ViewWidth / 2f + (float)((lane - 3) * layout.ColumnGap) + ((row * 53 + lane * 97) % 29 - 14);
    }

    // rows fade out near the top and bottom limits
    private float EdgeFade(float y, ref OverlayLayout layout)
    {
        float fade = 1f;
        if (y < layout.TopLimit + 40)
        {
            // The fade is linear over 40 px inside each limit and reaches zero at the limit. For
            // example, y = TopLimit + 10 gives 0.25, which is then multiplied by the overlay's
            // fade-in.
            fade = MathHelper.Clamp((y - layout.TopLimit) / 40f, 0f, 1f);
        }
        else if (y > layout.BottomLimit - 40)
        {
            fade = MathHelper.Clamp((layout.BottomLimit - y) / 40f, 0f, 1f);
        }

        return fade * layout.Alpha;
    }

    // only nodes on the current row that are reachable can be picked
    private bool IsSelectable(int row, int lane, ref OverlayLayout layout)
    {
        if (row != currentRow)
        {
            return false;
        }

        // Matches the lane against the current row's visible slots, so slots that GetSlots returns
        // but GetVisibleSlots does not are drawn yet cannot be picked.
        LevelPlanner.Slot[] nodes = layout.RowNodes;
        for (int i = 0; i < nodes.Length; i++)
        {
            if (nodes[i].Lane == lane)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Auto layout lets the runtime order the fields. The struct is rebuilt in Draw every frame and
    /// passed by ref so the helpers read this frame's values without copying it.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct OverlayLayout
    {
        public float BaseY;

        public ChoiceOverlay Owner;

        public int ViewWidth;

        public float ColumnGap;

        public int TopLimit;

        public int BottomLimit;

        public float Alpha;

        public LevelPlanner.Slot[] RowNodes;
    }
}
