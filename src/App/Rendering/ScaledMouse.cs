/*
 * Converts the raw mouse position into UI coordinates by dividing it by the session's UI scale,
 * leaving buttons and wheel values unchanged.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Core;

namespace App.Rendering
{
    public static class ScaledMouse
    {
        public static MouseState GetScaledState()
        {
            MouseState raw = Microsoft.Xna.Framework.Input.Mouse.GetState();
            var upscale = GameSession.GetUiScale();
            // At scale 1 the raw state is returned as is; at scale 2, pixel (301, 150) maps to
            // (150, 75), truncated by the int cast.
            if (upscale == 1f)
            {
                return raw;
            }
            return new MouseState(
                (int)(raw.X / upscale),
                (int)(raw.Y / upscale),
                raw.ScrollWheelValue,
                raw.LeftButton,
                raw.MiddleButton,
                raw.RightButton,
                raw.XButton1,
                raw.XButton2,
                raw.HorizontalScrollWheelValue);
        }
    }
}
