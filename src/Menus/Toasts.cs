/*
 * Keeps a short on-screen list of notification cards, oldest first and capped at four. Show adds
 * or refreshes entries, Dismiss shortens them, Advance ages them and drops expired ones, and Draw
 * paints them stacked down the right edge of the screen. All these methods share the static Items
 * list, and a card's list index is its row on screen. Advance is meant to run each frame before
 * Draw, and Draw needs a SpriteBatch that has already been begun.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Effects2;
using Core;
using App.Rendering;

namespace Menus
{
    /// <summary>
    /// Picks a toast's accent colour; Success also plays a sound, Warning and Error pulse.
    /// </summary>
    public enum ToastKind
    {
        Info,
        Success,
        Warning,
        Error
    }

    public static class Toasts
    {
        /// <summary>
        /// Used for the slide-in in Draw, and as the minimum lifetime when a keyed toast is
        /// refreshed.
        /// </summary>
        private const float EnterTime = 0.25f;
        /// <summary>
        /// Used for the fade-out in Draw and for the remaining time Dismiss allows.
        /// </summary>
        private const float ExitTime = 0.4f;
        private const int AccentWidth = 4;
        private const int CardWidth = 380;
        private const int CardHeight = 54;
        private const int CardGap = 6;
        private const int TopOffset = 96;
        private const int RightMargin = 18;

        // Lower edge of the toast stack, for HUD elements placed below it.
        public static int StackBottom => TopOffset + Items.Count * 60;

        // A toast with a key replaces the visible toast carrying the same key;
        // a toast without one is queued FIFO.
        public static void Show(string message, string detail = null, ToastKind kind = ToastKind.Info, float duration = 4.5f, string key = null)
        {
            // A null or empty message does nothing: no card is added or updated and no sound
            // plays.
            if (string.IsNullOrEmpty(message)) return;

            message = GameSession.StripNonPrintable(message);
            // An empty detail becomes null, so Draw uses the single-line, vertically centred
            // layout.
            detail = string.IsNullOrEmpty(detail) ? null : GameSession.StripNonPrintable(detail);

            if (key != null)
            {
                // ToastItem is a class, so assigning through the foreach variable changes the
                // stored entry itself.
                foreach (ToastItem item in Items)
                {
                    if (item.Key == key)
                    {
                        item.Message = message;
                        item.Detail = detail;
                        item.Kind = kind;
                        // Elapsed is not reset, so a refreshed card does not slide in again. For
                        // example, at Elapsed 0.1 with duration 4.5 the result is max(4.6, 4.75) =
                        // 4.75. At Elapsed 3 the result is 7.5, which also brings back a card that
                        // was fading out.
                        item.Duration = Math.Max(item.Elapsed + duration, EnterTime + duration);
                        return;
                    }
                }
            }

            // When there are more than four items, the oldest are removed from the front. A card
            // shown a moment ago can therefore vanish at once.
            Items.Add(new ToastItem { Key = key, Message = message, Detail = detail, Kind = kind, Duration = duration });
            while (Items.Count > 4) Items.RemoveAt(0);

            SoundEffect sound;
            // Only a newly added Success toast plays a sound. A refreshed keyed toast returns
            // above, before reaching this point.
            if (kind == ToastKind.Success)
                sound = GameSession.GetInstance()?.EffectHost?.Effect18() ?? null;
            else
                sound = null;

            if (sound != null)
                AudioManager.PlaySoundAt(sound, 0.35f, null, null, 5000f);
        }

        // Shortens every toast with the given key so it fades out soon.
        public static void Dismiss(string key)
        {
            foreach (ToastItem item in Items)
            {
                if (item.Key == key)
                {
                    // Min means Dismiss can only shorten a toast, never lengthen it. For example,
                    // at Elapsed 1 and Duration 4.5 the new Duration is 1.4, so fade starts at
                    // (1.4 - 1) / 0.4 = 1 and falls to 0 over the next 0.4 s.
                    item.Duration = Math.Min(item.Duration, item.Elapsed + ExitTime);
                }
            }
        }

        public static void ClearAll()
        {
            Items.Clear();
        }

        public static void Advance(float elapsed)
        {
            // Going backwards lets RemoveAt run without skipping the next entry.
            for (int i = Items.Count - 1; i >= 0; i--)
            {
                Items[i].Elapsed += elapsed;
                if (Items[i].Elapsed >= Items[i].Duration)
                {
                    Items.RemoveAt(i);
                }
            }
        }

        public static void Draw(SpriteBatch batch)
        {
            if (Items.Count == 0) return;
            GameSession session = GameSession.GetInstance();
            SpriteFont font = session?.Font;
            Texture2D tex = session?.textures?.GetTexture01();
            // Without a font or texture nothing is drawn, but Advance still ages and drops the
            // toasts.
            if (font == null || tex == null) return;

            Viewport vp = GameSession.GetScreenViewport();

            for (int index = 0; index < Items.Count; index++)
            {
                ToastItem o = Items[index];

                // Enter: ease-out slide + fade over the first 0.25s
                float slide = MathHelper.Clamp(o.Elapsed / EnterTime, 0f, 1f);
                // This is an ease-out curve. At Elapsed 0.125, slide is 0.5 before this line and 1
                // - 0.25 = 0.75 after it.
                slide = 1f - (1f - slide) * (1f - slide);
                // Exit: linear fade over the last 0.4s
                float fade = MathHelper.Clamp((o.Duration - o.Elapsed) / ExitTime, 0f, 1f);

                Color accent = o.Kind switch
                {
                    ToastKind.Warning => new Color(255, 190, 70),
                    ToastKind.Error => new Color(240, 85, 75),
                    ToastKind.Success => new Color(110, 220, 130),
                    _ => new Color(110, 175, 255),
                };

                // The card starts off the right edge and slides left. At slide 0.75 it sits 18 +
                // 285 pixels left of the viewport's right edge.
                int cardX = vp.Width - RightMargin - (int)(CardWidth * slide);
                // Rows are 60 pixels apart, so index 0 is at y = 96 and index 3 is at y = 276.
                // StackBottom uses the same pitch.
                int cardY = TopOffset + index * 60;
                Rectangle rect = new Rectangle(cardX, cardY, CardWidth, CardHeight);

                // Card body
                batch.Draw(tex, rect, new Color(10, 16, 34) * (0.88f * fade));
                // 4px accent bar at the left edge
                batch.Draw(tex, new Rectangle(rect.X, rect.Y, AccentWidth, rect.Height), accent * fade);
                // 1px accent top edge + faint bottom edge
                batch.Draw(tex, new Rectangle(rect.X + AccentWidth, rect.Y, rect.Width - AccentWidth, 1), accent * (0.5f * fade));
                batch.Draw(tex, new Rectangle(rect.X + AccentWidth, rect.Bottom - 1, rect.Width - AccentWidth, 1), accent * (0.25f * fade));

                // Marker: pulsing square, urgency by type
                float pulse = (o.Kind == ToastKind.Warning || o.Kind == ToastKind.Error)
                    ? 0.6f + 0.4f * MathF.Sin(o.Elapsed * 7f) : 1f;
                // For Warning and Error the pulse runs from 0.2 to 1.0, repeating roughly every
                // 0.9 s.
                batch.Draw(tex, new Rectangle(rect.X + 14, rect.Y + rect.Height / 2 - 5, 10, 10), accent * (fade * pulse));

                bool hasDetail = o.Detail != null;
                float scale = FitScale(font, o.Message, 0.78f, CardWidth - 48);

                // Message: shadow then tinted-toward-white body, vertically centered;
                // two-line when a detail follows
                Vector2 pos = new Vector2(rect.X + 34, hasDetail ? rect.Y + 7 : rect.Y + (rect.Height - font.LineSpacing * scale) / 2f);
                // The shadow is drawn first, offset by one pixel, so the tinted text is drawn over
                // it.
                batch.DrawString(font, o.Message, pos + new Vector2(1, 1), Color.Black * (0.7f * fade), 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                batch.DrawString(font, o.Message, pos, Color.Lerp(accent, Color.White, 0.55f) * fade, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);

                if (hasDetail)
                {
                    float detailScale = FitScale(font, o.Detail, 0.6f, CardWidth - 48);
                    batch.DrawString(font, o.Detail, new Vector2(rect.X + 34, rect.Y + 30), new Color(205, 212, 228) * (0.9f * fade), 0f, Vector2.Zero, detailScale, SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>Scales text down to fit the card's text width.</summary>
        private static float FitScale(SpriteFont font, string text, float scale, float maxWidth)
        {
            float width = font.MeasureString(text).X * scale;
            // The text is only ever shrunk, never enlarged. For example, a measured width of 500
            // at 0.78 gives 390, which is more than 332, so the scale becomes 0.78 × 332 / 390 ≈
            // 0.664.
            return width > maxWidth ? scale * maxWidth / width : scale;
        }

        private sealed class ToastItem
        {
            /// <summary>Stable logical key; null for a plain FIFO toast.</summary>
            public string Key;
            public string Message;
            public string Detail;
            public ToastKind Kind;
            public float Elapsed;
            /// <summary>
            /// A toast is removed by Advance once Elapsed reaches this value. Draw starts fading it
            /// ExitTime before that point.
            /// </summary>
            public float Duration;
        }
        /// <summary>
        /// Shared by every method here. List order decides both which item is removed first and the
        /// row each card is drawn on.
        /// </summary>
        private static readonly List<ToastItem> Items = new List<ToastItem>();
    }
}
