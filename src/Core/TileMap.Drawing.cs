/*
 * Renders the visible part of the tile map each frame by running a fixed series of passes over a
 * tile window cut from Camera2's visible bounds: a shader pass for opening cells, walls, an
 * edge-shading pass while editing, floors with shadows, an additive glow pass, foliage, props,
 * decorations, a void ring around the map, far points, a darkness overlay and lit placed props.
 * The caller must hand in a SpriteBatch that has already begun, because the shader passes End it,
 * Begin again in Immediate mode with an effect, and then restart a Deferred batch so the later
 * passes and the caller can keep drawing. The dirty field is set by the opening shader pass and
 * read by the later passes, which skip their CPU fallback drawing when the shader has already
 * covered those tiles.
 */
using System;
using System.Collections.Generic;
using System.IO;
using App.Rendering;
using App.Strings;
using EvvaBex;
using EvvaBex.MapEditor;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Core
{
    public partial class TileMap
    {
        /// <summary>
        /// The camera parameter is used only for the transform of the final lit-prop pass; every
        /// other pass, and the visible-bounds culling, reads GameSession's Camera2 instead.
        /// </summary>
        public void DrawMap(SpriteBatch spriteBatch, GameCamera camera)
        {
            // Both structs start as default values and are filled in further down; they go by ref
            // into the MapRenderer helpers, so the helpers read whatever fields were set here
            // before each call.
            BlockerState blockers = default;
            ParallaxLayer layer = default;
            // The renderer is wired to this map and batch before the early returns, because its
            // HasZone method may be captured as passableCheck below.
            MapRenderer renderer = new MapRenderer();
            renderer.Map = this;
            renderer.Batch = spriteBatch;
            // Nothing is drawn until the map is built, and nothing is drawn here while the
            // external projector flag is on; passableCheck stays unassigned in both cases.
            if (!this.IsBuilt)
            {
                return;
            }
            if (IsoGrid.ExternalProjectorEnabled)
            {
                return;
            }

            // The same world-space rectangle drives the effectLayer path, the tile-range clamp and
            // every per-tile visibility test below.
            Rectangle visibleBounds = GameSession.GetInstance().Camera2.GetVisibleBounds();

            // When an effect layer exists it replaces every pass below and the method returns.
            // passableCheck is created once, on the first such call, so later calls reuse a
            // delegate that stays bound to the renderer built in that first call.
            if (this.effectLayer != null)
            {
                if (this.passableCheck == null)
                {
                    this.passableCheck = renderer.HasZone;
                }
                this.effectLayer.Draw(spriteBatch, visibleBounds, this.tileSize, this.passableCheck);
                return;
            }

            int minTileX;
            int minTileY;
            int maxTileX;
            int maxTileY;
            // The tile range from GetTileBounds can reach outside the map; the raw values are kept
            // because the shader pass and the void ring use them to draw up to 11 tiles past the
            // edges.
            IsoGrid.GetTileBounds(visibleBounds, out minTileX, out minTileY, out maxTileX, out maxTileY);

            // The range is clamped into the map so the Cells and grid arrays can be indexed
            // without further checks. Example: width 40 and maxTileX 55 give endX 39, and minTileX
            // -3 gives startX 0; if the view lies wholly outside the map, startX exceeds endX and
            // these loops run zero times.
            int startX = Math.Max(0, minTileX);
            int endX = Math.Min(this.width - 1, maxTileX);
            int startY = Math.Max(0, minTileY);
            int endY = Math.Min(this.height - 1, maxTileY);

            // Time is read once here and feeds both the shader's time parameter and the quantized
            // CPU animation phase further down.
            TimeSpan elapsed = GameSession.GetInstance().GetElapsedTime();
            float time = (float)elapsed.TotalSeconds;
            // In interactive mode no ambient particles spawn; the particle system may also be
            // null, which is checked at the spawn site.
            bool interactive = GameSession.GetInstance().IsInteractive();
            Random random = GameSession.GetInstance().random;
            ParticleSystem particles = GameSession.GetInstance().GetParticleSystem();
            // dirty is cleared on every call and set only once the shader pass has really started,
            // so the later passes can tell whether their fallback drawing is still needed.
            this.dirty = false;
            Effect anchorEffect = GameSession.GetInstance().textures.postEffect09;
            // The shader pass needs one of these five states, isometric mode, a loaded effect and
            // at least one opening cell; if any condition fails, dirty stays false and the CPU
            // fallbacks draw instead.
            if (IsMarked() || IsLocked() || IsEditing() || GetIsDirty() || IsSealed())
            {
                if (IsoGrid.IsometricEnabled && anchorEffect != null && this.Openings.Count > 0)
                {
                    // Non-special maps use Tile18, falling back to Tile06; special maps use their
                    // base texture. A null result skips the pass and leaves dirty false.
                    Texture2D anchorTexture = !IsSpecial()
                        ? (GameSession.GetInstance().textures.GetTile18() ?? GameSession.GetInstance().textures.GetTile06())
                        : GetBaseTexture();
                    if (anchorTexture != null)
                    {
                        this.dirty = true;
                        // Every parameter is looked up by a name from StringTable, and the
                        // null-conditional calls skip a parameter the effect lacks without an
                        // error. The Vector2 of 212 by 120 matches the radiusX and radiusY used by
                        // the CPU fallback further down.
                        anchorEffect.Parameters[StringTable.a()]?.SetValue(time);
                        anchorEffect.Parameters[StringTable.aBd()]?.SetValue(new Vector2(212f, 120f));
                        anchorEffect.Parameters[StringTable.abJ()]?.SetValue(20f);
                        anchorEffect.Parameters[StringTable.abj()]?.SetValue(0.16f);
                        Color baseColor;
                        Color edgeColor;
                        Color emissiveColor;
                        Color glowColor;
                        // Non-special maps get a fixed warm palette; special maps take all four
                        // colours from GetLightPalette, with Item1 to Item4 mapped to base, edge,
                        // emissive and glow.
                        if (!IsSpecial())
                        {
                            baseColor = new Color(120, 45, 25);
                            edgeColor = new Color(255, 180, 90);
                            emissiveColor = new Color(255, 220, 130);
                            glowColor = new Color(60, 15, 8);
                        }
                        else
                        {
                            var palette = GetLightPalette();
                            baseColor = palette.Item1;
                            edgeColor = palette.Item2;
                            emissiveColor = palette.Item3;
                            glowColor = palette.Item4;
                        }
                        anchorEffect.Parameters[StringTable.abK()]?.SetValue(baseColor.ToVector4());
                        anchorEffect.Parameters[StringTable.abk()]?.SetValue(edgeColor.ToVector4());
                        anchorEffect.Parameters[StringTable.abL()]?.SetValue(emissiveColor.ToVector4());
                        anchorEffect.Parameters[StringTable.abl()]?.SetValue(glowColor.ToVector4());
                        Color highlightColor = IsSpecial() ? GetBackdropColor() : new Color(255, 237, 173);
                        anchorEffect.Parameters[StringTable.abM()]?.SetValue(highlightColor.ToVector4());
                        // This parameter gets BiomeData.Opacity only while editing and is 0 in
                        // every other state.
                        anchorEffect.Parameters[StringTable.abm()]?.SetValue(IsEditing() ? BiomeData.Opacity : 0f);
                        // The intensity base is 0.45 for molten, 1 for watery and 0.8 otherwise,
                        // multiplied by 1 + 1.2 × lighting. Example: lighting 0.5 gives a factor
                        // of 1.6, so molten becomes 0.72 and the default becomes 1.28.
                        bool molten = IsLocked() || GetIsDirty() || (IsSpecial() && this.Biome == RoguelikeBiome.Lava);
                        bool watery = IsSpecial() && this.Biome == RoguelikeBiome.Water;
                        float lighting = GameSession.GetInstance().GetLightingLevel();
                        anchorEffect.Parameters[StringTable.abN()]?.SetValue((molten ? 0.45f : watery ? 1f : 0.8f) * (1f + 1.2f * lighting));
                        LightRenderer lights = GameSession.GetInstance().GetCamera();
                        // The light map is used only when it is both ready and non-null. Otherwise
                        // the same texture slot gets anchorTexture and the light-map weight is 0,
                        // so the shader always has a texture bound.
                        bool useLightMap = lights.LightMapReady && lights.LightMap != null;
                        anchorEffect.Parameters[StringTable.abn()]?.SetValue(useLightMap ? (molten ? 0.55f : 0.9f) : 0f);
                        anchorEffect.Parameters[StringTable.abO()]?.SetValue((Texture)(useLightMap ? lights.LightMap : anchorTexture));
                        if (useLightMap)
                        {
                            Matrix transform = GameSession.GetInstance().Camera2.Transform;
                            // Camera scale and translation are divided by the light map's size
                            // times four and packed as (scaleX, scaleY, offsetX, offsetY).
                            // Example: a light map 480 wide gives lightWidth 1920, so an M11 of 2
                            // becomes about 0.00104.
                            float lightWidth = lights.LightMap.Width * 4;
                            float lightHeight = lights.LightMap.Height * 4;
                            anchorEffect.Parameters[StringTable.abo()]?.SetValue(new Vector4(transform.M11 / lightWidth, transform.M22 / lightHeight, transform.M41 / lightWidth, transform.M42 / lightHeight));
                            anchorEffect.Parameters[StringTable.abP()]?.SetValue(lights.ClearColor.ToVector3());
                        }

                        // The caller's batch is ended and restarted in Immediate mode with the
                        // effect, so every per-tile parameter set inside the loop applies to the
                        // draw that follows it; in Deferred mode all draws would flush at End with
                        // only the last values.
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, anchorEffect, GameSession.GetInstance().Camera2.Transform);

                        // The per-tile parameter handles are looked up once, outside the loop, and
                        // any of them may be null.
                        EffectParameter sheetOriginParam = anchorEffect.Parameters[StringTable.aBh()];
                        EffectParameter sheetSizeParam = anchorEffect.Parameters[StringTable.aBI()];
                        EffectParameter tileParam = anchorEffect.Parameters[StringTable.abp()];
                        EffectParameter edgeParam = anchorEffect.Parameters[StringTable.abQ()];
                        EffectParameter fadeParam = anchorEffect.Parameters[StringTable.abq()];

                        // Normally the range is the clamped map window. While locked or editing it
                        // stretches up to 11 tiles past every edge, so the shader also paints the
                        // ring around the map. Example: width 40 allows x from -11 to 50, still
                        // limited by the visible tiles.
                        int fromX = startX;
                        int toX = endX;
                        int fromY = startY;
                        int toY = endY;
                        if (IsLocked() || IsEditing())
                        {
                            fromX = Math.Max(-11, minTileX);
                            toX = Math.Min(this.width + 11 - 1, maxTileX);
                            fromY = Math.Max(-11, minTileY);
                            toY = Math.Min(this.height + 11 - 1, maxTileY);
                        }
                        // Hazard tiles count as reserved only while editing; Blocked is true only
                        // for a non-null, non-empty set, so Reserved.Contains is never reached on
                        // null.
                        blockers.Reserved = IsEditing() ? AmbientEffects.HazardTiles : null;
                        blockers.Blocked = blockers.Reserved != null && blockers.Reserved.Count > 0;

                        for (int x = fromX; x <= toX; x++)
                        {
                            for (int y = fromY; y <= toY; y++)
                            {
                                // An in-map tile is drawn only if it is an opening, or a reserved
                                // hazard tile, and its Cells entry is non-zero. Tiles outside the
                                // map skip this test and are drawn whenever they are visible.
                                if (x >= 0 && y >= 0 && x < this.width && y < this.height)
                                {
                                    Point cell = new Point(x, y);
                                    if ((!this.Openings.Contains(cell) && (!blockers.Blocked || !blockers.Reserved.Contains(cell)))
                                        || this.Cells[x, y] == 0)
                                    {
                                        continue;
                                    }
                                }
                                if (!IsoGrid.IsTileVisible(x, y, visibleBounds))
                                {
                                    continue;
                                }

                                // Each tile sends its sheet origin, sheet size and integer tile
                                // coordinates to the shader before the draw that uses them.
                                IsoGrid.GetTileDrawParams(anchorTexture, x, y, out Vector2 sheetOrigin, out Vector2 sheetSize);
                                sheetOriginParam?.SetValue(sheetOrigin);
                                sheetSizeParam?.SetValue(sheetSize);
                                tileParam?.SetValue(new Vector2(x, y));
                                // X is 1 when this tile and the tiles above and below all pass
                                // IsLedgeX; Z is the same test across the left and right
                                // neighbours with IsLedgeY. Y and W carry the walkability of the
                                // tiles to the right and below.
                                edgeParam?.SetValue(new Vector4(
                                    renderer.IsLedgeX(x, y, ref blockers) && renderer.IsLedgeX(x, y - 1, ref blockers) && renderer.IsLedgeX(x, y + 1, ref blockers) ? 1f : 0f,
                                    renderer.GetWalkability(x + 1, y, ref blockers),
                                    renderer.IsLedgeY(x, y, ref blockers) && renderer.IsLedgeY(x - 1, y, ref blockers) && renderer.IsLedgeY(x + 1, y, ref blockers) ? 1f : 0f,
                                    renderer.GetWalkability(x, y + 1, ref blockers)
                                ));
                                // Fade stays 1 when no tile within two steps is walkable, drops to
                                // 0 when any of the eight neighbours is walkable, and is 0.5 when
                                // only a tile on the outer 5×5 ring is. Example: only (x+2, y-1)
                                // walkable gives 0.5.
                                float fade = 1f;
                                // The inner break leaves only the dy loop; the fade check in the
                                // dx condition then ends the outer loop. The ring search runs only
                                // while fade is still 1.
                                for (int dx = -1; dx <= 1 && fade > 0f; dx++)
                                {
                                    for (int dy = -1; dy <= 1; dy++)
                                    {
                                        if ((dx != 0 || dy != 0) && renderer.GetWalkability(x + dx, y + dy, ref blockers) > 0f)
                                        {
                                            fade = 0f;
                                            break;
                                        }
                                    }
                                }
                                if (fade > 0f)
                                {
                                    for (int dx = -2; dx <= 2 && fade > 0.5f; dx++)
                                    {
                                        for (int dy = -2; dy <= 2; dy++)
                                        {
                                            if ((dx == -2 || dx == 2 || dy == -2 || dy == 2) && renderer.GetWalkability(x + dx, y + dy, ref blockers) > 0f)
                                            {
                                                fade = 0.5f;
                                                break;
                                            }
                                        }
                                    }
                                }
                                fadeParam?.SetValue(fade);
                                IsoGrid.DrawTileDefault(spriteBatch, anchorTexture, x, y, Color.White);
                            }
                        }

                        // The batch is restarted as Deferred alpha-blend with point clamp and the
                        // Camera2 transform, and with no effect, so the wall pass draws plainly.
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetInstance().Camera2.Transform);
                    }
                }
            }

            // These structs carry the current column and row in their Value fields and go by ref
            // into DrawCloud, so the helper always sees the tile being drawn.
            ColumnSeed column = default;
            RowSeed row = default;
            for (column.Value = startX; column.Value <= endX; column.Value++)
            {
                for (row.Value = startY; row.Value <= endY; row.Value++)
                {
                    // Walls are tiles that are visible and have non-zero entries in both Cells and
                    // grid.
                    if (!IsoGrid.IsTileVisible(column.Value, row.Value, visibleBounds)
                        || this.Cells[column.Value, row.Value] == 0
                        || this.grid[column.Value, row.Value] == 0)
                    {
                        continue;
                    }

                    Point cell = new Point(column.Value, row.Value);
                    // isEdge is true only when the key exists and maps to true; it is read only in
                    // non-isometric mode.
                    bool isEdge = this.EdgeTiles.ContainsKey(cell) && this.EdgeTiles[cell];
                    // Walls are tinted light grey while marked or sealed, and near black in every
                    // other state.
                    Color wallTint = IsMarked() || IsSealed() ? new Color(150, 150, 150) : new Color(38, 38, 38);
                    if (IsoGrid.IsometricEnabled)
                    {
                        // Opening cells in the shader-pass states take this branch. When dirty is
                        // true the shader has already drawn them, so only the particle spawns
                        // below still run.
                        if ((IsMarked() || IsLocked() || IsEditing() || GetIsDirty() || IsSealed()) && this.Openings.Contains(cell))
                        {
                            ArtCatalog catalog = GameSession.GetInstance().textures;
                            Texture2D anchorTileTexture = !IsSpecial() ? (catalog.GetTile18() ?? catalog.GetTile06()) : GetBaseTexture();
                            // These defaults differ from the shader pass's glow and emissive
                            // colours. Special maps take base, edge and emissive from
                            // GetLightPalette but pick glow by biome, keeping the default for
                            // biomes that are not listed.
                            Color anchorBase = new Color(120, 45, 25);
                            Color anchorEdge = new Color(255, 180, 90);
                            Color anchorGlow = new Color(255, 150, 60);
                            Color anchorEmissive = new Color(255, 230, 170);
                            if (IsSpecial())
                            {
                                var anchorPalette = GetLightPalette();
                                anchorBase = anchorPalette.Item1;
                                anchorEdge = anchorPalette.Item2;
                                anchorEmissive = anchorPalette.Item3;
                                anchorGlow = this.Biome switch
                                {
                                    RoguelikeBiome.Ice => new Color(130, 205, 255),
                                    RoguelikeBiome.Desert => new Color(205, 130, 255),
                                    RoguelikeBiome.Water => new Color(150, 232, 240),
                                    _ => anchorGlow
                                };
                            }

                            // The phase snaps to 0.2-second steps, so this animation advances five
                            // times a second. Example: time 3.47 gives floor(17.35) = 17, which is
                            // a phase of 3.4.
                            layer.Phase = (float)Math.Floor(time * 5f) / 5f;
                            layer.Offset = IsoGrid.TileCenterToWorld(column.Value, row.Value);
                            if (!this.dirty)
                            {
                                // Two sines keyed on column+row and column−row give each tile its
                                // own blend. Their range is 0.5 ± 0.3 ± 0.2, which is exactly 0 to
                                // 1, so the clamp only absorbs rounding.
                                float anchorBlend = MathHelper.Clamp(0.5f + 0.3f * (float)Math.Sin(layer.Phase * 0.45f + (column.Value + row.Value) * 0.9f) + 0.2f * (float)Math.Sin(layer.Phase * 0.7f - (column.Value - row.Value) * 0.35f + 1.7f), 0f, 1f);
                                Color anchorTileBase = Color.Lerp(anchorBase, anchorEdge, anchorBlend);
                                IsoGrid.DrawTileDefault(spriteBatch, anchorTileTexture, column.Value, row.Value, anchorTileBase);

                                // Both divisions are integer divisions: at normal zoom stepX is
                                // 424/62 = 6 and stepY is 240/34 = 7, and below zoom 0.5 they are
                                // 424/31 = 13 and 240/17 = 14.
                                bool anchorHalfWideStep = GameSession.GetInstance().Camera2.Zoom < 0.5f;
                                int cellWidth = anchorHalfWideStep ? 31 : 62;
                                int cellHeight = anchorHalfWideStep ? 17 : 34;
                                float radiusX = 212f;
                                float radiusY = 120f;
                                float stepX = 424 / cellWidth;
                                float stepY = 240 / cellHeight;
                                // The cell box covers 212 by 120 world units on each side of the
                                // tile centre. Example: Offset.X 1000 and stepX 6 give
                                // floor(788/6) = 131 to floor(1212/6) = 202, which is 72 columns.
                                int minCellX = (int)Math.Floor((layer.Offset.X - radiusX) / stepX);
                                int maxCellX = (int)Math.Floor((layer.Offset.X + radiusX) / stepX);
                                int minCellY = (int)Math.Floor((layer.Offset.Y - radiusY) / stepY);
                                int maxCellY = (int)Math.Floor((layer.Offset.Y + radiusY) / stepY);
                                // The row and column wave terms are separable, so they are
                                // computed once per row and once per column and the inner loop
                                // only adds them. phaseOffsets and phaseSpeeds must hold at least
                                // as many entries as the box has rows and columns, or these loops
                                // throw.
                                for (int cy = minCellY, i = 0; cy <= maxCellY; cy++, i++)
                                    this.phaseOffsets[i] = 0.3f * (float)Math.Sin(layer.Phase * 0.45f + (cy + 0.5f) * stepY / radiusY * 0.9f);
                                for (int cx = minCellX, i = 0; cx <= maxCellX; cx++, i++)
                                    this.phaseSpeeds[i] = 0.2f * (float)Math.Sin(layer.Phase * 0.7f - (cx + 0.5f) * stepX / radiusX * 0.35f + 1.7f);
                                for (int cy = minCellY, ri = 0; cy <= maxCellY; cy++, ri++)
                                {
                                    // Cell centres are measured from the tile centre relative to
                                    // each radius. A row beyond the vertical radius is skipped
                                    // outright, and cells with normX + normY above 1 lie outside
                                    // the diamond and are skipped.
                                    float normY = Math.Abs((cy + 0.5f) * stepY - layer.Offset.Y) / radiusY;
                                    if (normY > 1f) continue;
                                    for (int cx = minCellX, ci = 0; cx <= maxCellX; cx++, ci++)
                                    {
                                        float normX = Math.Abs((cx + 0.5f) * stepX - layer.Offset.X) / radiusX;
                                        if (normX + normY > 1f) continue;
                                        // A hash of the cell coordinates, masked to 0–255, becomes
                                        // a fixed offset of −0.08 to +0.08 per cell. Example: a
                                        // masked value of 0 gives −0.08, and 255 gives +0.08.
                                        float jitter = ((((cx * 73856093) ^ (cy * 19349663)) & 255) / 255f - 0.5f) * 0.16f;
                                        // QuantizeStep is applied to the cell's wave value, which
                                        // is then compared with the tile's own anchorBlend;
                                        // differences below 0.1 draw nothing.
                                        float waveDelta = QuantizeStep(0.5f + this.phaseOffsets[ri] + this.phaseSpeeds[ci] + jitter) - anchorBlend;
                                        if (Math.Abs(waveDelta) < 0.1f) continue;

                                        // A positive difference gives a pale glint and a negative
                                        // one a dark blue; opacity is 0.85 × |difference| capped
                                        // at 0.5. Example: 0.3 gives 0.255, and 0.7 is capped at
                                        // 0.5.
                                        Color glintColor = waveDelta > 0f ? new Color(235, 248, 255) : new Color(18, 42, 88);
                                        float localOpacity = Math.Min(0.5f, Math.Abs(waveDelta) * 0.85f);
                                        spriteBatch.Draw(this.backdrop, new Vector2(cx * stepX, cy * stepY), null, glintColor * localOpacity, 0f, Vector2.Zero, new Vector2(stepX + 0.5f, stepY + 0.5f), SpriteEffects.None, 0f);
                                    }
                                }
                            }

                            // DrawCloud reads column, row and layer by ref, so Phase, Offset and
                            // Size must all be set before these three calls.
                            layer.Size = 10.6f;
                            if (!this.dirty)
                            {
                                renderer.DrawCloud(1, 0.17f, 0.34f, ref column, ref row, ref layer);
                                renderer.DrawCloud(2, 0.11f, 0.24f, ref column, ref row, ref layer);
                                renderer.DrawCloud(3, 0.14f, 0.28f, ref column, ref row, ref layer);
                            }

                            // The rolls use the session's shared Random. Per tile per frame there
                            // is a 0.15% chance of a white particle and a 0.3% chance of an ember,
                            // which is emissive-coloured 30% of the time and glow-coloured
                            // otherwise. Example: 50 visible opening tiles give about 0.075 and
                            // 0.15 spawns per frame.
                            if (!interactive && particles != null)
                            {
                                if (random.NextDouble() < 0.0015)
                                {
                                    // The position is a random point inside the tile, in pixels of
                                    // tileSize.
                                    Vector2 anchorPixelPosition = new Vector2((column.Value + (float)random.NextDouble()) * this.tileSize, (row.Value + (float)random.NextDouble()) * this.tileSize);
                                    particles.SpawnCustomParticle(anchorPixelPosition, new Vector2(0f, -6f), 0.22f + (float)random.NextDouble() * 0.15f, Color.White, 3f + (float)random.NextDouble() * 2.5f, 2f, 0f);
                                }
                                if (random.NextDouble() < 0.003)
                                {
                                    Vector2 anchorPixelPosition = new Vector2((column.Value + (float)random.NextDouble()) * this.tileSize, (row.Value + (float)random.NextDouble()) * this.tileSize);
                                    Color embers = random.NextDouble() < 0.3 ? anchorEmissive : anchorGlow;
                                    particles.SpawnCustomParticle(anchorPixelPosition, new Vector2(((float)random.NextDouble() - 0.5f) * 20f, -(40f + (float)random.NextDouble() * 55f)), 1.8f + (float)random.NextDouble() * 1.4f, embers, 3.5f + (float)random.NextDouble() * 3f, 2.6f, 0f);
                                }
                            }
                        }
                        else
                        {
                            ArtCatalog catalog = GameSession.GetInstance().textures;
                            // Ordinary walls use the texture for their tile; while marked or
                            // sealed they prefer Tile17 and fall back to the tile texture.
                            Texture2D wallTexture = !IsMarked() && !IsSealed()
                                ? catalog.GetTileAt(this.GetTile(column.Value, row.Value))
                                : (catalog.GetTile17() ?? catalog.GetTileAt(this.GetTile(column.Value, row.Value)));
                            IsoGrid.DrawTileDefault(spriteBatch, wallTexture, column.Value, row.Value, wallTint);
                        }
                    }
                    else
                    {
                        // Non-isometric walls choose between the edge texture and the regular wall
                        // texture.
                        Texture2D wallTexture = isEdge ? this.textures.GetTexture27() : this.textures.GetTexture03();
                        IsoGrid.DrawTile(spriteBatch, wallTexture, column.Value, row.Value, wallTint);
                    }

                    // Draw decoration if one was placed here
                    if (!IsoGrid.IsometricEnabled && this.decorations.TryGetValue(cell, out Texture2D deco))
                    {
                        // The decoration is drawn at these fixed width and height values, whatever
                        // its texture size.
                        float decoW = 190.79999f;
                        float decoH = 36f;
                        IsoGrid.DrawTileAtHeight(spriteBatch, deco, column.Value, row.Value, Color.White, decoW, decoH);
                    }
                }
            }

            // hazardTiles is non-null only while editing with a non-empty set. The floor and glow
            // passes use it to skip tiles, and it is passed on to DrawFoliage.
            HashSet<Point> hazardTiles = this.IsEditing() && AmbientEffects.HazardTiles.Count > 0 ? AmbientEffects.HazardTiles : null;
            // Opening or hazard tiles get a shaded half of their cell texture at 62% when a
            // neighbour is free: the left or upper neighbour selects the top half, the right or
            // lower neighbour the bottom half. Sizes are truncated to int. Example: drawSize.Y 65
            // gives halves of 32, the lower one starting at (int)(origin.Y + 32.5).
            if (this.IsEditing() && BiomeData.IsDense)
            {
                VisitedState visited = default;
                visited.Visited = AmbientEffects.HazardTiles;
                for (int x = startX; x <= endX; x++)
                {
                    for (int y = startY; y <= endY; y++)
                    {
                        Point cell = new Point(x, y);
                        if (!this.Openings.Contains(cell) && !visited.Visited.Contains(cell))
                        {
                            continue;
                        }
                        if (!IsoGrid.IsTileVisible(x, y, visibleBounds) || this.Cells[x, y] == 0)
                        {
                            continue;
                        }
                        bool upperHalf = renderer.IsFreeVisited(x - 1, y, ref visited) || renderer.IsFreeVisited(x, y - 1, ref visited);
                        bool lowerHalf = renderer.IsFreeVisited(x + 1, y, ref visited) || renderer.IsFreeVisited(x, y + 1, ref visited);
                        if (upperHalf || lowerHalf)
                        {
                            Texture2D cellTexture = GetCellTexture(x, y);
                            if (cellTexture != null)
                            {
                                IsoGrid.GetTileDrawParams(cellTexture, x, y, out Vector2 drawOrigin, out Vector2 drawSize);
                                Color shade = Color.White * 0.62f;
                                if (upperHalf) spriteBatch.Draw(cellTexture, new Rectangle((int)drawOrigin.X, (int)drawOrigin.Y, (int)drawSize.X, (int)(drawSize.Y / 2f)), new Rectangle(0, 0, cellTexture.Width, cellTexture.Height / 2), shade);
                                if (lowerHalf) spriteBatch.Draw(cellTexture, new Rectangle((int)drawOrigin.X, (int)(drawOrigin.Y + drawSize.Y / 2f), (int)drawSize.X, (int)(drawSize.Y / 2f)), new Rectangle(0, cellTexture.Height / 2, cellTexture.Width, cellTexture.Height / 2), shade);
                            }
                        }
                    }
                }
            }

            // Floors are visible tiles with a non-zero Cells entry and a zero grid entry, leaving
            // out hazard tiles while editing; a building on the cell dims the tint to mid grey.
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (IsoGrid.IsTileVisible(x, y, visibleBounds) && this.Cells[x, y] != 0 && this.grid[x, y] == 0)
                    {
                        if (hazardTiles != null && hazardTiles.Contains(new Point(x, y)))
                        {
                            continue;
                        }

                        Color floorTint = GameSession.GetInstance().BuildingsByCell.ContainsKey(new Point(x, y)) ? new Color(128, 128, 128) : Color.White;
                        if (IsoGrid.IsometricEnabled)
                        {
                            Texture2D floorTexture = GetCellTexture(x, y);
                            // With boss hazards active, a trail mark wins over a frost mark, and a
                            // frost mark wins over a plain mark. A trail or frost tint applies
                            // only when its texture exists, and lift is the blast damage only
                            // while blast rings are active.
                            if (this.IsEditing() && BossController.HasHazards)
                            {
                                Color bossTint = floorTint;
                                float lift;
                                if (BossController.IsTrailMarked(x, y))
                                {
                                    Texture2D trailTexture = GameSession.GetInstance().textures.GetTexture68();
                                    if (trailTexture != null)
                                    {
                                        floorTexture = trailTexture;
                                        bossTint = BossController.GetTrailColor(x, y);
                                    }
                                }
                                else if (BossController.IsFrostMarked(x, y))
                                {
                                    Texture2D hazardTexture = GameSession.GetInstance().textures.GetTexture64();
                                    if (hazardTexture != null)
                                    {
                                        floorTexture = hazardTexture;
                                        bossTint = BossController.GetFrostColor(x, y);
                                    }
                                }
                                else if (BossController.IsTileMarked(x, y))
                                {
                                    bossTint = BossController.GetTileColor(x, y);
                                }
                                lift = BossController.HasBlastRings ? BossController.GetBlastDamage(x, y) : 0f;
                                IsoGrid.DrawTileRaised(spriteBatch, floorTexture, x, y, bossTint, lift);
                            }
                            else
                            {
                                IsoGrid.DrawTileDefault(spriteBatch, floorTexture, x, y, floorTint);
                            }
                        }
                        else
                        {
                            // Non-isometric floors all use the same Sprite26 sprite.
                            IsoGrid.DrawTile(spriteBatch, GameSession.GetInstance().textures.GetSprite26(), x, y, floorTint);
                        }
                        // Shadows are drawn only in non-isometric mode and treat a grid value of 1
                        // as a wall; each neighbour test is bounds-checked before indexing. A wall
                        // above gives a 40-pixel band along the top, inset by 40 when there is
                        // also a wall to the left so the two bands do not overlap.
                        if (!IsoGrid.IsometricEnabled)
                        {
                            Color shadowColor = new Color(21, 21, 21);
                            int shadowSize = 40;
                            bool wallAbove = y > 0 && this.grid[x, y - 1] == 1;
                            bool wallLeft = x > 0 && this.grid[x - 1, y] == 1;
                            bool wallRight = x < this.width - 1 && this.grid[x + 1, y] == 1;
                            bool wallBelow = y < this.height - 1 && this.grid[x, y + 1] == 1;
                            bool wallDiagonal = x > 0 && y > 0 && this.grid[x - 1, y - 1] == 1;
                            if (wallAbove)
                            {
                                int inset = wallLeft ? shadowSize : 0;
                                spriteBatch.Draw(this.backdrop, new Rectangle((x * this.tileSize) + inset, y * this.tileSize, this.tileSize - inset, shadowSize), shadowColor);
                                // Without a wall to the right, forty 2×2 squares form a diagonal
                                // that starts at the band's lower edge near its right end.
                                if (!wallRight)
                                {
                                    for (int step = 0; step < shadowSize; step++)
                                    {
                                        spriteBatch.Draw(this.backdrop, new Rectangle((x * this.tileSize) + (this.tileSize - shadowSize) + step, (y * this.tileSize) + (shadowSize - 1) + step, 2, 2), shadowColor);
                                    }
                                }
                            }
                            if (wallLeft)
                            {
                                int inset = wallAbove ? shadowSize : 0;
                                spriteBatch.Draw(this.backdrop, new Rectangle(x * this.tileSize, (y * this.tileSize) + inset, shadowSize, this.tileSize - inset), shadowColor);
                                if (!wallBelow)
                                {
                                    for (int step = 0; step < shadowSize; step++)
                                    {
                                        spriteBatch.Draw(this.backdrop, new Rectangle((x * this.tileSize) + (shadowSize - 1) + step, (y * this.tileSize) + (this.tileSize - shadowSize) + step, 2, 2), shadowColor);
                                    }
                                }
                            }
                            // When there are walls both above and left, both bands are inset and
                            // leave the 40×40 corner empty; the one-pixel lines drawn here fill
                            // it.
                            if (wallAbove && wallLeft)
                            {
                                for (int step = 0; step < shadowSize; step++)
                                {
                                    spriteBatch.Draw(this.backdrop, new Rectangle((x * this.tileSize) + step, (y * this.tileSize) + step, 1, shadowSize - step), shadowColor);
                                    spriteBatch.Draw(this.backdrop, new Rectangle((x * this.tileSize) + step, (y * this.tileSize) + step, shadowSize - step, 1), shadowColor);
                                }
                            }
                            // A wall only diagonally up-left still shades the 40×40 corner of this
                            // floor tile.
                            if (wallDiagonal && !wallAbove && !wallLeft)
                            {
                                for (int step = 0; step < shadowSize; step++)
                                {
                                    int size = shadowSize - step;
                                    spriteBatch.Draw(this.backdrop, new Rectangle((x * this.tileSize) + step, (y * this.tileSize) + step, size, size), shadowColor);
                                }
                            }
                        }
                    }
                }
            }

            Effect glowEffect = GameSession.GetInstance().textures.postEffect11;
            // The decision to log is taken before the glow pass so the tile count can be reported.
            // initialized is set once the log is written, so later calls skip logging while that
            // flag stays set.
            bool logDiagnostics = GlowEnabled && !initialized && this.IsEditing();
            int glowTileCount = 0;

            // The glow pass needs GlowEnabled, editing, isometric mode and a loaded effect. Its
            // texture is GetTopTexture, falling back to a hash pick for the tile at (0, 0), and a
            // null texture skips the pass.
            if (GlowEnabled && this.IsEditing() && IsoGrid.IsometricEnabled && glowEffect != null)
            {
                Texture2D glowTexture = this.GetTopTexture() ?? GameSession.GetInstance().textures.PickTileInGroupByHash(this.GetTile(0, 0), 0, 0);
                if (glowTexture != null)
                {
                    EffectParameter timeParam = glowEffect.Parameters[StringTable.a()];
                    if (timeParam != null)
                    {
                        // Elapsed time is read again here rather than reusing the earlier value.
                        elapsed = GameSession.GetInstance().GetElapsedTime();
                        timeParam.SetValue((float)elapsed.TotalSeconds);
                    }
                    glowEffect.Parameters[StringTable.aBd()]?.SetValue(new Vector2(212f, 120f));
                    EffectParameter glowColorParam = glowEffect.Parameters[StringTable.aBE()];
                    if (glowColorParam != null)
                    {
                        Color tileGlow = this.GetGlowColor();
                        glowColorParam.SetValue(tileGlow.ToVector4());
                    }
                    glowEffect.Parameters[StringTable.aBe()]?.SetValue(3.2f);
                    glowEffect.Parameters[StringTable.aBF()]?.SetValue(2f);
                    Viewport viewport = GameSession.GetInstance().GraphicsDevice.Viewport;
                    // The effect gets the camera transform times a top-left-origin orthographic
                    // projection of the viewport, since this effect replaces SpriteBatch's own
                    // projection.
                    glowEffect.Parameters[StringTable.aBH()]?.SetValue(GameSession.GetInstance().Camera2.Transform * Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f));
                    glowEffect.Parameters[StringTable.aBg()]?.SetValue(glowTexture);
                    // Origin and parallax are both passed in tile units, divided by the tile size.
                    glowEffect.Parameters[StringTable.aBf()]?.SetValue(this.GetOrigin() / (float)this.GetTileSize());
                    glowEffect.Parameters[StringTable.aBG()]?.SetValue(this.GetParallax() / this.GetTileSize());
                    spriteBatch.End();
                    // Additive blending in Immediate mode lets each glow tile brighten what lies
                    // under it, with its own origin and size parameters applied per draw.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, glowEffect, GameSession.GetInstance().Camera2.Transform);

                    EffectParameter glowOriginParam = glowEffect.Parameters[StringTable.aBh()];
                    EffectParameter glowSizeParam = glowEffect.Parameters[StringTable.aBI()];
                    for (int x = startX; x <= endX; x++)
                    {
                        for (int y = startY; y <= endY; y++)
                        {
                            // The glow texture covers the same tiles as the floor pass, and
                            // glowTileCount counts them for the diagnostics.
                            if (this.grid[x, y] != 0)
                            {
                                continue;
                            }
                            if (hazardTiles != null && hazardTiles.Contains(new Point(x, y)))
                            {
                                continue;
                            }
                            if (this.Cells[x, y] == 0)
                            {
                                continue;
                            }
                            if (!IsoGrid.IsTileVisible(x, y, visibleBounds))
                            {
                                continue;
                            }
                            IsoGrid.GetTileDrawParams(glowTexture, x, y, out Vector2 glowOrigin, out Vector2 glowSize);
                            glowOriginParam?.SetValue(glowOrigin);
                            glowSizeParam?.SetValue(glowSize);
                            IsoGrid.DrawTileDefault(spriteBatch, glowTexture, x, y, Color.White);
                            glowTileCount += 1;
                        }
                    }
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, GameSession.GetInstance().Camera2.Transform);
                }
            }

            if (logDiagnostics)
            {
                // The flag is set before writing, so a failed write is not retried. The file in
                // the app base directory records whether the effect exists, the texture caption,
                // the editing and isometric flags, the glow tile count and the biome; any
                // exception is swallowed so drawing goes on.
                initialized = true;
                try
                {
                    string diagnosticsPath = Path.Combine(AppContext.BaseDirectory, StringTable.abR());
                    File.WriteAllText(diagnosticsPath, $"{StringTable.abr()}{glowEffect != null}{StringTable.ch()}{StringTable.abS()}{GameSession.GetInstance().textures.Caption ?? StringTable.MU()}{StringTable.ch()}{StringTable.abs()}{IsEditing()}{StringTable.abT()}{IsoGrid.IsometricEnabled}{StringTable.ch()}{StringTable.abt()}{glowTileCount}{StringTable.ch()}{StringTable.abU()}{this.Biome}{StringTable.abu()}{AppContext.BaseDirectory}{StringTable.ch()}");
                }
                catch
                {
                }
            }

            // Foliage gets the same clamped range, visible bounds and hazard set as the floor
            // passes.
            this.DrawFoliage(spriteBatch, startX, endX, startY, endY, visibleBounds, hazardTiles);

            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (IsoGrid.IsTileVisible(x, y, visibleBounds) && this.Cells[x, y] != 0)
                    {
                        Point cell = new Point(x, y);
                        if (this.Props.TryGetValue(cell, out Texture2D prop))
                        {
                            if (!IsoGrid.IsometricEnabled)
                            {
                                // Non-isometric props are drawn at 1.5× and centred in their tile.
                                // Example: a 32-pixel prop in a 64-pixel tile becomes 48 pixels
                                // with an offset of 8.
                                float propWidth = prop.Width * 1.5f;
                                float propHeight = prop.Height * 1.5f;
                                Vector2 propPosition = new Vector2((x * this.tileSize) + ((this.tileSize - propWidth) / 2f), (y * this.tileSize) + ((this.tileSize - propHeight) / 2f));
                                spriteBatch.Draw(prop, propPosition, null, Color.White, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0f);
                            }
                            else
                            {
                                // Draw as rotated diamond (isometric): position center at tile center, rotate 45°, set sprite origin to texture center
                                Vector2 diamondCenter = IsoGrid.TileCenterToWorld(x, y);
                                Vector2 diamondOrigin = new Vector2(prop.Width * 0.5f, prop.Height * 0.5f);
                                spriteBatch.Draw(prop, diamondCenter, null, Color.White, MathHelper.ToRadians(45f), diamondOrigin, 1.5f, SpriteEffects.None, 0f);
                            }
                        }
                    }
                }
            }

            // Draw map decorations overlay
            if (IsVisible() && this.decorations2.Count > 0)
            {
                // Decorations are tested for visibility first; only those inside the map are
                // tested against Cells, so a decoration outside the map is never skipped for a
                // zero cell.
                foreach (MapDecoration decoration in this.decorations2)
                {
                    if (!IsoGrid.IsTileVisible(decoration.TileX, decoration.TileY, visibleBounds))
                    {
                        continue;
                    }
                    if (decoration.TileX >= 0 && decoration.TileX < this.width && decoration.TileY >= 0 && decoration.TileY < this.height && this.Cells[decoration.TileX, decoration.TileY] == 0)
                    {
                        continue;
                    }
                    Texture2D? decoTex = ResolveTexture(decoration.TextureKey);
                    if (decoTex != null)
                    {
                        if (!IsoGrid.IsometricEnabled)
                        {
                            IsoGrid.DrawTile(spriteBatch, decoTex, decoration.TileX, decoration.TileY, Color.White);
                        }
                        // Highlight cells with LimeGreen corner markers if decoration is on walkable terrain
                        if (decoration.IsOnWalkable && !IsoGrid.IsometricEnabled)
                        {
                            // The highlight is four L-shaped markers, each four pixels thick, one
                            // at each corner of the tile rectangle.
                            Rectangle cell = new Rectangle(decoration.TileX * this.tileSize, decoration.TileY * this.tileSize, this.tileSize, this.tileSize);
                            int segLen = 20; // 20px segments
                            Color highlightColor = Color.LimeGreen * 0.4f; // 40% alpha

                            // Top-left corner: horizontal then vertical
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.X, cell.Y, segLen, 4), highlightColor);
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.X, cell.Y, 4, segLen), highlightColor);

                            // Top-right corner: horizontal then vertical
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.Right - segLen, cell.Y, segLen, 4), highlightColor);
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.Right - 4, cell.Y, 4, segLen), highlightColor);

                            // Bottom-left corner: horizontal then vertical
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.X, cell.Bottom - 4, segLen, 4), highlightColor);
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.X, cell.Bottom - segLen, 4, segLen), highlightColor);

                            // Bottom-right corner: horizontal then vertical
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.Right - segLen, cell.Bottom - 4, segLen, 4), highlightColor);
                            spriteBatch.Draw(this.backdrop, new Rectangle(cell.Right - 4, cell.Bottom - segLen, 4, segLen), highlightColor);
                        }
                    }
                }
            }

            // Draw the void background around the map
            int voidMinX = Math.Max(-11, minTileX);
            // The void ring reuses the shader pass's range, up to 11 tiles past each edge, and
            // skips every tile inside the map.
            int voidMaxX = Math.Min(this.width + 11 - 1, maxTileX);
            int voidMinY = Math.Max(-11, minTileY);
            int voidMaxY = Math.Min(this.height + 11 - 1, maxTileY);

            for (int x = voidMinX; x <= voidMaxX; x++)
            {
                for (int y = voidMinY; y <= voidMaxY; y++)
                {
                    if (x >= 0 && y >= 0 && x < this.width && y < this.height)
                    {
                        continue;
                    }
                    if (!IsoGrid.IsTileVisible(x, y, visibleBounds))
                    {
                        continue;
                    }
                    if (IsoGrid.IsometricEnabled)
                    {
                        // While locked or editing, the tinted fallback tile is drawn only if dirty
                        // is false, meaning the shader pass did not paint the ring; in other
                        // states the default tile is used.
                        if (IsLocked() || IsEditing())
                        {
                            // The shader pass already covered these tiles
                            if (!this.dirty)
                            {
                                ArtCatalog catalog = GameSession.GetInstance().textures;
                                Texture2D voidTexture = catalog.GetTile18() ?? catalog.GetTile06();
                                if (voidTexture != null)
                                {
                                    IsoGrid.DrawTileDefault(spriteBatch, voidTexture, x, y, new Color(200, 120, 80));
                                }
                            }
                        }
                        else
                        {
                            IsoGrid.DrawTileDefault(spriteBatch, this.textures.GetDefaultTile(), x, y, Color.White);
                        }
                    }
                    else
                    {
                        IsoGrid.DrawTile(spriteBatch, this.textures.GetTexture03(), x, y, Color.White);
                    }
                }
            }

            // Far points are redrawn after the void ring with their own tile texture. Each entry
            // must lie inside the map, because Cells is indexed without a range check.
            if (IsoGrid.IsometricEnabled && this.FarPoints.Count > 0)
            {
                foreach (var tileIdx in this.FarPoints)
                {
                    if (!IsoGrid.IsTileVisible(tileIdx.X, tileIdx.Y, visibleBounds))
                    {
                        continue;
                    }
                    if (this.Cells[tileIdx.X, tileIdx.Y] == 0)
                    {
                        continue;
                    }
                    Texture2D? grassTexIso = GameSession.GetInstance().textures.GetTileAt(GetTile(tileIdx.X, tileIdx.Y));
                    IsoGrid.DrawTileDefault(spriteBatch, grassTexIso, tileIdx.X, tileIdx.Y, Color.White);
                }
            }

            // Black overlay hides unlit content including decorations
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (!IsoGrid.IsTileVisible(x, y, visibleBounds))
                    {
                        continue;
                    }
                    // Darkness is 1 minus the tile's intensity, and tiles with intensity 1 or more
                    // are skipped. Example: an intensity of 0.25 draws black at 75% alpha.
                    float darkness = 1f - this.intensities[x, y];
                    if (darkness <= 0f)
                    {
                        continue;
                    }
                    Color darknessColor = new Color(0f, 0f, 0f, darkness);
                    if (IsoGrid.IsometricEnabled)
                    {
                        IsoGrid.DrawTileFitted(spriteBatch, GameSession.GetInstance().textures.GetTexture022(), x, y, darknessColor);
                    }
                    else
                    {
                        IsoGrid.DrawTile(spriteBatch, this.backdrop, x, y, darknessColor);
                    }
                }
            }

            // Draw placed props with their light level
            if (IsoGrid.IsometricEnabled && GetIsDirty() && this.overlays.Count > 0)
            {
                // Placed props are drawn only in isometric mode, with the dirty flag on and at
                // least one overlay. The effect is optional; when it exists, the batch uses
                // Immediate mode with the camera parameter's transform, and the parameters are set
                // without null checks, so this effect must define all of them.
                Effect? propEffect = this.textures.postEffect10;
                if (propEffect != null)
                {
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, propEffect, camera.Transform);
                    propEffect.Parameters[StringTable.abJ()].SetValue(3f);
                }
                foreach (PropPlacer.PlacedProp placed in this.overlays)
                {
                    if (!placed.Bounds.Intersects(visibleBounds))
                    {
                        continue;
                    }
                    // Position is used to index Cells without a range check, so every placed prop
                    // must lie inside the map.
                    if (this.Cells[placed.Position.X, placed.Position.Y] == 0)
                    {
                        continue;
                    }
                    Texture2D? tex = this.textures.GetCachedTexture(PropPlacer.GetSpriteName(placed.SizeTier));
                    if (tex == null)
                    {
                        continue;
                    }
                    // Brightness scales only RGB and alpha stays at 1. Without the effect the tint
                    // is a warm grey: (210, 205, 200) at brightness 0.5 becomes (105, 102.5, 100).
                    float brightness = GetLightLevel(placed.Position.X, placed.Position.Y);
                    if (propEffect != null)
                    {
                        Rectangle frame = placed.SourceRect ?? tex.Bounds;
                        // The source frame is normalized to texture UVs. Example: a frame of (32,
                        // 0, 32, 32) on a 128×32 texture gives (0.25, 0, 0.25, 1).
                        propEffect.Parameters[StringTable.abV()].SetValue(new Vector4((float)frame.X / tex.Width, (float)frame.Y / tex.Height, (float)frame.Width / tex.Width, (float)frame.Height / tex.Height));
                        propEffect.Parameters[StringTable.abv()].SetValue(new Vector2(placed.Bounds.Width, placed.Bounds.Height));
                        propEffect.Parameters[StringTable.abW()].SetValue(PropPlacer.GetOrigin(placed.SizeTier));
                    }
                    Color tint = propEffect != null ? Color.White : new Color(210, 205, 200);
                    spriteBatch.Draw(tex, placed.Bounds, placed.SourceRect, new Color(new Vector4(tint.ToVector3() * brightness, 1f)));
                }
                if (propEffect != null)
                {
                    spriteBatch.End();
                    // The Deferred batch is restored only if the effect pass began; a null blend
                    // state makes SpriteBatch use alpha blending, and the transform here is the
                    // camera parameter's.
                    spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, camera.Transform);
                }
            }
        }
    }
}
