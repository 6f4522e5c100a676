/*
 * Runs a two-slot combining popup: the player moves items from the inventory into the slots, sees
 * a live preview of the result with its coin cost, and either pays to merge them or closes the
 * panel. Slot contents are held in slotWidgets while the panel is enabled, and LayoutBounds
 * recomputes every hit rectangle from the current viewport before drawing or hit-testing.
 * TryCombine prices the result from a CombineItems preview, checks gold, then builds the real item
 * with CombineAndUpgrade and charges only if that succeeds. Any item that cannot go back into an
 * inventory already holding 50 entries is dropped at the target's position as a LootBeacon, and
 * each message is paired with a 0f entry in MessageTimes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using App.Rendering;
using App.Strings;
using Core;
using EvvaBex;
using EvvaBex.Interfaces;
using Effects2;
using Items;
using ItemDefinition = Items.ItemDefinition;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Hud;

/// <summary>
/// Pop-up panel that combines two items into one new item for a coin fee.
/// The result goes to the inventory or, when that is full, is dropped into the world.
/// </summary>
public partial class HoverPanel
{
    /// <summary>
    /// Builds at most three coloured stat lines for an item definition, in the fixed priority order
    /// of the checks below, and returns an empty list for a null item.
    /// </summary>
    private static List<TextRun> BuildStatLines(ItemDefinition item)
    {
        var lines = new List<TextRun>();
        if (item == null) return lines;

        var red = new Color(231, 76, 60);
        var green = new Color(80, 200, 120);
        var gray = new Color(176, 190, 197);
        var gold = new Color(255, 196, 0);
        var blue = new Color(64, 156, 255);
        var purple = new Color(155, 89, 182);

        // Weight is cast to long, so its fraction is truncated rather than rounded.
        if (item.Weight > 0d)
            lines.Add(new TextRun($"{StringTable.bm()}{(long)item.Weight}{StringTable.BJf()}", red));
        // Fractional stats are shown as rounded percentages, e.g. MaxDamage 0.256 becomes 25.6 and
        // then 26.
        if (item.MaxDamage > 0f)
            lines.Add(new TextRun($"{StringTable.bm()}{(long)Math.Round(item.MaxDamage * 100f)}{StringTable.bw()}", red));
        if (item.Durability > 0)
            lines.Add(new TextRun($"{StringTable.bm()}{item.Durability}{StringTable.hn()}", green));
        if (item.Range > 0f)
            lines.Add(new TextRun($"{StringTable.bm()}{(int)Math.Round(item.Range * 100f)}{StringTable.aLI()}", green));
        if (item.MaxStack > 0)
            lines.Add(new TextRun($"{StringTable.bm()}{item.MaxStack}{StringTable.BJG()}", gray));
        if (item.Value > 0f)
            lines.Add(new TextRun($"{StringTable.bm()}{(int)Math.Round(item.Value * 100f)}{StringTable.BJg()}", gold));
        if (item.MinDamage > 0f)
            lines.Add(new TextRun(TimeFormatter.FormatRemainder(item.MinDamage) + StringTable.BJH(), blue));
        if (item.Speed > 0f)
            lines.Add(new TextRun($"{StringTable.bm()}{(int)Math.Round(item.Speed * 100f)}{StringTable.axo()}", purple));
        if (item.Traits != ItemTrait.None)
            lines.Add(new TextRun(TraitUtility.GetTraitName(item.Traits), TraitUtility.GetTraitColor(item.Traits)));

        // Only the first three matches survive, so lines further down appear only when fewer than
        // three earlier stats are positive.
        if (lines.Count > 3)
            lines = lines.Take(3).ToList();

        return lines;
    }

    /// <summary>
    /// Maps a rarity to the colour used for item names and for the floating text after a merge, and
    /// falls back to white for any value not listed.
    /// </summary>
    private static Color GetRarityColor(rarity r)
    {
        return r switch
        {
            rarity.COMMON => Color.White,
            rarity.RARE => new Color(30, 144, 255),
            rarity.MYTHIC => new Color(186, 85, 211),
            rarity.LEGENDARY => new Color(255, 165, 0),
            rarity.GODLY => new Color(220, 20, 60),
            rarity.CURSED => Color.DarkOrchid,
            _ => Color.White,
        };
    }

    private static Color GetElementColor(ElementType type)
    {
        return type switch
        {
            ElementType.Fire => Color.OrangeRed,
            ElementType.Ice => Color.LightBlue,
            ElementType.Poison => Color.GreenYellow,
            ElementType.Lightning => Color.Yellow,
            ElementType.Radiation => Color.LightSeaGreen,
            ElementType.Energy => Color.PaleVioletRed,
            ElementType.Ethereal => Color.MediumPurple,
            ElementType.Spirit => Color.Cyan,
            ElementType.Earth => Color.SaddleBrown,
            ElementType.Blood => Color.DarkRed,
            _ => Color.White
        };
    }

    /// <summary>
    /// Returns null when there is no session or texture store. Otherwise the per-element lookup is
    /// tried first, and the explicit switch is used only when that lookup returns null.
    /// </summary>
    private static Texture2D GetElementTexture(ElementType type)
    {
        var elem = GameSession.GetInstance()?.textures;
        if (elem == null) return null;
        var byType = elem.GetTextureByElement(type);
        if (byType != null) return byType;
        return type switch
        {
            ElementType.Fire => elem.GetTexture52(),
            ElementType.Ice => elem.GetTexture532(),
            ElementType.Poison => elem.GetTexture552(),
            ElementType.Lightning => elem.GetTexture512(),
            ElementType.Radiation => elem.GetTexture582(),
            ElementType.Energy => elem.GetTexture562(),
            ElementType.Ethereal => elem.GetTexture592(),
            ElementType.Spirit => elem.GetTexture542(),
            ElementType.Earth => elem.GetTexture48(),
            ElementType.Blood => elem.GetTexture492(),
            ElementType.Holy => elem.GetTexture572(),
            ElementType.Nature => elem.GetSprite11(),
            _ => null
        };
    }

    /// <summary>
    /// Adds menu entries in a fixed order: the first always appears, and the rest depend on the
    /// heavy-shield state and on the target's special attack, visibility and collision flags.
    /// </summary>
    private void BuildOptions(int index)
    {
        items.Add(new MenuItem(StringTable.BJh(), 2000, Color.Pink, DisableTarget, false));
        if (!GameSession.GetInstance().HasHeavyShield())
            items.Add(new MenuItem(StringTable.BiP(), 500, Color.Cyan, ResetTargetFlags, false));
        if (target.HasSpecialAttack)
            items.Add(new MenuItem(StringTable.Bip(), 1000, Color.Gold, ResetSelection, false));
        if (!target.IsVisible && !target.IsCollidable)
            items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, HideActions, true));
    }

    /// <summary>
    /// Like BuildOptions, but three entries are always added and only the third depends on
    /// HasSpecialAttack.
    /// </summary>
    private void BuildOptionsAlt()
    {
        items.Add(new MenuItem(StringTable.aMc(), 2000, Color.Gold, DeactivateTarget, false));
        items.Add(new MenuItem(StringTable.BJi(), 0, Color.MediumPurple, ReloadPanel, false));
        if (target.HasSpecialAttack)
            items.Add(new MenuItem(StringTable.BJJ(), 5000, Color.Gold, ResetFocus, false));
        items.Add(new MenuItem(StringTable.BJI(), 0, Color.Red, HideDetails, true));
    }

    /// <summary>
    /// Does nothing without a target. It also clears every slot so the panel never opens with items
    /// from an earlier session.
    /// </summary>
    private void Open()
    {
        if (target == null)
            return;

        IsEnabledFlag = true;
        for (var i = 0; i < slotWidgets.Length; i++)
            slotWidgets[i] = null;

        GameSession.GetInstance().ResumeOverlay();
    }

    /// <summary>
    /// Slots are emptied before the flag is cleared, so no item is left held by a disabled panel.
    /// </summary>
    private void Close()
    {
        ReturnSlotsToInventory();
        IsEnabledFlag = false;
    }

    /// <summary>
    /// Returns false when the panel was already closed, so a caller can tell whether this call
    /// consumed the close request.
    /// </summary>
    public bool TryClose()
    {
        if (!IsEnabledFlag)
            return false;

        Close();
        return true;
    }

    /// <summary>
    /// Each slot's item either goes back into the inventory or is dropped. After the loop, the
    /// overlay is closed once.
    /// </summary>
    private void ReturnSlotsToInventory()
    {
        var inv = GameSession.GetInstance().LocalPlayer?.Items;
        for (int i = 0; i < slotWidgets.Length; i++)
        {
            if (slotWidgets[i] == null)
                continue;

            // Items go back only while the inventory holds fewer than 50. Otherwise they are
            // dropped at the target's position. The slot is emptied in either case.
            if (inv != null && inv.Count < 50)
                inv.Add(slotWidgets[i]);
            else if (target != null)
                DropSlotItem(slotWidgets[i]);
            // The slot is cleared even when the inventory is missing and there is no target.
            slotWidgets[i] = null;
        }
        GameSession.GetInstance().CloseOverlay();
    }

    /// <summary>
    /// Chooses the beacon icon by using the item's Charges as an index into the texture list, and
    /// spawns the beacon at the target's position.
    /// </summary>
    private void DropSlotItem(IItem item)
    {
        var icon = GameSession.GetInstance().textures.GetTextureList()[item.Charges];
        GameSession.GetInstance().Rewards.Add(new LootBeacon(item, target.Position, icon));
    }

    // Tries to place an item (picked from inventory) into the first empty slot.
    // Returns true if the item was placed.
    public bool TryAddItem(IItem item)
    {
        // Refuses while the panel is closed or the item is null, so an item is never taken from
        // the inventory for a hidden panel.
        if (!IsEnabledFlag || item == null)
            return false;

        for (int i = 0; i < slotWidgets.Length; i++)
        {
            if (slotWidgets[i] == null)
            {
                // Filling the slot and removing the item from the player's list happen together,
                // so the item is held in exactly one place.
                slotWidgets[i] = item;
                GameSession.GetInstance().LocalPlayer?.Items.Remove(item);
                GameSession.GetInstance().CloseOverlay();
                return true;
            }
        }

        // When both slots are full, the item stays in the inventory and a notice is posted with
        // its time entry.
        GameSession.GetInstance().Messages.Add(StringTable.BJj());
        GameSession.GetInstance().MessageTimes.Add(0f);
        return false;
    }

    /// <summary>
    /// Returns the index of the slot under the point, or -1 when the panel is closed or no slot is
    /// hit.
    /// </summary>
    public int GetSlotIndexAt(Point point)
    {
        if (!IsEnabledFlag)
            return -1;

        // Rectangles are rebuilt first so the hit test matches the current viewport even if
        // nothing has been drawn since it changed.
        LayoutBounds();
        for (int i = 0; i < slotAreas.Length; i++)
        {
            if (slotAreas[i].Contains(point))
                return i;
        }

        return -1;
    }

    private void ReturnSlot(int index)
    {
        // An out-of-range index or an empty slot makes this call do nothing.
        if (index < 0 || index >= slotWidgets.Length)
            return;

        if (slotWidgets[index] == null)
            return;

        var inv = GameSession.GetInstance().LocalPlayer?.Items;
        // The same 50-item limit applies as in ReturnSlotsToInventory, and the item stays in its
        // slot when it cannot go back.
        if (inv != null && inv.Count < 50)
        {
            inv.Add(slotWidgets[index]);
            slotWidgets[index] = null;
        }
        GameSession.GetInstance().CloseOverlay();
    }

    /// <summary>
    /// Order matters: the price comes from a side-effect-free preview, gold is checked before
    /// anything is built, and gold is deducted only after CombineAndUpgrade returns a real item.
    /// </summary>
    private void TryCombine()
    {
        // With no target there is nothing to combine against, so the panel closes and returns its
        // slot items.
        if (target == null)
        {
            Close();
            return;
        }

        // Both slots must be filled. Otherwise a notice is shown and the slots keep their items.
        if (slotWidgets[0] == null || slotWidgets[1] == null)
        {
            GameSession.GetInstance().Messages.Add(StringTable.BJK());
            GameSession.GetInstance().MessageTimes.Add(0f);
            return;
        }

        var preview = ItemFactory.CombineItems(slotWidgets[0], slotWidgets[1], target.Level2, null, null, null);
        // With no preview the cost is 0. Otherwise it is the flat price from GetRarityCost.
        int moneyCost = preview != null ? GetRarityCost(preview.Rarity) : 0;

        if (GameSession.GetInstance().LocalPlayer.Gold < moneyCost)
        {
            GameSession.GetInstance().Messages.Add($"{StringTable.Bit()}{moneyCost}{StringTable.BJk()}");
            GameSession.GetInstance().MessageTimes.Add(0f);

            return;
        }

        // The actual result is built here, separately from the preview used for pricing.
        var combined = ItemFactory.CombineAndUpgrade(slotWidgets[0], slotWidgets[1], target.Level2, null, null, null);

        // On failure no gold is taken and both items stay in their slots.
        if (combined == null)
        {
            GameSession.GetInstance().Messages.Add(StringTable.Bes());
            GameSession.GetInstance().MessageTimes.Add(0f);
            return;
        }

        GameSession.GetInstance().LocalPlayer.Gold -= moneyCost;

        // The inputs are consumed by clearing the slots, so the Close path below cannot hand them
        // back.
        slotWidgets[0] = null;
        slotWidgets[1] = null;

        var inv = GameSession.GetInstance().LocalPlayer?.Items;
        // The result uses the same 50-item inventory limit as returned slot items.
        if (inv != null && inv.Count < 50)
        {
            inv.Add(combined);
            GameSession.GetInstance().Messages.Add($"{StringTable.BJL()}{combined.Name}{StringTable.FJ()}{combined.Summarize()}{StringTable.Bev()}{moneyCost}{StringTable.BCO()}");
            GameSession.GetInstance().MessageTimes.Add(0f);

            // The floating text appears at the scaled mouse position in the result's rarity
            // colour.
            var mouse = ScaledMouse.GetScaledState();
            var mousePos = new Vector2(mouse.X, mouse.Y);
            FloatingTextManager.Show(StringTable.BJl(), StringTable.aEc(), mousePos, GetRarityColor(combined.Rarity), false, false, null, false, true, 1f, false, 0f);
        }
        else
        {
            // When the inventory is full, the result is dropped at the target's position with an
            // icon chosen by its Charges, as in DropSlotItem.
            var icon = GameSession.GetInstance().textures.GetTextureList()[combined.Charges];
            GameSession.GetInstance().Rewards.Add(new LootBeacon(combined, target.Position, icon));

            GameSession.GetInstance().Messages.Add(StringTable.BJM() + combined.Name + StringTable.BJm());
            GameSession.GetInstance().MessageTimes.Add(0f);
        }

        // The flag is cleared directly rather than through Close, because the slots are already
        // empty.
        IsEnabledFlag = false;
        GameSession.GetInstance().CloseOverlay();
    }

    /// <summary>
    /// Ignores the rarity and returns 1000 for every result.
    /// </summary>
    private static int GetRarityCost(rarity r)
    {
        return 1000;
    }

    /// <summary>
    /// Computes all panel rectangles from the viewport. For a 1280x720 screen, the outer panel is
    /// 628x450 at (326, 90); the slots are 80x80 at x 394 and 586, y 144; the result box is at x
    /// 806; and the two 289-wide buttons sit at y 480, at x 346 and 645.
    /// </summary>
    private void LayoutBounds()
    {
        int panelWidth = 588;
        // 588 is already above the 320 minimum, so the inner width is 588 and the outer width adds
        // 20 px of padding on each side.
        int innerWidth = Math.Max(panelWidth, 320);
        int panelOuterWidth = innerWidth + 40;
        int panelOuterHeight = 450;

        var viewport = GameSession.GetScreenViewport();
        int panelX = (viewport.Width - panelOuterWidth) / 2;
        // The panel sits a third of the way down the free vertical space, but never higher than 30
        // px.
        int panelY = Math.Max(30, (viewport.Height - panelOuterHeight) / 3);
        // Clamp so the popup can never go off-screen
        if (panelX < 4) panelX = 4;
        if (panelY < 4) panelY = 4;
        if (panelX + panelOuterWidth > viewport.Width)
            panelX = Math.Max(4, viewport.Width - panelOuterWidth - 4);

        TitleBounds = new Rectangle(panelX, panelY, panelOuterWidth, panelOuterHeight);
        // Centres the 588-wide slot row inside the outer panel. Each slot then starts 48 px into
        // its 192-px column.
        int slotsX = panelX + (panelOuterWidth - panelWidth) / 2;
        int slotY = panelY + 20 + 34;
        int iconSlot = 48;
        for (int i = 0; i < 2; i++)
        {
            int x = slotsX + i * 192;
            slotAreas[i] = new Rectangle(x + iconSlot, slotY, 80, 80);
        }
        // The result box is placed 412 px to the right of the slot row's left edge.
        int resultX = slotsX + 352 + 16 + 44;
        BodyBounds = new Rectangle(resultX + iconSlot, slotY, 80, 80);
        // The two buttons split the inner width, with a 10 px gap between them.
        int buttonWidth = (innerWidth - 10) / 2;
        int buttonY = panelY + panelOuterHeight - 20 - 40;
        FooterBounds = new Rectangle(panelX + 20, buttonY, buttonWidth, 40);
        ButtonBounds = new Rectangle(panelX + 20 + buttonWidth + 10, buttonY, buttonWidth, 40);
    }

    /// <summary>
    /// Returns false only when the panel is closed or the click falls outside it. Any click inside
    /// the panel is consumed, even one that hits no control.
    /// </summary>
    private bool HandleClick2(Point point)
    {
        if (!IsEnabledFlag)
            return false;

        if (!TitleBounds.Contains(point))
            return false;

        // Slots are tested before the buttons. Clicking a filled slot sends its item back to the
        // inventory.
        for (int i = 0; i < slotAreas.Length; i++)
        {
            if (slotAreas[i].Contains(point))
            {
                ReturnSlot(i);
                return true;
            }
        }

        if (FooterBounds.Contains(point))
        {
            TryCombine();
            return true;
        }

        if (ButtonBounds.Contains(point))
        {
            Close();
            return true;
        }

        return true;
    }

    private void DrawPanel2(SpriteBatch spriteBatch)
    {
        if (!IsEnabledFlag)
            return;

        // Layout is recomputed every frame so the drawn rectangles match the ones used by the
        // click handlers.
        LayoutBounds();

        // The shadow, border and fill are drawn in that order, each over the last, so the fill
        // lies on top of two progressively larger margins.
        var shadow = TitleBounds;
        shadow.Inflate(6, 6);
        spriteBatch.Draw(pixel, shadow, glowColor * 0.25f);

        var border = TitleBounds;
        border.Inflate(2, 2);
        spriteBatch.Draw(pixel, border, borderColor * 0.8f);
        spriteBatch.Draw(pixel, TitleBounds, fillColor * 0.97f);

        string title = StringTable.BJi();
        var titleSize = font.MeasureString(title);
        var titlePos = new Vector2(TitleBounds.X + (TitleBounds.Width - titleSize.X) / 2f, TitleBounds.Y + 8);
        spriteBatch.DrawString(font, title, titlePos + new Vector2(2, 2), Color.Black * 0.7f);
        spriteBatch.DrawString(font, title, titlePos, highlightColor);

        var mousePoint = ScaledMouse.GetScaledState().Position;

        for (int i = 0; i < slotAreas.Length; i++)
        {
            DrawButton(spriteBatch, slotAreas[i], slotWidgets[i], StringTable.BJN(), mousePoint, false);
            DrawItemDetails(spriteBatch, slotAreas[i], slotWidgets[i]);
        }

        // The preview is rebuilt with CombineItems on every frame while both slots are filled.
        // Nothing is consumed until TryCombine runs.
        var preview = slotWidgets[0] != null && slotWidgets[1] != null
            ? ItemFactory.CombineItems(slotWidgets[0], slotWidgets[1], target.Level2, null, null, null)
            : null;

        // The arrow is centred in the gap between the second slot and the result box, e.g. x (666
        // + 806) / 2 = 736 in the 1280x720 layout.
        int arrowX = (slotAreas[1].Right + BodyBounds.Left) / 2;
        int arrowY = BodyBounds.Y + BodyBounds.Height / 2;
        string arrow = StringTable.He();
        float arrowScale = 1.6f;
        var arrowSize = font.MeasureString(arrow) * arrowScale;
        var arrowPos = new Vector2(arrowX - arrowSize.X / 2f, arrowY - arrowSize.Y / 2f);
        spriteBatch.DrawString(font, arrow, arrowPos + new Vector2(1, 1), Color.Black * 0.6f, 0f, Vector2.Zero, arrowScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, arrow, arrowPos, highlightColor, 0f, Vector2.Zero, arrowScale, SpriteEffects.None, 0f);

        DrawButton(spriteBatch, BodyBounds, preview, StringTable.BJn(), mousePoint, true);
        DrawItemDetails(spriteBatch, BodyBounds, preview);

        int moneyCost = preview != null ? GetRarityCost(preview.Rarity) : 0;
        float levelScale = 0.62f;
        // A missing target uses a table string, and an empty one skips the level line entirely.
        string levelText = target == null ? StringTable.t() : $"{target.Level2}{StringTable.BJO()}";

        if (!string.IsNullOrEmpty(levelText))
        {
            var levelSize = font.MeasureString(levelText) * levelScale;
            var levelPos = new Vector2(TitleBounds.X + (TitleBounds.Width - levelSize.X) / 2f, FooterBounds.Y - 44);
            spriteBatch.DrawString(font, levelText, levelPos, Color.LightGray * 0.9f, 0f, Vector2.Zero, levelScale, SpriteEffects.None, 0f);
        }

        // The cost line is shown only for a valid preview. It turns red when the player cannot
        // afford it.
        if (preview != null)
        {
            bool canAfford = GameSession.GetInstance().LocalPlayer.Gold >= moneyCost;
            string moneyCostText = $"{StringTable.aZx()}{moneyCost}{StringTable.BJo()}";

            float hintScale = 0.75f;
            var hintSize = font.MeasureString(moneyCostText) * hintScale;
            var hintPos = new Vector2(
                TitleBounds.X + (TitleBounds.Width - hintSize.X) / 2f,
                FooterBounds.Y - 24
            );

            spriteBatch.DrawString(font, moneyCostText, hintPos + new Vector2(1, 1), Color.Black * 0.7f, 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, moneyCostText, hintPos, canAfford ? highlightColor : Color.IndianRed, 0f, Vector2.Zero, hintScale, SpriteEffects.None, 0f);
        }

        // The merge button's enabled look follows the same conditions TryCombine checks: two
        // filled slots and enough gold for the cost.
        bool canMerge = slotWidgets[0] != null && slotWidgets[1] != null && !(GameSession.GetInstance().LocalPlayer.Gold < moneyCost);
        DrawButton(spriteBatch, FooterBounds, StringTable.BJP(),
            canMerge ? new Color(40, 90, 50) : new Color(50, 50, 50),
            canMerge ? Color.LimeGreen : Color.Gray,
            mousePoint);
        DrawButton(spriteBatch, ButtonBounds, StringTable.auw(),
            new Color(80, 30, 30), Color.IndianRed, mousePoint);
    }

    /// <summary>
    /// Draws a centred, wrapped name, then a centred summary line, then left-aligned stat lines
    /// below the slot. nameY is the running vertical cursor.
    /// </summary>
    private void DrawItemDetails(SpriteBatch spriteBatch, Rectangle slotRect, IItem item)
    {
        if (item == null) return;
        var nameColor = GetRarityColor(item.Rarity);
        float nameScale = 0.62f;
        float statScale = 0.58f;
        float lineH = font.LineSpacing * statScale + 2;
        // The text column is 176 px wide and centred on the slot, starting 88 px to the left of
        // the slot's centre.
        int statsLeft = slotRect.Center.X - 88;
        float nameY = slotRect.Bottom + 6;

        // Names wrap at 168 px, slightly narrower than the 176-px column, and each wrapped line is
        // centred on its own width.
        foreach (var line in WrapText(item.Name, 168f, nameScale))
        {
            var size = font.MeasureString(line) * nameScale;
            var pos = new Vector2(statsLeft + (176f - size.X) / 2f, nameY);
            spriteBatch.DrawString(font, line, pos + new Vector2(1, 1), Color.Black * 0.6f, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, line, pos, nameColor, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
            nameY += font.LineSpacing * nameScale + 1f;
        }

        string summaryText = item.Summarize();
        var summarySize = font.MeasureString(summaryText) * statScale;
        var summaryPos = new Vector2(statsLeft + (176f - summarySize.X) / 2f, nameY);
        spriteBatch.DrawString(font, summaryText, summaryPos, nameColor * 0.85f, 0f, Vector2.Zero, statScale, SpriteEffects.None, 0f);
        // The extra 2 px separates the summary from the stat list.
        nameY += lineH + 2;

        var lines = BuildItemStatEntries(item);

        foreach (var (text, color) in lines)
        {
            var pos = new Vector2(statsLeft + 4, nameY);
            spriteBatch.DrawString(font, text, pos + new Vector2(1, 1), Color.Black * 0.4f, 0f, Vector2.Zero, statScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, text, pos, color, 0f, Vector2.Zero, statScale, SpriteEffects.None, 0f);
            nameY += lineH;
        }
    }

    /// <summary>
    /// Builds every applicable stat entry without a cap, unlike BuildStatLines. Percent stats are
    /// multiplied by 100 and formatted with table-supplied format strings.
    /// </summary>
    private static List<(string text, Color color)> BuildItemStatEntries(IItem s)
    {
        var lines = new List<(string text, Color color)>();
        if (s == null) return lines;

        if (s.MaxDamage > 0f)
            lines.Add(($"{StringTable.bm()}{(s.MaxDamage * 100f).ToString(StringTable.DQ())}{StringTable.aLg()}", Color.OrangeRed));
        if (s.Value > 0f)
            lines.Add(($"{StringTable.bm()}{(s.Value * 100f).ToString(StringTable.DO())}{StringTable.BEL()}", Color.Crimson));
        if (s.MaxStack > 0)
            lines.Add(($"{StringTable.bm()}{s.MaxStack}{StringTable.aLG()}", Color.BurlyWood));
        if (s.Range > 0f)
            lines.Add(($"{StringTable.bm()}{(s.Range * 100f).ToString(StringTable.DQ())}{StringTable.aVm()}", Color.GreenYellow));
        if (s.MinDamage > 0f)
            lines.Add((TimeFormatter.FormatRemainder(s.MinDamage) + StringTable.BJp(), Color.HotPink));
        if (s.Speed > 0f)
            lines.Add(($"{StringTable.bm()}{(s.Speed * 100f).ToString(StringTable.DQ())}{StringTable.axo()}", Color.MediumPurple));
        // The tooltip line is added only when HasModel is set.
        if (s.HasModel)
            lines.Add((StringTable.BJQ() + s.Tooltip, Color.Cyan));
        if (s.Traits != ItemTrait.None)
            lines.Add((StringTable.BJq() + TraitUtility.GetTraitName(s.Traits), TraitUtility.GetTraitColor(s.Traits)));

        return lines;
    }

    /// <summary>
    /// Greedily fills each line with space-separated words until the scaled width would exceed
    /// maxWidthPx. It returns an empty list for null or empty text.
    /// </summary>
    private List<string> WrapText(string text, float maxWidthPx, float scale)
    {
        var result = new List<string>();
        if (string.IsNullOrEmpty(text)) return result;

        var words = text.Split(' ');

        string current = string.Empty;
        foreach (var word in words)
        {
            string tryLine = string.IsNullOrEmpty(current) ? word : current + " " + word;
            // The non-empty check means a single word wider than the limit still gets its own
            // line, so a word is never dropped or split.
            if (font.MeasureString(tryLine).X * scale > maxWidthPx && !string.IsNullOrEmpty(current))
            {
                result.Add(current);
                current = word;
            }
            else
            {
                current = tryLine;
            }
        }
        // The final partial line is flushed here, because the loop only emits a line when the next
        // word overflows it.
        if (!string.IsNullOrEmpty(current)) result.Add(current);
        return result;
    }
}
