/*
 * Shows a modal panel for one HeroUnit. The left column holds the hero's stats and upgrades; the
 * right holds its loadout of up to four ItemDefinitions, the local player's 50-slot item grid, and
 * a button that hides the panel. Open stores the hero and makes the panel visible, and Update and
 * Draw return at once while it is hidden or has no hero. Draw lays the panel out each frame,
 * recording slot rectangles in _hits and the button rectangle in _savePageBounds. The next Update
 * reads those to turn a left-click on the button into Close, or a right-click on a slot into a
 * move between loadout and grid.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using App.Strings;
using Core;
using Effects2;
using Hud;
using Items;
using ItemDefinition = Items.ItemDefinition;

namespace Menus;

internal class DeckBuilderDialog
{
    /// <summary>
    /// Seconds after Open during which clicks are ignored, so the click that opened the panel
    /// cannot also act inside it.
    /// </summary>
    private const float CloseDelay = 0.2f;
    /// <summary>
    /// Matches the 10 by 5 grid drawn in Draw, so every inventory entry up to this count has a
    /// visible slot.
    /// </summary>
    private const int InventoryCapacity = 50;
    /// <summary>
    /// Both the number of loadout slots drawn and the most items Units may hold after a right-click
    /// move.
    /// </summary>
    private const int LoadoutSize = 4;

    private static readonly Color DevValueColor = new Color(200, 190, 230);
    private static readonly Color MutedColor = new Color(140, 130, 170);
    private static readonly Color GoldColor = new Color(255, 215, 0);
    private static readonly Color BloodColor = new Color(220, 60, 45);

    private HeroUnit _showingFor;
    private bool _visible;
    private float _uptime;
    private MouseState _prevMouse;
    private string _toast = StringTable.t();
    private float _toastTTL;
    /// <summary>
    /// Rebuilt by every visible Draw and read by the following Update, so clicks are tested against
    /// the layout last drawn. InLoadout tells Update which direction a right-click moves the item.
    /// </summary>
    private readonly List<(Rectangle Bounds, ItemDefinition Item, bool InLoadout)> _hits = new();
    /// <summary>
    /// Stays an empty default rectangle until the first Draw, so a click before then cannot close
    /// the panel.
    /// </summary>
    private Rectangle _savePageBounds;

    public bool IsOpen
    {
        get => _visible;
    }

    /// <summary>
    /// A null hero leaves the panel's state unchanged. Resetting _uptime restarts the CloseDelay
    /// window on every open.
    /// </summary>
    public void Open(HeroUnit character)
    {
        if (character is null) return;
        _showingFor = character;
        _visible = true;
        _uptime = 0f;
        _toast = StringTable.t();
        // Taking the current mouse as the previous state means a button already held when the
        // panel opens does not count as a new press.
        _prevMouse = ScaledMouse.GetScaledState();
        AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 0.8f, null, null, 5000f);
    }

    public void Close() => _visible = false;

    /// <summary>
    /// Replaces any message still showing and gives it 2.5 seconds; Update counts the time down and
    /// Draw shows the text only while it is above zero.
    /// </summary>
    private void Toast(string text) { _toast = text; _toastTTL = 2.5f; }

    /// <summary>
    /// True only while the screen is in Battle state and its phase is anything other than Idle.
    /// Update then refuses every move, and Draw changes the loadout header's text and colour.
    /// </summary>
    private static bool TryPickUpToStart(BattleScreen screen)
        => screen.State == BattleScreen.ScreenState.Battle && !(screen.Phase == BattleScreen.ScreenPhase.Idle);

    /// <summary>
    /// Handles one press per call: the button first, then at most one right-clicked slot, with each
    /// refusal shown as a toast.
    /// </summary>
    public void Update(GameTime gameTime, BattleScreen screen)
    {
        if (!_visible || _showingFor is null)
            return;

        float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
        _uptime += dt;
        if (_toastTTL > 0f) _toastTTL -= dt;

        MouseState mouse = ScaledMouse.GetScaledState();
        // A press counts only on the frame the button goes from released to pressed, so holding it
        // does not repeat the action.
        bool clicked = mouse.LeftButton == ButtonState.Pressed && _prevMouse.LeftButton == ButtonState.Released;
        bool rightClicked = mouse.RightButton == ButtonState.Pressed && _prevMouse.RightButton == ButtonState.Released;
        _prevMouse = mouse;

        // _prevMouse is already updated above, so a press made during the delay is not replayed
        // once the delay ends.
        if (_uptime < CloseDelay)
            return;

        if (clicked && _savePageBounds.Contains(mouse.Position))
        {
            Close();
            return;
        }

        if (rightClicked)
        {
            // Only the first matching rectangle is handled, and every branch returns, so a single
            // right-click moves at most one item.
            foreach ((Rectangle bounds, ItemDefinition item, bool inLoadout) in _hits)
            {
                if (item is null || !bounds.Contains(mouse.Position)) continue;
                if (TryPickUpToStart(screen))
                {
                    Toast(StringTable.aXi());
                    return;
                }
                List<IItem> inventory = GameSession.GetInstance().LocalPlayer.Items;
                if (inLoadout)
                {
                    // Moving out of the loadout is refused when the player's list already holds 50
                    // entries; nothing is changed and no sound plays.
                    if (inventory.Count >= InventoryCapacity)
                    {
                        Toast(StringTable.aXJ());
                        return;
                    }
                    // Each move takes the item from one list before adding it to the other, then
                    // calls Power on the hero so it runs after the loadout changes.
                    _showingFor.Units.Remove(item);
                    inventory.Add((IItem)item);
                    _showingFor.Power();
                    Toast(StringTable.aXj() + item.Name + StringTable.BL());
                }
                else
                {
                    // An item with HasTag may be taken out of the loadout but never put into it.
                    if (item.HasTag)
                    {
                        Toast(StringTable.aXK());
                        return;
                    }
                    // With four items already in Units, the move is refused and the toast includes
                    // LoadoutSize.
                    if (_showingFor.Units.Count >= LoadoutSize)
                    {
                        Toast($"{_showingFor.Title}{StringTable.aXk()}{LoadoutSize}{StringTable.im()}");
                        return;
                    }
                    inventory.Remove((IItem)item);
                    _showingFor.Units.Add(item);
                    _showingFor.Power();
                    Toast(StringTable.aXL() + item.Name + StringTable.BL());
                }
                AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect24(), 0.8f, null, null, 5000f);
                return;
            }
        }
    }

    /// <summary>
    /// The DrawContext is filled step by step and passed by ref to Stat, which advances CursorY
    /// down the left column.
    /// </summary>
    public void Draw(SpriteBatch spriteBatch, BattleScreen screen)
    {
        DrawContext the = default;
        the.Batch = spriteBatch;

        if (!_visible || _showingFor is null)
            return;

        GameSession session = GameSession.GetInstance();
        Texture2D px = session.textures?.GetTexture01();
        the.Font = session.Font;
        if (px is null || the.Font is null) return;

        int w = session.ScreenWidth;
        int h = session.ScreenHeight;
        Point mousePos = ScaledMouse.GetScaledState().Position;
        // Cleared only after the visibility and resource checks, so a skipped frame keeps the
        // previous hit list.
        _hits.Clear();

        the.Batch.Draw(px, new Rectangle(0, 0, w, h), Color.Black * 0.6f);

        // Capped at 1040 by 620 with at least 30 pixels of margin per side, then centred. For
        // example, a width of 800 gives a panel 740 wide starting at X 30.
        int panelW = Math.Min(1040, w - 60);
        int panelH = Math.Min(620, h - 60);
        the.Bounds = new Rectangle((w - panelW) / 2, (h - panelH) / 2, panelW, panelH);
        LootPicker.DrawVerticalGradient(the.Batch, px, the.Bounds, new Color(26, 22, 44), new Color(10, 8, 18), 0.97f);
        the.Batch.Draw(px, new Rectangle(the.Bounds.X, the.Bounds.Y, the.Bounds.Width, 3), GoldColor * 0.9f);
        the.Batch.Draw(px, new Rectangle(the.Bounds.X, the.Bounds.Bottom - 3, the.Bounds.Width, 3), GoldColor * 0.45f);
        the.Batch.Draw(px, new Rectangle(the.Bounds.X, the.Bounds.Y, 2, the.Bounds.Height), GoldColor * 0.3f);
        the.Batch.Draw(px, new Rectangle(the.Bounds.Right - 2, the.Bounds.Y, 2, the.Bounds.Height), GoldColor * 0.3f);

        the.PanelWidth = 330;
        DrawShadowedText(the.Batch, the.Font, $"{_showingFor.Title}{StringTable.aXl()}{_showingFor.Tier}", new Vector2(the.Bounds.X + 24, the.Bounds.Y + 16), 1.1f, GoldColor);
        _showingFor.Items?.Draw(the.Batch, new Vector2(the.Bounds.X + the.PanelWidth / 2 + 10, the.Bounds.Y + 180), 280f, Color.White, 1f);

        // Stat rows start 310 pixels below the panel top, below the hero drawing, and each row or
        // warning line moves the cursor down.
        the.CursorY = the.Bounds.Y + 310;
        string devP = StringTable.Fh(), devS = $"{_showingFor.Combo}{StringTable.cp()}{_showingFor.Damage}";
        Stat(devP, devS, DevValueColor, ref the);
        Stat(StringTable.Em(), $"{(long)_showingFor.BasePower}", DevValueColor, ref the);
        // DamageReduction is scaled by 100 and truncated, so 0.357 is shown as 35.
        string p1 = StringTable.EM(), s1 = $"{_showingFor.Armor}{StringTable.fG()}{(int)(((Combatant)_showingFor).DamageReduction() * 100f)}{StringTable.Fj()}";
        Stat(p1, s1, DevValueColor, ref the);
        string p2 = StringTable.aFC(), s2 = $"{(int)(_showingFor.CritChance * 100f)}{StringTable.Dq()}";
        Stat(p2, s2, DevValueColor, ref the);
        Stat(StringTable.aXM(), $"{_showingFor.Evasion}", DevValueColor, ref the);
        string p3 = StringTable.aXm(), s3 = $"{StringTable.bm()}{(int)(_showingFor.Multiplier * 100f)}{StringTable.Dq()}";
        Stat(p3, s3, DevValueColor, ref the);
        if (_showingFor.IsDirty)
        {
            DrawShadowedText(the.Batch, the.Font, StringTable.aXN(), new Vector2(the.Bounds.X + 30, the.CursorY), 0.85f, BloodColor);
            the.CursorY += 26f;
        }
        if (!_showingFor.AutoBoost)
        {
            DrawShadowedText(the.Batch, the.Font, StringTable.cP(), new Vector2(the.Bounds.X + 30, the.CursorY), 0.9f, BloodColor);
            the.CursorY += 26f;
        }
        the.CursorY += 8f;

        DrawShadowedText(the.Batch, the.Font, StringTable.aXn(), new Vector2(the.Bounds.X + 30, the.CursorY), 0.72f, GoldColor * 0.85f);
        the.CursorY += 22f;
        foreach (HeroDefinition upgrade in _showingFor.Upgrades)
        {
            DrawShadowedText(the.Batch, the.Font, $"{upgrade.Description}{StringTable.cg()}{upgrade.Level}{StringTable.cd()}",
                new Vector2(the.Bounds.X + 36, the.CursorY), 0.62f, MutedColor);
            the.CursorY += 19f;
        }

        the.Batch.Draw(px, new Rectangle(the.Bounds.X + the.PanelWidth + 10, the.Bounds.Y + 14, 2, the.Bounds.Height - 28), GoldColor * 0.25f);

        int inventoryX = the.Bounds.X + the.PanelWidth + 30;
        // The same check Update uses, drawn here so the header marks when moves are refused.
        bool showingInventory = TryPickUpToStart(screen);
        string invHeaderText = $"{StringTable.aXO()}{_showingFor.Units.Count}{StringTable.cp()}{LoadoutSize}{StringTable.cd()}" + (showingInventory ? StringTable.aXo() : StringTable.t());
        DrawShadowedText(the.Batch, the.Font, invHeaderText, new Vector2(inventoryX, the.Bounds.Y + 16), 0.85f, showingInventory ? BloodColor : GoldColor);

        const int charSlot = 68, charGap = 12;
        List<ItemDefinition> rows = _showingFor.Units;
        // Empty loadout slots are drawn but get no hit entry, so right-clicks on them do nothing.
        for (int i = 0; i < LoadoutSize; i++)
        {
            Rectangle cr = new Rectangle(inventoryX + i * (charSlot + charGap), the.Bounds.Y + 46, charSlot, charSlot);
            ItemDefinition item = i < rows.Count ? rows[i] : null;
            DrawSlot(the.Batch, px, the.Font, cr, item, mousePos, false);
            if (item is not null) _hits.Add((cr, item, true));
        }

        DrawShadowedText(the.Batch, the.Font, StringTable.aXP(), new Vector2(inventoryX, the.Bounds.Y + 136), 0.78f, DevValueColor);
        List<IItem> invRows = session.LocalPlayer.Items;
        int invColumns = 10, invRowsCount = 5;
        int invSlot = 50, slotGap = 8;
        int invArea = the.Bounds.Right - 24 - inventoryX;
        // Slots shrink to fit ten columns with 8-pixel gaps. With a 1040-wide panel the area is
        // 656, giving (656 - 72) / 10 = 58, which is capped at 50. With a 740-wide panel the area
        // is 356 and the slots become 28.
        invSlot = Math.Min(invSlot, (invArea - (invColumns - 1) * slotGap) / invColumns);
        for (int i = 0; i < invColumns * invRowsCount; i++)
        {
            int ox = inventoryX + i % invColumns * (invSlot + slotGap);
            int oy = the.Bounds.Y + 164 + i / invColumns * (invSlot + slotGap);
            Rectangle cr = new Rectangle(ox, oy, invSlot, invSlot);
            // Entries that are not ItemDefinition are drawn as empty slots with no hit entry.
            // Entries past index 49 are not drawn at all.
            ItemDefinition item = i < invRows.Count ? invRows[i] as ItemDefinition : null;
            DrawSlot(the.Batch, px, the.Font, cr, item, mousePos, true);
            if (item is not null) _hits.Add((cr, item, false));
        }

        if (_toastTTL > 0f && !string.IsNullOrEmpty(_toast))
            DrawShadowedText(the.Batch, the.Font, _toast, new Vector2(inventoryX, the.Bounds.Bottom - 66), 0.72f, GoldColor);

        _savePageBounds = new Rectangle(the.Bounds.Right - 130, the.Bounds.Bottom - 52, 110, 36);
        bool saveHovered = _savePageBounds.Contains(mousePos);
        LootPicker.DrawRoundedFill(the.Batch, px, _savePageBounds, saveHovered ? new Color(56, 46, 14) : new Color(30, 26, 10), GoldColor * (saveHovered ? 1f : 0.6f));
        Vector2 size = the.Font.MeasureString(StringTable.aXp()) * 0.8f;
        DrawShadowedText(the.Batch, the.Font, StringTable.aXp(), new Vector2(_savePageBounds.Center.X - size.X / 2f, _savePageBounds.Center.Y - size.Y / 2f), 0.8f, saveHovered ? Color.White : GoldColor);

        // Draws a detail view for the first hovered slot only, after everything else, so it
        // appears on top.
        foreach ((Rectangle bounds, ItemDefinition item, _) in _hits)
        {
            if (item is not null && bounds.Contains(mousePos))
            {
                session.SelectionController?.DrawInBounds(the.Batch, bounds, (IItem)item, 1f);
                break;
            }
        }
    }

    /// <summary>
    /// The label is drawn at the left margin, and the value is right-aligned to end 20 pixels
    /// inside PanelWidth. With PanelWidth 330, that is X + 310.
    /// </summary>
    private static void Stat(string label, string value, Color valueColor, ref DrawContext the)
    {
        DrawShadowedText(the.Batch, the.Font, label, new Vector2(the.Bounds.X + 30, the.CursorY), 0.78f, MutedColor);
        Vector2 size = the.Font.MeasureString(value) * 0.78f;
        DrawShadowedText(the.Batch, the.Font, value, new Vector2(the.Bounds.X + the.PanelWidth - 20 - size.X, the.CursorY), 0.78f, valueColor);
        the.CursorY += 26f;
    }

    /// <summary>
    /// A struct passed by ref, so Stat's change to CursorY is seen by the caller; a plain copy
    /// would leave every row on the same line.
    /// </summary>
    private struct DrawContext
    {
        public SpriteBatch Batch;
        public SpriteFont Font;
        public Rectangle Bounds;
        public float CursorY;
        public int PanelWidth;
    }

    private static void DrawSlot(SpriteBatch spriteBatch, Texture2D px, SpriteFont font,
                            Rectangle bounds, ItemDefinition item, Point mouse, bool isInventorySlot = false)
    {
        // Empty slots never show the hover shade, matching Draw adding hit entries only for items.
        bool hovered = item is not null && bounds.Contains(mouse);
        spriteBatch.Draw(px, bounds, (hovered ? new Color(44, 38, 66) : new Color(20, 17, 34)) * 0.95f);
        // The border takes the item's rarity colour, or a fixed grey when the slot is empty. The
        // top edge is drawn brightest and the sides faintest.
        Color border = item is not null ? LootPicker.GetRarityColor(item.Rarity) : new Color(60, 54, 88);
        spriteBatch.Draw(px, new Rectangle(bounds.X, bounds.Y, bounds.Width, 2), border * 0.9f);
        spriteBatch.Draw(px, new Rectangle(bounds.X, bounds.Bottom - 2, bounds.Width, 2), border * 0.5f);
        spriteBatch.Draw(px, new Rectangle(bounds.X, bounds.Y, 2, bounds.Height), border * 0.4f);
        spriteBatch.Draw(px, new Rectangle(bounds.Right - 2, bounds.Y, 2, bounds.Height), border * 0.4f);

        if (item?.Icon is not null)
        {
            // The icon is inset 5 pixels in the smaller inventory slots and 7 in the 68-pixel
            // loadout slots.
            int inset = isInventorySlot ? 5 : 7;
            spriteBatch.Draw(item.Icon,
                new Rectangle(bounds.X + inset, bounds.Y + inset, bounds.Width - inset * 2, bounds.Height - inset * 2), Color.White);
        }
        // A small corner label appears only when HasTags is true; HasTag then picks between an
        // orange and a blue label.
        if (item is not null && item.HasTags)
        {
            string addon = item.HasTag ? StringTable.aXq() : StringTable.aXQ();
            DrawShadowedText(spriteBatch, font, addon, new Vector2(bounds.X + 3, bounds.Y + 1), 0.55f, item.HasTag ? new Color(255, 150, 80) : new Color(150, 220, 255));
        }
    }

    /// <summary>
    /// Draws the text once in 80% black, offset one pixel down and right, then again in the given
    /// colour on top.
    /// </summary>
    private static void DrawShadowedText(SpriteBatch spriteBatch, SpriteFont font, string text, Vector2 pos, float scale, Color colour)
    {
        spriteBatch.DrawString(font, text, pos + Vector2.One, Color.Black * 0.8f, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, text, pos, colour, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
    }
}
