/*
 * Draws the bottom HUD bar each frame: four ability slots, an action button to their right, a row
 * of unlocked upgrades above them, equipment slots further right, and a gauge on the left.
 * DrawHotbar computes the bar layout and passes positions from it to DrawItemRow, DrawEquipmentRow
 * and the gauge renderer. While drawing, the code rebuilds hit-test state from scratch: HitZones
 * and actionButtonBounds in DrawHotbar, DirtyRects and ViewBounds in DrawEquipmentRow. Hover
 * states come from the scaled mouse position. PickSound is separate; it maps a building's kind,
 * and failing that its element, to a sound effect.
 */
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.Interfaces;
using Items;
using Menus;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Core
{
    public partial class GameSession : Game
    {
        /// <summary>
        /// Clears its hit-test state before any early return, so when the bar is hidden HitZones is
        /// empty and actionButtonBounds is Rectangle.Empty instead of holding last frame's
        /// rectangles.
        /// </summary>
        private void DrawHotbar()
        {
            HitZones.Clear();
            actionButtonBounds = Rectangle.Empty;
            // Nothing is drawn unless GetIsFading() is true and a player exists who is not
            // IsDead2.
            if (!GetIsFading() || player == null || player.IsDead2())
            {
                return;
            }
            // Stacked panels are modal: don't let hotbar tooltips crowd them.
            if (AnimationQueue.IsOpen || ClickHandler.IsOpen || Collision.IsOpen || Economy.IsOpen() || Hud3.IsOpen
                || (helmet?.IsOpen ?? false) || (AnimationPlayer?.IsOpen ?? false) || (BannerOverlay?.IsOpen() ?? false) || (MusicPlayer?.IsOpen ?? false) || (EventBanner?.IsOpen ?? false) || (CommandBar?.IsOpen ?? false) || (HintPanel?.IsOpen ?? false) || (Sound?.IsOpen() ?? false) || (ScoreBoard?.IsOpen() ?? false) || (OverlayMenu?.IsOpen ?? false)
                || (quests?.IsActive ?? false) || (ActionPanel?.IsOpen() ?? false) || (Lobby?.IsShowing ?? false))
            {
                return;
            }

            // Layout of four 64 px slots with 10 px gaps: num2 = 4*64 + 3*10 = 286. For a 1280x720
            // screen, num3 = (1280-286)/2 = 497 centres the bar and num4 = 720-64-24 = 632 sits it
            // 24 px above the bottom.
            int num = 4;
            int num2 = num * 64 + (num - 1) * 10;
            int num3 = (ScreenWidth - num2) / 2;
            int num4 = ScreenHeight - 64 - 24;
            Color color = new Color(120, 205, 255);
            MouseState mouseState = ScaledMouse.GetScaledState();
            for (int i = 0; i < num; i++)
            {
                // The 74 px step is the slot width plus the gap, so it has to stay in step with
                // the formula for num2.
                Rectangle slot = new Rectangle(num3 + i * 74, num4, 64, 64);
                // A null key and a name that FindByName does not resolve both end up as an empty
                // slot.
                Upgrade item = player.AbilityKeys[i] != null ? UpgradeCatalog.FindByName(player.AbilityKeys[i]) : null;
                if (item == null)
                {
                    // Empty slot
                    spriteBatch.Draw(textures.GetTexture01(), slot, new Color(11, 16, 30) * 0.7f);
                    int thickness = 1;
                    Color color2 = new Color(70, 80, 105);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Y, slot.Width, thickness), color2);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Bottom - thickness, slot.Width, thickness), color2);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Y, thickness, slot.Height), color2);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.Right - thickness, slot.Y, thickness, slot.Height), color2);
                    spriteBatch.DrawString(Font, NumberToString(i + 1), new Vector2(slot.X + 4, slot.Y + 2), Color.White * 0.5f, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
                    continue;
                }
                // Only occupied slots are recorded as hit zones, each paired with its upgrade.
                HitZones.Add((slot, item));
                // Selection is reference equality with pendingTarget; the result is used for the
                // glow, the border and the tooltip suffix.
                bool flag = pendingTarget == item;
                bool flag2 = slot.Contains(mouseState.Position);
                // The value is treated as seconds left on cooldown, and the slot counts as ready
                // (flag3) once it reaches zero or below.
                float cooldownRemainingSeconds = player.GetTraitMultiplier(item.Name);
                bool flag3 = cooldownRemainingSeconds <= 0f;
                bool itemUsable = item.IsRare;
                var gold = new Color(255, 205, 90);

                // A usable item that is off cooldown has a soft pulsing aura behind the slot.
                if (itemUsable && flag3)
                {
                    // pulse swings between 0 and 1 at 4 rad/s, a period of about 1.57 s. The aura
                    // therefore grows by 6 to 9 px per side, and its alpha ranges from 0.12 to
                    // 0.26.
                    float pulse = 0.5f + 0.5f * MathF.Sin((float)GetElapsedTime().TotalSeconds * 4f);
                    Rectangle glow = slot;
                    glow.Inflate(6 + (int)(3f * pulse), 6 + (int)(3f * pulse));
                    spriteBatch.Draw(textures.GetTexture01(), glow, gold * (0.12f + 0.14f * pulse));
                }

                // Subtle glow behind the slot on hover / selection / ready
                Color color3 = (flag || itemUsable ? gold : color) * (flag ? 0.5f : flag2 ? 0.3f : itemUsable ? 0.25f : 0.15f);
                Rectangle slotGlow = slot;
                slotGlow.Inflate(3, 3);
                // color3 is gold when the slot is selected or the item is usable, otherwise the
                // base blue. Its alpha is chosen in priority order: selected 0.5, then hovered
                // 0.3, then usable 0.25, else 0.15.
                spriteBatch.Draw(textures.GetTexture01(), slotGlow, color3);
                // Slot background + icon
                spriteBatch.Draw(textures.GetTexture01(), slot, new Color(11, 16, 30) * 0.95f);
                // An icon is drawn only if the lookup holds a non-null texture under the item's
                // name. The icon is inset 4 px and drawn at 40% alpha while on cooldown.
                if (textures.GetTextureLookup().TryGetValue(item.Name, out var texture) && texture != null)
                {
                    Rectangle iconTarget = new Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8);
                    spriteBatch.Draw(texture, iconTarget, Color.White * (flag3 ? 1f : 0.4f));
                }
                if (!flag3)
                {
                    // Sweeping cooldown: tint the slot from the top by the fraction
                    // still remaining, and show the seconds left in the centre.
                    float fraction = MathHelper.Clamp(cooldownRemainingSeconds / item.Cooldown, 0f, 1f);
                    int height = (int)(slot.Height * fraction);
                    spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Y, slot.Width, height), Color.Black * 0.6f);
                    // From 1 s upward the label rounds up to whole seconds, so 2.3 s shows "3".
                    // Below 1 s the float is formatted with the StringTable format string.
                    string text = cooldownRemainingSeconds >= 1f ? NumberToString((int)Math.Ceiling(cooldownRemainingSeconds)) : cooldownRemainingSeconds.ToString(StringTable.Jv());
                    Vector2 vector = Font.MeasureString(text) * 0.9f;
                    // The text is measured at its 0.9 draw scale so it lands centred in the slot.
                    spriteBatch.DrawString(Font, text, new Vector2(slot.X + (slot.Width - vector.X) / 2f, slot.Y + (slot.Height - vector.Y) / 2f), Color.White, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
                }
                // Border colour priority: selected gets Color.Gold; ready gets gold if usable,
                // otherwise blue; cooling down gets grey.
                Color color4 = flag ? Color.Gold : flag3 ? (itemUsable ? gold : color) : new Color(70, 80, 105);
                // The border thickens to 2 px when the slot is selected, hovered, or usable and
                // ready.
                int thickness2 = (flag || flag2 || (itemUsable && flag3)) ? 2 : 1;
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Y, slot.Width, thickness2), color4);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Bottom - thickness2, slot.Width, thickness2), color4);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.X, slot.Y, thickness2, slot.Height), color4);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(slot.Right - thickness2, slot.Y, thickness2, slot.Height), color4);
                spriteBatch.DrawString(Font, NumberToString(i + 1), new Vector2(slot.X + 4, slot.Y + 2), Color.White * 0.9f, 0f, Vector2.Zero, 0.7f, SpriteEffects.None, 0f);
                if (flag2)
                {
                    // The hover text is the description plus one of two StringTable suffixes,
                    // picked by selection state. It is centred over the slot with a 4 px gap above
                    // it.
                    string text2 = item.Description + (flag ? StringTable.JW() : StringTable.t());
                    Vector2 vector2 = Font.MeasureString(text2) * 0.8f;
                    spriteBatch.DrawString(Font, text2, new Vector2(slot.X + (slot.Width - vector2.X) / 2f, slot.Y - vector2.Y - 4f), color, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
                }
            }

            // The action button sits 18 px right of the last slot; in the 1280 px example its X is
            // 497+286+18 = 801.
            actionButtonBounds = new Rectangle(num3 + num2 + 18, num4, 64, 64);
            bool flag4 = player.HasRecallFlag;
            bool flag5 = actionButtonBounds.Contains(mouseState.Position);
            Color color5 = new Color(90, 220, 110);
            // With HasRecallFlag set, the glow alpha pulses between 0.10 and 0.40 at 5 rad/s.
            // Otherwise it is 0.25 on hover and 0.12 at rest.
            float num5 = flag4 ? 0.25f + 0.15f * (float)Math.Sin(GetElapsedTime().TotalSeconds * 5.0) : flag5 ? 0.25f : 0.12f;
            Rectangle slotGlow2 = actionButtonBounds;
            slotGlow2.Inflate(3, 3);
            spriteBatch.Draw(textures.GetTexture01(), slotGlow2, (flag4 ? color5 : color) * num5);
            spriteBatch.Draw(textures.GetTexture01(), actionButtonBounds, new Color(11, 16, 30) * 0.95f);
            Color color6 = flag4 ? color5 : flag5 ? color : new Color(70, 80, 105);
            int thickness3 = (flag4 || flag5) ? 2 : 1;
            spriteBatch.Draw(textures.GetTexture01(), new Rectangle(actionButtonBounds.X, actionButtonBounds.Y, 64, thickness3), color6);
            spriteBatch.Draw(textures.GetTexture01(), new Rectangle(actionButtonBounds.X, actionButtonBounds.Bottom - thickness3, 64, thickness3), color6);
            spriteBatch.Draw(textures.GetTexture01(), new Rectangle(actionButtonBounds.X, actionButtonBounds.Y, thickness3, 64), color6);
            spriteBatch.Draw(textures.GetTexture01(), new Rectangle(actionButtonBounds.Right - thickness3, actionButtonBounds.Y, thickness3, 64), color6);
            string glyph = StringTable.dY();
            // The glyph is centred using FooterSize at 0.72 scale rather than a measurement of the
            // glyph itself; MeasureLabels is called just before FooterSize is read.
            MeasureLabels();
            Vector2 vector3 = FooterSize * 0.72f;
            spriteBatch.DrawString(Font, glyph, new Vector2(actionButtonBounds.X + (64f - vector3.X) / 2f, actionButtonBounds.Y + (64f - vector3.Y) / 2f), flag4 ? color5 : Color.LightGray, 0f, Vector2.Zero, 0.72f, SpriteEffects.None, 0f);
            if (flag5)
            {
                // The hover label above the button depends on HasRecallFlag, and its colour
                // follows the same flag.
                string text3 = flag4 ? StringTable.JX() : StringTable.Jw();
                Vector2 vector4 = Font.MeasureString(text3) * 0.8f;
                spriteBatch.DrawString(Font, text3, new Vector2(actionButtonBounds.X + (64f - vector4.X) / 2f, actionButtonBounds.Y - vector4.Y - 4f), flag4 ? color5 : color, 0f, Vector2.Zero, 0.8f, SpriteEffects.None, 0f);
            }

            // Unlocked upgrades, centred above the hotbar.
            DrawItemRow(num3 + num2 / 2, num4 - 14);
            // Equipped items, right of the action button.
            DrawEquipmentRow(num3 + num2 + 18 + 64 + 18, num4, 64);
            // Player gauge, left of the hotbar.
            GaugeRenderer.DrawGauge(spriteBatch, Font, new Vector2((float)num3 - 26f - 58f, (float)num4 + 64f - 58f + 6f), 116f, player.GetElapsedTicks(), player.GetSpawnTicks(), player.GetLifetimeXp(), GetElapsedTime().TotalSeconds);
        }
        /// <summary>
        /// num and num2 are the top-left corner of the slots, and num3 is the reference size from
        /// which the slot size is derived. The hit state is cleared first, so an early return
        /// leaves it empty.
        /// </summary>
        private void DrawEquipmentRow(int num, int num2, int num3)
        {
            DirtyRects.Clear();
            ViewBounds = Rectangle.Empty;
            // This gate differs from DrawHotbar's: it checks HasActiveLayout() rather than
            // GetIsFading().
            if (!HasActiveLayout() || player == null || player.IsDead2())
            {
                return;
            }

            // Slot count comes from inventory capacity, not from how many items are held. Each
            // slot is num3-12 px (52 for 64) with 8 px gaps, and the panel adds 6 px padding per
            // side. Example: capacity 3 gives 3*52 + 2*8 + 12 = 184 by 64 px.
            int num4 = player.GetInventoryCapacity();
            int num5 = num3 - 12;
            ViewBounds = new Rectangle(num - 6, num2 - 6, num4 * num5 + (num4 - 1) * 8 + 12, num5 + 12);
            MouseState mouseState = ScaledMouse.GetScaledState();
            Texture2D asTexture = textures.GetTexture01();
            spriteBatch.Draw(asTexture, ViewBounds, new Color(11, 16, 30) * 0.85f);
            string text = StringTable.Jx();
            Vector2 vector = Font.MeasureString(text) * 0.6f;
            // The title is drawn just above the panel, with a 2 px gap, at 0.6 scale.
            spriteBatch.DrawString(Font, text, new Vector2(ViewBounds.X + 4, ViewBounds.Y - vector.Y - 2f), new Color(200, 190, 230), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);

            global::Items.ItemDefinition item = null;
            Rectangle r = Rectangle.Empty;
            for (int i = 0; i < num4; i++)
            {
                Rectangle rectangle = new Rectangle(num + i * (num5 + 8), num2, num5, num5);
                // Capacity can exceed Abilities.Count; slots past the end of the list are drawn
                // empty.
                global::Items.ItemDefinition item2 = i < player.Abilities.Count ? player.Abilities[i] : null;
                bool flag = rectangle.Contains(mouseState.Position);
                // Occupied slots take their border from the item's rarity; empty slots use the
                // same grey as empty hotbar slots.
                var itemColor = item2 != null ? RarityColor(item2.Rarity) : (new Color(70, 80, 105));
                spriteBatch.Draw(asTexture, rectangle, new Color(18, 24, 44) * 0.95f);
                int thickness = flag ? 2 : 1;
                spriteBatch.Draw(asTexture, new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, thickness), itemColor);
                spriteBatch.Draw(asTexture, new Rectangle(rectangle.X, rectangle.Bottom - thickness, rectangle.Width, thickness), itemColor);
                spriteBatch.Draw(asTexture, new Rectangle(rectangle.X, rectangle.Y, thickness, rectangle.Height), itemColor);
                spriteBatch.Draw(asTexture, new Rectangle(rectangle.Right - thickness, rectangle.Y, thickness, rectangle.Height), itemColor);
                if (item2 != null)
                {
                    if (item2.Icon != null)
                    {
                        spriteBatch.Draw(item2.Icon, new Rectangle(rectangle.X + 4, rectangle.Y + 4, rectangle.Width - 8, rectangle.Height - 8), Color.White);
                    }
                    if (!string.IsNullOrEmpty(item2.Tooltip))
                    {
                        // A gold marker in the corner flags items whose Tooltip is non-empty.
                        spriteBatch.DrawString(Font, StringTable.DT(), new Vector2(rectangle.X + 3, rectangle.Y + 1), Color.Gold, 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
                    }
                    // As with HitZones, only occupied slots get a hit rectangle.
                    DirtyRects.Add((rectangle, item2));
                    if (flag)
                    {
                        // The hovered item is remembered and its detail is drawn after the loop,
                        // so it appears on top of every slot.
                        item = item2;
                        r = rectangle;
                    }
                }
                else if (flag)
                {
                    // A hovered empty slot shows placeholder text centred at 0.55 scale, and no
                    // hit rectangle is added for it.
                    string text2 = StringTable.JY();
                    Vector2 vector2 = Font.MeasureString(text2) * 0.55f;
                    spriteBatch.DrawString(Font, text2, new Vector2(rectangle.X + (num5 - vector2.X) / 2f, rectangle.Y + (num5 - vector2.Y) / 2f), Color.Gray, 0f, Vector2.Zero, 0.55f, SpriteEffects.None, 0f);
                }
            }

            if (item != null)
            {
                // Nothing is drawn if SelectionController is null; the item is passed cast to
                // IItem.
                SelectionController?.DrawInBounds(spriteBatch, r, (IItem)item, 1f);
            }
        }

        /// <summary>
        /// Rarities not listed, including any default or common value, fall through to white.
        /// </summary>
        private static Color RarityColor(rarity itemRarity)
        {
            return (itemRarity switch
            {
                rarity.RARE => Color.DeepSkyBlue,
                rarity.MYTHIC => Color.MediumPurple,
                rarity.LEGENDARY => Color.Orange,
                rarity.GODLY => Color.Crimson,
                rarity.CURSED => Color.DarkOrchid,
                _ => Color.White,
            });
        }

        /// <summary>
        /// num is the horizontal centre and num2 the bottom edge of the row. DrawHotbar passes num2
        /// as the bar top minus 14, so the icons end 14 px above the slots. The method returns at
        /// once when nothing is unlocked.
        /// </summary>
        private void DrawItemRow(int num, int num2)
        {
            List<Upgrade> list = player.GetUnlockedAbilityList();
            if (list.Count == 0)
            {
                return;
            }

            // Total width is count*52 - 8, since there is no gap after the last icon. Five
            // upgrades give 252 px, so num4 = centre - 126. num5 puts the icons' bottom at num2.
            int num3 = list.Count * (44 + 8) - 8;
            int num4 = num - num3 / 2;
            int num5 = num2 - 44;
            MouseState mouseState = ScaledMouse.GetScaledState();
            Color color = new Color(255, 220, 130);
            Upgrade hovered = null;
            Rectangle r = Rectangle.Empty;
            for (int i = 0; i < list.Count; i++)
            {
                Rectangle rectangle = new Rectangle(num4 + i * 52, num5, 44, 44);
                bool flag = rectangle.Contains(mouseState.Position);
                // If more than one rectangle contained the mouse, the last would win, but the 8 px
                // gaps keep them apart.
                if (flag)
                {
                    hovered = list[i];
                    r = rectangle;
                }
                Rectangle rectangle2 = rectangle;
                // Hovering widens the glow from 2 to 4 px per side and raises its alpha from 0.18
                // to 0.45.
                rectangle2.Inflate(flag ? 4 : 2, flag ? 4 : 2);
                spriteBatch.Draw(textures.GetTexture01(), rectangle2, color * (flag ? 0.45f : 0.18f));
                spriteBatch.Draw(textures.GetTexture01(), rectangle, new Color(11, 16, 30) * 0.95f);
                int thickness = flag ? 2 : 1;
                Color color2 = flag ? color : color * 0.55f;
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle.X, rectangle.Y, rectangle.Width, thickness), color2);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle.X, rectangle.Bottom - thickness, rectangle.Width, thickness), color2);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle.X, rectangle.Y, thickness, rectangle.Height), color2);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle.Right - thickness, rectangle.Y, thickness, rectangle.Height), color2);
                // The icon is drawn only when a non-null texture exists under the upgrade's name,
                // inset 3 px.
                if (textures.GetTextureLookup().TryGetValue(list[i].Name, out var texture) && texture != null)
                {
                    spriteBatch.Draw(texture, new Rectangle(rectangle.X + 3, rectangle.Y + 3, rectangle.Width - 6, rectangle.Height - 6), Color.White);
                }
            }

            if (hovered != null)
            {
                string[] array = hovered.DetailLines;
                float num6 = 0.85f;
                // The panel width fits the widest text: the description at 1.05 scale or any
                // detail line at 0.85. Adding 32 gives 16 px of padding on each side.
                float num7 = Font.MeasureString(hovered.Description).X * 1.05f;
                for (int j = 0; j < array.Length; j++)
                {
                    num7 = Math.Max(num7, Font.MeasureString(array[j]).X * num6);
                }

                int num8 = (int)num7 + 32;
                // Height is a 46 px header, plus one LineSpacing*0.85 row per detail line, plus 12
                // px of bottom padding.
                int num9 = 46 + (int)(array.Length * Font.LineSpacing * num6) + 12;
                // The panel is centred on the hovered icon, then shifted so it stays 8 px inside
                // both screen edges.
                int x = Math.Clamp(r.Center.X - num8 / 2, 8, ScreenWidth - num8 - 8);
                // The panel's bottom sits 10 px above the hovered icon.
                int num10 = r.Y - num9 - 10;
                Rectangle rectangle3 = new Rectangle(x, num10, num8, num9);
                Rectangle rectangle4 = rectangle3;
                rectangle4.Inflate(5, 5);
                spriteBatch.Draw(textures.GetTexture01(), rectangle4, new Color(64, 132, 222) * 0.25f);
                spriteBatch.Draw(textures.GetTexture01(), rectangle3, new Color(11, 16, 30) * 0.96f);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle3.X, rectangle3.Y, rectangle3.Width, 2), color);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle3.X, rectangle3.Bottom - 1, rectangle3.Width, 1), new Color(64, 132, 222) * 0.7f);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle3.X, rectangle3.Y, 1, rectangle3.Height), new Color(64, 132, 222) * 0.7f);
                spriteBatch.Draw(textures.GetTexture01(), new Rectangle(rectangle3.Right - 1, rectangle3.Y, 1, rectangle3.Height), new Color(64, 132, 222) * 0.7f);
                // The description is drawn twice, first offset by 1 px in translucent black as a
                // drop shadow, then in gold on top.
                spriteBatch.DrawString(Font, hovered.Description, new Vector2(rectangle3.X + 16, rectangle3.Y + 10) + Vector2.One, Color.Black * 0.6f, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
                spriteBatch.DrawString(Font, hovered.Description, new Vector2(rectangle3.X + 16, rectangle3.Y + 10), color, 0f, Vector2.Zero, 1.05f, SpriteEffects.None, 0f);
                string text = StringTable.Jy();
                Vector2 vector = Font.MeasureString(text) * 0.65f;
                // A StringTable label is right-aligned in the header, 12 px from the panel's right
                // edge.
                spriteBatch.DrawString(Font, text, new Vector2(rectangle3.Right - vector.X - 12f, rectangle3.Y + 14), new Color(120, 205, 255) * 0.8f, 0f, Vector2.Zero, 0.65f, SpriteEffects.None, 0f);
                // Detail lines start 40 px below the panel top, under the header, and advance by
                // the scaled line spacing.
                float num11 = rectangle3.Y + 40;
                foreach (string text2 in array)
                {
                    spriteBatch.DrawString(Font, text2, new Vector2(rectangle3.X + 16, num11), Color.LightGray, 0f, Vector2.Zero, num6, SpriteEffects.None, 0f);
                    num11 += Font.LineSpacing * num6;
                }
            }
        }

        /// <summary>
        /// Picks the effect sound for a building based on its kind and, failing that,
        /// its element (Fire/Ice/Lightning/Blood/Holy/Ethereal).
        /// </summary>
        private SoundEffect PickSound(Building building)
        {
            // A null building or null Kind falls back to the StringTable.t() string, so the
            // comparisons below never see null.
            SoundBank obj = EffectHost;
            string kind = building?.Kind;
            if (kind == null)
            {
                kind = StringTable.t();
            }

            // The checks run in order and the first match wins. Exact matches and substring tests
            // are mixed, so a kind containing several of the tested substrings gets the earliest
            // one.
            if (kind == StringTable.fc() || kind == StringTable.eT())
            {
                return obj.Effect15();
            }
            if (kind == StringTable.JZ())
            {
                return obj.Effect27();
            }
            if (kind.Contains(StringTable.bg()))
            {
                return obj.Effect28();
            }
            if (kind.Contains(StringTable.bf()) || kind.Contains(StringTable.bG()))
            {
                return obj.Effect29();
            }
            if (kind.Contains(StringTable.Jz()))
            {
                return obj.Effect30();
            }
            if (kind == StringTable.jA() || kind == StringTable.fa() || kind == StringTable.ja())
            {
                return obj.Effect31();
            }
            if (kind.Contains(StringTable.bj()) || kind.Contains(StringTable.bo()))
            {
                return obj.Effect32();
            }
            // Otherwise fall back on the building's element; anything else picks a random effect.
            ElementType elementType = building?.PrimaryElement() ?? ElementType.None;
            // Elements map onto the same effects used by the kind checks. For example, Fire shares
            // Effect28 with the first substring test.
            switch (elementType)
            {
                case ElementType.Fire:
                    return obj.Effect28();
                case ElementType.Ice:
                    return obj.Effect29();
                case ElementType.Lightning:
                    return obj.Effect32();
                case ElementType.Blood:
                    return obj.Effect30();
                case ElementType.Holy:
                    return obj.Effect31();
                case ElementType.Ethereal:
                    return obj.Effect27();
                default:
                    // Any other element, including None, picks a uniformly random entry from
                    // Effects11(), which is fetched twice: once for its length and once to index.
                    return obj.Effects11()[random.Next(obj.Effects11().Length)];
            }
        }
    }
}
