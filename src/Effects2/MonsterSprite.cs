using Microsoft.Xna.Framework.Graphics;

namespace Effects2
{
    /// <summary>
    /// One monster sprite sheet of EntryTable: FrameCount frames of FrameWidth x FrameHeight in a
    /// row, drawn at DrawWidth x DrawHeight. default(MonsterSprite) has no texture.
    /// </summary>
    public struct MonsterSprite
    {
        public Texture2D Texture;
        public int FrameCount;
        public int FrameWidth;
        public int FrameHeight;
        public int DrawWidth;
        public int DrawHeight;

        // The size the monster is drawn at.
        public int Width => DrawWidth;
        public int Height => DrawHeight;
    }
}
