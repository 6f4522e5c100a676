/*
 * Keeps up to 16 direction frames of one sprite animation as textures, addressed by a wrapped
 * index. On an empty cache, the first request loads and stores a frame synchronously. Once any
 * frame exists, a missing frame is queued with BackgroundLoader, and a nearby loaded frame stands
 * in until StoreFrame receives the real texture. The first stored frame's vertex data sets the
 * dimension values read through the getters, and LastAccess is stamped on every lookup and store.
 */
using EvvaBex;
using Microsoft.Xna.Framework.Graphics;

namespace Core;

public class FrameTextureCache
{
    /// <summary>
    /// The slot count of 16 is relied on by the wrap in GetFrame and by the &amp; 15 masks in
    /// FindNearestFrame.
    /// </summary>
    private readonly Texture2D[] frames = new Texture2D[16];

    private readonly SpriteSetData sheet;
    private readonly string assetPath;
    private readonly int spriteId;

    private int loadedCount;
    private int width;
    private int height;
    private int offsetX;
    private int offsetY;
    internal long LastAccess;

    public int GetWidth() => width;
    private void SetWidth(int value) => width = value;

    public int GetHeight() => height;
    private void SetHeight(int value) => height = value;

    public int GetOffsetX() => offsetX;
    private void SetOffsetX(int value) => offsetX = value;

    public int GetOffsetY() => offsetY;
    private void SetOffsetY(int value) => offsetY = value;

    internal FrameTextureCache(int spriteId, SpriteSetData sheet, string assetPath)
    {
        this.spriteId = spriteId;
        this.sheet = sheet;
        this.assetPath = assetPath;
    }

    internal int GetSpriteId()
    {
        return spriteId;
    }

    internal string GetAssetPath()
    {
        return assetPath;
    }

    /// <summary>
    /// Number of frames currently present in this cache.
    /// </summary>
    internal int GetLoadedCount() => loadedCount;

    /// <summary>
    /// Disposes and clears every filled slot, resets loadedCount and returns how many textures it
    /// disposed; the dimension fields keep their values.
    /// </summary>
    internal int DisposeFrames()
    {
        int disposed = 0;
        for (int i = 0; i < frames.Length; i++)
        {
            if (frames[i] != null)
            {
                frames[i].Dispose();
                frames[i] = null;
                disposed++;
            }
        }
        loadedCount = 0;
        return disposed;
    }

    public Texture2D GetFrame(int index)
    {
        LastAccess = SpriteCache.GetCurrentTime();
        // Wraps any int into 0..15, negatives included: -1 gives (-1 % 16 + 16) % 16 = 15, and 17
        // gives 1.
        index = (index % 16 + 16) % 16;
        Texture2D texture2D = frames[index];
        if (texture2D != null)
        {
            return texture2D;
        }
        if (loadedCount > 0)
        {
            BackgroundLoader.Request(spriteId, assetPath, this, index, true);
            return FindNearestFrame(index);
        }
        VertexData data = SpriteCache.LoadFrameData(spriteId, assetPath, index);
        StoreFrame(index, SpriteCache.CreateTexture(in data), in data);
        return frames[index];
    }

    internal void StoreFrame(int index, Texture2D texture, in VertexData data)
    {
        // A filled slot keeps its texture and the incoming one is disposed, so a duplicate
        // delivery neither leaks a texture nor counts twice in loadedCount.
        if (frames[index] != null)
        {
            texture.Dispose();
            return;
        }
        frames[index] = texture;
        loadedCount++;
        LastAccess = SpriteCache.GetCurrentTime();
        // Only the first stored frame sets the dimensions, while width is still 0.
        if (GetWidth() == 0)
        {
            SetWidth(data.FrameCount);
            SetHeight(data.Columns);
            SetOffsetX(data.CellWidth);
            SetOffsetY(data.CellHeight);
        }
    }

    /// <summary>
    /// Nearest existing neighbor of a missing frame, alternating +step / -step so the substitute is symmetric rather than always one-sided.
    /// </summary>
    private Texture2D FindNearestFrame(int index)
    {
        // Probes index+1, index-1, index+2, index-2 and so on, so for index 3 the order starts 4,
        // 2, 5, 1; at i = 8 both sides reach the same opposite slot, so all 15 other slots get
        // checked.
        for (int i = 1; i <= 8; i++)
        {
            Texture2D texture2D = frames[(index + i) & 15];
            if (texture2D != null)
            {
                return texture2D;
            }
            Texture2D texture2D2 = frames[((index - i) + 16) & 15];
            if (texture2D2 != null)
            {
                return texture2D2;
            }
        }
        return frames[index];
    }

    /// <summary>
    /// On a cache with no frames, GetFrame(0) loads synchronously, so the width is known before it
    /// is returned.
    /// </summary>
    public int EnsureWidth()
    {
        if (GetWidth() == 0)
        {
            GetFrame(0);
        }
        return GetWidth();
    }
}
