/*
 * Shows queued items one at a time in a panel that slides in from the right edge of the screen,
 * holds, then fades out. Enqueue adds items to a backlog that is capped at eight. Update is called
 * each frame with elapsed seconds; when nothing is showing it takes the next item and plays a
 * sound, otherwise it advances a shared timer until the hold and fade-out time has passed. Draw
 * reads the same current item and timer to work out opacity, slide and layout. Reset clears the
 * backlog, the current item and the timer.
 */
using Boss;
using EvvaBex.Interfaces;
using f;
using Gameplay;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;

namespace Game.Ui;

public static class NotificationPopup
{
    /// <summary>
    /// Backlog of items waiting to be shown, taken in arrival order.
    /// </summary>
    private static readonly Queue<Item> pending = new Queue<Item>();
    private const int MaxQueued = 8;
    private const float FadeInTime = 0.25f;
    private const int PanelWidth = 400;
    private const int IconSize = 56;
    private const int Padding = 12;
    private const int RightMargin = 18;
    private const float DisplayTime = 2.2f;
    private const float QueuedDisplayTime = 0.8f;
    private const float FadeOutTime = 0.4f;

    /// <summary>
    /// The item on screen, or null when idle; only Update starts or ends it.
    /// </summary>
    private static Item current;

    /// <summary>
    /// Seconds since the current item started; both Update and Draw read it.
    /// </summary>
    private static float elapsed;

    internal static void Enqueue(Item item)
    {
        if (item == null)
        {
            return;
        }

        // The oldest items are dropped to make room, so with eight already waiting one is removed
        // and the count stays at eight after the add.
        while (pending.Count >= 8)
        {
            pending.Dequeue();
        }

        pending.Enqueue(item);
    }

    public static void Reset()
    {
        pending.Clear();
        current = null;
        elapsed = 0f;
    }

    /// <summary>
    /// How long the item stays fully visible: 2.2 s when nothing is waiting, 0.8 s when something
    /// is. It is read fresh each frame, so an item arriving mid-display shortens the hold of the
    /// one on screen.
    /// </summary>
    private static float HoldTime
    {
        get
        {
            if (pending.Count <= 0)
            {
                return 2.2f;
            }

            return 0.8f;
        }
    }

    public static void Update(float deltaSeconds)
    {
        if (current == null)
        {
            if (pending.Count == 0)
            {
                return;
            }

            // The frame that starts an item returns without adding deltaSeconds, so its timer
            // begins at zero.
            current = pending.Dequeue();
            elapsed = 0f;
            var sound = MainGame.Instance()?.Hud?.i();
            if (sound != null)
            {
                SoundPlayer.A(sound, 0.5f, null, null, 5000f);
            }

            return;
        }

        elapsed += deltaSeconds;
        // Total lifetime is hold plus a 0.4 s fade, e.g. 2.6 s for a lone item. The next queued
        // item starts on the following Update.
        if (elapsed >= HoldTime + 0.4f)
        {
            current = null;
            elapsed = 0f;
        }
    }

    public static void Draw(SpriteBatch spriteBatch)
    {
        Item item = current;
        if (item == null)
        {
            return;
        }

        MainGame game = MainGame.Instance();
        SpriteFont font = game?.Font;
        Texture2D pixel = game?.pixelTexture2?.A();
        if (font == null || pixel == null)
        {
            return;
        }

        float holdTime = HoldTime;
        float alpha = 1f;
        float slide = 1f;
        // During the first 0.25 s alpha rises linearly while slide eases out quadratically, e.g.
        // elapsed 0.125 gives progress 0.5, alpha 0.5 and slide 0.75.
        if (elapsed < 0.25f)
        {
            float progress = elapsed / 0.25f;
            alpha = progress;
            slide = 1f - (1f - progress) * (1f - progress);
        }
        else if (elapsed > holdTime)
        {
            // After the hold, alpha falls linearly over 0.4 s; Max keeps it from going negative on
            // the last frame.
            alpha = Math.Max(0f, 1f - (elapsed - holdTime) / 0.4f);
        }

        Color accent = CardPainter.A(item.C());
        if (item.C() == rarity.GODLY)
        {
            // For GODLY items the accent is recomputed from elapsed, so it changes while shown.
            accent = CardPainter.A(elapsed * 0.3f, 0.7f, 1f);
        }

        Color headerColor = Color.Lerp(accent, Color.White, 0.35f);
        string name = item.b() ?? Localization.LocalizedText.t();
        string rarityText = item.N();
        string detail = null;
        if (item.k() != 0)
        {
            detail = Localization.LocalizedText.BaG() + Core.TraitName(item.k());
        }

        if (item.J() && !string.IsNullOrEmpty(item.g()))
        {
            detail = (detail == null) ? (Localization.LocalizedText.FT() + item.g()) : (detail + Localization.LocalizedText.Bgz() + item.g());
        }

        float smallLineHeight = (float)font.LineSpacing * 0.6f;
        int textWidth = 302;
        // 44 pixels cover the header and name rows, then one small line for rarity and, if
        // present, one more for detail.
        int contentHeight = 44 + (int)smallLineHeight + ((detail != null) ? ((int)smallLineHeight + 2) : 0);
        // The content height is at least 62, enough for the 56-pixel icon with its frame, plus 12
        // of padding above and below; e.g. LineSpacing 30 with no detail gives 62 + 24 = 86.
        int panelHeight = Math.Max(62, contentHeight) + 24;
        Viewport viewport = MainGame.GetViewport();
        // At slide 0 the panel starts 18 pixels left of the right edge and extends off-screen; at
        // slide 1 its 400-pixel width ends 18 pixels from the edge.
        int panelX = viewport.Width - 18 - (int)(400f * slide);
        int panelY = Math.Max(Notifier.A() + 8, (int)((float)viewport.Height * 0.26f));
        if (ScreenOverlay.A())
        {
            panelY = Math.Max(panelY, ScreenOverlay.a() + 10);
        }

        Rectangle panel = new Rectangle(panelX, panelY, 400, panelHeight);
        Rectangle glow = panel;
        glow.Inflate(4, 4);
        spriteBatch.Draw(pixel, glow, accent * (0.12f * alpha));
        CardPainter.A(spriteBatch, pixel, panel, Color.Lerp(new Color(8, 12, 22), accent, 0.14f), new Color(6, 9, 18), 0.94f * alpha);
        CardPainter.A(spriteBatch, pixel, panel, 1, Color.Lerp(accent, Color.White, 0.15f) * (0.8f * alpha));
        spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, 4, panel.Height), accent * alpha);
        Rectangle iconRect = new Rectangle(panel.X + 12 + 4, panel.Y + (panelHeight - 56) / 2, 56, 56);
        Rectangle iconFrame = iconRect;
        iconFrame.Inflate(3, 3);
        // Oscillates between 0 and 1 over time and drives the halo and frame brightness.
        float pulse = 0.5f + 0.5f * MathF.Sin(elapsed * 5f);
        Rectangle iconHalo = iconFrame;
        iconHalo.Inflate(3, 3);
        spriteBatch.Draw(pixel, iconHalo, accent * ((0.15f + 0.2f * pulse) * alpha));
        spriteBatch.Draw(pixel, iconFrame, new Color(10, 14, 26) * (0.95f * alpha));
        CardPainter.A(spriteBatch, pixel, iconFrame, 2, Color.Lerp(accent, Color.White, 0.3f + 0.3f * pulse) * alpha);
        if (item.A() != null)
        {
            spriteBatch.Draw(item.A(), iconRect, Color.White * alpha);
        }

        float textX = (float)(iconRect.Right + 12 + 2);
        float textY = (float)(panel.Y + 12 - 2);
        spriteBatch.DrawString(font, Localization.LocalizedText.BHA(), new Vector2(textX, textY), headerColor * (0.95f * alpha), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
        textY += 18f;
        float nameScale = FitScale(font, name, 0.9f, textWidth);
        // The shadow is drawn first, one pixel down and right, so the coloured name covers it.
        spriteBatch.DrawString(font, name, new Vector2(textX + 1f, textY + 1f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
        spriteBatch.DrawString(font, name, new Vector2(textX, textY), Color.Lerp(accent, Color.White, 0.45f) * alpha, 0f, Vector2.Zero, nameScale, SpriteEffects.None, 0f);
        textY += 26f;
        spriteBatch.DrawString(font, rarityText, new Vector2(textX, textY), accent * (0.95f * alpha), 0f, Vector2.Zero, 0.6f, SpriteEffects.None, 0f);
        textY += smallLineHeight + 2f;
        if (detail != null)
        {
            float detailScale = FitScale(font, detail, 0.6f, textWidth);
            spriteBatch.DrawString(font, detail, new Vector2(textX, textY), new Color(215, 222, 235) * (0.92f * alpha), 0f, Vector2.Zero, detailScale, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Returns the scale unchanged if the text fits, else shrinks it in proportion, e.g. a width of
    /// 400 at 0.9 against 302 gives 0.9 × 302 / 400 ≈ 0.68.
    /// </summary>
    private static float FitScale(SpriteFont font, string text, float scale, float maxWidth)
    {
        float width = font.MeasureString(text).X * scale;
        if (!(width > maxWidth))
        {
            return scale;
        }

        return scale * maxWidth / width;
    }
}
