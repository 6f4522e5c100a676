/*
 * Keeps one shared perspective camera in static state. Callers ease the yaw each frame through
 * ApplyYawKick or FollowDirection, then call UpdateView, which rebuilds the position and every
 * matrix from the current yaw, pitch and distance. WorldToScreen, ScreenToGround,
 * GetVisibleTileBounds and GetPixelScale read the view-projection, its inverse and the viewport
 * size cached by the last UpdateView, so before the first call they work against identity
 * matrices. Screen coordinates are pixels offset from the viewport centre, with Y growing
 * downward.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;

namespace App.Rendering{
    /// <summary>
    /// Perspective camera orbiting a ground target at a fixed pitch and distance, with an
    /// eased yaw. Provides the view/projection matrices, world → screen and screen → ground
    /// conversions and the visible tile range.
    /// </summary>
    public static class OrbitCamera{
        public static float pitch = MathHelper.ToRadians(54f);
        public static float yaw = 0f;
        public static float fieldOfView = MathHelper.ToRadians(42f);
        public static float distance = 1650f;

        /// <summary>
        /// Angular velocity in radians per second, shared by both easing methods, so switching
        /// between them carries the motion over.
        /// </summary>
        static float yawVelocity;

        static Matrix viewProjection = Matrix.Identity;
        /// <summary>
        /// Used only by Unproject to map clip-space points back to the world.
        /// </summary>
        static Matrix inverseViewProjection = Matrix.Identity;
        /// <summary>
        /// UpdateView clamps both sizes to at least 1, so the half-size divisions never divide by
        /// zero.
        /// </summary>
        static Int32 viewportWidth = 1;
        static Int32 viewportHeight = 1;
        static float aspectRatio = 1.7777778f;

        public static Microsoft.Xna.Framework.Vector2 Target { get; private set; }

        public static Vector3 Position { get; private set; }

        public static Matrix View { get; private set; } = Matrix.Identity;

        public static Matrix ShadowProjection { get; private set; } = Matrix.Identity;

        public static Matrix Projection { get; private set; } = Matrix.Identity;

        public static Matrix ShadowMatrix { get; private set; } = Matrix.Identity;

        public static BoundingFrustum Frustum { get; } = new BoundingFrustum(Matrix.Identity);

        public static float NearPlane => 20f;

        /// <summary>
        /// Scales with the orbit distance: the default 1650 gives a far plane at 9900.
        /// </summary>
        public static float FarPlane => distance * 6f;

        public static void ResetYawVelocity() {
            yawVelocity = 0f;
        }

        /// <summary>
        /// Eases the yaw velocity toward a target taken from the sideways component of the
        /// direction and advances the yaw by the exact integral of that exponential ease.
        /// </summary>
        public static void ApplyYawKick(Microsoft.Xna.Framework.Vector2 direction, float deltaSeconds) {
            if ((deltaSeconds <= 0f)) {
                return;
            }

            // A zero vector is left as is, so the target velocity is 0 and the velocity simply
            // decays.
            if ((direction != Microsoft.Xna.Framework.Vector2.Zero)) {
                direction.Normalize();
            }

            const float damping = 8f;
            const float yawGain = 1.6f;
            // Velocity follows v(t) = target + (v0 - target)·e^(-8t). Its integral over the frame
            // gives yawStep, so the result does not depend on frame length. For example, with v0 =
            // 0, direction (1,0) and dt = 0.1: target is -1.6 and decay is about 0.4493. The step
            // is -0.16 + 1.6·0.5507/8 ≈ -0.050 rad, and the velocity becomes about -0.881.
            float targetVelocity = (-direction.X * yawGain);
            float decay = MathF.Exp((-damping * deltaSeconds));
            float yawStep = ((targetVelocity * deltaSeconds) + (((yawVelocity - targetVelocity)
                            * ((1f - decay) / damping))));
            yawVelocity = (targetVelocity + (((yawVelocity - targetVelocity) * decay)));
            yaw = MathHelper.WrapAngle((yaw + yawStep));
        }

        /// <summary>
        /// Turns the yaw toward the given direction with a critically damped spring; a
        /// near-zero direction falls back to <see cref="ApplyYawKick"/> with no input.
        /// </summary>
        public static void FollowDirection(Microsoft.Xna.Framework.Vector2 direction, float deltaSeconds) {
            // Directions shorter than 0.1 give an unsteady angle, so they only let the velocity
            // decay.
            if ((direction.LengthSquared() < 0.01f)) {
                ApplyYawKick(Microsoft.Xna.Framework.Vector2.Zero, deltaSeconds);
                return;
            }

            const float stiffness = 7f;
            // At this yaw the camera offset (sin yaw, cos yaw) points opposite the direction,
            // which puts the camera behind it looking along it.
            float targetYaw = MathF.Atan2((-direction.X), (-direction.Y));
            // Wrapping makes the turn take the shorter way: yaw 3.0 against target -3.0 gives 6.0,
            // which wraps to about -0.283.
            float offset = MathHelper.WrapAngle((yaw - targetYaw));
            // This is the closed-form critically damped spring with ω = 7: x(t) = (x0 + (v0 +
            // ωx0)t)e^(-ωt) and v(t) = (v0 - ω(v0 + ωx0)t)e^(-ωt). It stays stable for any dt and
            // does not overshoot the target.
            float impulse = ((yawVelocity + (stiffness * offset)) * deltaSeconds);
            float decay = MathF.Exp((-stiffness * deltaSeconds));
            yawVelocity = ((yawVelocity - (stiffness * impulse))
                        * decay);
            yaw = MathHelper.WrapAngle((targetYaw + ((offset + impulse) * decay)));
        }

        /// <summary>
        /// Rotates a vector by the current yaw.
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 RotateByYaw(Microsoft.Xna.Framework.Vector2 value) {
            // For yaw = 90°, (1,0) maps to (0,-1).
            float cos = MathF.Cos(yaw);
            float sin = MathF.Sin(yaw);
            return new Microsoft.Xna.Framework.Vector2(((cos * value.X) + (sin * value.Y)), ((-sin * value.X) + (cos * value.Y)));
        }

        /// <summary>
        /// Rebuilds the camera position, view and projection matrices for the given target,
        /// viewport size and zoom factor.
        /// </summary>
        public static void UpdateView(Microsoft.Xna.Framework.Vector2 target, int width, int height, float zoom) {
            // A zero or negative size becomes 1, which keeps the aspect ratio finite.
            viewportWidth = System.Math.Max(1, width);
            viewportHeight = System.Math.Max(1, height);
            aspectRatio = ((float)(viewportWidth)
                        / (float)(viewportHeight));
            Target = target;

            // The 2D target is laid on the XZ ground plane, with its Y becoming world Z.
            Microsoft.Xna.Framework.Vector3 lookAt = new Microsoft.Xna.Framework.Vector3(target.X, 0f, target.Y);
            // Unit-length spherical offset: pitch raises the camera above the ground and yaw
            // swings it around Y, so distance alone sets the range.
            Microsoft.Xna.Framework.Vector3 offset = new Microsoft.Xna.Framework.Vector3((MathF.Sin(yaw)
                            * MathF.Cos(pitch)), MathF.Sin(pitch), (MathF.Cos(yaw)
                            * MathF.Cos(pitch)));
            Position = (lookAt + (offset * distance));
            View = Matrix.CreateLookAt(Position, lookAt, Vector3.Up);
            Projection = Matrix.CreatePerspectiveFieldOfView(fieldOfView, aspectRatio, NearPlane, FarPlane);
            // The shadow field of view narrows by the zoom factor through tan(half)/zoom. At zoom
            // 2, the 21° half-angle becomes atan(0.3839/2) ≈ 10.9°, a full field of about 21.7°.
            // The 0.05 floor keeps the divisor positive.
            float clampedZoom = System.Math.Max(0.05f, zoom);
            ShadowProjection = Matrix.CreatePerspectiveFieldOfView((2f
                                        * MathF.Atan((MathF.Tan((fieldOfView * 0.5f))
                                            / clampedZoom))), aspectRatio, NearPlane, FarPlane);
            ShadowMatrix = (View * ShadowProjection);
            viewProjection = (View * Projection);
            inverseViewProjection = Matrix.Invert(viewProjection);
            // The frustum follows the zoom-adjusted ShadowMatrix, not the main projection.
            Frustum.Matrix = ShadowMatrix;
        }

        /// <summary>
        /// Projects a world point (height given separately) to screen pixels relative to the
        /// viewport centre.
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 WorldToScreen(float x, float z, float height = 0f) {
            Microsoft.Xna.Framework.Vector4 clip = Microsoft.Xna.Framework.Vector4.Transform(new Microsoft.Xna.Framework.Vector4(x, height, z, 1f), viewProjection);
            float w = clip.W;
            // Points at or behind the camera would give w ≤ 0. Clamping keeps the divide finite
            // and stops the sign from flipping.
            if ((w < 0.0001f)) {
                w = 0.0001f;
            }

            float ndcX = (clip.X / w);
            float ndcY = (clip.Y / w);
            // NDC ±1 maps to ±half the viewport. Y is negated because screen Y grows downward.
            return new Microsoft.Xna.Framework.Vector2((ndcX * (viewportWidth * 0.5f)), (-ndcY * (viewportHeight * 0.5f)));
        }

        /// <summary>
        /// Screen pixel (relative to the viewport centre) → point on the ground plane under it.
        /// </summary>
        public static Microsoft.Xna.Framework.Vector2 ScreenToGround(float screenX, float screenY) {
            // Depths 0 and 1 are the near and far planes in the 0..1 depth range of the XNA
            // projection.
            const float nearDepth = 0f;
            float ndcX = (screenX / (viewportWidth * 0.5f));
            float ndcY = (-screenY / (viewportHeight * 0.5f));
            Vector3 nearPoint = Unproject(new Vector3(ndcX, ndcY, nearDepth));
            Vector3 ray = (Unproject(new Vector3(ndcX, ndcY, 1f)) - nearPoint);
            // A horizontal ray is tilted slightly downward so the intersection below stays finite.
            if ((Math.Abs(ray.Y) < 0.00001f)) {
                ray.Y = -0.00001f;
            }

            // t is where the segment crosses y = 0. Clamping to 0..1 keeps the hit on the
            // near-to-far segment, so pixels above the horizon return the far-plane point.
            float t = (-nearPoint.Y / ray.Y);
            if ((t < 0f)) {
                t = 0f;
            }

            if ((t > 1f)) {
                t = 1f;
            }

            Vector3 hit = (nearPoint + (ray * t));
            return new Microsoft.Xna.Framework.Vector2(hit.X, hit.Z);
        }

        private static Vector3 Unproject(Vector3 ndc) {
            Vector4 world = Vector4.Transform(new Vector4(ndc, 1f), inverseViewProjection);
            // Guards the perspective divide against a zero w.
            if ((Math.Abs(world.W) < 1E-08f)) {
                world.W = 1E-08f;
            }

            return new Vector3((world.X / world.W), (world.Y / world.W), (world.Z / world.W));
        }

        /// <summary>
        /// Tile-index range covering a screen rectangle, padded by a margin of tiles.
        /// </summary>
        public static void GetVisibleTileBounds(Microsoft.Xna.Framework.Rectangle screenRect, Int32 tileSize, out Int32 minX, out Int32 minY, out Int32 maxX, out Int32 maxY) {
            // Perspective and yaw turn the screen rectangle into a rotated trapezoid on the
            // ground, so all four corners are needed for the bounds.
            Microsoft.Xna.Framework.Vector2 topLeft = ScreenToGround(screenRect.Left, screenRect.Top);
            Microsoft.Xna.Framework.Vector2 topRight = ScreenToGround(screenRect.Right, screenRect.Top);
            Microsoft.Xna.Framework.Vector2 bottomLeft = ScreenToGround(screenRect.Left, screenRect.Bottom);
            Microsoft.Xna.Framework.Vector2 bottomRight = ScreenToGround(screenRect.Right, screenRect.Bottom);
            float worldMinX = Math.Min(Math.Min(topLeft.X, topRight.X), Math.Min(bottomLeft.X, bottomRight.X));
            float worldMaxX = Math.Max(Math.Max(topLeft.X, topRight.X), Math.Max(bottomLeft.X, bottomRight.X));
            float worldMinY = Math.Min(Math.Min(topLeft.Y, topRight.Y), Math.Min(bottomLeft.Y, bottomRight.Y));
            float worldMaxY = Math.Max(Math.Max(topLeft.Y, topRight.Y), Math.Max(bottomLeft.Y, bottomRight.Y));
            // Pads by 5 tiles, and maxY gets one more row. For example, worldMinX = -130 with
            // tileSize 64 gives floor(-2.03) = -3, so minX = -8.
            minX = ((int)(Math.Floor((worldMinX / tileSize)))
                        - 5);
            maxX = ((int)(Math.Ceiling((worldMaxX / tileSize)))
                        + 5);
            minY = ((int)(Math.Floor((worldMinY / tileSize)))
                        - 5);
            maxY = ((int)(Math.Ceiling((worldMaxY / tileSize)))
                        + 5 + 1);
        }

        /// <summary>
        /// Screen pixels per world unit at the given ground point, measured across a 100-unit span.
        /// </summary>
        public static float GetPixelScale(float x, float z) {
            // Samples a 100-unit span along world X centred on the point. Under perspective, the
            // result changes with position and yaw.
            Microsoft.Xna.Framework.Vector2 left = WorldToScreen((x - 50f), z, 0f);
            Microsoft.Xna.Framework.Vector2 right = WorldToScreen((x + 50f), z, 0f);
            return (Microsoft.Xna.Framework.Vector2.Distance(left, right) / 100f);
        }
    }
}
