/*
 * Tracks a rectangle's position and size and lets the left mouse button move it or resize it by
 * its edges and corners. UpdateDrag is called once per frame with the current and previous mouse
 * states. A fresh press runs HitTest to pick a zone and saves the cursor and bounds. Later frames
 * rebuild the bounds from that snapshot plus the cursor offset, and a release clears the zone and
 * raises dragEnded for that one call. New bounds are clamped to the minimum size and the screen,
 * and SetBounds and every drag frame mark the panel active; no code in this class clears that
 * flag.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Myra.Graphics2D;
using Myra.Graphics2D.UI;
using System;
using System.Linq;

namespace Menus
{
    internal sealed class ResizablePanel
    {
        /// <summary>
        /// Regions a press can land on; as the active zone, None means no drag is in progress.
        /// </summary>
        private enum HitZone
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

        public bool MoveEnabled = true;

        public bool EdgeResizeEnabled = true;

        /// <summary>
        /// Pixels on each side of an edge that count as a handle, so each edge has a band 28 pixels
        /// wide.
        /// </summary>
        private const int HandleSize = 14;

        /// <summary>
        /// Set when a press starts a drag and kept until the button is released; while it is not
        /// None, every UpdateDrag call is handled as a drag frame.
        /// </summary>
        private ResizablePanel.HitZone activeZone = ResizablePanel.HitZone.None;

        /// <summary>
        /// Each drag frame measures the offset from this press-time point and the bounds saved with
        /// it, not from the previous frame, so earlier clamping never builds up.
        /// </summary>
        private Microsoft.Xna.Framework.Point grabPoint;

        private Microsoft.Xna.Framework.Rectangle grabBounds;

        /// <summary>
        /// True only for the UpdateDrag call that saw the release, because every call resets it
        /// first.
        /// </summary>
        private bool dragEnded;

        public bool IsActive()
        {
            return this.isActive;
        }

        private void SetIsActive(bool value)
        {
            this.isActive = value;
        }

        public bool HasGrabZone()
        {
            return this.activeZone != ResizablePanel.HitZone.None;
        }

        public bool IsDragEnded()
        {
            return this.dragEnded;
        }

        public Microsoft.Xna.Framework.Rectangle Bounds()
        {
            return new Microsoft.Xna.Framework.Rectangle(this.X, this.Y, this.Width, this.Height);
        }

        public Microsoft.Xna.Framework.Point GrabPoint()
        {
            return this.grabPoint;
        }

        public Microsoft.Xna.Framework.Rectangle GrabBounds()
        {
            return this.grabBounds;
        }

        /// <summary>
        /// Applies the values directly, with no minimum-size or screen clamping.
        /// </summary>
        public void SetBounds(int x, int y, int width, int height)
        {
            this.X = x;
            this.Y = y;
            this.Width = width;
            this.Height = height;
            this.SetIsActive(true);
        }

        /// <summary>
        /// Corners are tested before edges, so a point near two edges resizes diagonally. Corner
        /// tests do not require inside, so a corner can be grabbed up to HandleSize outside the
        /// panel, while plain edges must be inside. With X=100 and Width=200, a point at x=90
        /// halfway down is nearLeft but not inside and returns None. On a panel narrower than 28
        /// pixels the left and right bands overlap, and left wins because it is checked first.
        /// </summary>
        private ResizablePanel.HitZone HitTest(Microsoft.Xna.Framework.Point point)
        {
            bool nearLeft = point.X >= this.X - HandleSize && point.X <= this.X + HandleSize;
            bool nearRight = point.X >= this.X + this.Width - HandleSize && point.X <= this.X + this.Width + HandleSize;
            bool nearTop = point.Y >= this.Y - HandleSize && point.Y <= this.Y + HandleSize;
            bool nearBottom = point.Y >= this.Y + this.Height - HandleSize && point.Y <= this.Y + this.Height + HandleSize;
            bool inside = new Microsoft.Xna.Framework.Rectangle(this.X, this.Y, this.Width, this.Height).Contains(point);
            // With edge resizing off, every point inside falls through to the move test.
            if (this.EdgeResizeEnabled)
            {
                if (nearTop & nearLeft)
                {
                    return ResizablePanel.HitZone.TopLeft;
                }
                if (nearTop & nearRight)
                {
                    return ResizablePanel.HitZone.TopRight;
                }
                if (nearBottom & nearLeft)
                {
                    return ResizablePanel.HitZone.BottomLeft;
                }
                if (nearBottom & nearRight)
                {
                    return ResizablePanel.HitZone.BottomRight;
                }
                if (nearLeft & inside)
                {
                    return ResizablePanel.HitZone.Left;
                }
                if (nearRight & inside)
                {
                    return ResizablePanel.HitZone.Right;
                }
                if (nearTop & inside)
                {
                    return ResizablePanel.HitZone.Top;
                }
                if (nearBottom & inside)
                {
                    return ResizablePanel.HitZone.Bottom;
                }
            }
            // Points inside but away from every handle band move the panel.
            if (this.MoveEnabled & inside)
            {
                return ResizablePanel.HitZone.Move;
            }
            return ResizablePanel.HitZone.None;
        }

        /// <summary>
        /// True exactly when a press at this point would start a drag.
        /// </summary>
        public bool IsOverHandle(Microsoft.Xna.Framework.Point point)
        {
            return this.HitTest(point) != ResizablePanel.HitZone.None;
        }

        /// <summary>
        /// Returns true when this call starts a drag, continues one or ends one, and false when
        /// idle. The screen size bounds the result.
        /// </summary>
        public bool UpdateDrag(Microsoft.Xna.Framework.Input.MouseState current, Microsoft.Xna.Framework.Input.MouseState previous, int screenWidth, int screenHeight)
        {
            this.dragEnded = false;
            Microsoft.Xna.Framework.Point mouse = new Microsoft.Xna.Framework.Point(current.X, current.Y);
            bool pressed = current.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Pressed;
            bool justPressed = pressed && previous.LeftButton == Microsoft.Xna.Framework.Input.ButtonState.Released;
            if (this.activeZone == ResizablePanel.HitZone.None)
            {
                // A button already held when the cursor enters the panel does not start a drag;
                // only the frame of the press does.
                if (justPressed)
                {
                    ResizablePanel.HitZone zone = this.HitTest(mouse);
                    if (zone != ResizablePanel.HitZone.None)
                    {
                        this.activeZone = zone;
                        this.grabPoint = mouse;
                        this.grabBounds = new Microsoft.Xna.Framework.Rectangle(this.X, this.Y, this.Width, this.Height);
                        return true;
                    }
                }
                return false;
            }

            // Release ends the drag but keeps the bounds from the last drag frame.
            if (!pressed)
            {
                this.activeZone = ResizablePanel.HitZone.None;
                this.dragEnded = true;
                return true;
            }

            int dx = mouse.X - this.grabPoint.X;
            int dy = mouse.Y - this.grabPoint.Y;
            Microsoft.Xna.Framework.Rectangle start = this.grabBounds;
            int newX = start.X;
            int newY = start.Y;
            int newWidth = start.Width;
            int newHeight = start.Height;
            // Top and left zones move the origin and shrink the size by the same offset, so the
            // opposite edge stays fixed. For Left with X=100, Width=200 and dx=30, the result is
            // X=130 and Width=170, and the right edge stays at 300.
            switch (this.activeZone)
            {
                case ResizablePanel.HitZone.Move:
                    newX = start.X + dx;
                    newY = start.Y + dy;
                    break;
                case ResizablePanel.HitZone.Top:
                    newY = start.Y + dy;
                    newHeight = start.Height - dy;
                    break;
                case ResizablePanel.HitZone.Bottom:
                    newHeight = start.Height + dy;
                    break;
                case ResizablePanel.HitZone.Left:
                    newX = start.X + dx;
                    newWidth = start.Width - dx;
                    break;
                case ResizablePanel.HitZone.Right:
                    newWidth = start.Width + dx;
                    break;
                case ResizablePanel.HitZone.TopLeft:
                    newX = start.X + dx;
                    newY = start.Y + dy;
                    newWidth = start.Width - dx;
                    newHeight = start.Height - dy;
                    break;
                case ResizablePanel.HitZone.TopRight:
                    newY = start.Y + dy;
                    newWidth = start.Width + dx;
                    newHeight = start.Height - dy;
                    break;
                case ResizablePanel.HitZone.BottomLeft:
                    newX = start.X + dx;
                    newWidth = start.Width - dx;
                    newHeight = start.Height + dy;
                    break;
                case ResizablePanel.HitZone.BottomRight:
                    newWidth = start.Width + dx;
                    newHeight = start.Height + dy;
                    break;
            }
            // For left-side zones the origin is pulled back by the shortfall so the right edge
            // still stays fixed. With MinWidth 120, X=100, Width=200 and dx=150, the result is
            // X=250 and Width=50; pulling back by 70 gives X=180 and Width=120, with the right
            // edge at 300.
            if (newWidth < this.MinWidth)
            {
                if (this.activeZone == ResizablePanel.HitZone.Left || this.activeZone == ResizablePanel.HitZone.TopLeft || this.activeZone == ResizablePanel.HitZone.BottomLeft)
                {
                    newX -= this.MinWidth - newWidth;
                }
                newWidth = this.MinWidth;
            }
            // Same rule vertically: top zones pull the origin up so the bottom edge stays fixed.
            if (newHeight < this.MinHeight)
            {
                if (this.activeZone == ResizablePanel.HitZone.Top || this.activeZone == ResizablePanel.HitZone.TopLeft || this.activeZone == ResizablePanel.HitZone.TopRight)
                {
                    newY -= this.MinHeight - newHeight;
                }
                newHeight = this.MinHeight;
            }
            // Clamping X and Y to zero before the far-edge check means a left-edge resize past the
            // screen edge shrinks by the overshoot, so the right edge stays put.
            if (newX < 0)
            {
                if (this.activeZone == ResizablePanel.HitZone.Left || this.activeZone == ResizablePanel.HitZone.TopLeft || this.activeZone == ResizablePanel.HitZone.BottomLeft)
                {
                    newWidth += newX;
                }
                newX = 0;
            }
            if (newY < 0)
            {
                if (this.activeZone == ResizablePanel.HitZone.Top || this.activeZone == ResizablePanel.HitZone.TopLeft || this.activeZone == ResizablePanel.HitZone.TopRight)
                {
                    newHeight += newY;
                }
                newY = 0;
            }
            // A move keeps the size and shifts the panel back inside the screen, while a resize
            // trims the width so the right edge meets the screen edge. With screenWidth 800,
            // moving to X=700 with Width 200 gives X=600.
            if (newX + newWidth > screenWidth)
            {
                if (this.activeZone == ResizablePanel.HitZone.Move)
                {
                    newX = screenWidth - newWidth;
                }
                else
                {
                    newWidth = screenWidth - newX;
                }
            }
            // Vertical counterpart of the right-edge rule, using screenHeight.
            if (newY + newHeight > screenHeight)
            {
                if (this.activeZone == ResizablePanel.HitZone.Move)
                {
                    newY = screenHeight - newHeight;
                }
                else
                {
                    newHeight = screenHeight - newY;
                }
            }
            // These run after the screen trimming, so the minimum size takes precedence over
            // fitting the screen.
            if (newWidth < this.MinWidth)
            {
                newWidth = this.MinWidth;
            }
            if (newHeight < this.MinHeight)
            {
                newHeight = this.MinHeight;
            }
            // The clamped values are saved only here, so the fields never hold a partly clamped
            // state.
            this.X = newX;
            this.Y = newY;
            this.Width = newWidth;
            this.Height = newHeight;
            this.SetIsActive(true);
            return true;
        }
    }
}
