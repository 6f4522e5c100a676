/*
 * Renders one frame of the dungeon map as a fixed series of layered passes on a SpriteBatch the
 * caller has already begun. When a fog layer is set, only the fog is drawn. Otherwise the passes
 * run in this order, and later passes paint over earlier ones: an optional shader-driven liquid
 * pass, walls and reserved liquid cells, preview feathering, floors with flat-mode wall shadows, a
 * debug glow pass, then sparkles, lights, feature sprites, decorations, the off-map border,
 * clutter, darkness shading and placed props. Each pass that needs a custom effect ends the batch
 * and restarts it in Immediate mode so per-tile parameter changes reach each draw, then restores a
 * Deferred alpha-blended batch. The highlighted field records whether the shader liquid pass ran,
 * and later passes skip their CPU fallbacks when it is set.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Boss;
using EvvaBex;
using EvvaBex.MapEditor;
using EvvaBex.Settings;
using Gameplay;
using Gameplay.Ui;
using Localization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Game
{
    public partial class DungeonMap
    {
        /// <summary>
        /// The caller must have begun spriteBatch, because several passes call End before Begin.
        /// The view argument supplies the transform for the lit scene and the prop pass, while the
        /// other passes take theirs from MainGame.Instance.Camera.
        /// </summary>
        public void DrawMap(SpriteBatch spriteBatch, ViewCamera view)
        {
            // Both structs are passed by ref into the context helpers. cave carries the scored
            // range's offset and exclusion set, and sample carries the time step, origin and tile
            // size for the drift helpers.
            CaveContext cave = default;
            LightSample sample = default;
            // context ties the helper queries to this map and batch, so edge, obstruction and
            // placement tests read this map's state.
            RenderContext context = new RenderContext();
            context.Map = this;
            context.Batch = spriteBatch;
            // Both early exits return before any End/Begin, so the caller's batch state is left
            // unchanged.
            if (!IsGenerated)
            {
                return;
            }
            if (Camera.IsSuspended)
            {
                return;
            }
            // The list is cleared before the fog check, so a frame drawn through the fog layer
            // ends with no light entries.
            lights.Clear();
            Rectangle bounds = MainGame.Instance.Camera.GetVisibleBounds();

            // With a fog layer present, no tile, decoration, shading or prop pass runs for this
            // frame.
            if (fogLayer != null)
            {
                // The predicate is created on the first fog frame and then kept in the field for
                // later frames.
                if (lightPredicate == null)
                {
                    lightPredicate = context.IsWallCell;
                }
                fogLayer.Draw(spriteBatch, bounds, tileSize, lightPredicate);
                return;
            }

            // The camera's tile range can extend past the map, so it is clamped. For example, minX
            // = -3, maxX = 40 on a 32-wide map gives columns 0 to 31. The unclamped values are
            // kept for the padded border ranges.
            Camera.GetTileRange(bounds, out int minX, out int minY, out int maxX, out int maxY);
            int startX = Math.Max(0, minX);
            int endX = Math.Min(width - 1, maxX);
            int startY = Math.Max(0, minY);
            int endY = Math.Min(height - 1, maxY);

            // Time, pause state, RNG and particle system are read once and shared by every pass
            // below. canPause later blocks particle spawning.
            float time = (float)MainGame.Instance.Elapsed().TotalSeconds;
            bool canPause = MainGame.Instance.CanPause();
            Random random = MainGame.Instance.Rng;
            ParticleSystem particles = MainGame.Instance.Particles();
            // Reset each frame. It is set true only when the shader liquid pass actually draws.
            highlighted = false;

            Effect liquidEffect = MainGame.Instance.pixelTexture2.LiquidEffect;
            // The same five-state test guards the per-tile liquid fallback in the wall pass.
            if (IsDiscovered() || IsFocused() || IsPreview() || IsReady() || IsUnderground())
            {
                // The shader pass needs isometric mode, a loaded liquid effect and at least one
                // reserved cell. Otherwise reserved cells fall back to CPU wave drawing in the
                // wall loop.
                if (Camera.IsIsometric && liquidEffect != null && ReservedCells.Count > 0)
                {
                    // In a special state the wall texture serves as the liquid surface. Otherwise
                    // the atlas liquid texture is used, or its fallback when that is null.
                    Texture2D liquidTexture = (HasSpecialState() ? GetWallTexture() : (MainGame.Instance.pixelTexture2.GetLiquidTexture() ?? MainGame.Instance.pixelTexture2.GetLiquidFallback()));
                    if (liquidTexture != null)
                    {
                        highlighted = true;
                        // Every parameter lookup uses ?., so a name the loaded effect does not
                        // declare is skipped instead of set. The Vector2 here holds the same
                        // values as halfWidth and halfHeight in the fallback ripple grid.
                        liquidEffect.Parameters[LocalizedText.a()]?.SetValue(time);
                        liquidEffect.Parameters[LocalizedText.adR()]?.SetValue(new Vector2(212f, 120f));
                        liquidEffect.Parameters[LocalizedText.aeA()]?.SetValue(20f);
                        liquidEffect.Parameters[LocalizedText.aea()]?.SetValue(0.16f);
                        Color deepColor;
                        Color surfaceColor;
                        Color crestColor;
                        Color shoreColor;
                        // A fixed warm palette is used outside a special state. In a special state
                        // all four colours come from GetPalette.
                        if (!HasSpecialState())
                        {
                            deepColor = new Color(120, 45, 25);
                            surfaceColor = new Color(255, 180, 90);
                            crestColor = new Color(255, 220, 130);
                            shoreColor = new Color(60, 15, 8);
                        }
                        else
                        {
                            (deepColor, surfaceColor, crestColor, shoreColor) = GetPalette();
                        }
                        liquidEffect.Parameters[LocalizedText.aeB()]?.SetValue(deepColor.ToVector4());
                        liquidEffect.Parameters[LocalizedText.aeb()]?.SetValue(surfaceColor.ToVector4());
                        liquidEffect.Parameters[LocalizedText.aeC()]?.SetValue(crestColor.ToVector4());
                        liquidEffect.Parameters[LocalizedText.aec()]?.SetValue(shoreColor.ToVector4());
                        Color glowColor = HasSpecialState() ? GetFogColor() : new Color(255, 237, 173);
                        liquidEffect.Parameters[LocalizedText.aeD()]?.SetValue(glowColor.ToVector4());
                        // Flow strength is nonzero only in preview. Every other state sends 0.
                        liquidEffect.Parameters[LocalizedText.aed()]?.SetValue(IsPreview() ? ProfileStore.GetFlowStrength() : 0f);
                        // lavaLike holds when the map is focused, ready and not flipped, or in a
                        // special state with the Lava biome. warm also covers every non-special
                        // map, so only special non-lava biomes get the cool settings.
                        bool lavaLike = IsFocused() || (IsReady() && !IsFlipped()) || (HasSpecialState() && Biome == RoguelikeBiome.Lava);
                        bool waterBiome = HasSpecialState() && Biome == RoguelikeBiome.Water;
                        bool warm = lavaLike || !HasSpecialState();
                        bool flowing = SettingsManager.Current.FlowingLiquidEnabled;
                        liquidEffect.Parameters[LocalizedText.aeE()]?.SetValue(NoiseTexture.BuildNoiseTexture(spriteBatch.GraphicsDevice));
                        liquidEffect.Parameters[LocalizedText.ue()]?.SetValue(flowing ? 1f : 0f);
                        // Three parameters switch together on warm. For example, a warm map sends
                        // 0.6, 1 and (0.685, 0.865), and a cool one sends 1, 0 and (0.55, 0.76).
                        liquidEffect.Parameters[LocalizedText.aee()]?.SetValue(warm ? 0.6f : 1f);
                        liquidEffect.Parameters[LocalizedText.aeF()]?.SetValue(warm ? 1f : 0f);
                        liquidEffect.Parameters[LocalizedText.aef()]?.SetValue(warm
                            ? new Vector2(0.685f, 0.865f)
                            : new Vector2(0.55f, 0.76f));
                        liquidEffect.Parameters[LocalizedText.aeG()]?.SetValue(0.21f);
                        liquidEffect.Parameters[LocalizedText.aEw()]?.SetValue(0f);
                        // Ripples are requested only when flowing liquid and the ripple setting
                        // are both on.
                        FogOfWar.BindShaderParameters(liquidEffect, liquidTexture, flowing && SettingsManager.Current.WaterRipplesEnabled);
                        fogTexture = flowing ? liquidTexture : null;
                        float ambient = MainGame.Instance.GetAmbientLight();
                        // Glow is scaled by ambient light. For example, lava at ambient 0.5 gives
                        // 0.45 × (1 + 0.6) = 0.72, and the Water biome at the same ambient gives
                        // 1.6.
                        float glowStrength = (lavaLike ? 0.45f : (waterBiome ? 1f : 0.8f)) * (1f + 1.2f * ambient);
                        liquidEffect.Parameters[LocalizedText.aeg()]?.SetValue(glowStrength);
                        LightLayer lighting = MainGame.Instance.GetLighting();
                        // The light map is used only when the lighting layer reports a redraw and
                        // has a map. Otherwise its strength is 0 and the liquid texture is bound
                        // in the sampler's place.
                        bool useLightMap = lighting.GetNeedsRedraw() && lighting.LightMap() != null;
                        liquidEffect.Parameters[LocalizedText.aeH()]?.SetValue(useLightMap ? (lavaLike ? 0.55f : 0.9f) : 0f);
                        liquidEffect.Parameters[LocalizedText.aeh()]?.SetValue(useLightMap ? lighting.LightMap() : liquidTexture);
                        if (useLightMap)
                        {
                            Matrix transform = MainGame.Instance.Camera.GetTransform();
                            float mapWidth = lighting.LightMap().Width * 4;
                            float mapHeight = lighting.LightMap().Height * 4;
                            // The camera's scale (M11, M22) and translation (M41, M42) are divided
                            // by four times the light map size and packed into one Vector4, so the
                            // shader can map drawn positions onto the light map.
                            liquidEffect.Parameters[LocalizedText.aeI()]?.SetValue(new Vector4(transform.M11 / mapWidth, transform.M22 / mapHeight, transform.M41 / mapWidth, transform.M42 / mapHeight));
                            liquidEffect.Parameters[LocalizedText.aei()]?.SetValue(lighting.AmbientColor.ToVector3());
                        }
                        // Immediate mode applies the effect at each Draw, so the per-tile SetValue
                        // calls in the loop below reach the matching tile. In Deferred mode only
                        // the values current at End would be used.
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, liquidEffect, MainGame.Instance.Camera.GetTransform());
                        // The six per-tile parameters are looked up once, outside the tile loop.
                        EffectParameter uvOffsetParam = liquidEffect.Parameters[LocalizedText.adV()];
                        EffectParameter uvSizeParam = liquidEffect.Parameters[LocalizedText.adv()];
                        EffectParameter tileParam = liquidEffect.Parameters[LocalizedText.aEx()];
                        EffectParameter edgeParam = liquidEffect.Parameters[LocalizedText.aEX()];
                        EffectParameter fadeParam = liquidEffect.Parameters[LocalizedText.aEY()];
                        EffectParameter cornerParam = liquidEffect.Parameters[LocalizedText.aEz()];
                        // By default the liquid range is the clamped visible range. When the map
                        // is focused or in preview, it widens up to 11 tiles past each edge. For
                        // example, minX = -20 gives OffsetX = -11, so off-map cells are drawn as
                        // liquid by this pass.
                        cave.OffsetX = startX;
                        int caveEndX = endX;
                        cave.OffsetY = startY;
                        int caveEndY = endY;
                        if (IsFocused() || IsPreview())
                        {
                            cave.OffsetX = Math.Max(-11, minX);
                            caveEndX = Math.Min(width + 11 - 1, maxX);
                            cave.OffsetY = Math.Max(-11, minY);
                            caveEndY = Math.Min(height + 11 - 1, maxY);
                        }
                        // In preview, the current field's cells are also drawn as liquid even when
                        // they are not reserved. UseExclusions guards against an empty set.
                        cave.Exclusions = IsPreview() ? CurrentField.GetCells() : null;
                        cave.UseExclusions = cave.Exclusions != null && cave.Exclusions.Count > 0;
                        // The span covers one extra cell on each side. For example, OffsetX 0 and
                        // caveEndX 9 give spanX 12, scored for cells -1 to 10, so neighbour
                        // lookups at the range edge still find a score.
                        int spanX = caveEndX - cave.OffsetX + 3;
                        int spanY = caveEndY - cave.OffsetY + 3;
                        if (flowing && spanX > 0 && spanY > 0)
                        {
                            // The buffer is reallocated only when too small, with 8 cells of slack
                            // per axis, so small camera moves reuse the same array.
                            if (intensity == null || intensity.GetLength(0) < spanX || intensity.GetLength(1) < spanY)
                            {
                                intensity = new float[spanX + 8, spanY + 8];
                            }
                            for (int i = 0; i < spanX; i++)
                            {
                                for (int j = 0; j < spanY; j++)
                                {
                                    // Index i holds cell OffsetX - 1 + i. Scores are computed only
                                    // when flowing is on.
                                    intensity[i, j] = context.ScoreCell(cave.OffsetX - 1 + i, cave.OffsetY - 1 + j, ref cave);
                                }
                            }
                        }
                        // Off-map cells in the widened range skip the reserved/field test and are
                        // always considered, subject to the visibility test below.
                        for (int x = cave.OffsetX; x <= caveEndX; x++)
                        {
                            for (int y = cave.OffsetY; y <= caveEndY; y++)
                            {
                                if (x >= 0 && y >= 0 && x < width && y < height)
                                {
                                    Point cell = new Point(x, y);
                                    // An in-map cell is skipped when it is neither reserved nor in
                                    // the preview field, or when Tiles2 is 0 there.
                                    if ((!ReservedCells.Contains(cell) && (!cave.UseExclusions || !cave.Exclusions.Contains(cell))) || (int)Tiles2[x, y] == 0)
                                    {
                                        continue;
                                    }
                                }
                                if (!Camera.IsTileVisible(x, y, bounds))
                                {
                                    continue;
                                }
                                // The camera returns this tile's UV offset and size within the
                                // texture. The shader receives them before each draw.
                                Camera.GetTileQuad(liquidTexture, x, y, out var uvOffset, out var uvSize);
                                uvOffsetParam?.SetValue(uvOffset);
                                uvSizeParam?.SetValue(uvSize);
                                tileParam?.SetValue(new Vector2(x, y));
                                // X is 1 only when flowing is off and the left-edge test holds at
                                // y-1, y and y+1. Z is the same check along the top edge across
                                // x-1, x and x+1. Y and W carry the obstruction values to the
                                // right and below.
                                edgeParam?.SetValue(new Vector4(!flowing && context.HasLeftEdge(x, y, ref cave)
                                    && context.HasLeftEdge(x, y - 1, ref cave)
                                    && context.HasLeftEdge(x, y + 1, ref cave) ? 1f : 0f, context.ObstructionValue(x + 1, y, ref cave),
                                    !flowing && context.HasTopEdge(x, y, ref cave)
                                    && context.HasTopEdge(x - 1, y, ref cave)
                                    && context.HasTopEdge(x + 1, y, ref cave) ? 1f : 0f, context.ObstructionValue(x, y + 1, ref cave)));
                                // Fade is 0 when any of the 8 adjacent cells is obstructed, 0.5
                                // when only the ring two cells away has one, and 1 otherwise. The
                                // outer loop condition stops scanning once a lower value is found.
                                float edgeFade = 1f;
                                for (int dx = -1; dx <= 1 && edgeFade > 0f; dx++)
                                {
                                    for (int dy = -1; dy <= 1; dy++)
                                    {
                                        if ((dx != 0 || dy != 0) && context.ObstructionValue(x + dx, y + dy, ref cave) > 0f)
                                        {
                                            edgeFade = 0f;
                                            break;
                                        }
                                    }
                                }
                                if (edgeFade > 0f)
                                {
                                    for (int dx = -2; dx <= 2 && edgeFade > 0.5f; dx++)
                                    {
                                        for (int dy = -2; dy <= 2; dy++)
                                        {
                                            // Only cells on the outer ring (some offset of ±2) are
                                            // tested. The inner 3×3 was already checked.
                                            if ((dx == -2 || dx == 2 || dy == -2 || dy == 2)
                                                && context.ObstructionValue(x + dx, y + dy, ref cave) > 0f)
                                            {
                                                edgeFade = 0.5f;
                                                break;
                                            }
                                        }
                                    }
                                }
                                fadeParam?.SetValue(edgeFade);
                                // Corner heights and backward obstruction samples are computed
                                // only for flowing liquid.
                                if (flowing)
                                {
                                    Vector4 corners = new Vector4(context.AverageHeight(x, y, ref cave), context.AverageHeight(x + 1, y, ref cave),
                                        context.AverageHeight(x, y + 1, ref cave), context.AverageHeight(x + 1, y + 1, ref cave));
                                    cornerParam?.SetValue(corners);
                                    Vector4 nearSources = new Vector4(context.ObstructionValue(x - 1, y, ref cave), context.ObstructionValue(x, y - 1, ref cave),
                                        context.ObstructionValue(x - 1, y - 1, ref cave), 0f);
                                    Vector2 farSources = new Vector2(context.ObstructionValue(x - 2, y - 1, ref cave), context.ObstructionValue(x - 1, y - 2, ref cave));
                                    // An entry is recorded only when at least one of the five
                                    // sampled obstruction values is positive. It holds the tile
                                    // coordinates, the samples, the fade and the corner heights
                                    // for this frame.
                                    if (nearSources.X + nearSources.Y + nearSources.Z + farSources.X + farSources.Y > 0f)
                                    {
                                        lights.Add(new LightInstance { Index = x, Variant = y, ColorStart = nearSources, Velocity = farSources, Lifetime = edgeFade, ColorEnd = corners });
                                    }
                                }
                                // The iso tile is drawn through the active effect, with white tint
                                // so colour comes from the shader.
                                Camera.DrawIsoTile(spriteBatch, liquidTexture, x, y, Color.White);
                            }
                        }
                        // Restores the Deferred alpha-blended camera batch that the rest of the
                        // method draws into.
                        spriteBatch.End();
                        spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, MainGame.Instance.Camera.GetTransform());
                    }
                }
            }
            // The two structs act as loop counters and are passed by ref to DrawSnowDrift, so the
            // drift helper sees the current column and row.
            HashSeed column = default;
            ColumnCursor row = default;
            for (column.Value = startX; column.Value <= endX; column.Value++)
            {
                for (row.Value = startY; row.Value <= endY; row.Value++)
                {
                    int x = column.Value;
                    int y = row.Value;
                    // This loop draws only cells where Tiles is nonzero. Cells with Tiles 0 are
                    // drawn later by the floor pass.
                    if (!Camera.IsTileVisible(x, y, bounds) || (int)Tiles2[x, y] == 0 || Tiles[x, y] == 0)
                    {
                        continue;
                    }
                    Point cell = new Point(x, y);
                    // A cell missing from Flags counts as unflagged.
                    bool flagged = Flags.ContainsKey(cell) && Flags[cell];
                    // Walls are drawn dark grey, and lighter grey when the map is discovered or
                    // underground.
                    Color wallColor = new Color(38, 38, 38);
                    if (IsDiscovered() || IsUnderground())
                    {
                        wallColor = new Color(150, 150, 150);
                    }
                    if (Camera.IsIsometric)
                    {
                        // In isometric mode, reserved cells in the liquid states are drawn as
                        // liquid surface. Every other cell gets an edge texture.
                        if ((IsDiscovered() || IsFocused() || IsPreview() || IsReady() || IsUnderground()) && ReservedCells.Contains(cell))
                        {
                            Atlas atlas = MainGame.Instance.pixelTexture2;
                            // The texture is picked the same way as in the shader pass.
                            Texture2D surfaceTexture = HasSpecialState() ? GetWallTexture() : atlas.GetLiquidTexture() ?? atlas.GetLiquidFallback();
                            Color lowColor = new Color(120, 45, 25);
                            Color highColor = new Color(255, 180, 90);
                            Color emberColor = new Color(255, 150, 60);
                            Color sparkColor = new Color(255, 230, 170);
                            // In a special state, the low, high and spark colours come from the
                            // palette and its fourth colour is discarded. Only the Ice, Desert and
                            // Water biomes change the ember colour. Others keep the default
                            // orange.
                            if (HasSpecialState())
                            {
                                (lowColor, highColor, sparkColor, _) = GetPalette();
                                switch (Biome)
                                {
                                    case RoguelikeBiome.Ice:
                                        emberColor = new Color(130, 205, 255);
                                        break;
                                    case RoguelikeBiome.Desert:
                                        emberColor = new Color(205, 130, 255);
                                        break;
                                    case RoguelikeBiome.Water:
                                        emberColor = new Color(150, 232, 240);
                                        break;
                                    default:
                                        break;
                                }
                            }
                            // Shader/particle time ticks five times per second.
                            sample.Scale = (float)Math.Floor((double)(time * 5f)) / 5f;
                            sample.Origin = Camera.TileToWorld(x, y);
                            // This CPU wave and ripple overlay runs only when the shader pass did
                            // not draw.
                            if (!highlighted)
                            {
                                // The sine weights add to 1, so 0.5 ± 0.3 ± 0.2 already stays
                                // within 0 to 1. Neighbouring tiles get different phases through x
                                // + y and x - y.
                                float wave = MathHelper.Clamp(
                                    0.5f + 0.3f * (float)Math.Sin(sample.Scale * 0.45f + (x + y) * 0.9f)
                                         + 0.2f * (float)Math.Sin(sample.Scale * 0.7f - (x - y) * 0.35f + 1.7f),
                                    0f, 1f);
                                Color waveColor = Color.Lerp(lowColor, highColor, wave);
                                Camera.DrawIsoTile(spriteBatch, surfaceTexture, x, y, waveColor);
                                // The grid is coarser when zoom is below 0.5. Cell sizes use
                                // integer division before the float cast: 424/62 = 6 and 240/34 =
                                // 7, or 424/31 = 13 and 240/17 = 14 when zoomed out.
                                bool zoomedOut = MainGame.Instance.Camera.GetZoom() < 0.5f;
                                int columns = (zoomedOut ? 31 : 62);
                                int rows = (zoomedOut ? 17 : 34);
                                float halfWidth = 212f;
                                float halfHeight = 120f;
                                float cellWidth = (float)(424 / columns);
                                float cellHeight = (float)(240 / rows);
                                // The grid covers ±212 by ±120 world units around the tile origin,
                                // in whole grid cells.
                                int firstColumn = (int)Math.Floor((sample.Origin.X - halfWidth) / cellWidth);
                                int lastColumn = (int)Math.Floor((sample.Origin.X + halfWidth) / cellWidth);
                                int firstRow = (int)Math.Floor((sample.Origin.Y - halfHeight) / cellHeight);
                                int lastRow = (int)Math.Floor((sample.Origin.Y + halfHeight) / cellHeight);
                                int rowIndex = 0;
                                for (int r = firstRow; r <= lastRow; r++)
                                {
                                    // Row and column sine terms are precomputed once per tile.
                                    // Slot 0 maps to firstRow or firstColumn.
                                    waveOffsets[rowIndex++] = 0.3f * (float)Math.Sin(sample.Scale * 0.45f + (r + 0.5f) * cellHeight / halfHeight * 0.9f);
                                }
                                int columnIndex = 0;
                                for (int c = firstColumn; c <= lastColumn; c++)
                                {
                                    waveAmplitudes[columnIndex++] = 0.2f * (float)Math.Sin(sample.Scale * 0.7f - (c + 0.5f) * cellWidth / halfWidth * 0.35f + 1.7f);
                                }
                                int rowSlot = 0;
                                for (int r = firstRow; r <= lastRow; r++)
                                {
                                    // This test and the column test below keep only cells where
                                    // the normalised horizontal plus vertical distance is at most
                                    // 1, a diamond around the tile origin.
                                    float rowDistance = Math.Abs((r + 0.5f) * cellHeight - sample.Origin.Y) / halfHeight;
                                    if (!(rowDistance > 1f))
                                    {
                                        int columnSlot = 0;
                                        for (int c = firstColumn; c <= lastColumn; c++)
                                        {
                                            if (!(Math.Abs((c + 0.5f) * cellWidth - sample.Origin.X) / halfWidth + rowDistance > 1f))
                                            {
                                                // The hash keeps the low 8 bits, so jitter falls
                                                // between -0.08 and +0.08 for a fixed grid cell and
                                                // does not change between frames.
                                                float jitter = (((c * 73856093 ^ r * 19349663) & 255) / 255f - 0.5f) * 0.16f;
                                                // delta compares the cell's quantised wave value
                                                // with the tile's own wave.
                                                float delta = Quantize(0.5f + waveOffsets[rowSlot] + waveAmplitudes[columnSlot] + jitter) - wave;
                                                // Differences under 0.1 draw nothing. Higher cells
                                                // get a pale tint and lower cells a dark blue one,
                                                // with alpha |delta| × 0.85 capped at 0.5. For
                                                // example, delta 0.3 gives 0.255 and delta 0.7 is
                                                // capped at 0.5.
                                                if (Math.Abs(delta) >= 0.1f)
                                                {
                                                    Color rippleColor = delta > 0f ? new Color(235, 248, 255) : new Color(18, 42, 88);
                                                    float rippleAlpha = Math.Min(0.5f, Math.Abs(delta) * 0.85f);
                                                    spriteBatch.Draw(fallbackTexture, new Vector2(c * cellWidth, r * cellHeight), null,
                                                        rippleColor * rippleAlpha, 0f, Vector2.Zero,
                                                        new Vector2(cellWidth + 0.5f, cellHeight + 0.5f), SpriteEffects.None, 0f);
                                                }
                                            }
                                            columnSlot++;
                                        }
                                    }
                                    rowSlot++;
                                }
                            }
                            // The tile size must be in sample before the drift helpers read it.
                            sample.TileSize = 10.6f;
                            if (!highlighted)
                            {
                                // Three drift layers use different parameters. Like the ripples,
                                // they are skipped when the shader pass ran.
                                context.DrawSnowDrift(1, 0.17f, 0.34f, ref column, ref row, ref sample);
                                context.DrawSnowDrift(2, 0.11f, 0.24f, ref column, ref row, ref sample);
                                context.DrawSnowDrift(3, 0.14f, 0.28f, ref column, ref row, ref sample);
                            }
                            // Spawning is per reserved tile per frame, and never while canPause is
                            // true. For example, 200 visible reserved tiles average about 0.3
                            // bubbles and 0.6 embers per frame.
                            if (!canPause && particles != null && random.NextDouble() < 0.0015)
                            {
                                Vector2 bubblePosition = new Vector2((column.Value + (float)random.NextDouble()) * tileSize,
                                    (row.Value + (float)random.NextDouble()) * tileSize);
                                particles.SpawnCustomParticle(bubblePosition, new Vector2(0f, -6f), 0.22f + (float)random.NextDouble() * 0.15f,
                                    Color.White, 3f + (float)random.NextDouble() * 2.5f, 2f, 0f);
                            }
                            if (!canPause && particles != null && random.NextDouble() < 0.003)
                            {
                                Vector2 emberPosition = new Vector2((column.Value + (float)random.NextDouble()) * tileSize,
                                    (row.Value + (float)random.NextDouble()) * tileSize);
                                // About 30% of embers take the spark colour and the rest the biome
                                // ember colour.
                                Color particleColor = random.NextDouble() < 0.3 ? sparkColor : emberColor;
                                particles.SpawnCustomParticle(emberPosition,
                                    new Vector2(((float)random.NextDouble() - 0.5f) * 20f,
                                        -(40f + (float)random.NextDouble() * 55f)),
                                    1.8f + (float)random.NextDouble() * 1.4f, particleColor, 3.5f + (float)random.NextDouble() * 3f, 2.6f, 0f);
                            }
                        }
                        else
                        {
                            // Undiscovered maps above ground use the value-based edge texture.
                            // Discovered or underground maps prefer the alternate edge texture and
                            // fall back to the value-based one when it is null.
                            Texture2D edgeTexture = ((!IsDiscovered() && !IsUnderground())
                                ? MainGame.Instance.pixelTexture2.GetEdgeTexture(GetValue(x, y))
                                : MainGame.Instance.pixelTexture2.GetAltEdgeTexture() ?? MainGame.Instance.pixelTexture2.GetEdgeTexture(GetValue(x, y)));
                            Camera.DrawIsoTile(spriteBatch, edgeTexture, x, y, wallColor);
                        }
                    }
                    else
                    {
                        // Flat mode picks the flagged wall texture for flagged cells.
                        Texture2D wallTexture = (flagged ? tileAtlas.GetFlaggedWallTexture() : tileAtlas.GetWallTexture());
                        Camera.DrawFlatTile(spriteBatch, wallTexture, x, y, wallColor);
                    }
                    if (!Camera.IsIsometric)
                    {
                        // Per-cell overlay textures are drawn only in flat mode, on top of the
                        // wall.
                        if (Textures.TryGetValue(cell, out Texture2D overlayTexture))
                        {
                            Camera.DrawFlatTile(spriteBatch, overlayTexture, x, y, Color.White, 190.8f, 36f);
                        }
                    }
                }
            }
            // In preview with a non-empty field, these cells are left out of the floor and glow
            // passes and passed to DrawSparkles. They are drawn as liquid instead.
            HashSet<Point> excluded = IsPreview() && CurrentField.GetCells().Count > 0 ? CurrentField.GetCells() : null;

            // Feathering is a preview-only alternative used when flowing liquid is off.
            if (IsPreview() && ProfileStore.IsFeatheringEnabled() && !SettingsManager.Current.FlowingLiquidEnabled)
            {
                ExcludedCells blocked = default;
                blocked.Blocked = CurrentField.GetCells();
                for (int x = startX; x <= endX; x++)
                {
                    for (int y = startY; y <= endY; y++)
                    {
                        Point cell = new Point(x, y);
                        // Only reserved or field cells get feathered edges.
                        if (!ReservedCells.Contains(cell) && !blocked.Blocked.Contains(cell))
                        {
                            continue;
                        }
                        if (!Camera.IsTileVisible(x, y, bounds) || (int)Tiles2[x, y] == 0)
                        {
                            continue;
                        }
                        // before tests the left and upper neighbours, after the right and lower
                        // ones. A cell with neither free gets nothing drawn.
                        bool before = context.IsFreeForPlacement(x - 1, y, ref blocked) || context.IsFreeForPlacement(x, y - 1, ref blocked);
                        bool after = context.IsFreeForPlacement(x + 1, y, ref blocked) || context.IsFreeForPlacement(x, y + 1, ref blocked);
                        if (!before && !after)
                        {
                            continue;
                        }
                        // Cells with no tile texture are skipped.
                        Texture2D featherTexture = GetTileTexture(x, y);
                        if (featherTexture == null)
                        {
                            continue;
                        }
                        Camera.GetTileQuad(featherTexture, x, y, out Vector2 position, out Vector2 size);
                        // The colour is white scaled to 0.62, so both halves are drawn
                        // semi-transparent.
                        Color featherColor = Color.White * 0.62f;
                        // Top half for a neighbour before the tile, bottom half for one after it.
                        if (before)
                        {
                            // Sizes are truncated to whole pixels. For example, size.Y 33 gives a
                            // 16-pixel top half.
                            spriteBatch.Draw(featherTexture, new Rectangle((int)position.X, (int)position.Y, (int)size.X, (int)(size.Y / 2f)),
                                new Rectangle(0, 0, featherTexture.Width, featherTexture.Height / 2), featherColor);
                        }
                        if (after)
                        {
                            spriteBatch.Draw(featherTexture,
                                new Rectangle((int)position.X, (int)(position.Y + size.Y / 2f), (int)size.X,
                                    (int)(size.Y / 2f)),
                                new Rectangle(0, featherTexture.Height / 2, featherTexture.Width, featherTexture.Height / 2), featherColor);
                        }
                    }
                }
            }

            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    // Floors are cells with nonzero Tiles2 and zero Tiles, outside any preview
                    // exclusion.
                    if (Camera.IsTileVisible(x, y, bounds) && (int)Tiles2[x, y] != 0 && Tiles[x, y] == 0
                        && (excluded == null || !excluded.Contains(new Point(x, y))))
                    {
                        // Floors at positions present in MainGame.Instance.Cells are tinted
                        // mid-grey. Others use white.
                        Color floorColor = MainGame.Instance.Cells.ContainsKey(new Point(x, y))
                            ? new Color(128, 128, 128)
                            : Color.White;
                        if (Camera.IsIsometric)
                        {
                            Texture2D floorTexture = GetTileTexture(x, y);
                            // Hazard visuals apply only in preview while hazards are active. The
                            // checks run in order hazard, then timed cell, then danger tint. A
                            // texture swap happens only when the atlas returns a texture.
                            if (IsPreview() && BossAttacks.HasActiveHazards())
                            {
                                Color hazardColor = floorColor;
                                if (BossAttacks.IsHazardAt(x, y))
                                {
                                    if (MainGame.Instance.pixelTexture2.GetHazardTexture() is Texture2D hazardTexture)
                                    {
                                        floorTexture = hazardTexture;
                                        hazardColor = BossAttacks.GetHazardTint(x, y);
                                    }
                                }
                                else if (BossAttacks.IsCellTimed(x, y))
                                {
                                    if (MainGame.Instance.pixelTexture2.GetTimedCellTexture() is Texture2D timedTexture)
                                    {
                                        floorTexture = timedTexture;
                                        hazardColor = BossAttacks.GetCellColor(x, y);
                                    }
                                }
                                else if (BossAttacks.IsTileDangerous(x, y))
                                {
                                    hazardColor = BossAttacks.GetDangerTileColor(x, y);
                                }
                                // Sway comes from the shockwave damage sample, and is 0 with no
                                // shockwaves.
                                float sway = BossAttacks.HasShockwaves() ? BossAttacks.SampleShockwaveDamage(x, y) : 0f;
                                Camera.DrawSwayTile(spriteBatch, floorTexture, x, y, hazardColor, sway);
                            }
                            else
                            {
                                Camera.DrawIsoTile(spriteBatch, floorTexture, x, y, floorColor);
                            }
                        }
                        else
                        {
                            // Flat mode uses one floor texture for every floor cell.
                            Texture2D flatFloor = MainGame.Instance.pixelTexture2.GetFloorTexture();
                            Camera.DrawFlatTile(spriteBatch, flatFloor, x, y, floorColor);
                        }
                        if (!Camera.IsIsometric)
                        {
                            // Flat-mode shadows fall from wall neighbours (Tiles == 1) onto this
                            // floor cell as 40-pixel bands, with neighbours beyond the map edge
                            // treated as open.
                            Color shadowColor = new Color(21, 21, 21);
                            int shadowSize = 40;
                            bool wallAbove = y > 0 && Tiles[x, y - 1] == 1;
                            bool wallLeft = x > 0 && Tiles[x - 1, y] == 1;
                            bool wallRight = x < width - 1 && Tiles[x + 1, y] == 1;
                            bool wallBelow = y < height - 1 && Tiles[x, y + 1] == 1;
                            bool wallDiagonal = x > 0 && y > 0 && Tiles[x - 1, y - 1] == 1;
                            if (wallAbove)
                            {
                                // When a wall is also on the left, the top band starts 40 pixels
                                // in, leaving the corner to the corner fill below.
                                int inset = wallLeft ? shadowSize : 0;
                                spriteBatch.Draw(fallbackTexture, new Rectangle(x * tileSize + inset, y * tileSize, tileSize - inset, shadowSize), shadowColor);
                                // With no wall to the right, 2×2 steps run diagonally from the
                                // band's end so the shadow tapers out.
                                if (!wallRight)
                                {
                                    for (int i = 0; i < shadowSize; i++)
                                    {
                                        spriteBatch.Draw(fallbackTexture,
                                            new Rectangle(x * tileSize + tileSize - shadowSize + i, y * tileSize + shadowSize - 1 + i, 2, 2),
                                            shadowColor);
                                    }
                                }
                            }
                            if (wallLeft)
                            {
                                int inset = wallAbove ? shadowSize : 0;
                                spriteBatch.Draw(fallbackTexture, new Rectangle(x * tileSize, y * tileSize + inset, shadowSize, tileSize - inset), shadowColor);
                                if (!wallBelow)
                                {
                                    for (int i = 0; i < shadowSize; i++)
                                    {
                                        spriteBatch.Draw(fallbackTexture,
                                            new Rectangle(x * tileSize + shadowSize - 1 + i, y * tileSize + tileSize - shadowSize + i, 2, 2),
                                            shadowColor);
                                    }
                                }
                            }
                            // With walls above and left, the 1-pixel columns cover cells with y ≥
                            // x and the rows cover x ≥ y, filling the 40×40 corner left open by
                            // both insets.
                            if (wallAbove && wallLeft)
                            {
                                for (int i = 0; i < shadowSize; i++)
                                {
                                    spriteBatch.Draw(fallbackTexture, new Rectangle(x * tileSize + i, y * tileSize + i, 1, shadowSize - i), shadowColor);
                                    spriteBatch.Draw(fallbackTexture, new Rectangle(x * tileSize + i, y * tileSize + i, shadowSize - i, 1), shadowColor);
                                }
                            }
                            // With a wall only on the diagonal, each square ends at the same point
                            // 40 pixels into the tile, shading that corner.
                            if (wallDiagonal && !wallAbove && !wallLeft)
                            {
                                for (int i = 0; i < shadowSize; i++)
                                {
                                    int corner = shadowSize - i;
                                    spriteBatch.Draw(fallbackTexture, new Rectangle(x * tileSize + i, y * tileSize + i, corner, corner), shadowColor);
                                }
                            }
                        }
                    }
                }
            }
            Effect glowEffect = MainGame.Instance.pixelTexture2.GlowEffect;
            // The report flag is fixed before the glow pass so the report reflects this frame's
            // glow tile count.
            bool writeReport = DebugMode && !showGrid && IsPreview();
            int glowTiles = 0;
            // Glow drawing runs only in debug preview in isometric mode with the effect loaded.
            if (DebugMode && IsPreview() && Camera.IsIsometric && glowEffect != null)
            {
                // The background texture is preferred, with the atlas glow texture for cell (0, 0)
                // as fallback.
                Texture2D glowTexture = GetBackground() ?? MainGame.Instance.pixelTexture2.GetGlowTexture(GetValue(0, 0), 0, 0);
                if (glowTexture != null)
                {
                    glowEffect.Parameters[LocalizedText.a()]?.SetValue((float)MainGame.Instance.Elapsed().TotalSeconds);
                    glowEffect.Parameters[LocalizedText.adR()]?.SetValue(new Vector2(212f, 120f));
                    glowEffect.Parameters[LocalizedText.adr()]?.SetValue(GetAmbientColor().ToVector4());
                    glowEffect.Parameters[LocalizedText.adS()]?.SetValue(3.2f);
                    glowEffect.Parameters[LocalizedText.ads()]?.SetValue(2f);
                    var viewport = MainGame.Instance.GraphicsDevice.Viewport;
                    // This is the camera transform followed by a pixel-space orthographic
                    // projection over the viewport, the same space the batch draws in.
                    glowEffect.Parameters[LocalizedText.adu()]?.SetValue(MainGame.Instance.Camera.GetTransform() * Matrix.CreateOrthographicOffCenter(0f, viewport.Width, viewport.Height, 0f, 0f, 1f));
                    glowEffect.Parameters[LocalizedText.adU()]?.SetValue(glowTexture);
                    glowEffect.Parameters[LocalizedText.adT()]?.SetValue(Origin2() / (float)TileSize());
                    glowEffect.Parameters[LocalizedText.adt()]?.SetValue(Zoom() / TileSize());
                    spriteBatch.End();
                    // Additive blending brightens floors without covering them, and Immediate mode
                    // lets each tile's UV parameters apply.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.Additive, SamplerState.PointClamp, null, null, glowEffect, MainGame.Instance.Camera.GetTransform());
                    var glowOffsetParam = glowEffect.Parameters[LocalizedText.adV()];
                    var glowSizeParam = glowEffect.Parameters[LocalizedText.adv()];
                    for (int x = startX; x <= endX; x++)
                    {
                        for (int y = startY; y <= endY; y++)
                        {
                            // The floor cells selected here match those of the floor pass.
                            if (Tiles[x, y] == 0 && (excluded == null || !excluded.Contains(new Point(x, y))) && (int)Tiles2[x, y] != 0 && Camera.IsTileVisible(x, y, bounds))
                            {
                                Camera.GetTileQuad(glowTexture, x, y, out Vector2 glowOffset, out Vector2 glowSize);
                                glowOffsetParam?.SetValue(glowOffset);
                                glowSizeParam?.SetValue(glowSize);
                                Camera.DrawIsoTile(spriteBatch, glowTexture, x, y, Color.White);
                                glowTiles++;
                            }
                        }
                    }
                    spriteBatch.End();
                    spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, null, MainGame.Instance.Camera.GetTransform());
                }
            }

            // One-off diagnostic report, written once per session in debug preview mode.
            if (writeReport)
            {
                // Setting showGrid makes writeReport false on every later frame while showGrid
                // stays set.
                showGrid = true;
                // Any exception from writing the file is caught and ignored, so drawing continues.
                try
                {
                    string reportPath = Path.Combine(AppContext.BaseDirectory, LocalizedText.aeJ());
                    File.WriteAllText(reportPath,
                        $"{LocalizedText.aej()}{glowEffect != null}{LocalizedText.ch()}" +
                        $"{LocalizedText.aeK()}{MainGame.Instance.pixelTexture2.ShaderSource ?? LocalizedText.nD()}{LocalizedText.ch()}" +
                        $"{LocalizedText.aek()}{IsPreview()}{LocalizedText.aeL()}{Camera.IsIsometric}{LocalizedText.ch()}" +
                        $"{LocalizedText.ael()}{glowTiles}{LocalizedText.ch()}" +
                        $"{LocalizedText.aeM()}{Biome}{LocalizedText.aem()}{AppContext.BaseDirectory}{LocalizedText.ch()}");
                }
                catch
                {
                }
            }

            // Sparkles, lights and the lit scene draw over floors and walls before the sprites and
            // overlays below.
            DrawSparkles(spriteBatch, startX, endX, startY, endY, bounds, excluded);
            DrawLights(spriteBatch);
            if (LightRenderer.IsActive())
            {
                GetAmbientTint(out var ambientTint, out var ambientStrength);
                LightRenderer.DrawLitScene(spriteBatch, view, bounds, ambientTint, ambientStrength, MainGame.Instance.GetLighting());
            }
            // Feature sprites draw above the lighting layer.
            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (!Camera.IsTileVisible(x, y, bounds) || (int)Tiles2[x, y] == 0)
                    {
                        continue;
                    }
                    Point cell = new Point(x, y);
                    if (featureSprites.TryGetValue(cell, out Texture2D feature))
                    {
                        if (Camera.IsIsometric)
                        {
                            Vector2 center = Camera.TileToWorld(x, y);
                            Vector2 origin = new Vector2((float)feature.Width * 0.5f, (float)feature.Height * 0.5f);
                            // In isometric mode the sprite is centred on the tile, rotated by π/4
                            // and scaled 1.5×.
                            spriteBatch.Draw(feature, center, null, Color.White, 0.7853982f, origin, 1.5f, SpriteEffects.None, 0f);
                        }
                        else
                        {
                            // In flat mode the scaled sprite is centred in the tile. For example,
                            // a 32-pixel sprite becomes 48 pixels and is offset by 8 in a 64-pixel
                            // tile.
                            float scaledWidth = (float)(feature.Width * 1.5f);
                            float scaledHeight = (float)(feature.Height * 1.5f);
                            Vector2 position = new Vector2((float)x * (float)tileSize + ((float)tileSize - scaledWidth) / 2f, (float)y * (float)tileSize + ((float)tileSize - scaledHeight) / 2f);
                            spriteBatch.Draw(feature, position, null, Color.White, 0f, Vector2.Zero, 1.5f, SpriteEffects.None, 0f);
                        }
                    }
                }
            }
            if (IsVisible() && decorations.Count > 0)
            {
                foreach (MapDecoration decoration in decorations)
                {
                    // The Tiles2 test applies only to in-map decorations. Off-map ones are culled
                    // by visibility alone.
                    if (!Camera.IsTileVisible(decoration.TileX, decoration.TileY, bounds) || (decoration.TileX >= 0 && decoration.TileX < width && decoration.TileY >= 0 && decoration.TileY < height && (int)Tiles2[decoration.TileX, decoration.TileY] == 0))
                    {
                        continue;
                    }
                    Texture2D decorationTexture = FindTexture(decoration.TextureKey);
                    if (decorationTexture != null)
                    {
                        // Decoration textures are drawn only in flat mode.
                        if (!Camera.IsIsometric)
                        {
                            Camera.DrawFlatTile(spriteBatch, decorationTexture, decoration.TileX, decoration.TileY, Color.White);
                        }
                        // The ring is eight bars: at each corner, a 20-pixel horizontal and a
                        // 20-pixel vertical bar 4 pixels thick, in translucent green.
                        if (decoration.IsOnWalkable && !Camera.IsIsometric)
                        {
                            // 2D mode: a 4-corner green accent ring.
                            Rectangle tileRect = new Rectangle(decoration.TileX * tileSize, decoration.TileY * tileSize, tileSize, tileSize);
                            int armLength = 20;
                            Color accent = Color.LimeGreen * 0.4f;
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.X, tileRect.Y, armLength, 4), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.X, tileRect.Y, 4, armLength), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.Right - armLength, tileRect.Y, armLength, 4), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.Right - 4, tileRect.Y, 4, armLength), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.X, tileRect.Bottom - 4, armLength, 4), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.X, tileRect.Bottom - armLength, 4, armLength), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.Right - armLength, tileRect.Bottom - 4, armLength, 4), accent);
                            spriteBatch.Draw(fallbackTexture, new Rectangle(tileRect.Right - 4, tileRect.Bottom - armLength, 4, armLength), accent);
                        }
                    }
                }
            }
            // The border range uses the same 11-tile padding as the shader liquid pass. In-map
            // cells are skipped below, leaving only the padding.
            int borderStartX = Math.Max(-11, minX);
            int borderEndX = Math.Min(width + 11 - 1, maxX);
            int borderStartY = Math.Max(-11, minY);
            int borderEndY = Math.Min(height + 11 - 1, maxY);
            for (int x = borderStartX; x <= borderEndX; x++)
            {
                for (int y = borderStartY; y <= borderEndY; y++)
                {
                    if (x >= 0 && y >= 0 && x < width && y < height || !Camera.IsTileVisible(x, y, bounds))
                    {
                        continue;
                    }
                    if (Camera.IsIsometric)
                    {
                        // In focused or preview mode the padding is liquid. It is drawn here only
                        // when the shader pass did not already cover it.
                        if (IsFocused() || IsPreview())
                        {
                            if (!highlighted)
                            {
                                Atlas atlas = MainGame.Instance.pixelTexture2;
                                Texture2D borderTexture = atlas.GetLiquidTexture() ?? atlas.GetLiquidFallback();
                                if (borderTexture != null)
                                {
                                    Camera.DrawIsoTile(spriteBatch, borderTexture, x, y, new Color(200, 120, 80));
                                }
                            }
                        }
                        else
                        {
                            // In other isometric states the padding gets the void texture, and in
                            // flat mode the wall texture.
                            Camera.DrawIsoTile(spriteBatch, tileAtlas.GetVoidTexture(), x, y, Color.White);
                        }
                    }
                    else
                    {
                        Camera.DrawFlatTile(spriteBatch, tileAtlas.GetWallTexture(), x, y, Color.White);
                    }
                }
            }
            // Clutter points index Tiles2 directly, so each point must lie inside the map.
            if (Camera.IsIsometric && clutterPoints.Count > 0)
            {
                foreach (Point point in clutterPoints)
                {
                    if (Camera.IsTileVisible(point.X, point.Y, bounds) && (int)Tiles2[point.X, point.Y] != 0)
                    {
                        Texture2D clutterTexture = MainGame.Instance.pixelTexture2.GetEdgeTexture(GetValue(point.X, point.Y));
                        Camera.DrawIsoTile(spriteBatch, clutterTexture, point.X, point.Y, Color.White);
                    }
                }
            }

            for (int x = startX; x <= endX; x++)
            {
                for (int y = startY; y <= endY; y++)
                {
                    if (Camera.IsTileVisible(x, y, bounds))
                    {
                        // Darkness is one minus the cell's light level. For example, level 0.25
                        // draws black at alpha 0.75, and fully lit cells draw nothing.
                        float darkness = 1f - lightLevels[x, y];
                        if (darkness > 0f)
                        {
                            Color shade = new Color(0f, 0f, 0f, darkness);
                            if (Camera.IsIsometric)
                            {
                                Camera.DrawIsoShade(spriteBatch, MainGame.Instance.pixelTexture2.GetShadeTexture(), x, y, shade);
                            }
                            else
                            {
                                Camera.DrawFlatTile(spriteBatch, fallbackTexture, x, y, shade);
                            }
                        }
                    }
                }
            }

            // Props are drawn last, so they sit above shading, and only when the map is ready in
            // isometric mode.
            if (Camera.IsIsometric && IsReady() && placedTiles.Count > 0)
            {
                Effect propEffect = tileAtlas.PropEffect;
                if (propEffect != null)
                {
                    spriteBatch.End();
                    // The prop batch uses the view's transform, not the main camera's.
                    spriteBatch.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, null, null, propEffect, view.GetTransform());
                    propEffect.Parameters[LocalizedText.aeA()].SetValue(3f);
                }
                foreach (TilePlacer.PlacedTile placed in placedTiles)
                {
                    // Props are culled by their own bounds against the visible rectangle, and also
                    // skipped on cells whose Tiles2 is 0.
                    if (!placed.Bounds.Intersects(bounds) || (int)Tiles2[placed.Tile.X, placed.Tile.Y] == 0)
                    {
                        continue;
                    }
                    Texture2D propTexture = tileAtlas.GetTexture(TilePlacer.GetTextureKey(placed.Kind));
                    if (propTexture == null)
                    {
                        continue;
                    }
                    float brightness = GetScale(placed.Tile.X, placed.Tile.Y);
                    if (propEffect != null)
                    {
                        Rectangle source = (placed.SourceRect ?? propTexture.Bounds);
                        // The source rectangle is normalised to UV space. For example, (32, 0, 32,
                        // 32) on a 128×64 texture gives (0.25, 0, 0.25, 0.5). A null source rect
                        // uses the whole texture.
                        propEffect.Parameters[LocalizedText.aeN()].SetValue(new Vector4((float)source.X / (float)propTexture.Width, (float)source.Y / (float)propTexture.Height, (float)source.Width / (float)propTexture.Width, (float)source.Height / (float)propTexture.Height));
                        propEffect.Parameters[LocalizedText.aen()].SetValue(new Vector2((float)placed.Bounds.Width, (float)placed.Bounds.Height));
                        propEffect.Parameters[LocalizedText.aeO()].SetValue(TilePlacer.GetOutlineStrength(placed.Kind));
                    }
                    Color propTint = (propEffect != null ? Color.White : new Color(210, 205, 200));
                    // GetScale multiplies only the RGB channels, so alpha stays 1. Without the
                    // effect, a warm grey tint replaces white.
                    spriteBatch.Draw(propTexture, placed.Bounds, placed.SourceRect, new Color(new Vector4(propTint.ToVector3() * brightness, 1f)));
                }
                if (propEffect != null)
                {
                    spriteBatch.End();
                    // The batch reopens in Deferred mode with the view transform. The method's
                    // last state is therefore this batch, not the camera-transform batch used
                    // earlier.
                    spriteBatch.Begin(SpriteSortMode.Deferred, null, SamplerState.PointClamp, null, null, null, view.GetTransform());
                }
            }
        }
    }
}
