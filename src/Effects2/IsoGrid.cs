/*
 * Converts between tile indices, world positions and screen positions, and draws tile sprites, in
 * one of three modes chosen by the shared static flags IsometricEnabled and
 * ExternalProjectorEnabled. The modes are orthogonal 300-px cells, a fixed diamond projection
 * where each tile spans 424 by 240 px, or hand-off to OrbitCamera. The placement helpers
 * (TileToWorld, TileCenterToWorld, WorldToScreen) and their inverses (WorldToTile, ScreenToWorld,
 * ScreenToGrid) share one projection, so drawing, culling and picking agree. Every call reads the
 * flags, so changing them changes all later results. Sprite draws go through a SpriteBatch the
 * caller must already have begun.
 */
using System;
using App.Rendering;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Effects2;

/// <summary>Centralised isometric map math and draw helpers.</summary>
public static class IsoGrid
{
    /// <summary>
    /// Side of one tile in world units; in orthogonal and camera modes tile (wx, wy) covers wx*300
    /// up to wx*300+300 on each axis.
    /// </summary>
    public const int TileSize = 300;
    /// <summary>
    /// 424 and 240 are the on-screen diamond size, also written as literals in the methods below:
    /// one tile step moves 212 (half of 424) across and 120 (half of 240) down.
    /// </summary>
    public const int ViewWidth = 424;
    public const int ViewHeight = 240;
    /// <summary>
    /// Point of a raised-tile texture, as fractions of its size, that DrawTileRaised pins to the
    /// tile centre; FindNearestSolidTile reuses the vertical fraction for its hit box.
    /// </summary>
    private const float SpriteOriginX = 0.49023438f;
    private const float SpriteOriginY = 0.25390625f;
    /// <summary>
    /// Fractions of a raised-tile texture's width and height covered by the ground diamond;
    /// DrawTileRaised scales so that part becomes exactly 424 by 240.
    /// </summary>
    private const float DiamondWidthRatio = 0.83984375f;
    private const float DiamondHeightRatio = 0.4765625f;
    /// <summary>
    /// Pi over four (45 degrees), the rotation DrawTileInRect applies in isometric mode.
    /// </summary>
    public const float IsoRotation = 0.7853982f;
    public const int ViewHeightUnits = 240;
    public const float ZoomLevel = 2f;
    public const float DefaultThickness = 6f;
    public const float ScaleFactor = 2f;

    /// <summary>When false, tiles draw at their world-space positions
    /// with no iso projection.</summary>
    public static bool IsometricEnabled = true;
    /// <summary>
    /// When true, most methods hand projection to OrbitCamera; ScreenToGrid and the DrawTile,
    /// DrawTileFitted and DrawTileAtPosition paths check it before IsometricEnabled, so only there
    /// does it take effect with isometric mode off.
    /// </summary>
    public static bool ExternalProjectorEnabled = false;

    /// <summary>
    /// 0.6 under the camera projector, otherwise 1.
    /// </summary>
    public static float CameraScale => ExternalProjectorEnabled ? 0.6f : 1f;

    public static Vector2 TileToWorld(int wx, int wy)
    {
        // Orthogonal mode returns the cell's top-left corner.
        if (!IsometricEnabled)
            return new Vector2(wx * TileSize, wy * TileSize);
        if (ExternalProjectorEnabled)
            return OrbitCamera.WorldToScreen(wx * TileSize, wy * TileSize, 0f);
        // Isometric mode returns the diamond's top vertex: x moves 212 per unit of wx-wy and y 120
        // per unit of wx+wy, so tile (3,1) gives (424, 480).
        float ix = (wx - wy) * 212f;
        float iy = (wx + wy) * 120f;
        return new Vector2(ix, iy);
    }

    public static Vector2 TileCenterToWorld(int wx, int wy)
    {
        if (!IsometricEnabled)
            return new Vector2(wx * TileSize + TileSize * 0.5f, wy * TileSize + TileSize * 0.5f);
        if (ExternalProjectorEnabled)
            return OrbitCamera.WorldToScreen(wx * TileSize + TileSize * 0.5f, wy * TileSize + TileSize * 0.5f, 0f);
        Vector2 top = TileToWorld(wx, wy);
        // Top vertex plus half the 240 diamond height, so the centre of tile (3,1) is (424, 600).
        return new Vector2(top.X, top.Y + 120f);
    }

    public static Point WorldToTile(float ix, float iy)
    {
        if (!IsometricEnabled)
            return new Point((int)Math.Floor(ix / TileSize), (int)Math.Floor(iy / TileSize));
        // Under the camera projection, unproject to the ground first. Mouse picks go
        // through here, so this is what lets you click tiles on screen.
        if (ExternalProjectorEnabled)
        {
            var u = OrbitCamera.ScreenToGround(ix, iy);
            return new Point((int)Math.Floor(u.X / TileSize), (int)Math.Floor(u.Y / TileSize));
        }
        // Inverts the diamond projection: ix/424 = (wx-wy)/2 and iy/240 = (wx+wy)/2, so their sum
        // and difference recover wx and wy. For (424, 600) the halves are 1 and 2.5, giving 3.5
        // and 1.5, which floor to tile (3,1).
        float tx_h = ix / 424f;
        float ty_h = iy / 240f;
        float wxF = ty_h + tx_h;
        float wyF = ty_h - tx_h;
        return new Point((int)Math.Floor(wxF), (int)Math.Floor(wyF));
    }

    public static Vector2 WorldToScreen(float tileX, float tileY)
    {
        if (!IsometricEnabled) return new Vector2(tileX, tileY);
        if (ExternalProjectorEnabled) return OrbitCamera.WorldToScreen(tileX, tileY, 0f);
        // Converts world units to fractional tiles, then applies TileToWorld's diamond formula, so
        // WorldToScreen(wx*300, wy*300) equals TileToWorld(wx, wy).
        float wx = tileX / TileSize;
        float wy = tileY / TileSize;
        float ix = (wx - wy) * 212f;
        float iy = (wx + wy) * 120f;
        return new Vector2(ix, iy);
    }

    /// <summary>Inverse of <see cref="WorldToScreen(float, float)"/> — converts
    /// iso screen coordinates back into world coordinates.</summary>
    public static Vector2 ScreenToWorld(float isoX, float isoY)
    {
        if (!IsometricEnabled) return new Vector2(isoX, isoY);
        if (ExternalProjectorEnabled) return OrbitCamera.ScreenToGround(isoX, isoY);
        // Same inverse as WorldToTile, but left unfloored and scaled back by 300, so a point
        // round-trips through WorldToScreen unchanged.
        float tx = isoX / 424f;
        float ty = isoY / 240f;
        float wxR = ty + tx;
        float wyR = ty - tx;
        return new Vector2(wxR * TileSize, wyR * TileSize);
    }

    public static Vector2 ScreenToGrid(Vector2 screen)
    {
        // Checked before IsometricEnabled, so the camera path applies in both modes.
        if (ExternalProjectorEnabled)
            return OrbitCamera.RotateByYaw(screen);
        if (!IsometricEnabled)
            return screen;
        // Yields fractional tile indices rather than ScreenToWorld's world units, while the
        // orthogonal branch above returns its input unscaled.
        float tx = screen.X / 424f;
        float ty = screen.Y / 240f;
        return new Vector2(ty + tx, ty - tx);
    }

    public static float TileShade(int tx, int ty)
    {
        if (!IsometricEnabled) return 0.5f;
        // Shade rises along the wx+wy diagonal: tile (100,156) gives 0.5, sums of 512 or more give
        // 1, and negative sums give 0.
        return MathHelper.Clamp((tx + ty) / 512f, 0f, 1f);
    }

    public static void GetTileBounds(Rectangle screen, out int tileXMin, out int tileYMin, out int tileXMax, out int tileYMax)
    {
        if (!IsometricEnabled)
        {
            // Expand by one tile so tiles whose top-left is just off-screen
            // aren't culled while their body still overlaps the viewport.
            tileXMin = (int)Math.Floor(screen.Left / (float)TileSize) - 1;
            // For example, a viewport from x=0 to x=424 yields columns -1 to 3.
            tileXMax = (int)Math.Ceiling(screen.Right / (float)TileSize) + 1;
            tileYMin = (int)Math.Floor(screen.Top / (float)TileSize) - 1;
            tileYMax = (int)Math.Ceiling(screen.Bottom / (float)TileSize) + 1;
            return;
        }
        if (ExternalProjectorEnabled)
        {
            OrbitCamera.GetVisibleTileBounds(screen, TileSize, out tileXMin, out tileYMin, out tileXMax, out tileYMax);
            return;
        }
        // Un-project the iso screen rectangle back into tile coords, then pad.
        float l = (screen.Left   - 1272f) * 2f / 424f - 1f;
        float r = (screen.Right  + 1272f) * 2f / 424f + 1f;
        float t = (screen.Top    -  960f) * 2f / 240f - 1f;
        float b = (screen.Bottom + 1680f) * 2f / 240f + 1f;
        tileXMin = (int)Math.Floor((l + t) * 0.5f) - 1;
        tileXMax = (int)Math.Ceiling((r + b) * 0.5f) + 1;
        tileYMin = (int)Math.Floor((t - r) * 0.5f) - 1;
        tileYMax = (int)Math.Ceiling((b - l) * 0.5f) + 1;
    }

    public static bool IsTileVisible(int wx, int wy, Rectangle screen)
    {
        if (!IsometricEnabled)
        {
            Rectangle tOrt = new Rectangle(wx * TileSize, wy * TileSize, TileSize, TileSize);
            return screen.Intersects(tOrt);
        }
        // Extend the projected bounds upward so tall sprites standing on the
        // tile aren't culled.
        if (ExternalProjectorEnabled)
        {
            Rectangle r0 = TileScreenBounds(wx, wy);
            // Raising the top by two heights while adding two heights keeps the bottom edge, so
            // the box is three times the tile's projected height.
            r0.Y -= r0.Height * 2;
            r0.Height += r0.Height * 2;
            return screen.Intersects(r0);
        }
        // The test box spans 1060 px either side of the centre, and from 1560 px above it to 600
        // px below.
        Vector2 c = TileCenterToWorld(wx, wy);
        // Give it some slack so decor covering tops of tiles isn't culled.
        Rectangle tile = new Rectangle((int)(c.X - 1060), (int)(c.Y - 1560), 2120, 2160);
        return screen.Intersects(tile);
    }

    /// <summary>Screen-space AABB of tile (wx, wy): the ortho
    /// (wx*300, wy*300, 300, 300) square projected through the camera.</summary>
    public static Rectangle TileScreenBounds(int wx, int wy)
    {
        float x0 = wx * TileSize;
        float y0 = wy * TileSize;
        float x1 = x0 + TileSize;
        float y1 = y0 + TileSize;
        // Always projects through OrbitCamera, whatever the flags. All four corners are needed
        // because a rotated square's extent comes from its corners, and the minimum size of 1
        // keeps a collapsed projection non-empty.
        var p00 = OrbitCamera.WorldToScreen(x0, y0, 0f);
        var p10 = OrbitCamera.WorldToScreen(x1, y0, 0f);
        var p01 = OrbitCamera.WorldToScreen(x0, y1, 0f);
        var p11 = OrbitCamera.WorldToScreen(x1, y1, 0f);
        float l = Math.Min(Math.Min(p00.X, p10.X), Math.Min(p01.X, p11.X));
        float r = Math.Max(Math.Max(p00.X, p10.X), Math.Max(p01.X, p11.X));
        float t = Math.Min(Math.Min(p00.Y, p10.Y), Math.Min(p01.Y, p11.Y));
        float b = Math.Max(Math.Max(p00.Y, p10.Y), Math.Max(p01.Y, p11.Y));
        return new Rectangle(
            (int)Math.Floor(l), (int)Math.Floor(t),
            Math.Max(1, (int)Math.Ceiling(r - l)),
            Math.Max(1, (int)Math.Ceiling(b - t)));
    }

    public static void DrawTile(SpriteBatch sb, Texture2D tex, int wx, int wy, Color c)
    {
        if (tex == null) return;
        // Scales that make the texture exactly 300 by 300, used directly by the orthogonal branch.
        float sx = (float)TileSize / tex.Width;
        float sy = (float)TileSize / tex.Height;
        if (ExternalProjectorEnabled)
        {
            // Fills the projected bounding box, so the texture stays axis-aligned instead of
            // following the tile's projected outline.
            sb.Draw(tex, TileScreenBounds(wx, wy), c);
            return;
        }
        if (!IsometricEnabled)
        {
            // Orthogonal mode: no rotation. Scale the sprite so it exactly
            // fills its world-space 300x300 cell, and draw with no origin
            // offset (top-left of the image = top-left of the cell).
            Vector2 originOrt = new Vector2(wx * TileSize, wy * TileSize);
            sb.Draw(tex, originOrt, null, c, 0f, Vector2.Zero, new Vector2(sx, sy), SpriteEffects.None, 0f);
            return;
        }
        Vector2 center = TileCenterToWorld(wx, wy);
        // Multiplying the 300-px scales below by 424/300 and 240/300 gives a final size of 424 by
        // 240 for any texture size, centred on the tile.
        Vector2 origin = new Vector2(tex.Width * 0.5f, tex.Height * 0.5f);
        // The sprite is drawn unrotated around its centre and stretched to the 424x240 diamond
        // footprint.
        sb.Draw(tex, center, null, c, 0f, origin, new Vector2(sx * 424f / TileSize, sy * 240f / TileSize), SpriteEffects.None, 0f);
    }

    public static void DrawTileAtHeight(SpriteBatch sb, Texture2D tex, int wx, int wy, Color c, float width, float offsetY = 0f)
    {
        // The width check avoids dividing by zero. The sprite is anchored at its bottom centre so
        // it stands on the tile centre, and it is scaled uniformly to the given width so it keeps
        // its aspect; positive offsetY moves it down.
        if (tex == null || tex.Width <= 0) return;
        float scale = width / tex.Width;
        Vector2 origin = new Vector2(tex.Width * 0.5f, tex.Height);
        Vector2 pos = TileCenterToWorld(wx, wy);
        pos.Y += offsetY;
        sb.Draw(tex, pos, null, c, 0f, origin, scale, SpriteEffects.None, 0f);
    }

    public static void DrawTileSourceRect(SpriteBatch sb, Texture2D tex, Rectangle sourceRect, int wx, int wy, Color c, float width, float offsetY = 0f)
    {
        if (tex == null || sourceRect.Width <= 0) return;
        // Same as DrawTileAtHeight, but the width, origin and scale are taken from the source
        // rectangle rather than the whole texture.
        float scale = width / sourceRect.Width;
        Vector2 origin = new Vector2(sourceRect.Width * 0.5f, sourceRect.Height);
        Vector2 pos = TileCenterToWorld(wx, wy);
        pos.Y += offsetY;
        sb.Draw(tex, pos, sourceRect, c, 0f, origin, scale, SpriteEffects.None, 0f);
    }

    public static void DrawTileDefault(SpriteBatch sb, Texture2D tex, int wx, int wy, Color c)
    {
        DrawTileRaised(sb, tex, wx, wy, c, 0f);
    }

    public static float GetTileHeightOffset(Texture2D tex)
    {
        if (tex == null) return 0f;
        // Uses DrawTileRaised's vertical scale, so tex.Height*sy is about 503.6
        // (240/DiamondHeightRatio) for any non-null texture, and the result is about
        // 0.74609375*503.6-120 ≈ 255.7.
        float sy = 240f / (tex.Height * DiamondHeightRatio);
        return tex.Height * 0.74609375f * sy - 120f;
    }

    public static void DrawTileRaised(SpriteBatch sb, Texture2D tex, int wx, int wy, Color c, float lift)
    {
        if (tex == null) return;
        // Each axis is scaled so the diamond part maps to 424 by 240, making the whole sprite
        // about 504.9 by 503.6 px for any texture size; positive lift moves it up the screen.
        float diamondW = tex.Width * DiamondWidthRatio;
        float diamondH = tex.Height * DiamondHeightRatio;
        float sx = 424f / diamondW;
        float sy = 240f / diamondH;
        Vector2 origin = new Vector2(tex.Width * SpriteOriginX, tex.Height * SpriteOriginY);
        Vector2 pos = TileCenterToWorld(wx, wy);
        pos.Y -= lift;
        sb.Draw(tex, pos, null, c, 0f, origin, new Vector2(sx, sy), SpriteEffects.None, 0f);
    }

    public static void GetTileDrawParams(Texture2D tex, int wx, int wy, out Vector2 position, out Vector2 size)
    {
        // Same scale and origin as DrawTileRaised with no lift, returned as the top-left corner
        // and drawn size instead of drawn; unlike the draw methods, it does not check tex for
        // null.
        float sx = 424f / (tex.Width * DiamondWidthRatio);
        float sy = 240f / (tex.Height * DiamondHeightRatio);
        Vector2 origin = new Vector2(tex.Width * SpriteOriginX, tex.Height * SpriteOriginY);
        Vector2 center = TileCenterToWorld(wx, wy);
        position = center - origin * new Vector2(sx, sy);
        size = new Vector2(tex.Width * sx, tex.Height * sy);
    }

    public static void DrawTileFitted(SpriteBatch sb, Texture2D tex, int wx, int wy, Color c)
    {
        if (tex == null) return;
        // Camera mode draws nothing through the batch; it passes the tile indices and colour to
        // DebugRenderer.AddPoint.
        if (ExternalProjectorEnabled)
        {
            DebugRenderer.AddPoint(wx, wy, c);
            return;
        }
        if (!IsometricEnabled)
        {
            Rectangle cell = new Rectangle(wx * TileSize, wy * TileSize, TileSize, TileSize);
            sb.Draw(tex, cell, c);
            return;
        }
        Vector2 center = TileCenterToWorld(wx, wy);
        Vector2 origin = new Vector2(tex.Width * 0.5f, tex.Height * 0.5f);
        // Stretches the whole texture to 424 by 240 centred on the tile, the same footprint as
        // DrawTile's isometric branch.
        float sx = 424f / tex.Width;
        float sy = 240f / tex.Height;
        sb.Draw(tex, center, null, c, 0f, origin, new Vector2(sx, sy), SpriteEffects.None, 0f);
    }

    public static void DrawTileAtPosition(SpriteBatch sb, Texture2D tex, float x, float y, Color c)
    {
        if (tex == null) return;
        // Floor maps a world position to its containing tile, so (650, -10) gives tile (2, -1);
        // the orthogonal draw below matches DrawTileFitted's orthogonal branch.
        int tx = (int)Math.Floor(x / TileSize);
        int ty = (int)Math.Floor(y / TileSize);
        if (!ExternalProjectorEnabled && !IsometricEnabled)
        {
            Rectangle cell = new Rectangle(tx * TileSize, ty * TileSize, TileSize, TileSize);
            sb.Draw(tex, cell, c);
            return;
        }
        DrawTileFitted(sb, tex, tx, ty, c);
    }

    public static void DrawTileInRect(SpriteBatch sb, Texture2D tex, Rectangle rect, Color c)
    {
        if (tex == null) return;
        if (!IsometricEnabled)
        {
            sb.Draw(tex, rect, c);
            return;
        }
        if (ExternalProjectorEnabled)
        {
            // Projects only two opposite corners, ordered with Min and Abs, and keeps each side at
            // least 1 px.
            Vector2 p0 = OrbitCamera.WorldToScreen(rect.Left, rect.Top, 0f);
            Vector2 p1 = OrbitCamera.WorldToScreen(rect.Right, rect.Bottom, 0f);
            Rectangle target = new Rectangle(
                (int)Math.Min(p0.X, p1.X), (int)Math.Min(p0.Y, p1.Y),
                Math.Max(1, (int)Math.Abs(p1.X - p0.X)),
                Math.Max(1, (int)Math.Abs(p1.Y - p0.Y)));
            sb.Draw(tex, target, c);
            return;
        }
        // Isometric mode projects the rectangle's centre through WorldToScreen, scales the texture
        // to the rectangle's world size and turns it 45 degrees.
        float cx = rect.X + rect.Width * 0.5f;
        float cy = rect.Y + rect.Height * 0.5f;
        Vector2 center = WorldToScreen(cx, cy);
        float sx = (float)rect.Width / (float)tex.Width;
        float sy = (float)rect.Height / (float)tex.Height;
        Vector2 origin = new Vector2(tex.Width * 0.5f, tex.Height * 0.5f);
        sb.Draw(tex, center, null, c, IsoRotation, origin, new Vector2(sx, sy), SpriteEffects.None, 0f);
    }

    /// <summary>Picks a solid tile whose raised sprite covers the given point,
    /// stepping diagonally back from the tile under it; falls back to that tile.</summary>
    public static Point FindNearestSolidTile(int[,] grid, float x, float y)
    {
        // x and y are in the coordinates WorldToTile takes.
        Point tile = WorldToTile(x, y);
        if (!IsometricEnabled || ExternalProjectorEnabled || grid == null)
            return tile;
        int width = grid.GetLength(0);
        int height = grid.GetLength(1);
        // spriteHeight is 240/DiamondHeightRatio, the drawn height of any DrawTileRaised sprite.
        // The values above (≈127.9) and below (≈375.7) are that sprite's reach above and below the
        // tile centre, and 212 is half the diamond width.
        float spriteHeight = 503.60657f;
        float above = SpriteOriginY * spriteHeight;
        float below = 0.74609375f * spriteHeight;
        float halfWidth = 212f;
        // Tries up to six tiles along the (-1,-1) diagonal, nearest first. Cells equal to 1 count
        // as solid, and the first solid tile whose box holds the point wins; the walk stops at the
        // first candidate outside the grid.
        for (int step = 1; step <= 6; step++)
        {
            int tx = tile.X - step;
            int ty = tile.Y - step;
            if (tx < 0 || ty < 0 || tx >= width || ty >= height)
                break;
            if (grid[tx, ty] == 1)
            {
                Vector2 center = TileCenterToWorld(tx, ty);
                if (x >= center.X - halfWidth && x <= center.X + halfWidth &&
                    y >= center.Y - above && y <= center.Y + below)
                    return new Point(tx, ty);
            }
        }
        // No candidate matched, so the tile directly under the point is returned.
        return tile;
    }
}
