/*
 * Implements a clickable menu button that is polled once per frame. Update reads the mouse, tracks
 * hover and press transitions, plays sounds, fires the clicked handlers and eases hoverProgress.
 * Draw then renders the texture and the centred label from the bounds and colours that Update left
 * behind. Update should run before Draw, because Draw uses the bounds rebuilt in Update, so a
 * SetPosition change only shows after the next Update. All instances share one click cooldown, and
 * a tint override replaces the hover styling and hides the label.
 */
using Core;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using System;

namespace Menus
{
    internal class HoverButton
    {
        private Texture2D texture;
        private SpriteFont font;
        /// <summary>
        /// When set, Draw tints the texture with this colour instead of the hover colour, skips the
        /// grow effect and draws no label.
        /// </summary>
        private Color? tintOverride;
        private Vector2 position;
        public string label;
        private Rectangle bounds;
        private Color currentColor;
        private Color hoverColor;
        private Action clicked;
        public int width;
        public int height;

        private Vector2 textPosition;
        private bool wasPressed;

        private bool isHovered = false;
        /// <summary>
        /// The previous frame's hover state; the hover sound plays only on the frame where the
        /// cursor enters.
        /// </summary>
        private bool wasHovered;

        private int index;

        private Color textColor = Color.Orange;

        private string subtitle;
        private float hoverProgress = 0f;
        /// <summary>
        /// Set only when the left button goes down while the cursor is inside, and cleared whenever
        /// the button is up, so a press that starts elsewhere and is dragged onto the button never
        /// clicks.
        /// </summary>
        private bool pressStarted;
        /// <summary>
        /// Static, so one accepted click on any HoverButton blocks clicks on every button for
        /// ClickCooldown milliseconds of Environment.TickCount64.
        /// </summary>
        private static long lastClickTime = 0;
        private const long ClickCooldown = 250;
        private bool isTravel;

        [System.Runtime.CompilerServices.SpecialName]
        public Color? GetTintOverride()
        {
            return tintOverride;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTintOverride(Color? value)
        {
            tintOverride = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Vector2 GetPosition()
        {
            return position;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPosition(Vector2 value)
        {
            position = value;
        }

        /// <summary>
        /// Lock-free add: combines the handler into the snapshot it read and publishes it with
        /// CompareExchange, retrying from the new value if another thread changed clicked in
        /// between, so no concurrent add or remove is lost.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void AddClicked(Action handler)
        {
            var current = clicked;
            Action expected;
            do
            {
                expected = current;
                Action combined = (Action)Delegate.Combine(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref clicked, combined, expected);
            } while (current != expected);
        }

        /// <summary>
        /// Same retry loop as AddClicked; Delegate.Remove leaves the list unchanged when the
        /// handler is absent and yields null after the last one, which Update's null-conditional
        /// Invoke tolerates.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void RemoveClicked(Action handler)
        {
            var current = clicked;
            Action expected;
            do
            {
                expected = current;
                Action remaining = (Action)Delegate.Remove(expected, handler);
                current = System.Threading.Interlocked.CompareExchange(ref clicked, remaining, expected);
            } while (current != expected);
        }


        [System.Runtime.CompilerServices.SpecialName]
        public int GetIndex()
        {
            return index;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetIndex(int value)
        {
            index = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public string GetSubtitle()
        {
            return subtitle;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetSubtitle(string value)
        {
            subtitle = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Color GetTextColor()
        {
            return textColor;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTextColor(Color value)
        {
            textColor = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public float GetHoverProgress()
        {
            return hoverProgress;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetHoverProgress(float value)
        {
            hoverProgress = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool IsHoveredNow()
        {
            return isHovered;
        }

        public HoverButton(Texture2D texture, SpriteFont font, string text, Vector2 position, int width, int height, bool isTravel = false)
        {
            this.texture = texture;
            this.font = font;
            label = text;
            this.width = width;
            this.height = height;
            this.SetPosition(position);
            // Bounds are set here so Draw works even before the first Update.
            bounds = new Rectangle((int)position.X, (int)position.Y, this.width, this.height);
            currentColor = Color.White;
            hoverColor = new Color(255, 200, 200);
            this.isTravel = isTravel;
        }

        public void Update(MouseState mouse)
        {
            // Rebuilt every frame so position, width and height changes take effect; the float
            // position is truncated to whole pixels.
            bounds = new Rectangle((int)this.GetPosition().X, (int)this.GetPosition().Y, width, height);
            isHovered = bounds.Contains(mouse.Position);

            if (isHovered && !wasHovered)
            {
                // Nothing plays if the session, its EffectHost or the Effect23 result is null.
                if (GameSession.GetInstance()?.EffectHost?.Effect23() is { } hoverSound)
                {
                    AudioManager.PlaySoundAt(hoverSound, 1.1f, null, null, 5000f);
                }
            }

            currentColor = isHovered ? hoverColor : Color.White;

            bool pressed = mouse.LeftButton == ButtonState.Pressed;

            if (pressed && !wasPressed && isHovered)
            {
                pressStarted = true;
            }

            // Release edge. Example: with a last click at 800 ms, a release inside at 1100 ms
            // gives 300 >= 250 and fires. With a last click at 900 ms the gap is 200 and the
            // release is ignored.
            if (!pressed && wasPressed && pressStarted && isHovered)
            {
                long now = Environment.TickCount64;
                if (now - lastClickTime >= ClickCooldown)
                {
                    // Updated only when a click is accepted, so ignored releases do not restart
                    // the cooldown.
                    lastClickTime = now;

                    if (GameSession.GetInstance()?.EffectHost?.Effect24() is { } clickSound)
                    {
                        AudioManager.PlaySoundAt(clickSound, 1.1f, null, null, 5000f);
                    }

                    clicked?.Invoke();
                }
            }

            if (!pressed)
            {
                pressStarted = false;
            }

            wasPressed = pressed;

            // Moves a quarter of the remaining gap each Update and snaps within 0.01. Hovered from
            // 0 this gives 0.25, 0.4375, 0.578; the gap 0.75^n first drops below 0.01 at n = 17.
            float target = isHovered ? 1.0f : 0.0f;
            this.SetHoverProgress(this.GetHoverProgress() + (target - this.GetHoverProgress()) * 0.25f);

            if (Math.Abs(target - this.GetHoverProgress()) < 0.01f)
            {
                this.SetHoverProgress(target);
            }

            wasHovered = isHovered;
        }

        public void Draw(SpriteBatch spriteBatch, bool isControlPanelButton = false)
        {
            if (texture != null)
            {
                if (!GetTintOverride().HasValue && this.GetHoverProgress() > 0.01f)
                {
                    // Up to 5 pixels of growth per side; truncation gives no growth until progress
                    // reaches 0.2, and at 1 the rectangle is 10 pixels wider and taller.
                    int grow = (int)(5 * this.GetHoverProgress());
                    Rectangle grown = new Rectangle(bounds.X - grow, bounds.Y - grow, bounds.Width + grow * 2, bounds.Height + grow * 2);
                    spriteBatch.Draw(texture, grown, currentColor);
                }
                else
                {
                    spriteBatch.Draw(texture, bounds, GetTintOverride() ?? currentColor);
                }
            }

            if (font != null && !string.IsNullOrEmpty(label) && !GetTintOverride().HasValue)
            {
                Vector2 textSize = font.MeasureString(label);

                if (isControlPanelButton)
                {
                    // The text's bottom sits 10 pixels below the button. With height 40 and text
                    // height 20 it spans Y + 30 to Y + 50.
                    textPosition = new Vector2(bounds.X + (bounds.Width - textSize.X) / 2, bounds.Y + (bounds.Height - textSize.Y) + 10f);
                }
                else
                {
                    textPosition = new Vector2(bounds.X + (bounds.Width - textSize.X) / 2, bounds.Y + (bounds.Height - textSize.Y) / 2);
                }

                if (isTravel)
                {
                    // Padded 5 pixels on each side and 2 above and below, drawn before the label
                    // so the text lies on top.
                    Rectangle blackBg = new Rectangle(
                        (int)(textPosition.X - 5),
                        (int)(textPosition.Y - 2),
                        (int)(textSize.X + 10),
                        (int)(textSize.Y + 4));

                    // This assumes GameSession.GetInstance() is non-null whenever a travel button
                    // is drawn; only Pixel is null-checked.
                    if (GameSession.GetInstance().textures != null)
                    {
                        spriteBatch.Draw(GameSession.GetInstance().textures.GetTexture01(), blackBg, Color.Black * 0.85f);
                    }
                }

                Color labelColor = isHovered ? Color.White : this.GetTextColor();
                spriteBatch.DrawString(font, label, textPosition, labelColor);
            }
        }
    }
}
