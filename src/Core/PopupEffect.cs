using System.Collections.Generic;
using App.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// Short fades left where a building was taken off the grid. Spawn records the building's
    /// sprite and position, TickAll ages every popup, and DrawAll draws them in world space.
    /// Clear drops them all when a level is reset.
    /// </summary>
    internal static class PopupEffect
    {
        /// <summary>
        /// A popup fades from full to no opacity over this many seconds and is then removed.
        /// </summary>
        private const float Lifetime = 0.5f;

        private static readonly List<(Texture2D Sprite, Vector2 Position, float Age)> popups = new List<(Texture2D Sprite, Vector2 Position, float Age)>();

        /// <summary>
        /// A building without a sprite leaves nothing to draw, so no popup is added for it.
        /// </summary>
        public static void Spawn(Building building)
        {
            if (building?.Sprite == null)
            {
                return;
            }
            popups.Add((building.Sprite, building.Position, 0f));
        }

        public static void TickAll(float seconds)
        {
            for (int i = popups.Count - 1; i >= 0; i--)
            {
                var popup = popups[i];
                popup.Age += seconds;
                if (popup.Age >= Lifetime)
                {
                    popups.RemoveAt(i);
                }
                else
                {
                    popups[i] = popup;
                }
            }
        }

        public static void DrawAll(SpriteBatch spriteBatch)
        {
            foreach (var popup in popups)
            {
                float alpha = 1f - popup.Age / Lifetime;
                spriteBatch.Draw(popup.Sprite, popup.Position, Color.White * alpha);
            }
        }

        public static void Clear()
        {
            popups.Clear();
        }
    }
}
