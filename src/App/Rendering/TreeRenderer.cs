using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Collections.Generic;
using Core;

namespace App.Rendering
{
    /// <summary>
    /// Draws the world's trees, either from a loaded model or from a simple
    /// built-in silhouette when no model is available.
    /// </summary>
    internal class TreeRenderer
    {
        /// <summary>
        /// Every device state DrawTrees changes is read back from this device and restored before
        /// it returns.
        /// </summary>
        private readonly GraphicsDevice graphicsDevice;

        /// <summary>
        /// Public and assignable: DrawTrees draws the model whenever this is non-null and falls
        /// back to the built-in silhouette otherwise.
        /// </summary>
        public Model TreeModel;

        // Fallback silhouette — a foliage cone on a post.
        private BasicEffect fallbackEffect;
        /// <summary>
        /// Holds 12 triangles as a plain TriangleList of 36 vertices with no index buffer: 4 for
        /// the foliage cone and 8 for the trunk sides.
        /// </summary>
        private VertexBuffer fallbackVertices;
        private int fallbackTriangleCount;

        // World-space base positions; each is drawn once per frame.
        public List<Vector2> Positions { get; } = new List<Vector2>();

        // Uniform scale applied to the world model.
        public float treeScale = 1.0f;

        // Tilt of the orthographic camera.
        public float cameraAngle = MathHelper.ToRadians(35f);

        /// <summary>
        /// Distance from the look-at point to the eye. The far clip plane is four times this, so
        /// the default of 1000 gives a depth range of 1 to 4000.
        /// </summary>
        public float viewDistance = 1000f;

        public TreeRenderer(GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            // The fallback geometry is built up front, so DrawTrees can use it if TryLoadModel
            // fails or is never called.
            BuildGeometry();
        }

        /// <summary>Load the tree model; returns false when it cannot be loaded.</summary>
        public bool TryLoadModel(ContentManager content, string assetName)
        {
            // Any load failure is swallowed and reported only through the return value. TreeModel
            // is reset to null so a failed reload cannot leave an earlier model in place.
            try
            {
                TreeModel = content.Load<Model>(assetName);
                return true;
            }
            catch
            {
                TreeModel = null;
                return false;
            }
        }

        // ---- placeholder geometry ----

        private void BuildGeometry()
        {
            // Adjacent cone faces alternate between these two greens. With lighting off, this is
            // what keeps the faces apart visually.
            Color foliage = new Color(40, 140, 60);
            Color foliageDark = new Color(25, 95, 40);
            Color trunk = new Color(80, 50, 25);

            var verts = new List<VertexPositionColor>();

            // Conical foliage: 48-wide base at y=0, apex at y=96 (world units).
            Vector3 fc0 = new Vector3(-24f, 0f, -24f);
            Vector3 fc1 = new Vector3(24f, 0f, -24f);
            Vector3 fc2 = new Vector3(24f, 0f, 24f);
            Vector3 fc3 = new Vector3(-24f, 0f, 24f);
            Vector3 apex = new Vector3(0f, 96f, 0f);
            AddTri(fc0, fc1, apex, foliage, verts);
            AddTri(fc1, fc2, apex, foliageDark, verts);
            AddTri(fc2, fc3, apex, foliage, verts);
            AddTri(fc3, fc0, apex, foliageDark, verts);

            // Trunk: 16-wide prism from y=-20 up to y=0.
            Vector3 tc0 = new Vector3(-8f, 0f, -8f);
            Vector3 tc1 = new Vector3(8f, 0f, -8f);
            Vector3 tc2 = new Vector3(8f, 0f, 8f);
            Vector3 tc3 = new Vector3(-8f, 0f, 8f);
            Vector3 tb0 = tc0 + new Vector3(0f, -20f, 0f);
            Vector3 tb1 = tc1 + new Vector3(0f, -20f, 0f);
            Vector3 tb2 = tc2 + new Vector3(0f, -20f, 0f);
            Vector3 tb3 = tc3 + new Vector3(0f, -20f, 0f);
            // Each trunk side is two triangles joining the top square at y=0 to the bottom square
            // at y=-20.
            AddTri(tc0, tc1, tb1, trunk, verts);
            AddTri(tc0, tb1, tb0, trunk, verts);
            AddTri(tc1, tc2, tb2, trunk, verts);
            AddTri(tc1, tb2, tb1, trunk, verts);
            AddTri(tc2, tc3, tb3, trunk, verts);
            AddTri(tc2, tb3, tb2, trunk, verts);
            AddTri(tc3, tc0, tb0, trunk, verts);
            AddTri(tc3, tb0, tb3, trunk, verts);

            fallbackVertices = new VertexBuffer(graphicsDevice, typeof(VertexPositionColor), verts.Count, BufferUsage.WriteOnly);
            fallbackVertices.SetData(verts.ToArray());
            // Always 36 / 3 = 12, and fixed for the renderer's lifetime.
            fallbackTriangleCount = verts.Count / 3;

            fallbackEffect = new BasicEffect(graphicsDevice)
            {
                VertexColorEnabled = true,
                LightingEnabled = false,
                TextureEnabled = false,
            };
        }

        /// <summary>
        /// Draw every instance of this tree through a tilted orthographic
        /// camera centered on the game camera's position and sized by its zoom.
        /// The device's blend, depth, raster and sampler states are restored afterwards.
        /// </summary>
        public void DrawTrees(GameCamera camera)
        {
            // With no trees, the method returns before touching any device state, so nothing needs
            // restoring.
            if (Positions.Count == 0) return;

            // Set up state we rely on; restore on the way out.
            BlendState prevBlend = graphicsDevice.BlendState;
            DepthStencilState prevDepth = graphicsDevice.DepthStencilState;
            RasterizerState prevRaster = graphicsDevice.RasterizerState;
            SamplerState prevSampler = graphicsDevice.SamplerStates[0];

            // Depth testing is on so trees overlap correctly among themselves.
            graphicsDevice.BlendState = BlendState.Opaque;
            graphicsDevice.DepthStencilState = DepthStencilState.Default;
            graphicsDevice.RasterizerState = RasterizerState.CullCounterClockwise;
            graphicsDevice.SamplerStates[0] = SamplerState.LinearWrap;

            // The 2D camera position maps onto the ground plane: X stays X and Y becomes world Z.
            // The fallback shape's foliage base sits at height 0.
            Vector3 lookAtTarget = new Vector3(camera.Position.X, 0f, camera.Position.Y);
            float cos = MathF.Cos(cameraAngle);
            float sin = MathF.Sin(cameraAngle);
            // The eye rises by cos and pulls back along +Z by sin. At 35° and distance 1000, that
            // puts it about 819 up and 574 back from the target.
            Vector3 eye = lookAtTarget + viewDistance * new Vector3(0f, cos, sin);
            // Up vector tilted along with the camera.
            Vector3 upOrtho = new Vector3(0f, sin, -cos);
            Matrix view = Matrix.CreateLookAt(eye, lookAtTarget, upOrtho);

            // The ortho window covers the viewport shrunk by zoom. A 1280-wide viewport at zoom 2
            // shows 640 world units across.
            float viewW = graphicsDevice.Viewport.Width / camera.Zoom;
            float viewH = graphicsDevice.Viewport.Height / camera.Zoom;
            Matrix projection = Matrix.CreateOrthographic(viewW, viewH, 1f, viewDistance * 4f);

            if (TreeModel != null)
            {
                foreach (Vector2 pos in Positions)
                {
                    // Scale is applied before translation, so treeScale grows the tree about its
                    // own base and not about the world origin.
                    Matrix world = Matrix.CreateScale(treeScale) * Matrix.CreateTranslation(pos.X, 0f, pos.Y);
                    foreach (ModelMesh mesh in TreeModel.Meshes)
                    {
                        // The mesh's effects are shared by every instance, so the matrices must be
                        // rewritten for each position before mesh.Draw. Effects that are not
                        // BasicEffect are left untouched.
                        foreach (Effect e in mesh.Effects)
                        {
                            if (e is BasicEffect be)
                            {
                                be.World = world;
                                be.View = view;
                                be.Projection = projection;
                                be.EnableDefaultLighting();
                            }
                        }
                        mesh.Draw();
                    }
                }
            }
            else
            {
                // View and projection are the same for every instance, so they are set once. World
                // changes per tree.
                fallbackEffect.View = view;
                fallbackEffect.Projection = projection;
                graphicsDevice.SetVertexBuffer(fallbackVertices);

                foreach (Vector2 pos in Positions)
                {
                    // World must be set before pass.Apply, which is what pushes the matrices to
                    // the device.
                    fallbackEffect.World = Matrix.CreateScale(treeScale) * Matrix.CreateTranslation(pos.X, 0f, pos.Y);
                    foreach (EffectPass pass in fallbackEffect.CurrentTechnique.Passes)
                    {
                        pass.Apply();
                        graphicsDevice.DrawPrimitives(PrimitiveType.TriangleList, 0, fallbackTriangleCount);
                    }
                }

                // Unbinds the buffer so later draws do not pick it up by accident.
                graphicsDevice.SetVertexBuffer(null);
            }

            // restore device state
            graphicsDevice.BlendState = prevBlend;
            graphicsDevice.DepthStencilState = prevDepth;
            graphicsDevice.RasterizerState = prevRaster;
            graphicsDevice.SamplerStates[0] = prevSampler;
        }

        /// <summary>
        /// Appends the three vertices in the order given, so the argument order fixes the
        /// triangle's winding.
        /// </summary>
        private static void AddTri(Vector3 a, Vector3 b, Vector3 c, Color color, List<VertexPositionColor> list)
        {
            list.Add(new VertexPositionColor(a, color));
            list.Add(new VertexPositionColor(b, color));
            list.Add(new VertexPositionColor(c, color));
        }
    }
}
