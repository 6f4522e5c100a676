/*
 * Runs a modal, paid loot-spin panel. While it is open it takes all input. Each spin charges gold,
 * rolls a prize tier, builds a 44-item reel with the prize fixed at index 38, and then either pays
 * at once or scrolls the reel to the prize over five seconds. Open resets the timers and collapses
 * the HUD; Update advances the animation, pays the prize when the spin ends and handles clicks;
 * Draw renders the panel. Update and Draw each recompute the layout, and DrawReel records the
 * winning slot's screen rectangle for the end of Draw. Close pays any prize still pending before
 * it clears the reel.
 */
using System;
using System.Collections.Generic;

using App.Rendering;
using App.Strings;

using Core;

using EvvaBex.Interfaces;

using Effects2;

using Items;

using ItemDefinition = Items.ItemDefinition;

using Menus;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Hud;

/// <summary>
/// All state lives in instance fields; the spin fields below are reset by Spin and Close, not by
/// Open.
/// </summary>
internal class LootSpinPanel
{

    /// <summary>
    /// Gold price per spin, shown in the button label and in the not-enough-gold message; Spin and
    /// Draw compare and deduct the same amount as the literal 2000.
    /// </summary>
    public const int SpinCost = 2000;

    /// <summary>
    /// Reel for the current spin: Spin fills it with 44 entries and Close empties it. Entries may
    /// be null if the factory returns nothing, and DrawReel draws those as blank slots.
    /// </summary>
    private readonly List<IItem> reelItems = new List<IItem>(44);

    /// <summary>
    /// Slot index under the centre pointer when the last tick sound played; -1 makes the first
    /// frame of a spin tick.
    /// </summary>
    private int lastTickSlot = -1;

    private static readonly Color PanelBottom = new Color(12, 10, 22);

    private static readonly Color PanelTop = new Color(20, 16, 34);

    private static readonly Color Gold = new Color(255, 215, 0);

    private static readonly Color GoldLight = new Color(255, 240, 170);

    private static readonly Color GoldDark = new Color(120, 90, 10);

    private static readonly Color Violet = new Color(180, 100, 255);

    private static readonly Color Lavender = new Color(200, 190, 230);

    private static readonly Color Muted = new Color(140, 130, 170);

    private static readonly Color SlotBackground = new Color(18, 24, 44);

    private const double TopTierChance = 0.1;

    private const double HighTierChance = 0.3;

    private const double RareChance = 0.5;

    private const double GodlyChance = 0.2;

    private const int ReelLength = 44;

    private const int WinnerIndex = 38;

    private const float SpinDuration = 5f;

    private bool isOpen;

    /// <summary>
    /// Building the panel belongs to; Update closes the panel once it is null or HasHealth reports
    /// false.
    /// </summary>
    private Building building;

    /// <summary>
    /// Drives the looping animations such as pulses, glints and shakes; reset in Open.
    /// </summary>
    private float time;

    /// <summary>
    /// Drives the fade-in only: alpha = openTime * 4, capped at 1, so the panel is fully opaque
    /// after 0.25 s.
    /// </summary>
    private float openTime;

    /// <summary>
    /// Set by Open so that a button still held from the opening click is not read as a click inside
    /// the panel; cleared once both buttons are up.
    /// </summary>
    private bool waitForRelease;

    /// <summary>
    /// Mouse state from the previous Update, used to detect the frame a press starts rather than a
    /// held button.
    /// </summary>
    private MouseState previousMouse;

    /// <summary>
    /// The layout rectangles are recomputed by UpdateLayout from the screen size on every Update
    /// and Draw.
    /// </summary>
    private Rectangle panelRect;

    private Rectangle closeButtonRect;

    private Rectangle spinButtonRect;

    private Rectangle stripRect;

    private Rectangle instantToggleRect;

    /// <summary>
    /// When set, Spin pays at once instead of animating; neither Open nor Close resets it, so the
    /// choice persists between openings.
    /// </summary>
    private bool instantSpin;

    private bool isSpinning;

    /// <summary>
    /// Fraction 0..1 of the spin animation; set to 1 for instant spins so the reel draws at its
    /// final position.
    /// </summary>
    private float spinProgress;

    /// <summary>
    /// Scroll distance in pixels that places the centre pointer inside slot 38; recomputed on every
    /// layout pass.
    /// </summary>
    private float targetOffset;

    /// <summary>
    /// Random offset in [-0.35, 0.35) strides, so the reel stops at a different point within the
    /// winning slot each time.
    /// </summary>
    private float landingJitter;

    private IItem wonItem;

    /// <summary>
    /// True when the tier rolled was COMMON; it selects the bust message prefix and the muted
    /// result colour.
    /// </summary>
    private bool isBust;

    /// <summary>
    /// Makes AwardPrize pay once per spin, even though both Update and Close can call it.
    /// </summary>
    private bool rewardClaimed;

    /// <summary>
    /// Set to 1 when a prize is paid and decays at 0.8 per second, so the result text shows for
    /// 1.25 s.
    /// </summary>
    private float resultFlash;

    /// <summary>
    /// Visible part of slot 38 on screen, written by DrawReel once the prize is paid and read later
    /// in the same Draw; Empty until then.
    /// </summary>
    private Rectangle winnerSlotRect;

    /// <summary>
    /// Strength of the spin-button shake: set to 1 on a failed purchase and decays at 2.5 per
    /// second, so it lasts 0.4 s.
    /// </summary>
    private float shakeTimer;

    /// <summary>
    /// Hover highlight amounts in 0..1, eased by Approach.
    /// </summary>
    private float spinHover;

    private float closeHover;

    public bool IsOpen => isOpen;

    public void Open(Building target)
    {
        // Without a target, or when the session has no active layout, the call is ignored and
        // nothing is reset.
        if (target == null || !GameSession.GetInstance().HasActiveLayout())
        {
            return;
        }
        building = target;
        isOpen = true;
        time = 0f;
        openTime = 0f;
        waitForRelease = true;
        closeHover = (spinHover = 0f);
        shakeTimer = 0f;
        resultFlash = 0f;
        // Seeding the previous mouse state keeps the press-edge test consistent from the first
        // frame.
        previousMouse = ScaledMouse.GetScaledState();
        // Collapse is called only when the session has a Hud.
        GameSession.GetInstance().Hud?.Collapse();
        AudioManager.PlaySoundAt(GameSession.GetInstance().EffectHost.Effect15(), 0.8f, null, null, 5000f);
    }

    public void Close()
    {
        // A spin still animating is paid before its state is cleared, so closing mid-spin still
        // grants the prize.
        if (isSpinning && !rewardClaimed)
        {
            AwardPrize();
        }
        isSpinning = false;
        // An empty reel makes DrawReel show its placeholder text when the panel is next opened.
        reelItems.Clear();
        wonItem = null;
        winnerSlotRect = Rectangle.Empty;
        isOpen = false;
        building = null;
    }

    /// <summary>
    /// Reports a hit for every point while open, so the panel takes input anywhere on screen, not
    /// only inside panelRect.
    /// </summary>
    public bool HitTest(Point point)
    {
        return isOpen;
    }

    public void Update(GameTime gameTime)
    {
        if (!isOpen)
        {
            return;
        }
        GameSession session = GameSession.GetInstance();
        var delta = (float)gameTime.ElapsedGameTime.TotalSeconds;
        time += delta;
        openTime += delta;
        if (shakeTimer > 0f)
        {
            // At 2.5 per second, a full shake of 1 runs out in 0.4 s.
            shakeTimer = Math.Max(0f, shakeTimer - delta * 2.5f);
        }
        if (resultFlash > 0f)
        {
            resultFlash = Math.Max(0f, resultFlash - delta * 0.8f);
        }
        // The panel closes itself, paying any pending prize, once the building is no longer valid
        // or player is missing.
        if (building == null || !building.HasHealth() || session.player == null)
        {
            Close();
            return;
        }
        // The layout is refreshed before the hit tests, so the rectangles match the current screen
        // size and the shake offset.
        this.UpdateLayout();
        var state = ScaledMouse.GetScaledState();
        Point position = state.Position;
        // Hover easing runs every frame, even while clicks are being ignored.
        Approach(ref spinHover, spinButtonRect.Contains(position), delta);
        Approach(ref closeHover, closeButtonRect.Contains(position), delta);
        if (isSpinning)
        {
            // Progress rises by 1/5 per second, so an animated spin takes five seconds; it is
            // capped at 1.
            spinProgress = Math.Min(1f, spinProgress + delta / 5f);
            // A tick plays each time a new slot crosses the pointer, so the ticks slow down as the
            // eased scroll slows.
            var slot = CurrentSlot();
            if (slot != lastTickSlot)
            {
                lastTickSlot = slot;
                var soundEffect = session.EffectHost?.Effect21();
                if (soundEffect != null)
                {
                    AudioManager.PlaySoundAt(soundEffect, 0.5f, null, null, 5000f);
                }
            }
            // The prize is paid here when the spin ends; the rewardClaimed flag stops a later
            // Close from paying again.
            if (spinProgress >= 1f)
            {
                isSpinning = false;
                AwardPrize();
                resultFlash = 1f;
                AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 1f, null, null, 5000f);
            }
        }
        // The animation above still runs while input is gated; only clicks are dropped.
        if (waitForRelease)
        {
            if (state.LeftButton == ButtonState.Released && state.RightButton == ButtonState.Released)
            {
                waitForRelease = false;
            }
            previousMouse = state;
            return;
        }
        // A click is the frame where the left button becomes pressed after being released, so a
        // held button fires once.
        var clicked = state.LeftButton == ButtonState.Pressed && previousMouse.LeftButton == ButtonState.Released;
        previousMouse = state;
        if (!clicked)
        {
            return;
        }
        // The close button is checked before the other buttons.
        if (closeButtonRect.Contains(position))
        {
            Close();
            return;
        }
        // The toggle's hit area grows 4 px on each side and then 190 px to the right, so the label
        // is clickable too: the 26x26 box becomes 224x34.
        var toggleArea = instantToggleRect;
        toggleArea.Inflate(4, 4);
        toggleArea.Width += 190;
        // The toggle can be flipped during a spin; it affects only the next Spin, which reads
        // instantSpin at its start.
        if (toggleArea.Contains(position))
        {
            instantSpin = !instantSpin;
            AudioManager.PlaySoundAt(session.EffectHost.Effect24(), 0.8f, null, null, 5000f);
        }
        else if (spinButtonRect.Contains(position) && !isSpinning)
        {
            // Spin is reached only when idle, so a reel cannot be restarted mid-animation.
            Spin();
        }
    }

    /// <summary>
    /// Charges the cost, rolls the tier, creates the prize, builds the reel around it, then either
    /// pays or starts the animation.
    /// </summary>
    private void Spin()
    {
        GameSession session = GameSession.GetInstance();
        // Too little gold: adds a message with a zero timer entry, shakes the button and returns
        // without charging.
        if (session.LocalPlayer.Gold < 2000)
        {
            session.Messages.Add(StringTable.Bdx() + SpinCost.ToString(StringTable.DO()) + StringTable.BL());
            session.MessageTimes.Add(0f);
            shakeTimer = 1f;
            return;
        }
        // Gold is taken before the prize is created and given back below if creation fails.
        session.LocalPlayer.Gold -= 2000;
        // Tier odds from one roll: below 0.1 is the top band, 0.1 to 0.4 is MYTHIC (30%), 0.4 to
        // 0.9 is RARE (50%), and the rest is COMMON, marked as a bust (10%).
        var roll = session.random.NextDouble();
        isBust = false;
        rarity tier;
        if (roll < 0.1)
        {
            // A second roll makes the top band GODLY 20% of the time, so GODLY is 2% overall and
            // MYTHIC is 8% + 30% = 38%.
            tier = ((session.random.NextDouble() < 0.2) ? rarity.GODLY : rarity.MYTHIC);
        }
        else if (roll < 0.4)
        {
            tier = rarity.MYTHIC;
        }
        else if (roll < 0.9)
        {
            tier = rarity.RARE;
        }
        else
        {
            tier = rarity.COMMON;
            isBust = true;
        }
        // Item level follows the session stage, with a floor of 1.
        var level = Math.Max(1, session.stage);
        wonItem = ItemFactory.CreateItemOfRarity(level, tier, false);
        if (wonItem == null)
        {
            // Refund when the factory returns no item; the previous reel and spin state stay as
            // they were.
            session.LocalPlayer.Gold += 2000;
            return;
        }
        reelItems.Clear();
        // Builds exactly 44 entries with the prize at index 38, the slot the scroll target lands
        // in.
        for (var i = 0; i < 44; i++)
        {
            if (i == 38)
            {
                reelItems.Add(wonItem);
                continue;
            }
            var fillerRoll = session.random.NextDouble();
            // Filler odds: below 0.1 gives MYTHIC, below 0.9 gives RARE, and the rest COMMON, so
            // 10%/80%/10%; filler is never GODLY.
            var fillerTier = ((fillerRoll < 0.1) ? rarity.MYTHIC : ((fillerRoll < 0.4) ? rarity.RARE : ((fillerRoll < 0.9) ? rarity.RARE : rarity.COMMON)));
            reelItems.Add(ItemFactory.CreateItemOfRarity(level, fillerTier, false));
        }
        // (r * 2 - 1) * 0.35 maps NextDouble's [0, 1) onto [-0.35, 0.35).
        landingJitter = ((float)session.random.NextDouble() * 2f - 1f) * 0.35f;
        rewardClaimed = false;
        lastTickSlot = -1;
        // Cleared so the previous prize is not drawn over its old rectangle before the new one is
        // paid.
        winnerSlotRect = Rectangle.Empty;
        if (instantSpin)
        {
            isSpinning = false;
            // With progress at 1, ScrollOffset returns targetOffset, so the reel appears already
            // stopped on the prize.
            spinProgress = 1f;
            AwardPrize();
            resultFlash = 1f;
            AudioManager.PlaySoundAt(session.EffectHost.Effect22(), 1f, null, null, 5000f);
        }
        else
        {
            isSpinning = true;
            spinProgress = 0f;
            // Uses Effect15 when Effect20 returns null; no sound plays when there is no
            // EffectHost.
            var soundEffect = session.EffectHost?.Effect20() ?? session.EffectHost?.Effect15();
            if (soundEffect != null)
            {
                AudioManager.PlaySoundAt(soundEffect, 1f, null, null, 5000f);
            }
        }
    }

    private void AwardPrize()
    {
        // Does nothing when the prize is already paid or nothing was won, so repeated calls from
        // Update and Close are harmless.
        if (rewardClaimed || wonItem == null)
        {
            return;
        }
        // The flag is set before the grant is attempted.
        rewardClaimed = true;
        var session = GameSession.GetInstance();
        // Only an ItemDefinition prize is granted; for any other item the cast yields null.
        var item = wonItem as ItemDefinition;
        var prefix = (isBust ? StringTable.Bdy() : StringTable.BdY());
        // When AddItem returns false, the prize goes to the drop branch instead.
        if (item != null && session.LocalPlayer.AddItem(item))
        {
            session.Messages.Add(prefix + StringTable.DL() + item.Name + StringTable.FJ() + item.Summarize() + StringTable.BCp());
        }
        else if (item != null)
        {
            // The drop happens when the inventory will not take the item. It lands at that
            // position if present, otherwise at the position read from LocalPlayer.
            Vector2 dropPosition = session.player?.Position ?? session.LocalPlayer.Position;
            // The dropped item becomes a LootBeacon in session.Rewards, drawn with the item's
            // icon.
            session.Rewards.Add(new LootBeacon(item, dropPosition, item.Icon));
            session.Messages.Add(prefix + StringTable.DL() + item.Name + StringTable.BdZ());
        }
        session.MessageTimes.Add(0f);
        session.CloseOverlay();
    }

    private float ScrollOffset()
    {
        // Ease-out quartic, target * (1 - (1 - p)^4): at p = 0.5 the reel has covered 93.75% of
        // the distance, which gives the slow finish.
        var eased = (1f - MathF.Pow(1f - spinProgress, 4f));
        return targetOffset * eased;
    }

    /// <summary>
    /// Distance between slot starts is the strip height plus a 10 px gap, for example 120 + 10 =
    /// 130.
    /// </summary>
    private int SlotStride => stripRect.Height + 10;

    private void UpdateTarget()
    {
        // Sets the scroll that puts a point (38.5 + jitter) strides into the reel under the strip
        // centre. With an 880 px strip, a stride of 130 and no jitter, that is 38.5 * 130 - 440 =
        // 4565 px.
        targetOffset = (38.5f + landingJitter) * this.SlotStride - stripRect.Width / 2f;
    }

    private int CurrentSlot()
    {
        // Stride under the centre pointer, (offset + width / 2) / stride; at the end this is 38.5
        // + jitter, which truncates to 38.
        return (int)((this.ScrollOffset() + (float)stripRect.Width / 2f) / this.SlotStride);
    }

    private void UpdateLayout()
    {
        GameSession session = GameSession.GetInstance();
        var screenWidth = session.ScreenWidth;
        var screenHeight = session.ScreenHeight;
        // The panel is at most 960 px wide and keeps a 40 px margin on each side on narrower
        // screens; its height is fixed at 430 and it is centred.
        int width = Math.Min(960, screenWidth - 80);

        int height = 430;
        panelRect = new Rectangle((screenWidth - width) / 2, (screenHeight - height) / 2, width, height);
        closeButtonRect = new Rectangle(this.panelRect.Right - 46, this.panelRect.Y + 10, 36, 36);
        // The spin button is 300x62 and centred; while shaking it moves sideways by up to 5 px
        // times shakeTimer.
        spinButtonRect = new Rectangle(this.panelRect.Center.X - 150 + (int)((shakeTimer > 0f) ? (MathF.Sin(this.time * 55f) * 5f * shakeTimer) : 0f), this.panelRect.Bottom - 96, 300, 62);
        // The reel strip sits 128 px below the panel top, with 40 px side margins and a fixed
        // height of 120 px.
        stripRect = new Rectangle(this.panelRect.X + 40, this.panelRect.Y + 128, this.panelRect.Width - 80, 120);
        // The toggle box is 26x26, 24 px to the right of the spin button and centred on it
        // vertically.
        instantToggleRect = new Rectangle(this.spinButtonRect.Right + 24, this.spinButtonRect.Y + (this.spinButtonRect.Height - 26) / 2, 26, 26);
        // The target depends on the strip size, so it is recomputed with every layout.
        this.UpdateTarget();
    }

    private static void Approach(ref float value, bool hovered, float delta)
    {
        // Moves the value towards 1 while hovered and towards 0 otherwise, at 7 per second within
        // 0..1, so a full fade takes about 0.14 s.
        value = MathHelper.Clamp(value + (hovered ? (delta * 7f) : (-delta * 7f)), 0f, 1f);
    }

    public void Draw(SpriteBatch spriteBatch)
    {
        if (!isOpen)
        {
            return;
        }
        GameSession session = GameSession.GetInstance();
        var pixel = session.textures.GetTexture01();
        var font = session.Font;
        // Nothing is drawn until both the texture and the font are available.
        if (pixel == null || font == null)
        {
            return;
        }
        // Layout is refreshed here too, so drawing matches the screen even on a frame without an
        // Update.
        this.UpdateLayout();
        var alpha = Math.Min(1f, this.openTime * 4f);
        // Pulse swings between 0 and 1, driving the breathing strength of the glow.
        var pulse = (float)(Math.Sin(this.time * 2.5) * 0.5 + 0.5);
        // A full-screen dark overlay that fades in with the panel.
        spriteBatch.Draw(pixel, new Rectangle(0, 0, session.ScreenWidth, session.ScreenHeight), Color.Black * (0.62f * alpha));
        var panel = this.panelRect;
        var outerGlow = panel;
        outerGlow.Inflate(18, 18);
        spriteBatch.Draw(pixel, outerGlow, Gold * ((0.05f + 0.02f * pulse) * alpha));
        var innerGlow = panel;
        innerGlow.Inflate(8, 8);
        spriteBatch.Draw(pixel, innerGlow, Gold * ((0.12f + 0.04f * pulse) * alpha));
        var rim = panel;
        rim.Inflate(4, 4);
        // Bevelled rim: light edges on the top and left, dark on the bottom and right.
        spriteBatch.Draw(pixel, rim, Gold * (0.85f * alpha));
        spriteBatch.Draw(pixel, new Rectangle(rim.X, rim.Y, rim.Width, 1), GoldLight * alpha);
        spriteBatch.Draw(pixel, new Rectangle(rim.X, rim.Y, 1, rim.Height), GoldLight * alpha);
        spriteBatch.Draw(pixel, new Rectangle(rim.X, rim.Bottom - 1, rim.Width, 1), GoldDark * alpha);
        spriteBatch.Draw(pixel, new Rectangle(rim.Right - 1, rim.Y, 1, rim.Height), GoldDark * alpha);
        LootPicker.DrawVerticalGradient(spriteBatch, pixel, panel, Color.Lerp(PanelTop, Gold, 0.16f), PanelBottom, alpha * 0.98f);
        LootPicker.DrawDotPattern(spriteBatch, pixel, panel, Color.White * (0.022f * alpha), 18);
        LootPicker.DrawShadow(spriteBatch, pixel, panel, alpha);
        var inner = panel;
        inner.Inflate(-6, -6);
        LootPicker.DrawBorder(spriteBatch, pixel, inner, 1, GoldLight * (0.25f * alpha));
        LootPicker.DrawGridLines(spriteBatch, pixel, inner, Gold * (0.45f * alpha), 14);
        LootPicker.DrawCornerBrackets(spriteBatch, pixel, panel, 22, 2, GoldLight * alpha);
        Point[] corners = new Point[4]
        {
            new Point(panel.X, panel.Y),
            new Point(panel.Right, panel.Y),
            new Point(panel.X, panel.Bottom),
            new Point(panel.Right, panel.Bottom)
        };
        foreach (var point in corners)
        {
            LootPicker.DrawDisc(spriteBatch, pixel, point, 7, Gold * alpha, Color.White * (0.85f * alpha));
        }
        LootPicker.DrawDisc(spriteBatch, pixel, new Point(panel.Center.X, panel.Bottom), 5, Gold * (0.9f * alpha), GoldLight * alpha);
        LootPicker.DrawEmbers(spriteBatch, pixel, panel, Gold, this.time, 7, 18, alpha * 0.8f);
        LootPicker.DrawSweepGlint(spriteBatch, pixel, panel, this.time * 0.6f, alpha * 0.35f);
        spriteBatch.Draw(pixel, new Rectangle(panel.X + 1, panel.Y + 1, panel.Width - 2, 3), Gold * (0.7f * alpha));
        spriteBatch.Draw(pixel, new Rectangle(panel.X + panel.Width / 4, panel.Y + 2, panel.Width / 2, 1), Color.White * (0.5f * alpha));
        string title = StringTable.ahS();
        var titleScale = 1.45f;
        Vector2 titleSize = font.MeasureString(title) * titleScale;
        var titlePos = new Vector2(panel.X + (panel.Width - titleSize.X) / 2f, panel.Y + 16);
        // The title is drawn three times, as a black shadow, a faint violet offset and then gold
        // on top.
        spriteBatch.DrawString(font, title, titlePos + new Vector2(3f, 3f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, title, titlePos + Vector2.One, Violet * (0.45f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, title, titlePos, Gold * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
        string subtitle = StringTable.Bdz();
        Vector2 subtitleSize = font.MeasureString(subtitle) * 0.75f;
        spriteBatch.DrawString(font, subtitle, new Vector2(panel.X + (panel.Width - subtitleSize.X) / 2f, titlePos.Y + titleSize.Y + 4f), Lavender * (0.85f * alpha), 0f, Vector2.Zero, 0.75f, SpriteEffects.None, 0f);
        var dividerY = panel.Y + 96;
        spriteBatch.Draw(pixel, new Rectangle(panel.X + 40, dividerY, panel.Width - 80, 1), Gold * (0.4f * alpha));
        LootPicker.DrawDisc(spriteBatch, pixel, new Point(panel.X + 40, dividerY), 3, Gold * alpha, GoldLight * alpha);
        LootPicker.DrawDisc(spriteBatch, pixel, new Point(panel.Right - 40, dividerY), 3, Gold * alpha, GoldLight * alpha);
        CombinePanel.DrawGoldCounter(spriteBatch, pixel, font, new Vector2(panel.X + 22, panel.Y + 20), alpha);
        var closeColor = Color.Lerp(Muted, Gold, this.closeHover);
        spriteBatch.Draw(pixel, closeButtonRect, SlotBackground * (0.9f * alpha));
        LootPicker.DrawBorder(spriteBatch, pixel, closeButtonRect, 1, closeColor * alpha);
        var closeSize = font.MeasureString(StringTable.awl()) * 0.9f;
        spriteBatch.DrawString(font, StringTable.awl(), new Vector2(closeButtonRect.Center.X - closeSize.X / 2f, closeButtonRect.Center.Y - closeSize.Y / 2f), closeColor * alpha, 0f, Vector2.Zero, 0.9f, SpriteEffects.None, 0f);
        // The reel is drawn before the prize overlay because DrawReel sets winnerSlotRect, which
        // the end of Draw uses.
        DrawReel(spriteBatch, pixel, font, alpha);
        var coins = session.LocalPlayer.Gold;
        // The button looks available only when idle with at least the spin cost; hover moves its
        // colour from 0.18 to 0.43 of the way to gold.
        var canSpin = !isSpinning && coins >= 2000;
        var spinColor = (isSpinning ? SlotBackground : (canSpin ? Color.Lerp(new Color(55, 42, 14), Gold, 0.18f + 0.25f * this.spinHover) : new Color(45, 38, 26)));
        spriteBatch.Draw(pixel, spinButtonRect, spinColor * alpha);
        DrawOutline(spriteBatch, pixel, spinButtonRect, 2, (canSpin ? Gold : Muted) * alpha);
        if (canSpin)
        {
            LootPicker.DrawSweepGlint(spriteBatch, pixel, spinButtonRect, time * 0.9f, alpha * 0.5f);
        }
        // During a spin the label shows the spinning text; otherwise it is the price label built
        // from SpinCost.
        string spinLabel = isSpinning ? StringTable.BEB() : StringTable.BEA() + SpinCost.ToString(StringTable.DO()) + StringTable.BEa();
        var spinLabelSize = font.MeasureString(spinLabel) * 0.95f;
        spriteBatch.DrawString(font, spinLabel, new Vector2(spinButtonRect.Center.X - spinLabelSize.X / 2f, spinButtonRect.Center.Y - spinLabelSize.Y / 2f), (canSpin || isSpinning ? GoldLight : Muted) * alpha, 0f, Vector2.Zero, 0.95f, SpriteEffects.None, 0f);
        spriteBatch.Draw(pixel, instantToggleRect, SlotBackground * (0.95f * alpha));
        DrawOutline(spriteBatch, pixel, instantToggleRect, 1, (instantSpin ? Gold : Muted) * alpha);
        if (instantSpin)
        {
            var check = instantToggleRect;
            check.Inflate(-6, -6);
            spriteBatch.Draw(pixel, check, Gold * alpha);
            spriteBatch.Draw(pixel, new Rectangle(check.X + 2, check.Y + 2, check.Width - 4, check.Height - 4), GoldLight * (0.8f * alpha));
        }
        string instantLabel = StringTable.BEb();
        spriteBatch.DrawString(font, instantLabel, new Vector2(instantToggleRect.Right + 8, instantToggleRect.Y + 4), (instantSpin ? GoldLight : Muted) * alpha, 0f, Vector2.Zero, 0.62f, SpriteEffects.None, 0f);
        // Result text shows only after payment and while resultFlash lasts; its scale pulses by
        // 6%.
        if (!isSpinning && wonItem != null && rewardClaimed && resultFlash > 0f)
        {
            var resultText = wonItem.Name + StringTable.fG() + wonItem.Summarize() + StringTable.cd();
            var resultColor = (isBust ? Muted : LootPicker.GetRarityColor(wonItem.Rarity));
            var resultScale = 1f + 0.06f * MathF.Sin(this.time * 9f);
            var resultSize = font.MeasureString(resultText) * resultScale;
            spriteBatch.DrawString(font, resultText, new Vector2(panelRect.Center.X - resultSize.X / 2f, stripRect.Bottom + 14), Color.Lerp(resultColor, Color.White, 0.25f) * alpha, 0f, Vector2.Zero, resultScale, SpriteEffects.None, 0f);
        }
        if (!isSpinning && rewardClaimed && wonItem != null && winnerSlotRect != Rectangle.Empty)
        {
            // Draws the prize over its reel slot, using the rectangle DrawReel just recorded;
            // skipped when that slot was not visible.
            session.SelectionController?.DrawInBounds(spriteBatch, winnerSlotRect, wonItem, alpha);
        }
    }

    private void DrawReel(SpriteBatch spriteBatch, Texture2D pixel, SpriteFont font, float alpha)
    {
        spriteBatch.Draw(pixel, stripRect, Color.Black * (0.6f * alpha));
        DrawOutline(spriteBatch, pixel, stripRect, 1, Muted * alpha);
        if (reelItems.Count > 0)
        {
            var offset = ScrollOffset();
            var stride = SlotStride;
            var slotSize = stripRect.Height - 16;
            for (var i = 0; i < reelItems.Count; i++)
            {
                // Slot i starts i strides from the strip's left edge, moved left by the current
                // scroll.
                var x = (float)stripRect.X + (float)i * (float)stride - offset;
                // Slots lying wholly outside the strip are skipped.
                if (x + (float)slotSize < (float)stripRect.X || x > (float)stripRect.Right)
                {
                    continue;
                }
                var item = reelItems[i];
                var slot = new Rectangle((int)x, stripRect.Y + 8, slotSize, slotSize);
                // Slots crossing an edge are clipped to the strip with a 2 px inset, and slivers
                // under 10 px wide are dropped.
                var left = Math.Max(slot.X, stripRect.X + 2);
                var right = Math.Min(slot.Right, stripRect.Right - 2);
                if (right - left < 10)
                {
                    continue;
                }
                var visible = new Rectangle(left, slot.Y, right - left, slot.Height);
                var rarityColor = (item != null ? LootPicker.GetRarityColor(item.Rarity) : SlotBackground);
                if (item != null && item.Rarity == rarity.GODLY)
                {
                    // GODLY items cycle through hues over time, offset by 0.07 per index so
                    // neighbouring slots differ.
                    rarityColor = LootPicker.HsvToColor((time * 0.25f + (float)i * 0.07f) % 1f, 0.75f, 1f);
                }
                // The highlight waits until the prize is paid, so slot 38 is not marked early.
                var isWinner = !isSpinning && rewardClaimed && i == 38;
                if (isWinner)
                {
                    var glow = visible;
                    glow.Inflate(7, 7);
                    spriteBatch.Draw(pixel, glow, Color.Lerp(rarityColor, Color.White, 0.3f) * ((0.28f + 0.16f * MathF.Sin(time * 8f)) * alpha));
                    winnerSlotRect = visible;
                }
                spriteBatch.Draw(pixel, visible, SlotBackground * (0.95f * alpha));
                // A 5 px rarity bar runs along the bottom of each slot.
                spriteBatch.Draw(pixel, new Rectangle(visible.X, visible.Bottom - 5, visible.Width, 5), rarityColor * alpha);
                DrawOutline(spriteBatch, pixel, visible, isWinner ? 3 : 1, (isWinner ? Color.Lerp(rarityColor, Color.White, 0.4f + 0.3f * MathF.Sin(time * 10f)) : (rarityColor * 0.8f)) * alpha);
                // An icon is drawn only when the clipped slot is wider than 20 px; it is inset 10
                // px and kept above the rarity bar.
                if (item?.Icon != null && visible.Width > 20)
                {
                    var padding = 10;
                    spriteBatch.Draw(item.Icon, new Rectangle(visible.X + padding, visible.Y + padding, visible.Width - padding * 2, visible.Height - padding * 2 - 5), Color.White * alpha);
                }
                if (isWinner)
                {
                    LootPicker.DrawSweepGlint(spriteBatch, pixel, visible, time * 1.5f, alpha);
                }
            }
        }
        else
        {
            string emptyText = StringTable.BEC();
            var emptySize = font.MeasureString(emptyText) * 0.85f;
            spriteBatch.DrawString(font, emptyText, new Vector2(stripRect.Center.X - emptySize.X / 2f, stripRect.Center.Y - emptySize.Y / 2f), Muted * alpha, 0f, Vector2.Zero, 0.85f, SpriteEffects.None, 0f);
        }
        // Centre pointer: the line and discs mark the strip centre, the point that CurrentSlot and
        // targetOffset are measured against.
        var centerX = stripRect.Center.X;
        spriteBatch.Draw(pixel, new Rectangle(centerX - 2, stripRect.Y - 8, 4, stripRect.Height + 16), GoldLight * (0.95f * alpha));
        LootPicker.DrawDisc(spriteBatch, pixel, new Point(centerX, stripRect.Y - 10), 6, Gold * alpha, Color.White * alpha);
        LootPicker.DrawDisc(spriteBatch, pixel, new Point(centerX, stripRect.Bottom + 10), 6, Gold * alpha, Color.White * alpha);
    }

    private static void DrawOutline(SpriteBatch spriteBatch, Texture2D pixel, Rectangle rect, int thickness, Color color)
    {
        // Four edge bars drawn inside rect, each one thickness wide; the corners are covered
        // twice.
        spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, rect.Width, thickness), color);
        spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Bottom - thickness, rect.Width, thickness), color);
        spriteBatch.Draw(pixel, new Rectangle(rect.X, rect.Y, thickness, rect.Height), color);
        spriteBatch.Draw(pixel, new Rectangle(rect.Right - thickness, rect.Y, thickness, rect.Height), color);
    }

}
