/*
 * Plays a sprite-sheet animation whose frames sit side by side in one row starting at the
 * texture's top edge. Update advances the current frame by elapsed game time, either wrapping
 * around or holding on the last frame. Draw scales the current frame to a requested width and
 * draws it centred on the given position.
 */
using EvvaBex;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    internal class FrameAnimation
    {
        private Texture2D texture;

        private int frameWidth;

        private int frameHeight;

        private int frameCount;

        private float frameDuration;

        private float elapsed;

        private int currentFrame;

        public int FrameWidth => frameWidth;

        public int FrameHeight => frameHeight;

        public bool Looping
        {
            get
            {
                return looping;
            }
            set
            {
                looping = value;
            }
        }

        /// <summary>
        /// True as soon as the last frame is showing, not after it has been shown for a full frame
        /// duration.
        /// </summary>
        public bool IsFinished => currentFrame >= frameCount - 1;

        private bool looping = true;

        public FrameAnimation(Texture2D texture, int frameWidth, int frameHeight, int frameCount, float frameDuration = 0.1f)
        {
            this.texture = texture;
            this.frameWidth = frameWidth;
            this.frameHeight = frameHeight;
            this.frameCount = frameCount;
            this.frameDuration = frameDuration;
            elapsed = 0f;
            currentFrame = 0;
        }

        public void Restart()
        {
            currentFrame = 0;
            elapsed = 0f;
        }

        public void Update(GameTime gameTime)
        {
            // A non-looping animation stops advancing once it reaches its last frame, until
            // Restart is called.
            if (!Looping && IsFinished)
            {
                return;
            }
            elapsed += (float)gameTime.ElapsedGameTime.TotalSeconds;
            if (elapsed >= frameDuration)
            {
                // Elapsed resets to zero instead of carrying the remainder over, so each Update
                // advances at most one frame. Example: with a 0.1 s duration, a single 0.25 s step
                // moves just one frame.
                elapsed = 0f;
                currentFrame++;
                if (currentFrame >= frameCount)
                {
                    if (Looping)
                    {
                        currentFrame = 0;
                        return;
                    }
                    currentFrame = frameCount - 1;
                }
            }
        }

        public void Draw(SpriteBatch spriteBatch, Vector2 position, bool flipped = false, float width = 200f, Color? color = null, float heightScale = 1f)
        {
            Rectangle source = new Rectangle(currentFrame * frameWidth, 0, frameWidth, frameHeight);
            SpriteEffects effects = (flipped ? SpriteEffects.FlipHorizontally : SpriteEffects.None);
            // Scaling is uniform from the requested width; heightScale then stretches only the
            // vertical axis.
            float scale = width / (float)frameWidth;
            Vector2 origin = new Vector2((float)frameWidth / 2f, (float)frameHeight / 2f);
            Vector2 drawPosition = position;
            // Moves the centre up by half the added height so the bottom edge stays fixed; for
            // example heightScale 1.5 with a 100 px frame at scale 2 moves it 50 px up.
            if (heightScale != 1f)
            {
                drawPosition.Y -= (heightScale - 1f) * (float)frameHeight * scale / 2f;
            }
            spriteBatch.Draw(texture, drawPosition, source, color ?? Color.White, 0f, origin, new Vector2(scale, scale * heightScale), effects, 0f);
        }
    }
}
