/*
 * Sprite frame loads are queued to one background worker thread, which is created on the first
 * request and loads frame data into a small bounded result queue. DrainCompleted later turns each
 * result into a texture and stores it in the FrameTextureCache that asked for it. Requests are
 * deduplicated by (key, path, variant): a key stays pending until its result is drained, so it
 * cannot be queued twice while in flight.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;

namespace Core;

// Loads sprite frame data on a background thread. Textures are created on the game thread
// when finished requests are drained.
internal static class BackgroundLoader
{
    private static readonly BlockingCollection<BackgroundLoader.LoadRequest> priorityQueue = new BlockingCollection<BackgroundLoader.LoadRequest>();

    private static readonly BlockingCollection<BackgroundLoader.LoadRequest> normalQueue = new BlockingCollection<BackgroundLoader.LoadRequest>();

    /// <summary>
    /// TakeFromAny tries the collections in array order, so when both queues hold requests a
    /// priority one is taken first.
    /// </summary>
    private static readonly BlockingCollection<BackgroundLoader.LoadRequest>[] queues = new BlockingCollection<BackgroundLoader.LoadRequest>[2] { priorityQueue, normalQueue };

    /// <summary>
    /// With a capacity of 3, the worker blocks in Add once three results are waiting, so loading
    /// pauses until DrainCompleted takes some.
    /// </summary>
    private static readonly BlockingCollection<BackgroundLoader.LoadRequest> completed = new BlockingCollection<BackgroundLoader.LoadRequest>(3);

    // Request keys (key, path, variant):
    //   pendingKeys: queued but not yet drained.
    //   failedKeys: requests whose load failed; they are not requested again.
    private static readonly HashSet<(int, string, int)> pendingKeys = new HashSet<(int, string, int)>();

    private static readonly HashSet<(int, string, int)> failedKeys = new HashSet<(int, string, int)>();

    private static System.Threading.Thread workerThread;

    public static void Request(int key, string path, FrameTextureCache asset, int variant, bool highPriority)
    {
        (int, string, int) item = (key, path, variant);
        // HashSet.Add returns false for a key that is already pending, so one call both checks for
        // and records the request.
        if (failedKeys.Contains(item) || !pendingKeys.Add(item))
        {
            return;
        }
        if (workerThread == null)
        {
            workerThread = new Thread(LoadLoop)
            {
                IsBackground = true,
                Name = App.Strings.StringTable.yN(),
                Priority = ThreadPriority.BelowNormal
            };
            workerThread.Start();
        }
        (highPriority ? priorityQueue : normalQueue).Add(new BackgroundLoader.LoadRequest
        {
            Key = key,
            path = path,
            variant = variant,
            asset = asset
        });
    }

    // Hands up to 'maxCount' loaded requests to their frame caches.
    public static void DrainCompleted(int maxCount)
    {
        while (true)
        {
            // The post-decrement lets maxCount 2 take at most two items; zero or a negative count
            // takes none.
            if (maxCount-- <= 0 || !completed.TryTake(out var item))
            {
                break;
            }
            (int, string, int) item2 = (item.Key, item.path, item.variant);
            pendingKeys.Remove(item2);
            if (item.failed)
            {
                failedKeys.Add(item2);
            }
            else
            {
                item.asset.StoreFrame(item.variant, SpriteCache.CreateTexture(in item.result), in item.result);
            }
        }
    }

    private static void LoadLoop()
    {
        BackgroundLoader.LoadRequest item;
        while (true)
        {
            BlockingCollection<BackgroundLoader.LoadRequest>.TakeFromAny(queues, out item);
            try
            {
                // Any exception marks the request failed, but it is still posted so that draining
                // removes its key from pendingKeys.
                item.result = SpriteCache.LoadFrameData(item.Key, item.path, item.variant);
            }
            catch
            {
                item.failed = true;
            }
            completed.Add(item);
        }
    }

    private sealed class LoadRequest
    {
        public int Key;

        public string path;

        public int variant;

        public FrameTextureCache asset;

        public VertexData result;

        public bool failed;
    }
}
