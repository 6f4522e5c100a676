/*
 * Paints the tile map once into an offscreen texture sized to the map's aspect ratio, then shows
 * that texture either as a flat square preview or on a textured quad lying on the horizontal
 * plane. Render must run before either draw call, because it creates the texture, records the
 * world extent and builds the quad from that extent. During painting Render temporarily re-aims
 * the shared camera and swaps the map's tiles for an all-Empty grid. Its finally block puts the
 * camera and tiles back even if painting throws. DrawPlane likewise saves the device states it
 * changes and restores them before returning.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using App.Strings;
using Core;
using Effects2;

namespace App.Rendering
{
    /// <summary>
    /// Renders the tile world inside an offscreen RenderTarget. The texture can be
    /// drawn as a small preview, or projected onto a horizontal plane beneath a
    /// tilted camera as an in-world backdrop.
    /// </summary>
    internal class RenderCache
    {
        /// <summary>
        /// Owned here: target and vertexBuffer are disposed and recreated on every Render call,
        /// while effect is created once and reused.
        /// </summary>
        private readonly GraphicsDevice graphicsDevice;
        private RenderTarget2D target;
        private BasicEffect effect;
        private VertexBuffer vertexBuffer;

        // Extent of the rendered world in world units (set per render).
        private float worldWidth;
        private float worldHeight;

        /// <summary>
        /// Caps the longer side of the offscreen target in pixels; smaller worlds keep one pixel
        /// per world unit.
        /// </summary>
        public int maxPixels = 4096;

        /// <summary>
        /// True only after a Render call has reached BuildQuad.
        /// </summary>
        public bool IsReady => target != null && vertexBuffer != null;

        public RenderCache(GraphicsDevice gd)
        {
            this.graphicsDevice = gd;
            effect = new BasicEffect(gd)
            {
                TextureEnabled = true,
                VertexColorEnabled = false,
                LightingEnabled = false,
            };
        }

        /// <summary>
        /// Paint the world into the offscreen target, then restore the world camera.
        /// `paint` is called with a SpriteBatch already begun on the target.
        /// </summary>
        public void Render(SpriteBatch spriteBatch, GameCamera cam, TileMap map, Action<SpriteBatch> paint)
        {
            // Log is given a message assembled from StringTable pieces, the map size and tile
            // size, and the viewport size.
            Log($"{StringTable.aHi()}{map.Width()}{StringTable.aHJ()}{map.GetTileSize()}{StringTable.aHj()}{graphicsDevice.Viewport.Width}{StringTable.Fg()}{graphicsDevice.Viewport.Height}");
            worldWidth = map.Width() * map.GetTileSize();
            worldHeight = map.Height() * map.GetTileSize();

            // Scale the target from its true aspect ratio - never stretched.
            float largest = Math.Max(worldWidth, worldHeight);
            // Example: a 200×100 map with 32-unit tiles is 6400×3200 units, so ratio = 4096/6400 =
            // 0.64 and the target is 4096×2048; a 640×320 world keeps ratio 1.
            float ratio = Math.Min(1f, maxPixels / largest);
            int targetWidth = Math.Max(16, (int)(worldWidth * ratio));
            int targetHeight = Math.Max(16, (int)(worldHeight * ratio));

            target?.Dispose();
            // PreserveContents keeps the painted pixels after the device switches back to the
            // backbuffer, so the texture can be sampled on later frames.
            target = new RenderTarget2D(graphicsDevice, targetWidth, targetHeight, false, SurfaceFormat.Color, DepthFormat.None, 0,
                RenderTargetUsage.PreserveContents);

            // Camera and tiles are shared with the rest of the game, so they are captured here and
            // restored in finally.
            Vector2 savedPosition = cam.Position;
            float savedZoom = cam.Zoom;
            TileKind[,] savedTiles = map.Tiles;
            try
            {
                cam.Position = new Vector2(worldWidth * 0.5f, worldHeight * 0.5f);
                // Fits the whole world into the target: with the 6400×3200 example, both terms
                // give 0.64.
                float zoom = Math.Min(targetWidth / Math.Max(1f, worldWidth), targetHeight / Math.Max(1f, worldHeight));
                cam.Zoom = zoom;

                // Paint sees a grid of the same dimensions in which every cell is Empty; the
                // original array is put back in finally.
                if (savedTiles != null)
                {
                    // everything: a full background, no cuts
                    int columns = savedTiles.GetLength(0);
                    int rows = savedTiles.GetLength(1);
                    var openTiles = new TileKind[columns, rows];
                    for (int x = 0; x < columns; x++)
                    {
                        for (int y = 0; y < rows; y++)
                        {
                            openTiles[x, y] = TileKind.Empty;
                        }
                    }
                    map.Tiles = openTiles;
                }

                graphicsDevice.SetRenderTarget(target);
                graphicsDevice.Clear(Color.Transparent);
                // Maps world units to target pixels on each axis, matching the sizes chosen above.
                Matrix scale = Matrix.CreateScale(targetWidth / worldWidth, targetHeight / worldHeight, 1f);
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp,
                    DepthStencilState.None, RasterizerState.CullNone, null, scale);
                paint?.Invoke(spriteBatch);
                spriteBatch.End();
                graphicsDevice.SetRenderTarget(null);

                // Must follow the assignments to worldWidth and worldHeight, which set the quad's
                // size.
                BuildQuad();
                Log($"{StringTable.aHK()}{target.Width}{StringTable.Fg()}{target.Height}{StringTable.aHk()}{worldWidth}{StringTable.Fg()}{worldHeight}");
            }
            finally
            {
                graphicsDevice.SetRenderTarget(null);
                if (savedTiles != null)
                {
                    map.Tiles = savedTiles;
                }
                cam.Position = savedPosition;
                cam.Zoom = savedZoom;
            }
        }

        /// <summary>
        /// Build a quad on the horizontal plane covering the rendered world.
        /// </summary>
        private void BuildQuad()
        {
            const float planeHeight = 0f;

            var verts = new VertexPositionTexture[4];
            // Vertex order suits a triangle strip; world X maps to 3D X and world Y to 3D Z, and
            // the texture coordinates span 0 to 1 so the whole target covers the quad.
            verts[0] = new VertexPositionTexture(new Vector3(0f, planeHeight, 0f), new Vector2(0f, 0f));
            verts[1] = new VertexPositionTexture(new Vector3(worldWidth, planeHeight, 0f), new Vector2(1f, 0f));
            verts[2] = new VertexPositionTexture(new Vector3(0f, planeHeight, worldHeight), new Vector2(0f, 1f));
            verts[3] = new VertexPositionTexture(new Vector3(worldWidth, planeHeight, worldHeight), new Vector2(1f, 1f));

            vertexBuffer?.Dispose();
            vertexBuffer = new VertexBuffer(graphicsDevice, typeof(VertexPositionTexture), 4, BufferUsage.WriteOnly);
            vertexBuffer.SetData(verts);
        }

        /// <summary>
        /// Draw the painted backdrop on the horizontal plane, seen from a camera
        /// tilted by rotationY at the given distance with an orthographic projection
        /// matching the camera's zoom.
        /// </summary>
        public void DrawPlane(GameCamera cam, float rotationY, float distance)
        {
            // Before any successful Render there is no texture or quad to draw.
            if (!IsReady)
                return;

            var gd = graphicsDevice;
            BlendState savedBlend = gd.BlendState;
            DepthStencilState savedDepth = gd.DepthStencilState;
            RasterizerState savedRasterizer = gd.RasterizerState;
            SamplerState savedSampler = gd.SamplerStates[0];
            gd.BlendState = BlendState.AlphaBlend;
            gd.DepthStencilState = DepthStencilState.None;
            gd.RasterizerState = RasterizerState.CullNone;
            gd.SamplerStates[0] = SamplerState.PointClamp;

            var focus = new Vector3(cam.Position.X, 0f, cam.Position.Y);
            float c = MathF.Cos(rotationY);
            float s = MathF.Sin(rotationY);
            // The eye orbits the focus in the YZ plane: rotationY = 0 puts it straight above with
            // up = (0,0,-1), and rotationY = π/2 puts it at −Z with up = (0,−1,0); up stays
            // perpendicular to the view direction for any angle.
            Vector3 eye = focus + distance * new Vector3(0f, c, -s);
            Vector3 up = new Vector3(0f, -s, -c);
            Matrix view = Matrix.CreateLookAt(eye, focus, up);

            // Keeps the same world-to-pixel scale as the 2D camera: a 1280-pixel viewport at zoom
            // 2 spans 640 world units.
            float viewWidth = gd.Viewport.Width / cam.Zoom;
            float viewHeight = gd.Viewport.Height / cam.Zoom;
            // The far plane at four times the distance leaves room for the plane behind the focus
            // when the view is tilted.
            Matrix projection = Matrix.CreateOrthographic(viewWidth, viewHeight, 1f, distance * 4f);

            effect.World = Matrix.Identity;
            effect.View = view;
            effect.Projection = projection;
            effect.TextureEnabled = true;
            effect.VertexColorEnabled = false;
            effect.DiffuseColor = Vector3.One;
            effect.Alpha = 1f;
            effect.Texture = target;
            gd.SetVertexBuffer(vertexBuffer);
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // Four strip vertices form the two triangles of the quad.
                gd.DrawPrimitives(PrimitiveType.TriangleStrip, 0, 2);
            }
            gd.SetVertexBuffer(null);
            gd.BlendState = savedBlend;
            gd.DepthStencilState = savedDepth;
            gd.RasterizerState = savedRasterizer;
            gd.SamplerStates[0] = savedSampler;
        }

        public void DrawPreview(SpriteBatch sb, int size = 256)
        {
            if (target == null) return;
            // The target is drawn into a size×size square at the origin, so a non-square target is
            // scaled to a square.
            sb.Draw(target, new Rectangle(0, 0, size, size), Color.White);
        }

        /// <summary>
        /// Any exception is swallowed, and nothing is recorded when no session exists; otherwise
        /// the message and a time of 0 are appended to the session's two lists together.
        /// </summary>
        private static void Log(string msg)
        {
            try
            {
                GameSession session = GameSession.GetInstance();
                if (session != null)
                {
                    session.Messages.Add(msg);
                    session.MessageTimes.Add(0f);
                }
            }
            catch { }
        }
    }
}
