/*
 * Shows upgrade notifications one at a time in a panel at the right edge of the screen, with more
 * waiting in a FIFO queue. Update, called each frame, promotes the next queued upgrade when no
 * toast is showing, plays a sound, and clears the toast 3.5 s later. Draw only reads current and
 * elapsed. It derives the fade and slide-in from elapsed and lays out the icon, header, title,
 * detail lines and an optional biome line. If Update is not called, a toast never advances or
 * expires.
 */
using System;
using System.Collections.Generic;
using Core;
using Effects2;
using Hud;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using EvvaBex;
using App.Strings;

namespace Menus
{
    public static class ToastOverlay
    {
        private const float FadeInDuration = 0.3f;

        private const float FadeOutStart = 3.0f;

        private const float FadeOutDuration = 0.5f;

        private const int PanelWidth = 430;

        private const int IconSize = 60;

        private const int Padding = 12;

        private const int ScreenMargin = 18;

        /// <summary>
        /// The upgrade on screen, or null when none is; only Update and Reset change it.
        /// </summary>
        private static Upgrade current;

        /// <summary>
        /// Seconds since current was shown; Draw uses it for fades, the icon pulse and the light
        /// sweep.
        /// </summary>
        private static float elapsed;

        private static readonly Queue<Upgrade> pending = new Queue<Upgrade>();

        /// <summary>
        /// Counts only the toast on screen, not ones still waiting in the queue.
        /// </summary>
        public static bool HasActiveToast => current != null;

        public static void Enqueue(Upgrade upgrade)
        {
            if (upgrade == null) { return; }
            // Duplicates are found by reference, in both the queue and the current toast. This is
            // a linear scan, so an upgrade cannot be queued twice while it is pending or showing.
            foreach (Upgrade queued in pending) { if (ReferenceEquals(queued, upgrade)) { return; } }
            if (ReferenceEquals(current, upgrade)) { return; }
            pending.Enqueue(upgrade);
        }

        /// <summary>
        /// Drops the active toast at once, with no fade-out, along with everything still queued.
        /// </summary>
        public static void Reset()
        {
            pending.Clear();
            current = null;
            elapsed = 0f;
        }

        public static void Update(float deltaSeconds)
        {
            if (current == null)
            {
                if (pending.Count == 0) { return; }
                // On the frame a toast starts, elapsed stays 0 and time does not advance until the
                // next call.
                current = pending.Dequeue();
                elapsed = 0f;
                // A missing session, effect host or sound just skips the audio; the toast still
                // shows.
                SoundEffect sound = GameSession.GetInstance()?.EffectHost?.Effect18();
                if (sound != null) { AudioManager.PlaySoundAt(sound, 0.8f, null, null, 5000f); }
                return;
            }
            elapsed += deltaSeconds;
            // 3.5 s is FadeOutStart plus FadeOutDuration, so the toast is removed on the frame its
            // alpha reaches 0.
            if (elapsed >= 3.5f)
            {
                current = null;
                elapsed = 0f;
            }
        }

        public static void Draw(SpriteBatch spriteBatch)
        {
            Upgrade upgrade = current;
            if (upgrade == null) { return; }
            GameSession session = GameSession.GetInstance();
            SpriteFont font = session?.Font;
            Texture2D pixel = session?.textures?.GetTexture01();
            if (font == null || pixel == null) { return; }
            float alpha = 1f;
            float slide = 1f;
            // The fade-in eases out. At elapsed 0.15, progress is 0.5, alpha is 0.5 and slide is 1
            // - 0.25 = 0.75. With slide 0 the panel starts right at the screen edge. The fade-out
            // is linear: at 3.25 s, alpha is 1 - 0.25/0.5 = 0.5.
            if (elapsed < FadeInDuration)
            {
                float progress = elapsed / FadeInDuration;
                alpha = progress;
                slide = 1f - ((1f - progress) * (1f - progress));
            }
            else if (elapsed > FadeOutStart) { alpha = System.Math.Max(0f, 1f - ((elapsed - FadeOutStart) / FadeOutDuration)); }
            Modifiers biome = BiomeData.CurrentBiome;
            // When a biome is active, its colours replace the hero-based accent and the default
            // backdrop.
            Color accent = biome != null ? biome.PrimaryColor : GetHeroColor(upgrade.Hero);
            Color backdrop = biome != null ? biome.SecondaryColor : new Color(14, 22, 44);
            Color highlight = Color.Lerp(accent, Color.White, 0.35f);
            string[] lines = upgrade.DetailLines;
            // Special upgrades show a fixed string; other upgrades show Cooldown formatted with a
            // pattern from the string table plus a suffix.
            string cooldownText = upgrade.IsSpecial ? StringTable.Jy() : upgrade.Cooldown.ToString(StringTable.DS()) + StringTable.awf();
            // The biome line appears only for non-special upgrades when the current biome has a
            // non-empty Prefix.
            string biomeText = (biome != null && !upgrade.IsSpecial && !string.IsNullOrEmpty(biome.Prefix)) ? biome.DisplayName + StringTable.agQ() + biome.Prefix : null;
            float lineHeight = font.LineSpacing * 0.56f;
            // Works out to 430 - 24 - 60 - 12 = 334 px of room for text beside the icon.
            int textWidth = PanelWidth - (12 * 2) - 60 - 12;
            // The 40 matches the header and title advances below (14 + 26). For example, with
            // LineSpacing 30, lineHeight is 16.8. Three lines add (int)50.4 = 50, giving
            // contentHeight 94 and a panel height of max(60, 94) + 24 = 118.
            int contentHeight = 40 + (int)(lines.Length * lineHeight) + 4 + (biomeText != null ? (int)lineHeight + 4 : 0);
            int panelHeight = System.Math.Max(IconSize, contentHeight) + (12 * 2);
            Viewport viewport = GameSession.GetScreenViewport();
            int panelX = viewport.Width - ScreenMargin - (int)(PanelWidth * slide);
            // Keeps the toast below whatever Toasts.StackBottom reports, otherwise at 26% of screen
            // height.
            int panelY = System.Math.Max(Toasts.StackBottom + 8, (int)(viewport.Height * 0.26f));
            Rectangle panel = new Rectangle(panelX, panelY, PanelWidth, panelHeight);
            Rectangle glow = panel;
            glow.Inflate(4, 4);
            spriteBatch.Draw(pixel, glow, accent * (0.10f * alpha));
            LootPicker.DrawVerticalGradient(spriteBatch, pixel, panel, Color.Lerp(new Color(8, 12, 22), backdrop, 0.75f), new Color(6, 9, 18), 0.94f * alpha);
            DrawBorder(spriteBatch, pixel, panel, 1, Color.Lerp(accent, Color.White, 0.15f) * (0.8f * alpha));
            spriteBatch.Draw(pixel, new Rectangle(panel.X, panel.Y, 4, panel.Height), accent * alpha);
            // The icon is centred vertically. The extra 4 px clears the accent strip drawn at the
            // panel's left edge.
            Rectangle iconRect = new Rectangle(panel.X + 12 + 4, panel.Y + ((panelHeight - IconSize) / 2), IconSize, IconSize);
            Rectangle iconFrame = iconRect;
            iconFrame.Inflate(3, 3);
            // pulse swings between 0 and 1 at 5 rad/s and drives the strength of the icon glow and
            // border.
            float pulse = 0.5f + (0.5f * MathF.Sin(elapsed * 5f));
            Rectangle iconGlow = iconFrame;
            iconGlow.Inflate(3, 3);
            spriteBatch.Draw(pixel, iconGlow, accent * ((0.15f + (0.2f * pulse)) * alpha));
            spriteBatch.Draw(pixel, iconFrame, new Color(10, 14, 26) * (0.95f * alpha));
            DrawBorder(spriteBatch, pixel, iconFrame, 2, Color.Lerp(accent, Color.White, 0.3f + (0.3f * pulse)) * alpha);
            // The icon is looked up by upgrade.Name. If none is found, the frame is drawn empty.
            if (session.textures.GetTextureLookup().TryGetValue(upgrade.Name, out Texture2D icon) && icon != null) { spriteBatch.Draw(icon, iconRect, Color.White * alpha); }
            float textX = iconRect.Right + 12 + 2;
            float textY = panel.Y + 12 - 2;
            spriteBatch.DrawString(font, StringTable.awG(), new Vector2(textX, textY), highlight * (0.9f * alpha), 0f, Vector2.Zero, 0.52f, SpriteEffects.None, 0f);
            Vector2 cooldownSize = font.MeasureString(cooldownText) * 0.5f;
            spriteBatch.DrawString(font, cooldownText, new Vector2(panel.Right - 12 - cooldownSize.X, textY + 1f), Color.LightGray * (0.7f * alpha), 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
            textY += 14f;
            // The title is drawn twice, first as a black copy offset by 1 px to act as a shadow.
            // FitScale shrinks it to fit the 334 px width.
            float titleScale = FitScale(font, upgrade.Description, 0.92f, textWidth);
            spriteBatch.DrawString(font, upgrade.Description, new Vector2(textX + 1f, textY + 1f), Color.Black * (0.7f * alpha), 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            spriteBatch.DrawString(font, upgrade.Description, new Vector2(textX, textY), Color.Lerp(accent, Color.White, 0.45f) * alpha, 0f, Vector2.Zero, titleScale, SpriteEffects.None, 0f);
            textY += 26f;
            foreach (string line in lines)
            {
                float lineScale = FitScale(font, line, 0.56f, textWidth);
                spriteBatch.DrawString(font, line, new Vector2(textX, textY), new Color(215, 222, 235) * (0.92f * alpha), 0f, Vector2.Zero, lineScale, SpriteEffects.None, 0f);
                textY += lineHeight;
            }
            if (biomeText != null)
            {
                textY += 4f;
                float biomeScale = FitScale(font, biomeText, 0.56f, textWidth);
                spriteBatch.DrawString(font, biomeText, new Vector2(textX, textY), highlight * alpha, 0f, Vector2.Zero, biomeScale, SpriteEffects.None, 0f);
            }
            // sweep runs from -0.3 to 1.3 of the panel width, repeating every 1.6/0.6 ≈ 2.67 s. It
            // moves a 60 px band of 3 px strips whose brightness peaks at the band centre, up to
            // 0.08. Strips outside the panel, or over the accent strip, are skipped.
            float sweep = ((elapsed * 0.6f) % 1.6f) - 0.3f;
            int sweepX = panel.X + (int)(sweep * panel.Width) - 30;
            for (int offset = 0; offset < 60; offset += 3)
            {
                float fraction = offset / 60f;
                int stripX = sweepX + offset;
                if (stripX >= panel.X + 4 && stripX + 3 <= panel.Right) { spriteBatch.Draw(pixel, new Rectangle(stripX, panel.Y + 1, 3, panel.Height - 2), Color.White * ((1f - MathF.Abs((fraction * 2f) - 1f)) * 0.08f * alpha)); }
            }
        }

        /// <summary>
        /// Returns the requested scale if the text fits, otherwise scales it down to fit exactly.
        /// For example, text measuring 400 px at 0.56 with a 334 px limit gets 0.56 × 334 / 400 ≈
        /// 0.468.
        /// </summary>
        private static float FitScale(SpriteFont font, string text, float scale, float maxWidth)
        {
            float width = font.MeasureString(text).X * scale;
            return width <= maxWidth ? scale : scale * maxWidth / width;
        }

        /// <summary>
        /// Draws four strips inside bounds, so the border never widens the rectangle. The corners
        /// are drawn twice.
        /// </summary>
        private static void DrawBorder(SpriteBatch spriteBatch, Texture2D pixel, Rectangle bounds, int thickness, Color color)
        {
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Bottom - thickness, bounds.Width, thickness), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.X, bounds.Y, thickness, bounds.Height), color);
            spriteBatch.Draw(pixel, new Rectangle(bounds.Right - thickness, bounds.Y, thickness, bounds.Height), color);
        }

        /// <summary>
        /// Any hero value not listed falls back to the green colour.
        /// </summary>
        private static Color GetHeroColor(HeroClass hero) => hero switch
        {
            HeroClass.Tank => new Color(235, 145, 65),
            HeroClass.Holy => new Color(125, 170, 255),
            HeroClass.Shadow => new Color(185, 110, 255),
            HeroClass.Warrior => new Color(235, 70, 45),
            _ => new Color(120, 220, 130)
        };
    }
}
