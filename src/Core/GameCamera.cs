using System;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using App.Rendering;
using Effects2;

namespace Core
{
    /// <summary>
    /// Keeps a 2D view transform that eases toward either the hero or a pan target. Update must run
    /// once per frame so that wheel zoom, zoom easing, panning, position easing, shake and
    /// Transform all advance together. RefreshTransform rebuilds Transform from the current
    /// Position and Zoom without any of those steps.
    /// </summary>
    public class GameCamera
    {
        private int viewportWidth;
        private int viewportHeight;
        /// <summary>
        /// Holds the last cumulative ScrollWheelValue that Update saw; wheel zoom reacts to the
        /// difference from it. It starts at 0, so a nonzero wheel value at the first Update counts
        /// as one step in its direction.
        /// </summary>
        private int previousScrollValue;
        private Vector2 position = Vector2.Zero;
        /// <summary>
        /// The point the camera eases toward when follow is off. In flat isometric mode it is in
        /// projected screen space, as MoveTo and ClampPanTarget produce; otherwise it uses the same
        /// coordinates as hero.Position.
        /// </summary>
        private Vector2 panTarget;
        private Vector2 lastFollowPosition;
        /// <summary>
        /// Update compares this by reference in projector mode. A change resets yaw velocity and
        /// skips yaw steering for that frame, because lastFollowPosition then belongs to a
        /// different object.
        /// </summary>
        private object lastFollowTarget;
        /// <summary>
        /// Only the projector branch of Update sets this. In other modes the easing step derived
        /// from it is computed but has no effect.
        /// </summary>
        private float lastUpdateTime;
        private float shakeTimeRemaining;
        /// <summary>
        /// Starts at 1 so the remaining/duration ratios cannot divide by zero. StartShake only ever
        /// stores positive durations here.
        /// </summary>
        private float shakeDuration = 1f;
        private float shakeIntensity;
        private Vector2 shakeOffset;
        private float lastShakeTime;
        private float transitionDuration;
        private float transitionStartZoom;
        private float lastTransitionTime;
        /// <summary>
        /// A negative value means no zoom transition is running. BeginZoomTransition sets it to 0,
        /// and Update sets it back to -1 once progress reaches 1.
        /// </summary>
        private float transitionElapsed = -1f;
        private const int EdgeScrollMargin = 24;
        /// <summary>
        /// Pan distance per call at zoom 1, divided by Zoom so on-screen speed is the same at any
        /// zoom; at Zoom 2 each step moves 13 units. It is applied per call and is not scaled by
        /// elapsed time.
        /// </summary>
        private const float PanSpeed = 26f;

        public Vector2 Position
        {
            get => this.position;
            set => this.position = value;
        }

        public Matrix Transform
        {
            get => this.transform;
            private set => this.transform = value;
        }

        public float Zoom
        {
            get => this.zoom;
            set => this.zoom = value;
        }

        public bool FollowEnabled
        {
            get => this.followEnabled;
            private set => this.followEnabled = value;
        }

        private Matrix transform = Matrix.Identity;
        private float zoom = 1f;
        private float targetZoom = 1f;
        private bool followEnabled = true;

        /// <summary>
        /// Viewport sizes are copied here, but Update and RefreshTransform read them again before
        /// use. Zoom and its target both start from the settings' StartingZoom.
        /// </summary>
        public GameCamera(Viewport viewport)
        {
            this.viewportWidth = viewport.Width;
            this.viewportHeight = viewport.Height;
            EvvaBex.Settings.GameSettings current = EvvaBex.Settings.SettingsManager.Current;
            this.Zoom = current.StartingZoom;
            this.targetZoom = current.StartingZoom;
        }

        /// <summary>
        /// Scales the request by the ScreenShakeIntensity setting and drops it if the setting,
        /// intensity or duration is not positive. A running shake is replaced only by a request at
        /// least as strong as intensity × remaining/duration. For example, with intensity 10 over 2
        /// s and 1 s left, any request whose scaled intensity is below 5 is ignored.
        /// </summary>
        public void StartShake(float intensity, float duration)
        {
            float num = EvvaBex.Settings.SettingsManager.Current.ScreenShakeIntensity;
            if ((double) num <= 0.0 || (double) intensity <= 0.0 || (double) duration <= 0.0)
                return;
            intensity *= num;
            if ((double) this.shakeTimeRemaining > 0.0 && (double) intensity < (double) this.shakeIntensity * ((double) this.shakeTimeRemaining / (double) this.shakeDuration))
                return;
            this.shakeIntensity = intensity;
            this.shakeDuration = duration;
            this.shakeTimeRemaining = duration;
        }

        /// <summary>
        /// Advances the shake using game time since the previous call, capped at 0.1 s. On the
        /// first call lastShakeTime is 0, so the step is the full 0.1 s cap.
        /// </summary>
        private void UpdateShake()
        {
            float totalSeconds = (float) GameSession.GetInstance().GetElapsedTime().TotalSeconds;
            float num = MathHelper.Clamp(totalSeconds - this.lastShakeTime, 0.0f, 0.1f);
            this.lastShakeTime = totalSeconds;
            if ((double) this.shakeTimeRemaining <= 0.0)
            {
                this.shakeOffset = Vector2.Zero;
            }
            else
            {
                this.shakeTimeRemaining -= num;
                if ((double) this.shakeTimeRemaining <= 0.0)
                {
                    this.shakeOffset = Vector2.Zero;
                }
                else
                {
                    // Amplitude falls with the square of the remaining fraction: halfway through
                    // an intensity-10 shake it is 10 × 0.5 × 0.5 = 2.5.
                    float x = this.shakeTimeRemaining / this.shakeDuration;
                    float num2 = this.shakeIntensity * x * x;
                    Random random = GameSession.GetInstance().random;
                    // Each axis gets an independent random value in [-amplitude, amplitude]. The
                    // result is divided by Zoom, floored at 0.01, because Transform scales the
                    // offset by Zoom, so the on-screen jolt stays near the amplitude in pixels.
                    this.shakeOffset = new Vector2(((float) random.NextDouble() * 2f - 1f) * num2, ((float) random.NextDouble() * 2f - 1f) * num2) / Math.Max(0.01f, this.Zoom);
                }
            }
        }

        public bool IsTransitioning =>
            (double) this.transitionElapsed >= 0.0;

        /// <summary>
        /// Snaps Zoom to targetZoom × zoomFactor, at least 0.02, and lets Update ease it back to
        /// targetZoom over at least 0.1 s. With targetZoom 1 and factor 0.5, Zoom jumps to 0.5 and
        /// returns to 1. Wheel changes to targetZoom during the transition move its end point.
        /// </summary>
        public void BeginZoomTransition(float duration, float zoomFactor)
        {
            this.transitionDuration = Math.Max(0.1f, duration);
            this.transitionElapsed = 0.0f;
            this.transitionStartZoom = Math.Max(0.02f, this.targetZoom * zoomFactor);
            this.Zoom = this.transitionStartZoom;
            this.lastTransitionTime = (float) GameSession.GetInstance().GetElapsedTime().TotalSeconds;
        }

        /// <summary>
        /// Runs once per frame and reads the viewport size first. When follow is on, hero must not
        /// be null; in projector mode it must also not be null whenever no fading caster is chosen,
        /// since hero.Position is read in both paths.
        /// </summary>
        public void Update(global::Effects2.Hero hero)
        {
            this.viewportWidth = GameSession.GetInstance().GraphicsDevice.Viewport.Width;
            this.viewportHeight = GameSession.GetInstance().GraphicsDevice.Viewport.Height;
            EvvaBex.Settings.GameSettings current = EvvaBex.Settings.SettingsManager.Current;
            float minZoom = current.MinZoom;
            float maxZoom = current.MaxZoom;
            float zoomSpeed = current.ZoomSpeed;
            MouseState state = Mouse.GetState();
            int num = state.ScrollWheelValue - this.previousScrollValue;
            // Wheel input is ignored while AnyPanelOpen() is true; the scroll baseline is still updated
            // below so the skipped delta is not applied later.
            if (num != 0 && (!(GameSession.GetInstance()?.AnyPanelOpen() ?? false)))
            {
                // Each wheel event moves targetZoom by one fixed zoomSpeed step, however large the
                // delta. Only targetZoom is clamped to the settings range; transitions can still
                // take Zoom outside it.
                this.targetZoom += (num > 0 ? zoomSpeed : -zoomSpeed);
                this.targetZoom = MathHelper.Clamp(this.targetZoom, minZoom, maxZoom);
            }
            this.previousScrollValue = state.ScrollWheelValue;

            if ((double) this.transitionElapsed >= 0.0)
            {
                float totalSeconds = (float) GameSession.GetInstance().GetElapsedTime().TotalSeconds;
                // The step is capped at 0.1 s, and lastTransitionTime was stamped by
                // BeginZoomTransition. This keeps a long gap between calls from finishing the
                // transition in a single frame.
                float num2 = MathHelper.Clamp(totalSeconds - this.lastTransitionTime, 0.0f, 0.1f);
                this.lastTransitionTime = totalSeconds;
                this.transitionElapsed += num2;
                float num3 = MathHelper.Clamp(this.transitionElapsed / this.transitionDuration, 0.0f, 1f);
                // Applies an ease-out cubic curve: at progress 0.5 this gives 1 − 0.5³ = 0.875, so
                // most of the zoom change happens early.
                float num4 = 1f - MathF.Pow(1f - num3, 3f);
                this.Zoom = MathHelper.Lerp(this.transitionStartZoom, this.targetZoom, num4);
                if ((double) num3 >= 1.0)
                    this.transitionElapsed = -1f;
            }
            else
                this.Zoom = MathHelper.Lerp(this.Zoom, this.targetZoom, 0.1f);
            // Edge scrolling runs only when follow is off, the game is active and the cursor lies
            // inside the viewport, edges included.
            if (!this.FollowEnabled && GameSession.GetInstance().IsActive && (state.X >= 0 && state.Y >= 0 && state.X <= this.viewportWidth) && state.Y <= this.viewportHeight)
            {
                Vector2 vector2 = Vector2.Zero;
                bool flag = IsoGrid.ExternalProjectorEnabled;
                if (state.X <= EdgeScrollMargin)
                    --vector2.X;
                if (state.X >= this.viewportWidth - EdgeScrollMargin)
                    ++vector2.X;
                if (state.Y <= EdgeScrollMargin)
                    --vector2.Y;
                if (state.Y >= this.viewportHeight - EdgeScrollMargin)
                    ++vector2.Y;
                if (vector2 != Vector2.Zero)
                {
                    // Normalizing keeps corner panning at the same speed as edge panning: (1, 1)
                    // becomes about (0.707, 0.707).
                    vector2.Normalize();
                    if (flag)
                        vector2 = OrbitCamera.RotateByYaw(vector2);
                    this.panTarget += vector2 * (GameCamera.PanSpeed / this.Zoom) * this.GetPanScale();
                    this.ClampPanTarget();
                }
            }
            Vector2 vector;
            if (this.FollowEnabled)
                vector = IsoGrid.ExternalProjectorEnabled ? hero.Position : (IsoGrid.IsometricEnabled ? IsoGrid.WorldToScreen(hero.Position.X, hero.Position.Y) : hero.Position);
            else
                vector = this.panTarget;
            float num5 = MathHelper.Clamp((float) GameSession.GetInstance().GetElapsedTime().TotalSeconds - this.lastUpdateTime, 0.0f, 0.1f);
            // In projector mode the easing depends on time: at dt = 1/60 s the factor is 1 −
            // e^−0.1 ≈ 0.095. In other modes it is a fixed 0.1 per Update.
            float num6 = IsoGrid.ExternalProjectorEnabled ? 1f - MathF.Exp(-6f * num5) : 0.1f;
            this.Position = Vector2.Lerp(this.Position, vector, num6);
            this.UpdateShake();
            if (IsoGrid.ExternalProjectorEnabled)
            {
                GameSession session = GameSession.GetInstance();
                // While fading, a live player is used as the yaw reference instead of the hero.
                Caster caster = session.GetIsFading() && session.player != null && !session.player.IsDead2() ? session.player : null;
                // This is null when follow is off and no fading player is chosen, so yaw steering
                // is skipped.
                object obj = caster == null ? (!this.FollowEnabled ? null : (object) hero) : (object) caster;
                Vector2 vector2_1 = caster != null ? caster.Position : hero.Position;
                float totalSeconds = (float) session.GetElapsedTime().TotalSeconds;
                Vector2 vector2_2 = Vector2.Zero;
                KeyboardState state1 = Keyboard.GetState();
                // WASD is read only while the game is active, not paused and no panel is open.
                if (session.IsActive && !session.IsPaused() && !session.AnyPanelOpen())
                {
                    if (state1.IsKeyDown(Keys.W))
                        --vector2_2.Y;
                    if (state1.IsKeyDown(Keys.S))
                        ++vector2_2.Y;
                    if (state1.IsKeyDown(Keys.A))
                        --vector2_2.X;
                    if (state1.IsKeyDown(Keys.D))
                        ++vector2_2.X;
                }
                if (obj != this.lastFollowTarget)
                    OrbitCamera.ResetYawVelocity();
                // Yaw steers only when the reference object is the same as last frame, so the
                // position delta is meaningful. WASD input takes priority over following the
                // reference's movement.
                if (obj != null && obj == this.lastFollowTarget)
                {
                    float num23 = MathHelper.Clamp(totalSeconds - this.lastUpdateTime, 0.0f, 0.1f);
                    if (vector2_2 != Vector2.Zero)
                        OrbitCamera.ApplyYawKick(vector2_2, num23);
                    else
                        OrbitCamera.FollowDirection(vector2_1 - this.lastFollowPosition, num23);
                }
                this.lastFollowTarget = obj;
                this.lastFollowPosition = vector2_1;
                this.lastUpdateTime = totalSeconds;
                OrbitCamera.UpdateView(this.Position, this.viewportWidth, this.viewportHeight, this.Zoom);
                // Position goes to OrbitCamera.UpdateView, so this matrix applies only shake, zoom
                // and the shift to the viewport centre.
                this.Transform = Matrix.CreateTranslation(new Vector3(-this.shakeOffset, 0.0f)) * Matrix.CreateScale(this.Zoom) * Matrix.CreateTranslation(new Vector3((float) this.viewportWidth / 2f, (float) this.viewportHeight / 2f, 0.0f));
            }
            else
            {
                this.lastFollowTarget = (object) null;
                OrbitCamera.ResetYawVelocity();
                // With Position (100, 50), Zoom 2, an 800×600 viewport and no shake, the world
                // point (100, 50) maps to (400, 300), the viewport centre.
                this.Transform = Matrix.CreateTranslation(new Vector3(-(this.Position + this.shakeOffset), 0.0f)) * Matrix.CreateScale(this.Zoom) * Matrix.CreateTranslation(new Vector3((float) this.viewportWidth / 2f, (float) this.viewportHeight / 2f, 0.0f));
            }
        }

        /// <summary>
        /// Rereads the viewport size and rebuilds Transform with no shake offset. It does not
        /// update OrbitCamera.
        /// </summary>
        public void RefreshTransform()
        {
            this.viewportWidth = GameSession.GetInstance().GraphicsDevice.Viewport.Width;
            this.viewportHeight = GameSession.GetInstance().GraphicsDevice.Viewport.Height;
            this.Transform = Matrix.CreateTranslation(new Vector3(IsoGrid.ExternalProjectorEnabled ? Vector2.Zero : -this.Position, 0.0f)) * Matrix.CreateScale(this.Zoom) * Matrix.CreateTranslation(new Vector3((float) this.viewportWidth / 2f, (float) this.viewportHeight / 2f, 0.0f));
        }

        /// <summary>
        /// Turns follow off and sets panTarget without clamping it. Position then eases toward the
        /// target over later Update calls.
        /// </summary>
        public void MoveTo(Vector2 target)
        {
            this.FollowEnabled = false;
            this.panTarget = (IsoGrid.IsometricEnabled && !IsoGrid.ExternalProjectorEnabled) ? IsoGrid.WorldToScreen(target.X, target.Y) : target;
        }

        /// <summary>
        /// Returns the reciprocal of OrbitCamera's pixel scale at panTarget. It returns 1 when
        /// projector mode is off or that scale is at most 0.0001.
        /// </summary>
        private float GetPanScale()
        {
            if (!IsoGrid.ExternalProjectorEnabled)
                return 1f;
            float num = OrbitCamera.GetPixelScale(this.panTarget.X, this.panTarget.Y);
            return num > 0.0001f ? 1f / num : 1f;
        }

        /// <summary>
        /// Uses the same pan step as edge scrolling. Calls are ignored while following, and a zero
        /// direction is rejected before Normalize would turn it into NaN.
        /// </summary>
        internal void PanBy(Vector2 direction)
        {
            if (this.FollowEnabled || direction == Vector2.Zero)
                return;
            direction.Normalize();
            if (IsoGrid.ExternalProjectorEnabled)
                direction = OrbitCamera.RotateByYaw(direction);
            this.panTarget += direction * (GameCamera.PanSpeed / this.Zoom) * this.GetPanScale();
            this.ClampPanTarget();
        }

        /// <summary>
        /// Keeps panTarget within the map's extent, width × tile size by height × tile size. It
        /// leaves panTarget unchanged when there is no grid.
        /// </summary>
        private void ClampPanTarget()
        {
            TileMap tileMap = GameSession.GetInstance()?.Grid;
            if (tileMap == null)
                return;
            float num1 = tileMap.Width() * tileMap.GetTileSize();
            float num2 = tileMap.Height() * tileMap.GetTileSize();
            if (IsoGrid.IsometricEnabled && !IsoGrid.ExternalProjectorEnabled)
            {
                Vector2 vector2_1 = IsoGrid.WorldToScreen(0.0f, 0.0f);
                Vector2 vector2_2 = IsoGrid.WorldToScreen(num1, 0.0f);
                Vector2 vector2_3 = IsoGrid.WorldToScreen(0.0f, num2);
                Vector2 vector2_4 = IsoGrid.WorldToScreen(num1, num2);
                // Uses the bounding box of the four projected corners, so points in the box's
                // corners outside the map's diamond still pass.
                float num3 = Math.Min(Math.Min(vector2_1.X, vector2_2.X), Math.Min(vector2_3.X, vector2_4.X));
                float num4 = Math.Max(Math.Max(vector2_1.X, vector2_2.X), Math.Max(vector2_3.X, vector2_4.X));
                float num5 = Math.Min(Math.Min(vector2_1.Y, vector2_2.Y), Math.Min(vector2_3.Y, vector2_4.Y));
                float num6 = Math.Max(Math.Max(vector2_1.Y, vector2_2.Y), Math.Max(vector2_3.Y, vector2_4.Y));
                this.panTarget = new Vector2(MathHelper.Clamp(this.panTarget.X, num3, num4), MathHelper.Clamp(this.panTarget.Y, num5, num6));
            }
            else
                this.panTarget = new Vector2(MathHelper.Clamp(this.panTarget.X, 0.0f, num1), MathHelper.Clamp(this.panTarget.Y, 0.0f, num2));
        }

        /// <summary>
        /// Turns follow on even when hero is null. Otherwise it snaps Position to the hero at once
        /// rather than easing toward it.
        /// </summary>
        public void Follow(global::Effects2.Hero hero)
        {
            this.FollowEnabled = true;
            if (hero == null)
                return;
            this.Position = (IsoGrid.IsometricEnabled && !IsoGrid.ExternalProjectorEnabled) ? IsoGrid.WorldToScreen(hero.Position.X, hero.Position.Y) : hero.Position;
        }

        /// <summary>
        /// Scales the input by the UI scale and then inverts the full Transform, shake offset
        /// included.
        /// </summary>
        public Vector2 ScreenToWorld(Vector2 screenPosition) =>
            Vector2.Transform(screenPosition * GameSession.GetUiScale(), Matrix.Invert(this.Transform));

        /// <summary>
        /// Applies Transform only; unlike ScreenToWorld, no UI scale factor is involved.
        /// </summary>
        public Vector2 WorldToScreen(Vector2 worldPosition) =>
            Vector2.Transform(worldPosition, this.Transform);

        public Rectangle GetVisibleBounds()
        {
            // The visible size is the viewport divided by Zoom: 1280×720 at Zoom 2 gives 640×360.
            // It is centred on Position, or on the origin in projector mode. Shake is ignored, and
            // the int casts truncate the values.
            float num1 = (float) this.viewportWidth / this.Zoom;
            float num2 = (float) this.viewportHeight / this.Zoom;
            return IsoGrid.ExternalProjectorEnabled ? new Rectangle((int) (-num1 / 2f), (int) (-num2 / 2f), (int) num1, (int) num2) : new Rectangle((int) (this.Position.X - num1 / 2f), (int) (this.Position.Y - num2 / 2f), (int) num1, (int) num2);
        }

        /// <summary>
        /// The world point at the centre of the view. In flat isometric mode Position is kept in
        /// screen space, so it is projected back first.
        /// </summary>
        public Vector2 GetCenter() =>
            (IsoGrid.IsometricEnabled && !IsoGrid.ExternalProjectorEnabled) ? IsoGrid.ScreenToWorld(this.Position.X, this.Position.Y) : this.Position;

    }
}
