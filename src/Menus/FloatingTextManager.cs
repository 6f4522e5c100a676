/*
 * Shows short-lived floating text, either a given string or a prefixed number, at world or screen
 * positions, reusing FloatingText objects from a pool instead of allocating new ones. Initialize
 * must run first: while the stored font is null, both Show overloads return without doing
 * anything. Each Show first drops earlier entries for the same key and trims the list to its cap,
 * then rents an object, fills it and appends it. Update advances entries and recycles expired
 * ones. The draw methods then render them in list order, so the newest entries are drawn last.
 */
using System.Collections.Generic;
using Core;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Menus
{
    static class FloatingTextManager
    {
        /// <summary>
        /// Entries currently on screen, oldest first; appending in Show keeps index 0 as the
        /// oldest, which is what the cap eviction relies on.
        /// </summary>
        private static readonly List<FloatingText> active = new List<FloatingText>();

        /// <summary>
        /// Idle objects ready for reuse; there is no upper limit, so it grows to the largest number
        /// ever active at once.
        /// </summary>
        private static readonly Stack<FloatingText> pool = new Stack<FloatingText>();

        /// <summary>
        /// Cap on simultaneous entries; RemoveExisting evicts the oldest until there is room for
        /// one more.
        /// </summary>
        private const int MaxActive = 800;

        private const int InitialPoolSize = 30;

        private static SpriteFont font;

        /// <summary>
        /// Stores the font that the Show overloads hand to each entry and pre-fills the pool;
        /// calling it again adds another 30 objects to the pool.
        /// </summary>
        public static void Initialize(SpriteFont spriteFont)
        {
            font = spriteFont;
            for (int _ = 0; _ < InitialPoolSize; _++)
            {
                pool.Push(new FloatingText());
            }
        }

        /// <summary>
        /// Takes an idle object from the pool, or allocates a new one when the pool is empty.
        /// </summary>
        private static FloatingText Rent()
        {
            if (pool.Count > 0)
            {
                return pool.Pop();
            }
            return new FloatingText();
        }

        /// <summary>
        /// Deactivates the item before pooling it so a rented object never carries over state; the
        /// caller must still remove it from the active list.
        /// </summary>
        private static void Recycle(FloatingText item)
        {
            item.Deactivate();
            pool.Push(item);
        }

        /// <summary>
        /// Reports false before Initialize even if the setting is on, because the font is checked
        /// first.
        /// </summary>
        public static bool IsEnabled
        {
            get
            {
                if (font == null)
                {
                    return false;
                }
                return EvvaBex.Settings.SettingsManager.Current.ShowDamageNumbers;
            }
        }

        public static void Show(string targetKey, string text, Vector2 position, Color color, bool isCritical = false, bool isBlocked = false, Texture2D icon = null, bool hasCustomDuration = false, bool huge = false, float scale = 1f, bool summon = false, float yOffset = 0f)
        {
            if (!EvvaBex.Settings.SettingsManager.Current.ShowDamageNumbers)
            {
                return;
            }
            if (font == null)
            {
                return;
            }
            RemoveExisting(targetKey);
            FloatingText item = Rent();
            item.ShowText(targetKey, text, position, color, font, isCritical, isBlocked, icon, hasCustomDuration, huge, scale, summon, yOffset);
            active.Add(item);
        }

        /// <summary>
        /// Shorthand overload that uses scale 1.7 and yOffset -195 instead of the long overload's
        /// defaults of 1 and 0.
        /// </summary>
        public static void Show(string targetKey, string text, Vector2 position, Color color)
        {
            Show(targetKey, text, position, color, false, false, null, false, false, 1.7f, false, -195f);
        }

        public static void Show(string targetKey, char prefix, long damage, Vector2 position, Color color, bool isCritical = false, bool isBlocked = false, Texture2D icon = null, bool hasCustomDuration = false, bool huge = false, float scale = 1f, bool summon = false)
        {
            if (!EvvaBex.Settings.SettingsManager.Current.ShowDamageNumbers)
            {
                return;
            }
            if (font == null)
            {
                return;
            }
            RemoveExisting(targetKey);
            // True only for a number with prefix '\0', no custom duration, not huge, and a game
            // session whose layout is active; every other case passes false.
            bool show = prefix == '\0' && !hasCustomDuration && !huge && GameSession.GetInstance() != null && GameSession.GetInstance().HasActiveLayout();
            FloatingText item = Rent();
            item.ShowNumber(targetKey, prefix, damage, position, color, font, isCritical, isBlocked, icon, hasCustomDuration, huge, scale, summon, show);
            active.Add(item);
        }

        /// <summary>
        /// Recycles every active entry whose Text equals targetKey, walking backwards so RemoveAt
        /// does not skip elements, then enforces the cap. Example: with 800 entries active, one
        /// eviction leaves 799 and the caller's Add brings the count back to 800.
        /// </summary>
        private static void RemoveExisting(string targetKey)
        {
            if (targetKey != null)
            {
                for (int i = active.Count - 1; i >= 0; i--)
                {
                    if (active[i].Text != null && active[i].Text == targetKey)
                    {
                        Recycle(active[i]);
                        active.RemoveAt(i);
                    }
                }
            }
            while (active.Count >= MaxActive)
            {
                Recycle(active[0]);
                active.RemoveAt(0);
            }
        }

        /// <summary>
        /// Iterates backwards because expired entries are removed during the loop.
        /// </summary>
        public static void Update(GameTime gameTime)
        {
            for (int i = active.Count - 1; i >= 0; i--)
            {
                active[i].Update(gameTime);
                if (active[i].IsExpired)
                {
                    Recycle(active[i]);
                    active.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Draws only entries that are not screen-fixed, using the font passed in rather than the
        /// stored one; DrawOverlay draws the rest, and together they cover the same entries as
        /// DrawAll.
        /// </summary>
        public static void DrawWorld(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            for (int i = 0; i < active.Count; i++)
            {
                if (!active[i].IsScreenFixed)
                {
                    active[i].Draw(spriteBatch, spriteFont);
                }
            }
        }

        public static void DrawOverlay(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            for (int i = 0; i < active.Count; i++)
            {
                if (active[i].IsScreenFixed)
                {
                    active[i].Draw(spriteBatch, spriteFont);
                }
            }
        }

        public static void DrawAll(SpriteBatch spriteBatch, SpriteFont spriteFont)
        {
            for (int i = 0; i < active.Count; i++)
            {
                active[i].Draw(spriteBatch, spriteFont);
            }
        }

        /// <summary>
        /// Returns every active entry to the pool, then empties the list in one step.
        /// </summary>
        public static void Clear()
        {
            for (int i = active.Count - 1; i >= 0; i--)
            {
                Recycle(active[i]);
            }
            active.Clear();
        }

        /// <summary>
        /// Exposes the live list itself, so callers see changes as they happen.
        /// </summary>
        public static IReadOnlyList<FloatingText> Active
        {
            get { return active; }
        }
    }
}
