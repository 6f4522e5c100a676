/*
 * Draws shader-driven glow highlights behind UI elements and lets a panel be moved or resized with
 * the mouse. Callers queue glows during a frame, and each one grows a shared dirty rectangle.
 * Flush then swaps the caller's SpriteBatch into a batch using the loaded effect, draws one tinted
 * noise backdrop over the padded dirty area, draws each queued glow, and restores a plain batch
 * with the UI transform before clearing the queue. ResizablePanel works on its own: UpdateDrag is
 * given the current and previous mouse state each frame, picks a grip on a fresh press, and
 * recomputes bounds from the press-time snapshot until release.
 */
namespace Game.Ui
{
    using Microsoft.Xna.Framework.Graphics;
    using Microsoft.Xna.Framework.Input;
    using System.Collections.Generic;
    using System;
    using Microsoft.Xna.Framework;
    using Game;
    using Gameplay;

    internal static class GlowHighlighter
    {
        /// <summary>
        /// Glows waiting for the next Flush. Queue stops adding once it holds 96, so extra requests
        /// in a frame are dropped.
        /// </summary>
        private static readonly List<GlowHighlighter.QueuedGlow> queue = new List<GlowHighlighter.QueuedGlow>(48);
        /// <summary>
        /// Glow quads are drawn this many times the element's size, centered on it.
        /// </summary>
        private const float GlowScale = 1.85f;
        /// <summary>
        /// Union of the bounds queued since the last Reset. It only has meaning while
        /// hasDirtyBounds is true.
        /// </summary>
        private static Rectangle dirtyBounds;
        private static bool hasDirtyBounds;
        private static Effect effect;
        /// <summary>
        /// Set before the first load attempt, so a failed load is not retried and EnsureEffect
        /// stays false from then on.
        /// </summary>
        private static bool effectLoaded;
        private static EffectParameter timeParameter;
        private static EffectParameter aspectParameter;
        /// <summary>
        /// True from the point DrawBackdrop starts the effect batch until EndBatch. DrawGlow draws
        /// nothing outside that window.
        /// </summary>
        private static bool batchActive;
        public static bool EnsureEffect
        {
            get
            {
                // Loads the effect and its two parameters on first access. Any exception leaves
                // effect null.
                if (!effectLoaded)
                {
                    effectLoaded = true;
                    try
                    {
                        effect = MainGame.Instance.Content.Load<Effect>(Localization.LocalizedText.Bgh());
                        timeParameter = effect.Parameters[Localization.LocalizedText.a()];
                        aspectParameter = effect.Parameters[Localization.LocalizedText.BgI()];
                    }
                    catch
                    {
                        effect = null;
                    }
                }
                // Also false once the effect has been disposed, even if it loaded earlier.
                return (effect != null) && !effect.IsDisposed;
            }
        }

        public static void Queue(Rectangle bounds, Color tint, float alpha, int frame)
        {
            // A full queue ignores the glow and does not grow the dirty area.
            if (queue.Count >= 96) {
                return;
            }
            queue.Add(new GlowHighlighter.QueuedGlow {
                Bounds = bounds,
                Tint = tint,
                Alpha = alpha,
                Frame = frame
            });
            GlowHighlighter.ExtendDirty(bounds);
        }

        public static void ExtendDirty(Rectangle bounds)
        {
            // Empty or inverted rectangles are skipped so they cannot stretch the union. For
            // example, (10,10,20,20) followed by (50,0,10,10) gives (10,0,50,30).
            if ((bounds.Width <= 0) || (bounds.Height <= 0)) {
                return;
            }
            dirtyBounds = hasDirtyBounds ? Rectangle.Union(dirtyBounds, bounds) : bounds;
            hasDirtyBounds = true;
        }

        public static void Reset()
        {
            // dirtyBounds keeps its stale value but is ignored until the next ExtendDirty replaces
            // it.
            queue.Clear();
            hasDirtyBounds = false;
        }

        public static void Flush(SpriteBatch spriteBatch, float time)
        {
            // With nothing queued or no usable effect, the frame's requests are discarded and the
            // caller's batch is left as it was.
            if ((queue.Count == 0) || !GlowHighlighter.EnsureEffect) {
                GlowHighlighter.Reset();
                return;
            }
            // Must run first: it ends the caller's batch, begins the effect batch and sets
            // batchActive, without which DrawGlow returns at once.
            GlowHighlighter.DrawBackdrop(spriteBatch, time, hasDirtyBounds ? dirtyBounds : Rectangle.Empty);
            for (int i = 0; i < queue.Count; i++) {
                GlowHighlighter.DrawGlow(spriteBatch, queue[i].Bounds, queue[i].Tint, queue[i].Alpha, queue[i].Frame);
            }
            // Returns the SpriteBatch to a plain begun state so the caller can keep drawing after
            // Flush.
            GlowHighlighter.EndBatch(spriteBatch);
            GlowHighlighter.Reset();
        }

        /// <summary>
        /// Expects spriteBatch to be between Begin and End, since it ends it. A zero-width area
        /// still starts the effect batch but draws no backdrop.
        /// </summary>
        public static bool DrawBackdrop(SpriteBatch spriteBatch, float time, Rectangle area = default(Rectangle))
        {
            if (!GlowHighlighter.EnsureEffect) {
                return false;
            }
            Texture2D noise = NoiseTexture.BuildNoiseTexture(spriteBatch.GraphicsDevice);
            Rectangle backdrop = area;
            if (backdrop.Width > 0) {
                // Pads 54 on the left and right and 34 above and below, so a 100x50 area becomes
                // 208x118.
                backdrop.Inflate(54, 34);
            }
            // Wraps time into 0 to 3600 so the shader gets a bounded value; 3725 becomes 125.
            GlowHighlighter.timeParameter?.SetValue((time % 3600f));
            // Width over height of the padded area: 208/118, about 1.76, in the example above. It
            // is 1 when there is no area.
            GlowHighlighter.aspectParameter?.SetValue((backdrop.Height > 0) ? ((float)backdrop.Width / (float)backdrop.Height) : 1f);
            spriteBatch.End();
            spriteBatch.Begin(effect: GlowHighlighter.effect, blendState: BlendState.AlphaBlend, samplerState: SamplerState.LinearWrap);
            GlowHighlighter.batchActive = true;
            if (backdrop.Width > 0) {
                // The effect batch has no transform matrix, so UI coordinates are scaled here by
                // hand.
                float scale = MainGame.GetUiScale();
                spriteBatch.Draw(noise, new Rectangle((int)((float)backdrop.X * scale), (int)((float)backdrop.Y * scale), (int)((float)backdrop.Width * scale), (int)((float)backdrop.Height * scale)), new Rectangle(0, 256, 256, 256), new Color(70, 140, 235, 255));
            }
            return true;
        }

        /// <summary>
        /// Only draws while an effect batch is open. Bounds are in unscaled UI units, the same as
        /// those passed to Queue.
        /// </summary>
        public static void DrawGlow(SpriteBatch spriteBatch, Rectangle bounds, Color tint, float alpha, int frame)
        {
            if (!GlowHighlighter.batchActive) {
                return;
            }
            float scale = MainGame.GetUiScale();
            // Example: a 40-wide element at UI scale 1 gives halfWidth 37, so the glow is 74 wide.
            float halfWidth = ((float)bounds.Width * 0.5f) * GlowScale * scale;
            float halfHeight = ((float)bounds.Height * 0.5f) * GlowScale * scale;
            Vector2 position = new Vector2(bounds.Center.X, bounds.Center.Y) * scale;
            Texture2D noise = NoiseTexture.BuildNoiseTexture(spriteBatch.GraphicsDevice);
            // frame & 0x1F wraps to 0 to 31 and picks a 256-wide column; frame 33 uses X 256.
            Rectangle source = new Rectangle((frame & 0x1F) * 256, 0, 256, 256);
            // Alpha is clamped to 0 to 1 before conversion, so 1.5 gives 255 and -0.2 gives 0. The
            // tint's own alpha is discarded.
            Color color = new Color(tint.R, tint.G, tint.B, (byte)(MathHelper.Clamp(alpha, 0f, 1f) * 255f));
            // Top-left is the center minus the half extents. Scaling the 256-pixel source by
            // (2*half)/256, which is 74/256 in the example, makes it exactly 2*half wide.
            spriteBatch.Draw(noise, position - new Vector2(halfWidth, halfHeight), source, color, 0f, Vector2.Zero, new Vector2((halfWidth * 2f) / 256f, (halfHeight * 2f) / 256f), SpriteEffects.None, 0f);
        }

        public static void EndBatch(SpriteBatch spriteBatch)
        {
            // Does nothing when no effect batch is open, so it can be called unconditionally.
            if (!GlowHighlighter.batchActive) {
                return;
            }
            GlowHighlighter.batchActive = false;
            spriteBatch.End();
            // Restarts with default states and the UI matrix, so later draws go back to unscaled
            // UI coordinates.
            spriteBatch.Begin(samplerState: null, depthStencilState: null, rasterizerState: null, effect: null, transformMatrix: MainGame.GetUiMatrix());
        }

        /// <summary>
        /// One Queue request, replayed in order by Flush.
        /// </summary>
        private struct QueuedGlow
        {
            public Rectangle Bounds;
            public Color Tint;
            public float Alpha;
            public int Frame;
        }
    }

    /// <summary>
    /// A rectangle the user can move or resize with the left mouse button. Its size is limited by
    /// MinWidth and MinHeight and its position by the area passed to UpdateDrag.
    /// </summary>
    internal sealed class ResizablePanel
    {
        private enum Grip
        {
            None,
            Move,
            Top,
            Bottom,
            Right,
            Left,
            TopRight,
            TopLeft,
            BottomRight,
            BottomLeft
        }

        public int X;
        public int Y;
        public int Width;
        public int Height;
        private bool isActive;
        public int MinWidth = 120;
        public int MinHeight = 80;
        public bool AllowMove = true;
        public bool AllowResize = true;
        /// <summary>
        /// Pixels on each side of an edge that still count as grabbing it.
        /// </summary>
        private const int GripSize = 14;
        private Grip activeGrip;
        /// <summary>
        /// Mouse position at the press. Each drag frame measures from here rather than from the
        /// previous frame, so movement does not accumulate error.
        /// </summary>
        private Point dragOrigin;
        /// <summary>
        /// Bounds captured at the press; UpdateDrag rebuilds the new bounds from this snapshot each
        /// frame.
        /// </summary>
        private Rectangle dragStartBounds;
        /// <summary>
        /// True only for the UpdateDrag call that saw the button go up, and cleared at the start of
        /// the next call.
        /// </summary>
        private bool released;
        public bool IsActive
        {
            get
            {
                return isActive;
            }

            private set
            {
                isActive = value;
            }
        }

        public bool HasGrip
        {
            get
            {
                return activeGrip != Grip.None;
            }
        }

        public bool WasReleased
        {
            get
            {
                return released;
            }
        }

        public Rectangle GetBounds
        {
            get
            {
                return new Rectangle(X, Y, Width, Height);
            }
        }

        public Point GetDragOrigin
        {
            get
            {
                return dragOrigin;
            }
        }

        public Rectangle GetDragStartBounds
        {
            get
            {
                return dragStartBounds;
            }
        }

        public void SetBounds(int x, int y, int width, int height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
            IsActive = true;
        }

        private Grip HitTest(Point point)
        {
            // Checks corners first, then edges, then the interior. Corner zones reach GripSize
            // outside the rectangle, but edge grips also need the point inside it. With
            // AllowResize off, the only results are Move or None.
            bool nearLeft = (point.X >= (X - GripSize)) && (point.X <= (X + GripSize));
            bool nearRight = (point.X >= ((X + Width) - GripSize)) && (point.X <= ((X + Width) + GripSize));
            bool nearTop = (point.Y >= (Y - GripSize)) && (point.Y <= (Y + GripSize));
            bool nearBottom = (point.Y >= ((Y + Height) - GripSize)) && (point.Y <= ((Y + Height) + GripSize));
            bool inside = new Rectangle(X, Y, Width, Height).Contains(point);
            if (AllowResize) {
                if (nearTop && nearLeft) {
                    return Grip.TopLeft;
                }
                if (nearTop && nearRight) {
                    return Grip.TopRight;
                }
                if (nearBottom && nearLeft) {
                    return Grip.BottomLeft;
                }
                if (nearBottom && nearRight) {
                    return Grip.BottomRight;
                }
                if (nearLeft && inside) {
                    return Grip.Left;
                }
                if (nearRight && inside) {
                    return Grip.Right;
                }
                if (nearTop && inside) {
                    return Grip.Top;
                }
                if (nearBottom && inside) {
                    return Grip.Bottom;
                }
            }
            if (AllowMove && inside) {
                return Grip.Move;
            }
            return Grip.None;
        }

        public bool IsPointOver(Point point)
        {
            return HitTest(point) != Grip.None;
        }

        public bool UpdateDrag(MouseState mouse, MouseState previousMouse, int maxWidth, int maxHeight)
        {
            released = false;
            Point point = new Point(mouse.X, mouse.Y);
            bool pressed = mouse.LeftButton == ButtonState.Pressed;
            // A press counts only on the frame the button goes down, so holding it over the panel
            // does not start a drag.
            bool justPressed = pressed && (previousMouse.LeftButton == ButtonState.Released);
            int dy;
            // True means the panel handled the mouse this frame: a grip was taken, a drag went on,
            // or the button was released.
            if (activeGrip == Grip.None) {
                if (justPressed) {
                    Grip grip = HitTest(point);
                    if (grip != Grip.None) {
                        activeGrip = grip;
                        dragOrigin = point;
                        dragStartBounds = new Rectangle(X, Y, Width, Height);
                        return true;
                    }
                }
                return false;
            }
            // Releasing ends the drag without applying that frame's movement.
            if (!pressed) {
                activeGrip = Grip.None;
                released = true;
                return true;
            }
            // Total movement since the press, applied to the snapshot.
            int dx = point.X - dragOrigin.X;
            dy = point.Y - dragOrigin.Y;
            int newX = dragStartBounds.X;
            int newY = dragStartBounds.Y;
            int newWidth = dragStartBounds.Width;
            int newHeight = dragStartBounds.Height;
            switch (activeGrip) {
                case Grip.Move:
                    newX = (dragStartBounds.X + dx);
                    newY = (dragStartBounds.Y + dy);
                    break;
                case Grip.Right:
                    newWidth = (dragStartBounds.Width + dx);
                    break;
                case Grip.Left:
                    newX = (dragStartBounds.X + dx);
                    newWidth = (dragStartBounds.Width - dx);
                    break;
                case Grip.Bottom:
                    newHeight = (dragStartBounds.Height + dy);
                    break;
                case Grip.Top:
                    newY = (dragStartBounds.Y + dy);
                    newHeight = (dragStartBounds.Height - dy);
                    break;
                case Grip.BottomRight:
                    newWidth = (dragStartBounds.Width + dx);
                    newHeight = (dragStartBounds.Height + dy);
                    break;
                case Grip.BottomLeft:
                    newX = (dragStartBounds.X + dx);
                    newWidth = (dragStartBounds.Width - dx);
                    newHeight = (dragStartBounds.Height + dy);
                    break;
                case Grip.TopRight:
                    newY = (dragStartBounds.Y + dy);
                    newWidth = (dragStartBounds.Width + dx);
                    newHeight = (dragStartBounds.Height - dy);
                    break;
                case Grip.TopLeft:
                    newX = (dragStartBounds.X + dx);
                    newY = (dragStartBounds.Y + dy);
                    newWidth = (dragStartBounds.Width - dx);
                    newHeight = (dragStartBounds.Height - dy);
                    break;
            }
            // For left-side grips the shortfall moves into X so the right edge stays put. With X
            // 100, W 150, MinWidth 120 and dx 60, the result is first X 160, W 90, then X 130, W
            // 120, and the right edge stays at 250.
            if (newWidth < MinWidth) {
                if (activeGrip == Grip.Left || activeGrip == Grip.TopLeft || activeGrip == Grip.BottomLeft) {
                    newX -= (MinWidth - newWidth);
                }
                newWidth = MinWidth;
            }
            if (newHeight < MinHeight) {
                if (activeGrip == Grip.Top || activeGrip == Grip.TopLeft || activeGrip == Grip.TopRight) {
                    newY -= (MinHeight - newHeight);
                }
                newHeight = MinHeight;
            }
            // Left-side grips take the overshoot out of the width, keeping the right edge fixed;
            // other grips just slide to 0.
            if (newX < 0) {
                if (activeGrip == Grip.Left || activeGrip == Grip.TopLeft || activeGrip == Grip.BottomLeft) {
                    newWidth += newX;
                }
                newX = 0;
            }
            if (newY < 0) {
                if (activeGrip == Grip.Top || activeGrip == Grip.TopLeft || activeGrip == Grip.TopRight) {
                    newHeight += newY;
                }
                newY = 0;
            }
            // A moved panel slides back inside; a resized one is trimmed to the limit.
            if ((newX + newWidth) > maxWidth) {
                if (activeGrip == Grip.Move) {
                    newX = (maxWidth - newWidth);
                } else {
                    newWidth = (maxWidth - newX);
                }
            }
            if ((newY + newHeight) > maxHeight) {
                if (activeGrip == Grip.Move) {
                    newY = (maxHeight - newHeight);
                } else {
                    newHeight = (maxHeight - newY);
                }
            }
            // Minimums are applied last, so they take precedence over the limits.
            if (newWidth < MinWidth) {
                newWidth = MinWidth;
            }
            if (newHeight < MinHeight) {
                newHeight = MinHeight;
            }
            X = newX;
            Y = newY;
            Width = newWidth;
            Height = newHeight;
            IsActive = true;
            return true;
        }
    }
}
