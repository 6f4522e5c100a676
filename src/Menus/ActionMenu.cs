/*
 * Shows a modal overlay that applies one upgrade or action to a whole selection of buildings at
 * once. Show filters the selection and opens the overlay. Each Update prunes buildings that have
 * lost health, advances the open animation, rebuilds the actions and their layout through
 * UpdateLayout and BuildActions, and turns a fresh left click into a close, an action or a
 * dismissal. Draw only paints what the last Update computed, so entries and entryBounds must stay
 * index-aligned. Each entry's onClick re-checks every building against the player's current gold
 * before acting, then reports how many buildings it applied to.
 */
using System;
using System.Collections.Generic;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Menus;

/// <summary>
/// Overlay that applies actions to a whole group of selected buildings at once.
/// Each action shows its combined cost and the number of buildings it affects.
/// </summary>
public class ActionMenu
{
    public ActionMenu()
    {
    }

    private const float OPEN_SPEED = 4f;

    private const float OPEN_EASE = 0.3f;

    public bool IsOpen { get; private set; }

    /// <summary>
    /// Runs from 0 to 1 once the overlay opens and scales the alpha of every drawn element.
    /// </summary>
    private float openProgress;

    /// <summary>
    /// Mouse state from the previous Update, used to detect a press edge; ReportResult also reads
    /// it as the click position.
    /// </summary>
    private MouseState previousMouse;

    private SpriteFont font;

    private Texture2D pixel;

    private Rectangle closeButton;

    /// <summary>
    /// Sum of free slots across the selection, shown in the level section header.
    /// </summary>
    private int levelTotal;

    /// <summary>
    /// Unscaled panel rectangle used for hit testing; Draw may shrink a copy of it during the
    /// pop-in.
    /// </summary>
    private Rectangle panel;

    private Rectangle gridArea;

    private readonly Color accentColor = new Color(64, 132, 222);

    private readonly Color highlightColor = new Color(120, 205, 255);

    private readonly Color closeColor = new Color(30, 60, 120);

    private readonly Color panelColor = new Color(12, 18, 34);

    private readonly Color slotColor = new Color(14, 22, 44);

    private static readonly Color GoldColor = new Color(255, 210, 90);

    private const int ActionHeight = 40;

    private const int ActionSpacing = 6;

    private const int SlotSize = 58;

    private const int GridRows = 3;

    /// <summary>
    /// Only buildings that passed Show's filter and still have health are kept here.
    /// </summary>
    private readonly List<Building> selected = new List<Building>();

    private string typeName = StringTable.t();

    /// <summary>
    /// Starts well above the 0.3 s pop-in window, so no scale animation plays until Show resets it
    /// to 0.
    /// </summary>
    private float animationTime = 99f;

    /// <summary>
    /// Rebuilt on every Update; entryBounds holds the rectangle for the entry at the same index.
    /// </summary>
    private readonly List<MenuEntry> entries = new List<MenuEntry>();

    private readonly List<Rectangle> entryBounds = new List<Rectangle>();

    private static readonly Color UnaffordableColor = new Color(220, 120, 120);

    /// <summary>
    /// Index of the first level entry, or -1 when BuildActions adds no level section; layout leaves
    /// a 30-pixel gap above it for the header.
    /// </summary>
    private int levelSectionIndex = -1;

    public void Show(List<Building> buildings)
    {
        // Clearing first means an empty or fully filtered list leaves the selection empty. If the
        // overlay was already open, the next Update then hides it.
        selected.Clear();
        if (buildings != null)
        {
            foreach (Building building in buildings)
            {
                if (building != null && building.HasHealth() && !building.IsMoving)
                {
                    selected.Add(building);
                }
            }
        }

        // Nothing qualified, so the overlay does not open and IsOpen keeps its previous value.
        if (selected.Count == 0)
        {
            return;
        }

        // The first building's Kind names the whole group, so the title, the restricted check and
        // the result messages all assume the selection is one kind.
        typeName = selected[0].Kind;
        IsOpen = true;
        openProgress = 0f;
        animationTime = 0f;
        // Seeding the mouse state here keeps the click that opened the menu from counting as a new
        // press on the first Update.
        previousMouse = ScaledMouse.GetScaledState();
    }

    public void Hide()
    {
        IsOpen = false;
    }

    public bool ContainsPoint(Point point)
    {
        return IsOpen && panel.Contains(point);
    }

    public void Update(GameTime gameTime)
    {
        if (!IsOpen)
        {
            return;
        }

        // Buildings can lose health while the overlay is open, so they are dropped every frame
        // before layout and actions are rebuilt.
        selected.RemoveAll((Building building) => building == null || !building.HasHealth());
        if (selected.Count == 0)
        {
            Hide();
            return;
        }

        float elapsed = (float)gameTime.ElapsedGameTime.TotalSeconds;
        // Advances at 4 units per second, so the fade-in completes in 0.25 s and then stays at 1.
        openProgress = Math.Min(1f, openProgress + 4f * elapsed);
        animationTime += elapsed;
        // The layout, and with it every entry's cost and count, is recomputed each frame so the
        // menu tracks gold and building state.
        UpdateLayout();
        MouseState mouse = ScaledMouse.GetScaledState();
        // Only a press edge counts: the button must be down now and up on the previous frame.
        bool clicked = mouse.LeftButton == ButtonState.Pressed &&
                       previousMouse.LeftButton == ButtonState.Released;
        previousMouse = mouse;
        if (!clicked)
        {
            return;
        }

        Point position = mouse.Position;
        // The close button sits inside the panel, so it is tested before the entries and the
        // outside-click check.
        if (closeButton.Contains(position))
        {
            AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
            Hide();
            return;
        }

        for (int index = 0;
             index < entries.Count;
             index++)
        {
            MenuEntry entry;
            if (entryBounds[index].Contains(position))
            {
                entry = entries[index];
                // A click on a disabled entry is consumed without closing the menu.
                if (entry.count <= 0 || entry.onClick == null)
                {
                    return;
                }

                entry.onClick();
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 1f, null, null, 5000f);
                return;
            }
        }

        // A click inside the panel that misses every entry does nothing; only a click outside
        // closes the overlay.
        if (!panel.Contains(position))
        {
            Hide();
        }
    }

    /// <summary>
    /// Computes the panel, grid and entry rectangles from the viewport. It calls BuildActions first
    /// because the panel height depends on the entry count.
    /// </summary>
    private void UpdateLayout()
    {
        Viewport viewport = GameSession.GetScreenViewport();
        ArtCatalog art = GameSession.GetInstance().textures;
        BuildActions(art);
        // The grid shows at most three rows. With a 1280-wide viewport, the panel is 560 wide and
        // GridColumns gives 8, so up to 24 slots are shown.
        int shown = Math.Min(selected.Count, GridColumns() * GridRows);
        int columns = GridColumns();
        // Each grid row is 64 pixels (a 58-pixel slot plus spacing). Ten buildings across 8
        // columns need 2 rows, giving 128.
        int gridHeight = (int)Math.Ceiling(shown / (float)columns) * 64;
        int actionsHeight = 0;
        int width;
        int height;
        int rowY;
        for (int index = 0;
             index < entries.Count;
             index++)
        {
            if (index == levelSectionIndex)
            {
                actionsHeight += 30;
            }

            actionsHeight += ActionHeight + ActionSpacing;
        }

        // Capped at 560 wide, with a 20-pixel margin each side on small screens; GridColumns
        // repeats this width formula, so the two must change together.
        width = Math.Min(
            400 + 160,
            viewport.Width - 40);
        // The 60 and 56 reserve space for the header and the bottom margin. The total is capped to
        // the viewport less 40, so on short screens the entry rows can run past the panel bottom.
        height = Math.Min(
            60 + gridHeight + 10 + actionsHeight + 56,
            viewport.Height - 40);
        panel = new Rectangle((viewport.Width - width) / 2,
            (viewport.Height - height) / 2, width, height);
        gridArea = new Rectangle(panel.X + 16,
            panel.Y + 52, panel.Width - 32, gridHeight);
        entryBounds.Clear();
        // Entry rows start 10 pixels below the grid and repeat the same 30-pixel gap before the
        // level section used in the height sum above.
        rowY = gridArea.Bottom + 10;
        for (int index = 0;
             index < entries.Count;
             index++)
        {
            if (index == levelSectionIndex)
            {
                rowY += 30;
            }

            entryBounds.Add(new Rectangle(panel.X + 16, rowY, panel.Width - 32, ActionHeight));
            rowY += ActionHeight + ActionSpacing;
        }

        closeButton = new Rectangle(panel.Right - 40, panel.Y + 10, 30, 30);
    }

    /// <summary>
    /// Fits 64-pixel columns into the panel width minus 16 pixels of padding per side. A 560-wide
    /// panel gives (560 - 32) / 64 = 8, and the result is never below 1.
    /// </summary>
    private int GridColumns()
    {
        return Math.Max(1,
            (Math.Min(
                 400 + 160,
                 GameSession.GetScreenViewport().Width - 40) - 16 * 2) /
            64);
    }

    /// <summary>
    /// Rebuilds the entry list for the current selection. The type actions come first, then an
    /// optional special-attack entry and an optional level section, all gated on the first
    /// building's state.
    /// </summary>
    private void BuildActions(ArtCatalog art)
    {
        long totalCost;
        int count;
        entries.Clear();
        levelSectionIndex = -1;
        GameSession session = GameSession.GetInstance();
        // For the two kinds matched here, the second type action (the damage upgrade) is left out.
        bool restricted = typeName == StringTable.Ek() ||
                          typeName == StringTable.EL();
        AddTypeAction(StringTable.azv(), art?.GetSprite11(),
            Color.LimeGreen,
            (Building building) => true,
            (Building building) => 2000,
            (Building building, bool flag) => building.UpgradeFirepower(false, flag),
            StringTable.ayx());
        if (!restricted)
        {
            // The cost grows with each building's DamageLevel: a building at level 3 costs 2000 +
            // 3 * 200 = 2600.
            AddTypeAction(StringTable.azW(), art?.GetSprite10(),
                Color.OrangeRed,
                (Building building) => true,
                (Building building) => 2000 + building.DamageLevel * 200,
                (Building building, bool flag) => building.UpgradeDamage(false, flag),
                StringTable.Do());
        }

        AddTypeAction(StringTable.azw(), art?.GetSprite14(), Color.Crimson,
            (Building building) => true,
            (Building building) => 750,
            (Building building, bool flag) => building.UpgradeSpeed(false, flag),
            StringTable.aFC());
        // The range action appears only when the session has no heavy shield and the first
        // building is not disabled. Per building, it applies only while EnhanceCount is below 10.
        if (!session.HasHeavyShield() && !selected[0].IsDisabled)
        {
            AddTypeAction(StringTable.azX(), art?.GetSprite09(),
                Color.Cyan,
                (Building building) => building.EnhanceCount < 10,
                (Building building) => 500,
                (Building building, bool flag) => building.UpgradeRange(false, flag),
                StringTable.aIg());
        }

        // The count and total cost cover only buildings still under their level limit. The cost
        // per building comes from CostFor.
        if (selected[0].HasSpecialAttack)
        {
            totalCost = 0;
            count = 0;
            foreach (Building building in selected)
            {
                if (IsBelowLimit(building))
                {
                    totalCost += CostFor(building);
                    count++;
                }
            }

            entries.Add(new MenuEntry
            {
                Label = StringTable.azx(),
                icon = art?.GetTexture472(),
                accent = Color.Gold,
                cost = totalCost,
                count = count,
                onClick = () =>
                {
                    int used = 0;
                    foreach (Building building in selected)
                    {
                        // Each building is re-checked for the limit and for affordability against
                        // live gold. It is counted only when TryRunAction succeeds.
                        if (!IsBelowLimit(building) ||
                            GameSession.GetInstance().LocalPlayer.Gold < CostFor(building) ||
                            !building.TryRunAction(false, false))
                        {
                            continue;
                        }

                        used++;
                        // When a dialog is active, it is notified about every building that ran
                        // the action.
                        if (GameSession.GetInstance().ActiveDialog != null)
                        {
                            GameSession.GetInstance().ActiveDialog.SendObjectTag(building.TilePoint(),
                                StringTable.eF(),
                                building.CurrentIndex);
                        }
                    }

                    ReportResult(StringTable.eF(), used);
                }
            });
        }

        // The level section needs the first building to be able to act and the session to have
        // neither a board nor an active layout.
        if (selected[0].CanAct() && !session.HasBoard() && !session.HasActiveLayout())
        {
            levelTotal = 0;
            foreach (Building building in selected)
            {
                levelTotal += building.GetFreeSlots();
            }

            // Recorded before the seven level entries are appended, so it points at the first of
            // them.
            levelSectionIndex = entries.Count;
            for (int level = 0; level < 7; level++)
            {
                // Copying the loop variable gives each onClick closure its own level. Capturing
                // the loop variable directly would leave every closure seeing the final value.
                int targetLevel = level;
                // This counts buildings with any free slot, so all seven level entries show the
                // same count.
                int leveledCount = 0;
                foreach (Building building in selected)
                {
                    if (building.GetFreeSlots() > 0)
                    {
                        leveledCount++;
                    }
                }

                // Level entries cost nothing and are marked special, which changes how Draw
                // colours them and formats their text.
                entries.Add(new MenuEntry
                {
                    Label = Presets.PrimaryLabels[level],
                    icon = null,
                    accent = highlightColor,
                    cost = 0,
                    count = leveledCount,
                    isSpecial = true,
                    onClick = () =>
                    {
                        foreach (Building building in selected)
                        {
                            building.TryAddOne(targetLevel, false);
                        }
                    }
                });
            }
        }

        // A local function lets the lambda above capture session; the cost is fixed by the
        // building's Kind.
        int CostFor(Building building)
        {
            if (building.Kind == StringTable.ee())
            {
                return 5000;
            }

            if (building.Kind == StringTable.eT())
            {
                return session.MaxSpawnInterval;
            }

            return 1000;
        }
    }

    /// <summary>
    /// Adds one entry whose count and total cost cover the buildings canApply accepts. Its onClick
    /// applies the effect with the flag set to true to each accepted building the player can afford
    /// at that moment.
    /// </summary>
    private void AddTypeAction(string label, Texture2D icon, Color accent,
        Func<Building, bool> canApply, Func<Building, int> getCost,
        Action<Building, bool> applyEffect, string resultLabel)
    {
        long totalCost;
        int count;
        totalCost = 0;
        count = 0;
        foreach (Building building in selected)
        {
            if (canApply(building))
            {
                // Costs are summed into a long so that large selections of expensive actions
                // cannot overflow the total.
                totalCost += getCost(building);
                count++;
            }
        }

        entries.Add(new MenuEntry
        {
            Label = label,
            icon = icon,
            accent = accent,
            cost = totalCost,
            count = count,
            onClick = () =>
            {
                int applied = 0;
                foreach (Building building in selected)
                {
                    // Gold is compared per building, not against the total. Gold is reread each
                    // time, so if applyEffect spends gold, later buildings see the reduced balance
                    // and the run can stop partway.
                    if (canApply(building) &&
                        GameSession.GetInstance().LocalPlayer.Gold >= getCost(building))
                    {
                        applyEffect(building, true);
                        applied++;
                    }
                }

                ReportResult(resultLabel, applied);
            }
        });
    }

    /// <summary>
    /// Two kinds are capped at Level2 below 5; every other kind is allowed up to 99.
    /// </summary>
    internal static bool IsBelowLimit(Building building)
    {
        return
            building.Level2 < (building.Kind == StringTable.fH() ||
                            building.Kind == StringTable.ahH()
                ? 5
                : 100);
    }

    /// <summary>
    /// Posts a chat message and a floating text for a completed group action. It does nothing when
    /// no building was affected.
    /// </summary>
    private void ReportResult(string label, int count)
    {
        if (count <= 0)
        {
            return;
        }

        GameSession.GetInstance().Messages.Add(
            StringTable.azY() + label + StringTable.azy() + count + StringTable.aUK() + typeName +
            StringTable.BL());
        // MessageTimes receives a 0 entry alongside each Messages message.
        GameSession.GetInstance().MessageTimes.Add(0f);
        // previousMouse was updated before the click was handled, so this is where the user
        // clicked.
        Vector2 position = new Vector2(previousMouse.X, previousMouse.Y);
        FloatingTextManager.Show(StringTable.azZ(),
            StringTable.bm() + label + StringTable.azz() + count,
            position, Color.LimeGreen, false, false, null, false, true, 1f, false, 0f);
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        if (!IsOpen)
        {
            return;
        }

        // The font and pixel texture are fetched lazily on the first Draw. If either is still
        // unavailable, nothing is drawn that frame.
        if (font == null)
        {
            font = GameSession.GetInstance().Font;
        }

        if (pixel == null)
        {
            pixel = GameSession.GetInstance().textures.GetTexture01();
        }

        if (font == null || pixel == null)
        {
            return;
        }

        Viewport viewport = GameSession.GetScreenViewport();
        spriteBatch.Draw(pixel, new Rectangle(0, 0, viewport.Width,
            viewport.Height), Color.Black * (0.7f * openProgress));
        Rectangle bounds = panel;
        // During the first 0.3 s the panel grows from 92% with a back-out curve. Here t runs from
        // -1 to 0, so scale starts at 0.92, reaches 1.0 at the end, and overshoots slightly in
        // between (about 1.007 at t = -0.5). Only the backdrop is scaled; text and entries stay at
        // their layout positions.
        if (animationTime < 0.3f)
        {
            float t = animationTime / 0.3f - 1f;
            float scale = 0.92f +
                          0.08f * (1f + 2.70158f * t * t * t + 1.70158f * t * t);
            int scaledWidth = (int)(bounds.Width * scale);
            int scaledHeight = (int)(bounds.Height * scale);
            bounds = new Rectangle(bounds.Center.X - scaledWidth / 2,
                bounds.Center.Y - scaledHeight / 2, scaledWidth, scaledHeight);
        }

        Rectangle glow = bounds;
        glow.Inflate(6, 6);
        // A faint glow 6 pixels wider on every side than the panel, drawn underneath it.
        spriteBatch.Draw(pixel, glow, accentColor * (0.2f * openProgress));
        spriteBatch.Draw(pixel, bounds, panelColor * openProgress);
        spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width,
            44), accentColor * (0.1f * openProgress));
        spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y + 44,
            bounds.Width, 2), accentColor * (0.5f * openProgress));
        DrawBorder(spriteBatch, bounds, accentColor * (0.8f * openProgress));
        string title = StringTable.BAA() + typeName.ToUpperInvariant() +
                       StringTable.azz() + selected.Count;
        spriteBatch.DrawString(font, title,
            new Vector2(bounds.X + 16 + 1, bounds.Y + 12 + 1),
            Color.Black * (0.8f * openProgress), 0f, Vector2.Zero,
            0.85f, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, title,
            new Vector2(bounds.X + 16, bounds.Y + 12),
            highlightColor * openProgress, 0f, Vector2.Zero, 0.85f,
            SpriteEffects.None, 0f);
        // The close button uses its unscaled layout rectangle, matching the hit test in Update.
        bool closeHovered = closeButton.Contains(ScaledMouse.GetScaledState().Position);
        spriteBatch.Draw(pixel, closeButton,
            (closeHovered ? new Color(120, 40, 40) : closeColor) * openProgress);
        DrawCentered(spriteBatch, StringTable.awl(), closeButton,
            Color.White * openProgress, 0.8f);
        DrawGrid(spriteBatch);
        MouseState mouse = ScaledMouse.GetScaledState();
        long gold = GameSession.GetInstance().LocalPlayer.Gold;
        for (int index = 0; index < entries.Count; index++)
        {
            MenuEntry entry;
            Rectangle rect;
            bool hovered;
            bool affordable;
            float fade;
            int textX;
            Vector2 labelPosition;
            string costText;
            Color costColor;
            Vector2 costSize;
            Vector2 costPosition;
            // The header is drawn 27 pixels above the first level entry, inside the 30-pixel gap
            // that layout reserved. It turns gold when any free slots exist.
            if (index == levelSectionIndex)
            {
                Rectangle first = entryBounds[index];
                string header =
                    StringTable.BAa() +
                    levelTotal +
                    StringTable.BAB();
                spriteBatch.DrawString(font, header,
                    new Vector2(first.X + 1,
                        first.Y - 27 + 1),
                    Color.Black * (0.8f * openProgress), 0f, Vector2.Zero,
                    0.7f,
                    SpriteEffects.None, 0f);
                spriteBatch.DrawString(font, header, new Vector2(first.X,
                        first.Y - 27),
                    (levelTotal > 0 ? GoldColor : highlightColor) * openProgress,
                    0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
            }

            entry = entries[index];
            rect = entryBounds[index];
            // Entries that affect no building are dimmed to 35% and never show hover, matching the
            // click rule in Update.
            bool disabled = entry.count <= 0;
            hovered = !disabled && rect.Contains(mouse.Position);
            // Special entries are always treated as affordable. Others are affordable when current
            // gold covers the combined cost.
            affordable = entry.isSpecial || !(gold < entry.cost);
            spriteBatch.Draw(pixel,
                new Rectangle(rect.X - 1, rect.Y - 1, rect.Width + 2,
                    rect.Height + 2), (hovered ? entry.accent : accentColor * 0.6f) * openProgress);
            spriteBatch.Draw(pixel, rect,
                (hovered ? new Color(22, 34, 64) : slotColor) * openProgress);
            if (hovered)
            {
                spriteBatch.Draw(pixel, rect, entry.accent * (0.1f * openProgress));
            }

            fade = disabled ? 0.35f : 1f;
            textX = rect.X + 10;
            if (entry.icon != null)
            {
                int iconSize = rect.Height - 12;
                spriteBatch.Draw(entry.icon,
                    new Rectangle(textX, rect.Y + 6, iconSize, iconSize),
                    Color.White * (openProgress * fade));
                textX += iconSize + 8;
            }

            labelPosition = new Vector2(textX,
                rect.Y + (rect.Height - font.LineSpacing * 0.8f) / 2f);
            spriteBatch.DrawString(font, entry.Label,
                labelPosition + new Vector2(1f, 1f), Color.Black * (0.8f * openProgress * fade),
                0f, Vector2.Zero,
                0.8f,
                SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, entry.Label, labelPosition,
                Color.White * (openProgress * fade), 0f,
                Vector2.Zero,
                0.8f,
                SpriteEffects.None, 0f);
            string text;
            if (!disabled)
            {
                // Special entries show only their count, other enabled entries show the formatted
                // total cost plus the count, and disabled ones show a fixed label.
                text = entry.isSpecial
                    ? StringTable.BAC() +
                      entry.count + StringTable.cd()
                    : entry.cost.ToString(StringTable.DO()) + StringTable.BAb() + entry.count + StringTable.cd();
            }
            else
            {
                text = StringTable.aYI();
            }

            costText = text;
            // Colour precedence: disabled is grey, special is gold, then affordable versus
            // unaffordable.
            costColor = disabled ? Color.Gray : entry.isSpecial ? GoldColor :
                affordable ? highlightColor : UnaffordableColor;
            // The text is right-aligned with a 10-pixel margin and vertically centred in the row
            // at 75% scale.
            costSize = font.MeasureString(costText) * 0.75f;
            costPosition = new Vector2(
                rect.Right - costSize.X - 10f,
                rect.Y + (rect.Height - costSize.Y) / 2f);
            spriteBatch.DrawString(font, costText,
                costPosition + new Vector2(1f, 1f), Color.Black * (0.8f * openProgress),
                0f,
                Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, costText, costPosition, costColor * openProgress,
                0f,
                Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Draws up to three rows of 58-pixel slots on a 64-pixel pitch. Each slot shows the building's
    /// sprite and its Level2 in the bottom-right corner.
    /// </summary>
    private void DrawGrid(SpriteBatch spriteBatch)
    {
        int columns = GridColumns();
        int capacity = columns * GridRows;
        int shown = Math.Min(selected.Count, capacity);
        for (int index = 0; index < shown; index++)
        {
            int x = gridArea.X + index % columns * 64;
            int y = gridArea.Y + index / columns * 64;
            Rectangle slot = new Rectangle(x, y, SlotSize,
                SlotSize);
            spriteBatch.Draw(pixel,
                new Rectangle(slot.X - 1, slot.Y - 1, slot.Width + 2,
                    slot.Height + 2), accentColor * (0.6f * openProgress));
            spriteBatch.Draw(pixel, slot, slotColor * openProgress);
            Building building = selected[index];
            // When the selection overflows, the last slot shows a count in place of a building.
            // That slot itself hides one building, hence the +1: 30 selected with 24 slots shows
            // 7, matching the 7 buildings not drawn.
            if (index == capacity - 1 && selected.Count > capacity)
            {
                DrawCentered(spriteBatch,
                    StringTable.bm() +
                    (selected.Count - capacity +
                     1),
                    slot, highlightColor * openProgress,
                    0.8f);
                continue;
            }

            if (building.Sprite != null)
            {
                // Fits the sprite inside the slot less 3 pixels per side while keeping its aspect
                // ratio. A 104x52 sprite in a 58 slot scales by 0.5 to 52x26.
                float scale =
                    Math.Min(
                        (slot.Width - 6) /
                        (float)building.Sprite.Width,
                        (slot.Height - 6) /
                        (float)building.Sprite.Height);
                int width =
                    (int)(building.Sprite.Width * scale);
                int height = (int)(building.Sprite.Height *
                                   scale);
                spriteBatch.Draw(building.Sprite,
                    new Rectangle(slot.Center.X - width / 2,
                        slot.Center.Y - height / 2,
                        width, height), Color.White * openProgress);
            }

            string levelText = building.Level2.ToString();
            Vector2 textSize = font.MeasureString(levelText) * 0.55f;
            Vector2 textPosition = new Vector2(
                slot.Right - textSize.X - 3f,
                slot.Bottom - textSize.Y - 2f);
            spriteBatch.DrawString(font, levelText,
                textPosition + new Vector2(1f, 1f), Color.Black * (0.85f * openProgress),
                0f,
                Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, levelText, textPosition, GoldColor * openProgress, 0f,
                Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Draws a 2-pixel frame inside the rectangle's edges, so the frame does not enlarge it.
    /// </summary>
    private void DrawBorder(SpriteBatch spriteBatch, Rectangle rect,
        Color color)
    {
        spriteBatch.Draw(pixel,
            new Rectangle(rect.X, rect.Y, rect.Width, 2), color);
        spriteBatch.Draw(pixel,
            new Rectangle(rect.X, rect.Bottom - 2,
                rect.Width, 2), color);
        spriteBatch.Draw(pixel,
            new Rectangle(rect.X, rect.Y, 2, rect.Height),
            color);
        spriteBatch.Draw(pixel,
            new Rectangle(rect.Right - 2, rect.Y,
                2, rect.Height), color);
    }

    /// <summary>
    /// Centres scaled text in a rectangle, with a one-pixel black shadow drawn first.
    /// </summary>
    private void DrawCentered(SpriteBatch spriteBatch, string text,
        Rectangle rect, Color color,
        float scale)
    {
        Vector2 size = font.MeasureString(text) * scale;
        Vector2 position = new Vector2(
            rect.Center.X - size.X / 2f,
            rect.Center.Y - size.Y / 2f);
        spriteBatch.DrawString(font, text,
            position + new Vector2(1f, 1f), Color.Black * 0.8f,
            0f, Vector2.Zero,
            scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, position, color, 0f,
            Vector2.Zero, scale,
            SpriteEffects.None, 0f);
    }

    /// <summary>
    /// One action row. The count is the number of buildings the action would affect, and a count of
    /// zero or less disables the row. The cost is the summed cost, and isSpecial marks level
    /// entries, which are free and always drawn as affordable.
    /// </summary>
    private struct MenuEntry
    {
        public string Label;
        public Texture2D icon;
        public Color accent;
        public long cost;
        public int count;
        public Action onClick;
        public bool isSpecial;
    }
}
