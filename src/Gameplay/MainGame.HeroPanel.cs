/*
 * Draws the hero's on-screen HUD each frame: a centred four-slot ability hotbar, an auto button
 * beside it, and an item-ability bar with an auto-cast toggle to its left. It also places the
 * status effects, ability list, side slot, health gauge and damage numbers relative to the hotbar.
 * DrawHeroPanel2 clears the hit-test state (hoverAreas, actionButtonBounds, abilitySlotBounds,
 * abilityButtonBounds) first, and the drawing code refills it, so these rectangles only describe
 * what is visible this frame. DrawItemBar relies on that reset having already happened. All
 * drawing goes through spriteBatch, so calls must come between its Begin and End.
 */
namespace Gameplay
{
    using Microsoft.Xna.Framework;
    using Microsoft.Xna.Framework.Graphics;
    using System;
    
    public partial class MainGame : Microsoft.Xna.Framework.Game
    {
        /// <summary>
        /// Win32 P/Invoke binding for SystemParametersInfo, with the result written into a
        /// WorkAreaRect passed by reference.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint="SystemParametersInfo")]
        private static extern bool SystemParametersInfo(int action, int param, ref MainGame.WorkAreaRect info, int winIni);
        
        private void DrawHeroPanel2()
        {
            // Hit-test state is cleared before any early return, so when the panel is hidden or
            // the hero is dead, clicks cannot land on rectangles left over from an earlier frame.
            this.hoverAreas.Clear();
            this.actionButtonBounds = Microsoft.Xna.Framework.Rectangle.Empty;
            this.abilitySlotBounds.Clear();
            this.abilityButtonBounds = Microsoft.Xna.Framework.Rectangle.Empty;
            if (!this.IsActive2() || (this.Hero == null) || this.Hero.IsDead())
            {
                return;
            }
            // Any open panel, menu or dialog hides the whole hero HUD. Each nullable panel counts
            // as closed when it is null, through the ?. and ?? false pattern.
            bool menuOpen = this.actionTimer.IsOpen() || this.manaPanel.IsOpen() || this.chatPanel.IsOpen() || this.Resources.IsShowing() || this.progressPanel.IsOpen() || (((this.inventory?.IsOpen() ?? false) || ((this.LootTable?.IsOpen() ?? false) || ((this.WeaponWheel?.IsOpen() ?? false) || ((this.Journal?.IsOpen() ?? false) || ((this.MapLegend?.IsOpen() ?? false) || ((this.Compass?.IsOpen() ?? false) || ((this.ChatBox?.IsActive() ?? false) || ((this.AchievementTracker?.IsOpen() ?? false) || ((this.CutsceneDirector?.IsOpen() ?? false) || ((this.Achievements?.IsOpen() ?? false) || this.ActionQueue.IsOpen() || ((this.Scoreboard?.IsOpen() ?? false) || ((this.extraPanelOne?.IsActive() ?? false) || (this.DialogBox?.IsOpen() ?? false))))))))))))));
            if (menuOpen)
            {
                // Glow state is reset when the HUD is suppressed, so no highlight from the last
                // drawn frame lingers behind the open menu.
                global::Game.Ui.GlowHighlighter.Reset();
                return;
            }
            int slotCount = 4;
            // Four 64-pixel slots with three 10-pixel gaps give 286 pixels. On a 1280-wide screen,
            // barX is (1280 - 286) / 2 = 497, and the bar sits 24 pixels above the bottom edge.
            int barWidth = slotCount*64 + (slotCount - 1)*10;
            int barX = (this.ScreenWidth - barWidth)/2;
            int barY = this.ScreenHeight - 64 - 24;
            Microsoft.Xna.Framework.Color accentColor = new Microsoft.Xna.Framework.Color(120, 205, 255);
            Microsoft.Xna.Framework.Input.MouseState mouse = global::Boss.MouseInput.GetState();
            // Flush is called ahead of every GlowHighlighter.Queue call made in this method.
            global::Game.Ui.GlowHighlighter.Flush(this.spriteBatch, (float)this.Elapsed().TotalSeconds);
            for (int i = 0; i < slotCount; i++)
            {
                // The slot stride is 74, one 64-pixel slot plus the 10-pixel gap used in barWidth.
                Microsoft.Xna.Framework.Rectangle slot = new Microsoft.Xna.Framework.Rectangle(barX + i*74, barY, 64, 64);
                string abilityId;
                HeroAbility ability;
                abilityId = this.Hero.Hotbar[i];
                // A hotbar entry is an ability name resolved through UnitRoster. A null entry, or
                // a name that is not found, leaves ability null and draws the empty-slot style.
                ability = ((abilityId != null) ? global::Gameplay.UnitRoster.FindUnitByName(abilityId) : null);
                if (ability == null)
                {
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), slot, new Microsoft.Xna.Framework.Color(11, 16, 30)*0.7f);
                    int borderWidth = 1;
                    Microsoft.Xna.Framework.Color borderColor = new Microsoft.Xna.Framework.Color(70, 80, 105);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Y, slot.Width, borderWidth), borderColor);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Bottom - borderWidth, slot.Width, borderWidth), borderColor);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Y, borderWidth, slot.Height), borderColor);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.Right - borderWidth, slot.Y, borderWidth, slot.Height), borderColor);
                    // Empty slots still show their label, at half opacity, so the slot index stays
                    // visible.
                    this.spriteBatch.DrawString(this.Font, GetAbilityLabel(i), new Microsoft.Xna.Framework.Vector2((float)(slot.X + 4), (float)(slot.Y + 2)), Microsoft.Xna.Framework.Color.White*0.5f, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.7f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
                else
                {
                    // Only filled slots enter hoverAreas, each paired with its ability for later
                    // hit testing.
                    this.hoverAreas.Add(new System.ValueTuple<Microsoft.Xna.Framework.Rectangle, global::Gameplay.HeroAbility>(slot, ability));
                    // Casting both sides to object makes this a reference identity check, so any
                    // overloaded == on the types is ignored.
                    bool isPending = ((object)this.pendingItem == (object)ability);
                    bool isHovered = slot.Contains(mouse.Position);
                    // This value is used as seconds of cooldown left: zero or below means ready,
                    // and it is divided by ability.Cooldown further down.
                    float remaining = this.Hero.GetTraitValue(ability.Id);
                    bool isReady = remaining <= 0f;
                    bool isUltimate = ability.IsUltimate;
                    Microsoft.Xna.Framework.Color goldColor = new Microsoft.Xna.Framework.Color(255, 205, 90);
                    // Queued glow strength is 1 when pending, 0.14 while cooling down, 0.85 for a
                    // ready ultimate and 0.55 for another ready ability, plus 0.15 when hovered.
                    // For example, a hovered ready normal ability gives 0.70. The last argument is
                    // a per-element id: 0 to 3 here, 16 upward for items, and 30 and 31 for the
                    // two buttons.
                    global::Game.Ui.GlowHighlighter.Queue(slot, isPending || isUltimate ? goldColor : accentColor, (isPending ? 1f : (!isReady ? 0.14f : (isUltimate ? 0.85f : 0.55f)))+ (isHovered ? 0.15f : 0f), i);
                    Microsoft.Xna.Framework.Rectangle glowRect = slot;
                    glowRect.Inflate(3, 3);
                    if (isUltimate && isReady)
                    {
                        // The sine maps to 0..1 at 4 radians per second, about one beat every 1.57
                        // s. The halo grows from 6 to 9 pixels per side, and its alpha from 0.12
                        // to 0.26.
                        float pulse = 0.5f + 0.5f*(float)Math.Sin(this.Elapsed().TotalSeconds*4.0);
                        Microsoft.Xna.Framework.Rectangle pulseRect = slot;
                        pulseRect.Inflate(6 + (int)(3f*pulse), 6 + (int)(3f*pulse));
                        this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), pulseRect, goldColor*(0.12f + 0.14f*pulse));
                    }
                    // The glow rectangle is drawn first, and the opaque slot background then
                    // covers its centre, leaving only a 3-pixel rim visible.
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), glowRect, (isPending || isUltimate ? goldColor : accentColor)*(isPending ? 0.5f : (isHovered ? 0.3f : (isUltimate ? 0.25f : 0.15f))));
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), slot, new Microsoft.Xna.Framework.Color(11, 16, 30)*0.95f);
                    Microsoft.Xna.Framework.Graphics.Texture2D icon;
                    // An icon is drawn only when the dictionary has a non-null entry for the id.
                    // Otherwise the slot shows just its background, frame and text.
                    if (this.pixelTexture2.GetAbilityIcons().TryGetValue(ability.Id, out icon) && (icon != null))
                    {
                        Microsoft.Xna.Framework.Rectangle iconRect = new Microsoft.Xna.Framework.Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8);
                        this.spriteBatch.Draw(icon, iconRect, Microsoft.Xna.Framework.Color.White*(isReady ? 1f : 0.4f));
                    }
                    int level = this.Hero.GetAbilityLevel(ability.Id);
                    // A negative level hides the pips. Otherwise two pips are drawn right to left
                    // (pip 0 at Right-15, pip 1 at Right-29), and each pip whose index is below
                    // the level is filled. Level 0 shows two empty pips, level 1 fills the
                    // rightmost one, and level 2 or more fills both.
                    if (level >= 0)
                    {
                        for (int pip = 0; pip < 2; pip++)
                        {
                            Microsoft.Xna.Framework.Rectangle pipRect = new Microsoft.Xna.Framework.Rectangle(slot.Right - 15 - pip*14, slot.Bottom - 15, 11, 11);
                            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), pipRect, Microsoft.Xna.Framework.Color.Black*0.85f);
                            Microsoft.Xna.Framework.Rectangle pipInner = new Microsoft.Xna.Framework.Rectangle(pipRect.X + 2, pipRect.Y + 2, 7, 7);
                            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), pipInner, (pip < level ? global::Gameplay.Hero.BloodColor : new Microsoft.Xna.Framework.Color(60, 60, 80)));
                        }
                    }
                    if (!isReady)
                    {
                        // The overlay height shrinks from the top as the cooldown runs down. With
                        // 3 s left of an 8 s cooldown, the fraction is 0.375 and the overlay is 24
                        // pixels tall. A zero Cooldown with time remaining divides to infinity,
                        // which the clamp turns into a full overlay.
                        float fraction = Microsoft.Xna.Framework.MathHelper.Clamp(remaining / ability.Cooldown, 0f, 1f);
                        int overlayHeight = (int)(slot.Height*fraction);
                        this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Y, slot.Width, overlayHeight), Microsoft.Xna.Framework.Color.Black*0.6f);
                        // From one second upward the count rounds up to a whole number, so 2.3
                        // shows as 3. Below one second it shows one decimal, such as 0.4.
                        string cooldownText = (remaining >= 1f) ? GetCachedNumber((int)Math.Ceiling((double)remaining)) : remaining.ToString(global::Localization.LocalizedText.OneDecimalFormat());
                        Microsoft.Xna.Framework.Vector2 textSize = this.Font.MeasureString(cooldownText)*0.9f;
                        this.spriteBatch.DrawString(this.Font, cooldownText, new Microsoft.Xna.Framework.Vector2(slot.X + (slot.Width - textSize.X)/2f, slot.Y + (slot.Height - textSize.Y)/2f), Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.9f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    }
                    // Frame priority is pending (gold), then ready (gold for an ultimate, accent
                    // otherwise), then a dim idle colour while cooling down.
                    Microsoft.Xna.Framework.Color frameColor = (isPending ? Microsoft.Xna.Framework.Color.Gold : (isReady ? (isUltimate ? goldColor : accentColor) : new Microsoft.Xna.Framework.Color(70, 80, 105)));
                    int frameWidth = (isPending || isHovered || (isUltimate && isReady) ? 2 : 1);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Y, slot.Width, frameWidth), frameColor);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Bottom - frameWidth, slot.Width, frameWidth), frameColor);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Y, frameWidth, slot.Height), frameColor);
                    this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(slot.Right - frameWidth, slot.Y, frameWidth, slot.Height), frameColor);
                    this.spriteBatch.DrawString(this.Font, GetAbilityLabel(i), new Microsoft.Xna.Framework.Vector2((float)(slot.X + 4), (float)(slot.Y + 2)), Microsoft.Xna.Framework.Color.White*0.9f, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.7f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    if (isHovered)
                    {
                        // The tooltip is centred above the slot with a 4-pixel gap. Its suffix
                        // depends on whether this ability is the pending selection.
                        string tooltip = ability.Name + (isPending ? global::Localization.LocalizedText.SelectedSuffix() : global::Localization.LocalizedText.ClickSuffix());
                        Microsoft.Xna.Framework.Vector2 tooltipSize = this.Font.MeasureString(tooltip)*0.8f;
                        this.spriteBatch.DrawString(this.Font, tooltip, new Microsoft.Xna.Framework.Vector2(slot.X + (slot.Width - tooltipSize.X)/2f, slot.Y - tooltipSize.Y - 4f), accentColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    }
                }
            }

            // The auto button sits 18 pixels to the right of the hotbar, at the same size and
            // height as a slot. Its bounds are stored for click handling.
            this.actionButtonBounds = new Microsoft.Xna.Framework.Rectangle(barX + barWidth + 18, barY, 64, 64);
            // The button counts as active only while the hero has the rapid-spirit flag set and
            // IsActive returns false.
            bool autoActive = this.Hero.hasRapidSpirit && !this.Hero.IsActive();
            bool autoHovered = this.actionButtonBounds.Contains(mouse.Position);
            Microsoft.Xna.Framework.Color greenColor = new Microsoft.Xna.Framework.Color(90, 220, 110);
            // When active, the glow pulses between 0.10 and 0.40 at 5 radians per second.
            // Otherwise it is a steady 0.25 on hover or 0.12 at rest.
            float autoGlow = autoActive ? (0.25f + 0.15f*(float)Math.Sin(this.Elapsed().TotalSeconds*5.0)) : (autoHovered ? 0.25f : 0.12f);
            Microsoft.Xna.Framework.Rectangle autoGlowRect = this.actionButtonBounds;
            autoGlowRect.Inflate(3, 3);
            global::Game.Ui.GlowHighlighter.Queue(this.actionButtonBounds, (autoActive ? greenColor : accentColor), (autoActive ? 0.6f : autoHovered ? 0.3f : 0.1f), 30);
            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), autoGlowRect, (autoActive ? greenColor : accentColor)*autoGlow);
            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), this.actionButtonBounds, new Microsoft.Xna.Framework.Color(11, 16, 30)*0.95f);
            Microsoft.Xna.Framework.Color autoFrameColor = (autoActive ? greenColor : (autoHovered ? accentColor : new Microsoft.Xna.Framework.Color(70, 80, 105)));
            int autoFrameWidth = (autoActive || autoHovered ? 2 : 1);
            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(this.actionButtonBounds.X, this.actionButtonBounds.Y, 64, autoFrameWidth), autoFrameColor);
            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(this.actionButtonBounds.X, this.actionButtonBounds.Bottom - autoFrameWidth, 64, autoFrameWidth), autoFrameColor);
            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(this.actionButtonBounds.X, this.actionButtonBounds.Y, autoFrameWidth, 64), autoFrameColor);
            this.spriteBatch.Draw(this.pixelTexture2.GetPixel(), new Microsoft.Xna.Framework.Rectangle(this.actionButtonBounds.Right - autoFrameWidth, this.actionButtonBounds.Y, autoFrameWidth, 64), autoFrameColor);
            string autoLabel = global::Localization.LocalizedText.AutoLabel();
            // buttonLabelSize is read on the next line, so MeasureLabels has to run first.
            this.MeasureLabels();
            Microsoft.Xna.Framework.Vector2 autoLabelSize = this.buttonLabelSize*0.72f;
            this.spriteBatch.DrawString(this.Font, autoLabel, new Microsoft.Xna.Framework.Vector2(this.actionButtonBounds.X + (64f - autoLabelSize.X)/2f, this.actionButtonBounds.Y + (64f - autoLabelSize.Y)/2f), (autoActive ? greenColor : Microsoft.Xna.Framework.Color.LightGray), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.72f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            if (autoHovered)
            {
                string autoTooltip = (autoActive ? global::Localization.LocalizedText.AutoOnTooltip() : global::Localization.LocalizedText.AutoOffTooltip());
                Microsoft.Xna.Framework.Vector2 autoTooltipSize = this.Font.MeasureString(autoTooltip)*0.8f;
                this.spriteBatch.DrawString(this.Font, autoTooltip, new Microsoft.Xna.Framework.Vector2(this.actionButtonBounds.X + (64f - autoTooltipSize.X)/2f, this.actionButtonBounds.Y - autoTooltipSize.Y - 4f), (autoActive ? greenColor : accentColor), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }

            // When the hero has listed abilities, the effects row moves up by 58 pixels (14 + 44)
            // so it stacks above the ability list drawn at barY - 14. Otherwise it uses barY. In
            // both cases it is raised another 12 pixels.
            int effectsY = ((this.Hero.AbilityList().Count > 0) ? barY - 14 - 44 : barY);
            this.DrawStatusEffects(barX + barWidth/2, effectsY - 12);
            this.DrawAbilityList(barX + barWidth/2, barY - 14);
            // The side slot follows the auto button: hotbar end, an 18-pixel gap, the 64-pixel
            // button, and another 18-pixel gap.
            this.DrawSideSlot(barX + barWidth + 18 + 64 + 18, barY, 64);
            // The 116-pixel gauge sits left of the hotbar, with its left edge at barX - 84 and its
            // top at barY + 12. Without a camera, a zero offset and a zoom of 1 are passed.
            global::Game.Ui.GaugeRenderer.DrawGauge(this.spriteBatch, this.Font, new Microsoft.Xna.Framework.Vector2(barX - 26f - 58f, barY + 64 - 58f + 6f), 116f, this.Hero.GetHealth(), this.Hero.GetMaxHealth(), this.Hero.LastHitTick(), this.Elapsed().TotalSeconds, ((this.Camera != null) ? this.Camera.Offset() : Microsoft.Xna.Framework.Vector2.Zero), ((this.Camera != null) ? this.Camera.Zoom() : 1f));
            // The item bar's anchor is 174 pixels left of the hotbar, clear of the gauge. With
            // barX at 497, the anchor is 323.
            this.DrawItemBar(barX - 26 - 116 - 32, barY, 64);
            // Damage numbers are drawn last, so they render above every other HUD element.
            global::Game.Ui.DamageNumbers.DrawAll(this.spriteBatch, this.Elapsed().TotalSeconds);
        }
        
        /// <summary>
        /// Draws the item-ability row, growing leftward from anchorX and stacking upward into more
        /// rows when the items do not fit on one. It records each slot's bounds and the toggle's
        /// bounds for click handling.
        /// </summary>
        private void DrawItemBar(int anchorX, int barY, int size)
        {
            if (!IsWorldReady())
            {
                return;
            }
            System.Collections.Generic.List<global::f.Item> items;
            items = this.Hero.TakeTargetBatch();
            // With no items, the method returns before setting abilityButtonBounds, so the toggle
            // keeps the Empty bounds set by DrawHeroPanel2 and cannot be clicked.
            if (items.Count == 0)
            {
                return;
            }
            // Item slots are 12 pixels smaller than size, 52 for the 64 passed in. rowY drops them
            // by the same 12 pixels so their bottoms line up with the hotbar's.
            int slotSize = size - 12;
            int rowY = barY + size - slotSize;
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = this.pixelTexture2.GetPixel();
            Microsoft.Xna.Framework.Input.MouseState mouse = global::Boss.MouseInput.GetState();
            Microsoft.Xna.Framework.Color accentColor = new Microsoft.Xna.Framework.Color(120, 205, 255);
            Microsoft.Xna.Framework.Color idleColor = new Microsoft.Xna.Framework.Color(70, 80, 105);
            float time = (float)this.Elapsed().TotalSeconds;
            bool autoCast = global::EvvaBex.Settings.SettingsManager.Current.ItemAbilityAutoCast;
            // The auto-cast toggle sits directly left of the anchor, and items are laid out
            // further left from it.
            Microsoft.Xna.Framework.Rectangle toggleRect = new Microsoft.Xna.Framework.Rectangle(anchorX - slotSize, rowY, slotSize, slotSize);
            this.abilityButtonBounds = toggleRect;
            bool toggleHovered = toggleRect.Contains(mouse.Position);
            Microsoft.Xna.Framework.Color greenColor = new Microsoft.Xna.Framework.Color(90, 220, 110);
            float toggleGlow = autoCast ? (0.25f + 0.15f*(float)Math.Sin((double)time*5.0)) : (toggleHovered ? 0.25f : 0.12f);
            Microsoft.Xna.Framework.Rectangle toggleGlowRect = toggleRect;
            toggleGlowRect.Inflate(3, 3);
            global::Game.Ui.GlowHighlighter.Queue(toggleRect, (autoCast ? greenColor : accentColor), (autoCast ? 0.55f : toggleHovered ? 0.3f : 0.1f), 31);
            this.spriteBatch.Draw(pixel, toggleGlowRect, (autoCast ? greenColor : accentColor)*toggleGlow);
            this.spriteBatch.Draw(pixel, toggleRect, new Microsoft.Xna.Framework.Color(11, 16, 30)*0.95f);
            Microsoft.Xna.Framework.Color toggleFrameColor = (autoCast ? greenColor : (toggleHovered ? accentColor : idleColor));
            this.DrawBorder(toggleRect, toggleFrameColor, (autoCast || toggleHovered ? 2 : 1));
            Microsoft.Xna.Framework.Color labelColor = (autoCast ? greenColor : Microsoft.Xna.Framework.Color.LightGray);
            Microsoft.Xna.Framework.Vector2 firstLineSize = this.Font.MeasureString(global::Localization.LocalizedText.AutoLabel())*0.6f;
            Microsoft.Xna.Framework.Vector2 secondLineSize = this.Font.MeasureString(global::Localization.LocalizedText.CastLabel())*0.6f;
            // The two label lines are vertically centred as a block. The second line starts 4
            // pixels before the first one ends, so the lines overlap slightly, and the +4 in this
            // formula keeps the block centred.
            float labelY = (float)toggleRect.Y + ((float)slotSize - firstLineSize.Y - secondLineSize.Y + 4f)/2f;
            this.spriteBatch.DrawString(this.Font, global::Localization.LocalizedText.AutoLabel(), new Microsoft.Xna.Framework.Vector2((float)toggleRect.X + ((float)slotSize - firstLineSize.X)/2f, labelY), labelColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.6f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            this.spriteBatch.DrawString(this.Font, global::Localization.LocalizedText.CastLabel(), new Microsoft.Xna.Framework.Vector2((float)toggleRect.X + ((float)slotSize - secondLineSize.X)/2f, labelY + (float)firstLineSize.Y - 4f), labelColor, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.6f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            int rowRight = toggleRect.X - 8;
            // perRow is how many slots, each with an 8-pixel gap, fit between a 12-pixel left
            // margin and rowRight, clamped to between 1 and the item count. With rowRight at 263,
            // that is (263 - 4) / 60 = 4 per row, so 6 items become rows of 4 and 2.
            int perRow = System.Math.Clamp((rowRight - 12 + 8)/(slotSize + 8), 1, items.Count);
            global::f.Item hoveredItem = null;
            Microsoft.Xna.Framework.Rectangle hoveredRect = Microsoft.Xna.Framework.Rectangle.Empty;
            for (int i = 0; i < items.Count; i++)
            {
                global::f.Item item = items[i];
                int row = i/perRow;
                int column = i%perRow;
                int inRow = System.Math.Min(perRow, items.Count - row*perRow);
                // Each row is right-aligned to rowRight, and later rows move up by slotSize + 8.
                // In a full row of 4 with 52-pixel slots, column 0 starts at rowRight - 232 and
                // column 3 at rowRight - 52. A shorter last row is also right-aligned, using its
                // own count inRow.
                Microsoft.Xna.Framework.Rectangle slot = new Microsoft.Xna.Framework.Rectangle(rowRight - (inRow - column)*slotSize - (inRow - 1 - column)*8, rowY - row*(slotSize + 8), slotSize, slotSize);
                // Every drawn item slot is recorded with its item, in list order.
                this.abilitySlotBounds.Add((slot, item));
                bool isHovered = slot.Contains(mouse.Position);
                if (isHovered)
                {
                    hoveredItem = item;
                    hoveredRect = slot;
                }
                float remaining = item.GetCooldownRemaining();
                bool isReady = remaining <= 0f;
                Microsoft.Xna.Framework.Color rarityColor = item.GetRarityColor(item.GetRarity());
                Microsoft.Xna.Framework.Rectangle glowRect = slot;
                glowRect.Inflate(3, 3);
                // Ready slots shimmer between 0.12 and 0.28 alpha, with the phase offset by the
                // slot index so neighbouring slots do not pulse together.
                float glowAlpha = (isHovered ? 0.4f : (isReady ? (0.2f + 0.08f*(float)Math.Sin((double)time*3.0 + i)) : 0.08f));
                // The ready intensity comes from SetElement applied to the item's element. A
                // cooling item uses 0.14, and hovering adds 0.2.
                global::Game.Ui.GlowHighlighter.Queue(slot, GetElementColor(item.GetElement()), (isReady ? SetElement(item.GetElement()) : 0.14f)+ (isHovered ? 0.2f : 0f), 16 + i);
                this.spriteBatch.Draw(pixel, glowRect, rarityColor*glowAlpha);
                this.spriteBatch.Draw(pixel, slot, new Microsoft.Xna.Framework.Color(11, 16, 30)*0.95f);
                if (item.GetIcon() != null)
                {
                    this.spriteBatch.Draw(item.GetIcon(), new Microsoft.Xna.Framework.Rectangle(slot.X + 4, slot.Y + 4, slot.Width - 8, slot.Height - 8), Microsoft.Xna.Framework.Color.White*(isReady ? 1f : 0.4f));
                }
                if (!isReady)
                {
                    // The 0.01 floor keeps the division finite when an item reports a zero or
                    // negative duration.
                    float fraction = Microsoft.Xna.Framework.MathHelper.Clamp(remaining/System.Math.Max(0.01f, item.GetCooldownDuration()), 0f, 1f);
                    this.spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(slot.X, slot.Y, slot.Width, (int)((float)slot.Height*fraction)), Microsoft.Xna.Framework.Color.Black*0.6f);
                    string cooldownText = (remaining >= 1f) ? GetCachedNumber((int)Math.Ceiling((double)remaining)) : remaining.ToString(global::Localization.LocalizedText.OneDecimalFormat());
                    Microsoft.Xna.Framework.Vector2 textSize = this.Font.MeasureString(cooldownText)*0.8f;
                    this.spriteBatch.DrawString(this.Font, cooldownText, new Microsoft.Xna.Framework.Vector2((float)slot.X + ((float)slot.Width - textSize.X)/2f, (float)slot.Y + ((float)slot.Height - textSize.Y)/2f), Microsoft.Xna.Framework.Color.White, 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
                this.DrawBorder(slot, (isReady ? rarityColor : idleColor), (isHovered || isReady ? 2 : 1));
                if (autoCast)
                {
                    // The phase advances at 0.55 laps per second (about 1.8 s per lap) and is
                    // offset by 0.31 per slot. It is then scaled to the slot's perimeter, 2 × (52
                    // + 52) = 208 pixels.
                    float travel = (time*0.55f + (float)i*0.31f)%1f*(float)(slot.Width + slot.Height)*2f;
                    // The distance is walked clockwise: along the top left to right, down the
                    // right side, along the bottom right to left, and up the left side. For
                    // example, a distance of 80 on a 52-pixel slot falls on the right edge, 28
                    // pixels below the top.
                    Microsoft.Xna.Framework.Vector2 sparkPos = ((travel < (float)slot.Width) ? new Microsoft.Xna.Framework.Vector2((float)slot.X + travel, (float)slot.Y) : ((travel < (float)(slot.Width + slot.Height)) ? new Microsoft.Xna.Framework.Vector2((float)slot.Right, (float)slot.Y + travel - (float)slot.Width) : ((travel < (float)(slot.Width*2 + slot.Height)) ? new Microsoft.Xna.Framework.Vector2((float)slot.Right - (travel - (float)slot.Width - (float)slot.Height), (float)slot.Bottom) : new Microsoft.Xna.Framework.Vector2((float)slot.X, (float)slot.Bottom - (travel - (float)(slot.Width*2) - (float)slot.Height)))));
                    // The 1×1 pixel is drawn centred on the spark point by its 0.5 origin and
                    // scaled to a 5-pixel white core. The next draw adds a 9-pixel halo in the
                    // rarity colour.
                    this.spriteBatch.Draw(pixel, sparkPos, null, ScaleAlpha(Microsoft.Xna.Framework.Color.White, 0.9f), 0f, new Microsoft.Xna.Framework.Vector2(0.5f), 5f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    this.spriteBatch.Draw(pixel, sparkPos, null, ScaleAlpha(rarityColor, 0.45f), 0f, new Microsoft.Xna.Framework.Vector2(0.5f), 9f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
                // A key label is drawn only for item indices that have a keybind. A black copy
                // offset by one pixel is drawn first as a drop shadow.
                if (EvvaBex.Settings.HeroKeybinds.Get(EvvaBex.Settings.HeroBindKind.ItemAbility, i) !=
                    Microsoft.Xna.Framework.Input.Keys.None)
                {
                    string keyLabel = EvvaBex.Settings.HeroKeybinds.Label(EvvaBex.Settings.HeroBindKind.ItemAbility, i);
                    Microsoft.Xna.Framework.Vector2 keyPos = new Microsoft.Xna.Framework.Vector2((float)(slot.X + 4), (float)(slot.Y + 2));
                    this.spriteBatch.DrawString(this.Font, keyLabel, keyPos + Microsoft.Xna.Framework.Vector2.One,
                        Microsoft.Xna.Framework.Color.Black * 0.8f, 0f,
                        Microsoft.Xna.Framework.Vector2.Zero, 0.62f,
                        Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                    this.spriteBatch.DrawString(this.Font, keyLabel, keyPos,
                        Microsoft.Xna.Framework.Color.White * 0.95f, 0f,
                        Microsoft.Xna.Framework.Vector2.Zero, 0.62f,
                        Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
                }
            }
            if (toggleHovered)
            {
                string tooltip = autoCast ? global::Localization.LocalizedText.ItemAutoCastOnTooltip() : global::Localization.LocalizedText.ItemAutoCastOffTooltip();
                Microsoft.Xna.Framework.Vector2 tooltipSize = this.Font.MeasureString(tooltip)*0.8f;
                this.spriteBatch.DrawString(this.Font, tooltip, new Microsoft.Xna.Framework.Vector2((float)toggleRect.X + ((float)slotSize - tooltipSize.X)/2f, (float)toggleRect.Y - tooltipSize.Y - 4f), (autoCast ? greenColor : accentColor), 0f, Microsoft.Xna.Framework.Vector2.Zero, 0.8f, Microsoft.Xna.Framework.Graphics.SpriteEffects.None, 0f);
            }
            // The item tooltip is drawn after the loop so it appears above every slot. It is
            // skipped when there is no CameraController.
            if (hoveredItem != null)
            {
                this.CameraController?.DrawTooltip(this.spriteBatch, hoveredRect, (global::Gameplay.Ui.Item)hoveredItem, 1f);
            }
        }
        
        /// <summary>
        /// The four strips lie inside rect, so a larger width grows the frame inward without
        /// changing the rectangle's outer edge.
        /// </summary>
        private void DrawBorder(Microsoft.Xna.Framework.Rectangle rect, Microsoft.Xna.Framework.Color color, int width)
        {
            Microsoft.Xna.Framework.Graphics.Texture2D pixel = this.pixelTexture2.GetPixel();
            this.spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Y, rect.Width, width), color);
            this.spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Bottom - width, rect.Width, width), color);
            this.spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(rect.X, rect.Y, width, rect.Height), color);
            this.spriteBatch.Draw(pixel, new Microsoft.Xna.Framework.Rectangle(rect.Right - width, rect.Y, width, rect.Height), color);
        }
        
        /// <summary>
        /// Returns the colour with its alpha channel forced to zero and every channel then scaled
        /// by alpha. The result keeps scaled RGB and an alpha of zero.
        /// </summary>
        private static Microsoft.Xna.Framework.Color ScaleAlpha(Microsoft.Xna.Framework.Color color, float alpha)
        {
            return new Microsoft.Xna.Framework.Color(color.R, color.G, color.B, (byte)0)*alpha;
        }
        
        /// <summary>
        /// Builds 100 labels from 0.0 to 9.9, where index i gives i / 10, the localized decimal
        /// point, i % 10 and the seconds suffix. For example, index 37 gives 3, the point, 7 and
        /// the suffix.
        /// </summary>
        private static string[] BuildNumberLabels()
        {
            string[] labels = new string[100];
            for (int i = 0; i < 100; i++)
            {
                labels[i] = ((i/10)).ToString() + global::Localization.LocalizedText.DecimalPoint() + ((i%10)).ToString() + global::Localization.LocalizedText.SecondsSuffix();
            }
            return labels;
        }
    }
}
