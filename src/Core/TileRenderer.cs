using App.Rendering;
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    /// <summary>
    /// Draws the isometric foliage sprites that TileMap.DrawFoliage scatters over open floor, from
    /// one shared atlas, and supplies the per-tile hashing that places them.
    /// </summary>
    internal static class TileRenderer
    {
        /// <summary>
        /// The foliage atlas; ArtCatalog loads it and sets null when the asset is missing.
        /// </summary>
        public static Texture2D Atlas;

        /// <summary>
        /// True once the atlas is loaded and holds sprites.
        /// </summary>
        public static bool IsReady => Atlas != null && !Atlas.IsDisposed;

        /// <summary>
        /// The foliage kind each roguelike biome grows, drawn without a tint.
        /// </summary>
        public static (Kind, Color) BiomeStyle(RoguelikeBiome biome)
        {
            return biome switch
            {
                RoguelikeBiome.Lava => (Kind.Ember, Color.White),
                RoguelikeBiome.Ice => (Kind.Snowflakes, Color.White),
                RoguelikeBiome.Desert => (Kind.Sand, Color.White),
                RoguelikeBiome.Water => (Kind.Bubbles, Color.White),
                _ => (Kind.Default, Color.White)
            };
        }

        /// <summary>
        /// A seed from tile coordinates and a map seed; the same tile always gives the same seed.
        /// The int products wrap in the default unchecked context.
        /// </summary>
        public static uint HashCoords(int x, int y, int seed)
        {
            return HashSeed((uint)(x * 73856093 ^ y * 19349663 ^ seed * 83492791));
        }

        /// <summary>
        /// The next value of a seed (xorshift32). A zero seed is moved off zero first, since
        /// xorshift would keep it there.
        /// </summary>
        public static uint HashSeed(uint seed)
        {
            if (seed == 0) seed = 0x9E3779B9u;
            seed ^= seed << 13;
            seed ^= seed >> 17;
            seed ^= seed << 5;
            return seed;
        }

        /// <summary>
        /// The top 24 bits of a seed as a float in 0 (inclusive) to 1 (exclusive).
        /// </summary>
        public static float ToUnitFloat(uint seed)
        {
            return (seed >> 8) / 16777216f;
        }

        /// <summary>
        /// Draws atlas sprite index with its base at position. The shadow pass draws the same
        /// sprite flattened and darkened under the body.
        /// </summary>
        public static void DrawSprite(SpriteBatch batch, int index, Vector2 position, Color color, bool shadow)
        {
            if (!IsReady || index < 0 || index >= SpriteTables.SpriteSources.Length)
                return;

            Rectangle source = SpriteTables.SpriteSources[index];
            Vector2 origin = new Vector2(source.Width * 0.5f, source.Height);
            if (shadow)
                batch.Draw(Atlas, position, source, Color.Black * 0.35f, 0f, origin, new Vector2(1f, 0.35f), SpriteEffects.None, 0f);
            else
                batch.Draw(Atlas, position, source, color, 0f, origin, 1f, SpriteEffects.None, 0f);
        }
    }

    /// <summary>
    /// Where each foliage kind's sprites sit in TileRenderer.Atlas: SpriteOffsets[(int)kind] is the
    /// kind's first sprite index and SpriteLengths[(int)kind] how many follow. The tree holds no
    /// sprite rectangles for the atlas, so every kind has none and DrawFoliage draws nothing.
    /// </summary>
    internal static class SpriteTables
    {
        public static readonly Rectangle[] SpriteSources = new Rectangle[0];

        public static readonly int[] SpriteOffsets = new int[11];

        public static readonly int[] SpriteLengths = new int[11];
    }
}
