/*
 * Caches up to sixteen lazily created textures for one sprite, keyed by row index. GetFrame loads
 * the first requested frame synchronously; after that, missing rows are queued on
 * BackgroundMaskQueue and the nearest loaded frame is returned meanwhile. StoreFrame records each
 * arrival and copies origin and size while OriginX is still zero, and ReleaseFrames disposes
 * everything and resets the count.
 */
using Microsoft.Xna.Framework.Graphics;

namespace Gameplay;

public class FrameCache
{
    private const int FrameCount = 16;

    private readonly SpriteDefinition _definition;
    private readonly string _filePath;
    private readonly int _spriteIndex;
    private readonly Texture2D[] _textures = new Texture2D[FrameCount];
    private int _loadedCount;
    internal long lastAccessTicks;

    internal FrameCache(int index, SpriteDefinition definition, string filePath)
    {
        _spriteIndex = index;
        _definition = definition;
        _filePath = filePath;
    }

    public int OriginX { get; private set; }
    public int OriginY { get; private set; }
    public int SizeX { get; private set; }
    public int SizeY { get; private set; }

    internal int Slot => _spriteIndex;
    internal float Scale => _definition.Scale;
    internal string Name => _filePath;
    internal int LoadedFrames => _loadedCount;

    public Texture2D GetFrame(int rowIndex)
    {
        lastAccessTicks = SpriteLibrary.ClockMs();
        if (_definition.FixedFrame) rowIndex = 0;
        // Wraps any row, negatives included, into 0..15; for example -1 gives (-1 % 16 + 16) % 16
        // = 15.
        rowIndex = (rowIndex % FrameCount + FrameCount) % FrameCount;

        Texture2D texture = _textures[rowIndex];
        if (texture != null) return texture;

        if (_loadedCount > 0) { BackgroundMaskQueue.Enqueue(_spriteIndex, _filePath, this, rowIndex, true); return FindNearestFrame(rowIndex); }

        ColorBuffer spriteInfo = SpriteLibrary.LoadFrame(_spriteIndex, _filePath, rowIndex);
        StoreFrame(rowIndex, SpriteLibrary.CreateTexture(in spriteInfo), in spriteInfo);
        return _textures[rowIndex];
    }

    internal void StoreFrame(int rowIndex, Texture2D texture, in ColorBuffer spriteInfo)
    {
        // A second texture for an already filled row is disposed and not counted, so _loadedCount
        // stays equal to the number of filled slots.
        if (_textures[rowIndex] != null) { texture.Dispose(); return; }
        _textures[rowIndex] = texture;
        _loadedCount++;
        lastAccessTicks = SpriteLibrary.ClockMs();
        if (OriginX != 0) return;
        OriginX = spriteInfo.Width;
        OriginY = spriteInfo.Height;
        SizeX = spriteInfo.Depth;
        SizeY = spriteInfo.Padding;
    }

    private Texture2D FindNearestFrame(int row)
    {
        for (int step = 1; step <= (FrameCount >> 1); step++)
        {
            // Searches outward, alternating forward and back up to eight rows away; masking with
            // 15 wraps only because FrameCount is a power of two, so row 3 at step 5 checks 8,
            // then 14.
            Texture2D tex = _textures[row + step & FrameCount - 1];
            if (tex != null) return tex;
            tex = _textures[row - step + FrameCount & FrameCount - 1];
            if (tex != null) return tex;
        }
        return _textures[row];
    }

    public int ResolveOriginX()
    {
        // Loading frame 0 sets OriginX through StoreFrame.
        if (OriginX == 0) GetFrame(0);
        return OriginX;
    }

    internal int ReleaseFrames()
    {
        int count = 0;
        for (int i = 0; i < _textures.Length; i++)
        {
            if (_textures[i] != null) { _textures[i].Dispose(); _textures[i] = null; count++; }
        }
        _loadedCount = 0;
        return count;
    }
}
