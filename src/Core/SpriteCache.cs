/*
 * Maps sprite-set indexes to art on disk and turns that art into pooled pixel sheets for textures.
 * A table of 61 set descriptions (27 listed, 34 generated) is built once. HasSprite checks for a
 * set's folder under the cache root, QueueSpriteFiles turns a set's names into (set, name, frame)
 * requests, and ProcessQueue passes a few per call to BackgroundLoader together with the per-(set,
 * name) FrameTextureCache from GetEntry. LoadFrameData decodes a sheet file or a folder of single
 * frames into a rented Color array, which CreateTexture uploads and returns to ArrayPool.
 * PruneStaleEntries runs at the end of every ProcessQueue and frees frames of sets left idle on
 * its clamped clock.
 */
using System;
using System.Buffers;
using System.Collections.Generic;
using System.IO;
using App.Strings;
using Effects2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using StbImageSharp;

namespace Core
{
    public static partial class SpriteCache
    {
        /// <summary>
        /// Public flag that starts true; nothing here reads or changes it.
        /// </summary>
        public static bool IsInitialized = true;
        /// <summary>
        /// Several of these values act as bounds below: SpriteSlot13 sizes the third generated
        /// group, SpriteSlot16 caps the frame loop in QueueSpriteFiles, and SpriteSlot27 to
        /// GameHost (27 to 50) is the range PickRandomSprite scans. Some names share a value, for
        /// example ExtraSlot16 and SpriteSlot16, and OverlaySlot10 and SpriteSlot10.
        /// </summary>
        public const int ExtraSlot16 = 16, SpriteSlot3 = 3, SpriteSlot4 = 4, SpriteSlot5 = 5, SpriteSlot6 = 6, SpriteSlot7 = 7, SpriteSlot8 = 8, SpriteSlot9 = 9, SpriteSlot10 = 10, SpriteSlot11 = 11, SpriteSlot12 = 12, SpriteSlot13 = 13, SpriteSlot14 = 14, SpriteSlot15 = 15, SpriteSlot16 = 16, SpriteSlot17 = 17, SpriteSlot18 = 18, SpriteSlot19 = 19, SpriteSlot26 = 26, SpriteSlot27 = 27, SpriteSlot24 = 24, GameHost = 51, OverlaySlot10 = 10, SpriteSlot20 = 20, SpriteSlot21 = 21, SpriteSlot22 = 22, SpriteSlot23 = 23, OverlaySlot24 = 24, SpriteSlot25 = 25;

        /// <summary>
        /// Each of the four frame tables holds 16 entries, indexed 0 to 15 by the frame number that
        /// QueueSpriteFiles enqueues, so a table with fewer than 16 entries would make
        /// LoadFrameData throw. Much of their content is shared, and they differ mainly in their
        /// first entries. DefaultEvents has four names and DefaultAnimations has two.
        /// </summary>
        private static readonly string[] StandardFrames = new string[] { StringTable.DS(), StringTable.xl(), StringTable.xM(), StringTable.xm(), StringTable.xN(), StringTable.xn(), StringTable.xO(), StringTable.xo(), StringTable.xP(), StringTable.xp(), StringTable.xQ(), StringTable.xq(), StringTable.xR(), StringTable.xr(), StringTable.xS(), StringTable.xs() }, NumberedFrames = new string[] { StringTable.xT(), StringTable.xl(), StringTable.xM(), StringTable.xm(), StringTable.xN(), StringTable.xn(), StringTable.xO(), StringTable.xo(), StringTable.xP(), StringTable.xp(), StringTable.xQ(), StringTable.xq(), StringTable.xR(), StringTable.xr(), StringTable.xS(), StringTable.xs() }, AlternateFrames = new string[] { StringTable.DS(), StringTable.xt(), StringTable.xU(), StringTable.xu(), StringTable.xV(), StringTable.xv(), StringTable.xO(), StringTable.xW(), StringTable.xP(), StringTable.xw(), StringTable.xQ(), StringTable.xX(), StringTable.xR(), StringTable.xx(), StringTable.xS(), StringTable.xY() }, VariantFrames = new string[] { StringTable.DS(), StringTable.xy(), StringTable.xM(), StringTable.xZ(), StringTable.xN(), StringTable.xv(), StringTable.xO(), StringTable.xW(), StringTable.xP(), StringTable.xw(), StringTable.xQ(), StringTable.xX(), StringTable.xR(), StringTable.xx(), StringTable.xS(), StringTable.xY() }, DefaultEvents = new string[] { StringTable.xz(), StringTable.YA(), StringTable.Ya(), StringTable.YB() }, DefaultAnimations = new string[] { StringTable.Yb(), StringTable.YC() };

        /// <summary>
        /// Sets only store this as PixelScale. The loaders below size cells from Width, Height and
        /// Spacing, not from this value.
        /// </summary>
        private const float DefaultScale = 1.44f;

        /// <summary>
        /// The array position is the set index: IndexOfSpecialType returns 3 to 5 and
        /// IndexOfTexture returns 6 to 9 by position, so reordering entries changes which art those
        /// indexes load. Title is the folder name under GetCacheRoot. For sheet sets, Tag is used
        /// as a string.Format pattern with the name as {0} and the frame value as {1}. Entries that
        /// set no Width, Height or Spacing get whatever SpriteSetData defaults to.
        /// </summary>
        private static readonly SpriteSetData[] BaseSprites = new SpriteSetData[]
        {
            new SpriteSetData
            {
                Title = StringTable.Yc(),
                Tag = StringTable.YD(),
                RawValues = StandardFrames,
                EventNames = DefaultEvents,
                AnimationNames = DefaultAnimations,
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.Yd(),
                Tag = StringTable.YD(),
                RawValues = StandardFrames,
                EventNames = DefaultEvents,
                AnimationNames = DefaultAnimations,
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.YE(),
                Tag = StringTable.YD(),
                RawValues = StandardFrames,
                EventNames = DefaultEvents,
                AnimationNames = DefaultAnimations,
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.Bu(),
                Tag = StringTable.YD(),
                RawValues = StandardFrames,
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.YA(),
                    StringTable.Ya()
                },
                AnimationNames = new string[] { StringTable.Ye() }
            },
            new SpriteSetData
            {
                Title = StringTable.Bv(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                SubtitleKey = StringTable.Yf(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH(),
                    StringTable.Yh(),
                    StringTable.YI(),
                    StringTable.Yi(),
                    StringTable.YJ(),
                    StringTable.Yj()
                },
                AnimationNames = new string[] { StringTable.Ye() }
            },
            new SpriteSetData
            {
                Title = StringTable.bl(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.YK(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH(),
                    StringTable.Yh()
                },
                AnimationNames = new string[] { StringTable.Yk() }
            },
            new SpriteSetData
            {
                Title = StringTable.YL(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                EventNames = new string[]
                {
                    StringTable.Yl(),
                    StringTable.YM(),
                    StringTable.Ym()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.YN(),
                Tag = StringTable.YF(),
                RawValues = AlternateFrames,
                TitleKey = StringTable.Yn(),
                FooterKey = StringTable.xh(),
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.YA(),
                    StringTable.Ya(),
                    StringTable.YB()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.YO(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 340,
                Height = 255,
                FooterKey = StringTable.Yo(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.YP(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 340,
                Height = 255,
                FooterKey = StringTable.Yo(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.Yp(),
                Tag = StringTable.YF(),
                RawValues = VariantFrames,
                TitleKey = StringTable.YQ(),
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.YA()
                },
                AnimationNames = new string[] { StringTable.Yq() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.YR(),
                IsLooping = true,
                RawValues = NumberedFrames,
                EventNames = new string[] { StringTable.YM() },
                AnimationNames = new string[] { StringTable.Yr() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.Bq(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.YS(),
                SubtitleKey = StringTable.Ys(),
                FooterKey = StringTable.YT(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.YH()
                },
                AnimationNames = new string[] { StringTable.Yt() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.YU(),
                Tag = StringTable.YF(),
                RawValues = AlternateFrames,
                TitleKey = StringTable.Yn(),
                FooterKey = StringTable.xh(),
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.Ya(),
                    StringTable.YB()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.Br(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.Yu(),
                SubtitleKey = StringTable.Yu(),
                FooterKey = StringTable.YV(),
                EventNames = new string[] { StringTable.Yv() },
                AnimationNames = new string[] { StringTable.YW() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.Yw(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.YX(),
                SubtitleKey = StringTable.Yx(),
                FooterKey = StringTable.Yx(),
                EventNames = new string[]
                {
                    StringTable.YY(),
                    StringTable.Yy()
                },
                AnimationNames = new string[] { StringTable.YZ() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.Yz(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.YK(),
                SubtitleKey = StringTable.Yf(),
                FooterKey = StringTable.yA(),
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.YA(),
                    StringTable.Ya()
                },
                AnimationNames = new string[] { StringTable.Yr() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.ya(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.YA(),
                    StringTable.Ya()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.yB(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.yb(),
                SubtitleKey = StringTable.yC(),
                FooterKey = StringTable.yc(),
                EventNames = new string[] { StringTable.yD() },
                AnimationNames = new string[] { StringTable.yd() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.yE(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.ye(),
                SubtitleKey = StringTable.xh(),
                FooterKey = StringTable.xI(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH(),
                    StringTable.Yh()
                },
                AnimationNames = new string[] { StringTable.Yr() },
                PixelScale = DefaultScale
            },
            new SpriteSetData
            {
                Title = StringTable.yF(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 320,
                Height = 320,
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                OverlayNames = new string[]
                {
                    StringTable.Xx(),
                    StringTable.XX()
                },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.yf(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 320,
                Height = 320,
                FooterKey = StringTable.xh(),
                EventNames = new string[] { StringTable.yG() },
                AnimationNames = new string[] { StringTable.Ye() },
                OverlayNames = new string[]
                {
                    StringTable.yg(),
                    StringTable.yH(),
                    StringTable.yh(),
                    StringTable.yI()
                },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.yi(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 320,
                Height = 320,
                EventNames = new string[]
                {
                    StringTable.xz(),
                    StringTable.YA(),
                    StringTable.Ya(),
                    StringTable.YB()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                OverlayNames = new string[]
                {
                    StringTable.Xx(),
                    StringTable.XX(),
                    StringTable.yJ()
                },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.yj(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 320,
                Height = 320,
                TitleKey = StringTable.ye(),
                EventNames = new string[] { StringTable.yG() },
                AnimationNames = new string[] { StringTable.Ye() },
                OverlayNames = new string[]
                {
                    StringTable.yK(),
                    StringTable.yJ()
                },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.yk(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 320,
                Height = 320,
                FooterKey = StringTable.xh(),
                EventNames = new string[] { StringTable.yG() },
                AnimationNames = new string[] { StringTable.Ye() },
                OverlayNames = new string[]
                {
                    StringTable.yg(),
                    StringTable.yH(),
                    StringTable.yh(),
                    StringTable.yI()
                },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.yL(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                Width = 320,
                Height = 320,
                EventNames = new string[]
                {
                    StringTable.YM(),
                    StringTable.Ym()
                },
                AnimationNames = new string[] { StringTable.Ye() },
                OverlayNames = new string[]
                {
                    StringTable.yl(),
                    StringTable.Yl(),
                    StringTable.yJ()
                },
                PixelScale = DefaultScale,
                Spacing = 1
            },
            new SpriteSetData
            {
                Title = StringTable.yM(),
                Tag = StringTable.YF(),
                RawValues = NumberedFrames,
                TitleKey = StringTable.ye(),
                SubtitleKey = StringTable.yA(),
                FooterKey = StringTable.yA(),
                EventNames = new string[]
                {
                    StringTable.YG(),
                    StringTable.Yg(),
                    StringTable.YH(),
                    StringTable.Yh()
                },
                AnimationNames = new string[] { StringTable.ym() },
                OverlayNames = new string[]
                {
                    StringTable.XX(),
                    StringTable.Xx()
                },
                PixelScale = DefaultScale
            }
        };

        /// <summary>
        /// This initializer runs after BaseSprites and the frame tables because C# runs static
        /// initializers in textual order within the file. Moving it above them would make
        /// BuildSprites read null arrays.
        /// </summary>
        public static readonly SpriteSetData[] Sprites = BuildSprites();

        /// <summary>
        /// Copies the 27 listed sets and appends 34 generated ones, for 61 in total. The generated
        /// sets sit at indexes 27–31, 32–37, 38–50 and 51–60, in the order of the four loops.
        /// </summary>
        private static SpriteSetData[] BuildSprites()
        {
            var list = new List<SpriteSetData>(BaseSprites);
            for (int number = 1; number <= 5; number++)
            {
                // The title is a prefix followed by the loop number, so for example the third pass
                // appends "3" to the prefix. That title is also the folder name that HasSprite
                // looks for.
                AddGenerated($"{StringTable.xi()}{number}");
            }
            for (int number = 1; number <= 6; number++)
            {
                AddGenerated($"{StringTable.xJ()}{number}");
            }
            // This loop uses SpriteSlot13 as its count, giving 13 entries. The first three groups
            // then total 24 sets, which is exactly the 27..50 window that PickRandomSprite scans.
            for (int number = 1; number <= SpriteSlot13; number++)
            {
                AddGenerated($"{StringTable.xj()}{number}");
            }
            for (int number = 1; number <= 10; number++)
            {
                AddGenerated($"{StringTable.xK()}{number}");
            }

            return list.ToArray();

            // Local function that appends to the captured list. Every generated set uses 128×128
            // frames, Spacing 1, the numbered frame table, two events and one animation.
            void AddGenerated(string title)
            {
                list.Add(new SpriteSetData
                {
                    Title = title,
                    Tag = StringTable.YF(),
                    RawValues = NumberedFrames,
                    Width = 128,
                    Height = 128,
                    Spacing = 1,
                    EventNames = new string[]
                    {
                        StringTable.YG(),
                        StringTable.Yg()
                    },
                    AnimationNames = new string[] { StringTable.Ye() },
                    PixelScale = DefaultScale
                });
            }
        }

        /// <summary>
        /// The path is recomputed on every call. Only the folder-existence checks below are cached,
        /// not the path string.
        /// </summary>
        internal static string GetCacheRoot()
        {
            return Path.Combine(AppContext.BaseDirectory, StringTable.Cf(), StringTable.xk());
        }

        /// <summary>
        /// Null until the first call. After that the first answer is kept for the life of the
        /// process, so a folder created later is not noticed.
        /// </summary>
        private static bool? cacheFolderExists;

        public static bool CacheFolderExists() => cacheFolderExists ??= Directory.Exists(GetCacheRoot());

        /// <summary>
        /// One FrameTextureCache per (set index, name) pair, created lazily by GetEntry and never
        /// removed. Pruning only disposes a cache's frames.
        /// </summary>
        private static readonly Dictionary<(int, string), FrameTextureCache> Caches = new();

        /// <summary>
        /// Per-index folder-existence results. Like cacheFolderExists, they are never refreshed.
        /// </summary>
        private static readonly Dictionary<int, bool> FolderChecks = new();

        /// <summary>
        /// Returns false for an out-of-range or negative index, including the -1 that callers use
        /// for "no set", and for any index when the cache root is absent. Otherwise it checks for
        /// the folder &lt;root&gt;/&lt;Title&gt; once per index and reuses the answer.
        /// </summary>
        public static bool HasSprite(int index)
        {
            if (index < 0 || index >= Sprites.Length || !CacheFolderExists()) return false;
            if (!FolderChecks.TryGetValue(index, out bool exists))
            {
                exists = Directory.Exists(Path.Combine(GetCacheRoot(), Sprites[index].Title));
                FolderChecks[index] = exists;
            }

            return exists;
        }

        /// <summary>
        /// There is no bounds check here. An index outside Sprites throws IndexOutOfRangeException
        /// from Sprites[index] the first time a pair is requested.
        /// </summary>
        public static FrameTextureCache GetEntry(int index, string name)
        {
            var key = (index, name);
            if (!Caches.TryGetValue(key, out FrameTextureCache cache))
            {
                cache = new FrameTextureCache(index, Sprites[index], name);
                Caches[key] = cache;
            }

            return cache;
        }

        /// <summary>
        /// Pending load requests as (set index, name, frame). They are consumed a few at a time by
        /// ProcessQueue.
        /// </summary>
        private static readonly Queue<(int, string, int)> PendingLoads = new();

        /// <summary>
        /// Every (set index, name) pair already queued. A pair stays here until PruneStaleEntries
        /// evicts it, so repeated QueueSpriteFiles calls for the same set queue nothing new.
        /// </summary>
        private static readonly HashSet<(int, string)> QueuedNames = new();

        /// <summary>
        /// Scratch list shared by all QueueSpriteFiles calls. It is cleared at the start of each
        /// call.
        /// </summary>
        private static readonly List<string> PendingNames = new();

        public static void QueueSpriteFiles(int index)
        {
            // A set without a folder queues nothing, so no load is ever requested for art that
            // HasSprite reports as absent.
            if (index < 0 || index >= Sprites.Length || !HasSprite(index)) return;
            SpriteSetData set = Sprites[index];
            PendingNames.Clear();
            // Collects names in a fixed order: title, subtitle and footer keys, then events,
            // animations and overlays. Collect drops nulls, empty strings and names already
            // queued, so set Br, whose TitleKey and SubtitleKey are the same, queues that name
            // only once.
            Collect(set.TitleKey);
            Collect(set.SubtitleKey);
            Collect(set.FooterKey);
            if (set.EventNames is not null)
                foreach (string name in set.EventNames)
                    Collect(name);
            if (set.AnimationNames is not null)
                foreach (string name in set.AnimationNames)
                    Collect(name);
            if (set.OverlayNames is not null)
                foreach (string name in set.OverlayNames)
                    Collect(name);
            // Frame 0 is queued for every name before any other frame. Frames 1 to 15 then follow
            // frame by frame across all names. With 3 names that gives 3 requests for frame 0 and
            // then 45 more, so each name's first frame is requested early.
            foreach (string name in PendingNames)
                PendingLoads.Enqueue((index, name, 0));
            for (int frame = 1; frame < SpriteSlot16; frame++)
                foreach (string name in PendingNames)
                    PendingLoads.Enqueue((index, name, frame));

            void Collect(string name)
            {
                // The HashSet Add both tests and records the pair, which is what makes the skip
                // last across calls.
                if (string.IsNullOrEmpty(name) || !QueuedNames.Add((index, name)))
                    return;
                PendingNames.Add(name);
            }
        }

        /// <summary>
        /// Sends at most 8 requests per call when fast and 2 otherwise, then drains 4 or 1
        /// completed loads. Draining and pruning run even when the queue is empty.
        /// </summary>
        public static void ProcessQueue(bool fast)
        {
            int budget = fast ? 8 : 2;
            while (budget-- > 0 && PendingLoads.Count > 0)
            {
                (int owner, string name, int frame) = PendingLoads.Dequeue();
                // GetEntry is called here, so the FrameTextureCache for a pair is created no
                // earlier than its first dequeued request.
                BackgroundLoader.Request(owner, name, GetEntry(owner, name), frame, false);
            }

            BackgroundLoader.DrainCompleted(fast ? 4 : 1);
            // Called on every pass, but PruneStaleEntries returns early unless 10,000 clock units
            // have passed since its last full run.
            PruneStaleEntries();
        }

        /// <summary>
        /// Both limits are measured on the logical clock below, not on wall time.
        /// </summary>
        private const long StaleAfterMs = 120_000;

        private const long PruneIntervalMs = 10_000;

        private static long lastPrune;

        /// <summary>
        /// Logical millisecond clock. It starts at 1 and only advances inside PruneStaleEntries.
        /// lastTick of 0 means no reading has been taken yet.
        /// </summary>
        private static long clock = 1, lastTick;

        /// <summary>
        /// Scratch map from set index to the newest LastAccess among that set's loaded caches. It
        /// is rebuilt on each full prune.
        /// </summary>
        private static readonly Dictionary<int, long> LatestAccess = new();

        private static readonly List<int> StaleOwners = new();

        /// <summary>
        /// Running total of the values returned by DisposeFrames. GetCurrentOwner returns this
        /// total.
        /// </summary>
        private static int evictedCount = 0;

        /// <summary>
        /// Exposes the clock that PruneStaleEntries compares with each cache's LastAccess, so those
        /// values are on the same scale.
        /// </summary>
        internal static long GetCurrentTime() => clock;

        public static int GetCurrentOwner() => evictedCount;

        /// <summary>
        /// Advances the clock, then, at most once per 10,000 units unless force is true, finds sets
        /// whose loaded caches have all been idle for 120,000 units. It disposes those caches'
        /// frames and unmarks their queued pairs.
        /// </summary>
        public static void PruneStaleEntries(bool force = false)
        {
            long now = Environment.TickCount64;
            // Each call adds the real elapsed milliseconds, clamped to 0..100. For example,
            // lastTick 10,000 and now 10,016 add 16, while a 5,000 ms gap adds only 100. A long
            // stall therefore ages caches by at most 100 units, and sparse calls make the clock
            // run slower than real time.
            if (lastTick is not 0) clock += Math.Min(100, Math.Max(0, now - lastTick));
            lastTick = now;
            long current = clock;
            if (!force && current - lastPrune < PruneIntervalMs) return;
            lastPrune = current;
            LatestAccess.Clear();
            // Staleness is judged per set, not per name: the newest LastAccess among a set's
            // loaded caches stands for the whole set. Caches with nothing loaded are ignored.
            foreach (KeyValuePair<(int, string), FrameTextureCache> entry in Caches)
            {
                FrameTextureCache cache = entry.Value;
                if (cache.GetLoadedCount() is 0) continue;
                if (!LatestAccess.TryGetValue(cache.GetSpriteId(), out long last) || cache.LastAccess > last) LatestAccess[cache.GetSpriteId()] = cache.LastAccess;
            }

            StaleOwners.Clear();
            // For example, clock 130,000 and a set's newest access at 9,000 give 121,000, which is
            // at least 120,000, so the set is stale. An access at 11,000 gives 119,000 and the set
            // is kept.
            foreach (KeyValuePair<int, long> access in LatestAccess)
                if (current - access.Value >= StaleAfterMs)
                    StaleOwners.Add(access.Key);
            if (StaleOwners.Count is 0) return;
            // Every loaded cache of a stale set is disposed, including names that were used more
            // recently than others in that set.
            foreach (KeyValuePair<(int, string), FrameTextureCache> entry in Caches)
            {
                FrameTextureCache cache = entry.Value;
                if (cache.GetLoadedCount() is 0 || !StaleOwners.Contains(cache.GetSpriteId())) continue;
                evictedCount += cache.DisposeFrames();
                // Removes the pair built from the cache's sprite id and asset path. When that pair
                // matches a queued (index, name) pair, a later QueueSpriteFiles call can queue the
                // name again.
                QueuedNames.Remove((cache.GetSpriteId(), cache.GetAssetPath()));
            }
        }

        /// <summary>
        /// Collects the indexes in [start, start + count) that have folders and picks one with a
        /// Random seeded from seed. The same seed and the same folders therefore give the same
        /// pick. Returns -1 when none qualify. count also sizes the stack buffer.
        /// </summary>
        private static int PickFromRange(int start, int count, int seed)
        {
            Span<int> candidates = stackalloc int[count];
            int found = 0;
            for (int index = start; index < start + count; index++)
                if (HasSprite(index))
                    candidates[found++] = index;
            if (found == 0) return -1;
            return candidates[new Random(seed).Next(found)];
        }

        /// <summary>
        /// Picks uniformly among sets 27 to 50 that have folders, or returns -1. The buffer of 24
        /// matches the 51 − 27 indexes scanned.
        /// </summary>
        public static int PickRandomSprite(Random random)
        {
            Span<int> candidates = stackalloc int[24];
            int found = 0;
            for (int index = SpriteSlot27; index < GameHost; index++)
                if (HasSprite(index))
                    candidates[found++] = index;
            if (found is 0) return -1;
            return candidates[random.Next(found)];
        }

        /// <summary>
        /// Eleven catalog textures share the set chosen by SpriteSetForLevel for the current stage.
        /// Four others map to fixed sets 6 to 9. An unmatched texture leaves -1, which HasSprite
        /// rejects, and a mapped set without a folder also yields -1.
        /// </summary>
        public static int IndexOfTexture(Texture2D texture, ArtCatalog catalog)
        {
            if (texture is null || catalog is null || !CacheFolderExists()) return -1;
            int index = -1;
            if (texture == catalog.GetTexture31() || texture == catalog.GetTexture55() || texture == catalog.GetTexture60() || texture == catalog.GetTexture51() || texture == catalog.GetTexture522() || texture == catalog.GetTexture54() || texture == catalog.GetTexture53() || texture == catalog.GetTexture56() || texture == catalog.GetTexture57() || texture == catalog.GetTexture58() || texture == catalog.GetTexture322()) index = SpriteSetForLevel(GameSession.GetInstance().stage);
            else if (texture == catalog.GetTexture59()) index = 6;
            else if (texture == catalog.GetSprite23()) index = 7;
            else if (texture == catalog.GetSprite21()) index = 8;
            else if (texture == catalog.GetSprite22()) index = 9;
            if (!HasSprite(index)) return -1;
            return index;
        }

        public static int IndexOfSpecialType(Enemy.SpecialType type)
        {
            // Only three special types have sets, at base indexes 3, 4 and 5. Any other type gives
            // -1, which HasSprite turns into a -1 return.
            int index = type switch
            {
                Enemy.SpecialType.FlameDasher => 3,
                Enemy.SpecialType.Juggernaut => 4,
                Enemy.SpecialType.ShadowBlink => 5,
                _ => -1
            };
            if (!HasSprite(index)) return -1;
            return index;
        }

        /// <summary>
        /// Atan2 gives -180..180. Adding 90 puts (0,-1) at 0, (1,0) at 90, (0,1) at 180 and (-1,0)
        /// at 270. The extra 720 keeps the value positive before the modulo, so the result lies in
        /// [0, 360); for example, -180 + 90 + 720 = 630, which gives 270. A zero vector gives 90.
        /// </summary>
        public static float AngleDegrees(Vector2 direction)
        {
            return (MathHelper.ToDegrees(MathF.Atan2(direction.Y, direction.X)) + 90 + 720) % 360;
        }

        /// <summary>
        /// frame indexes RawValues and must be 0..15. Every result carries an ArrayPool-rented
        /// Colors array, which CreateTexture later returns to the pool.
        /// </summary>
        internal static VertexData LoadFrameData(int index, string name, int frame)
        {
            SpriteSetData set = Sprites[index];
            // Without the set's art folder the frame is a blank 1×1 cell, as missing art is blank
            // elsewhere.
            if (!HasSprite(index))
            {
                var blank = ArrayPool<Color>.Shared.Rent(1);
                blank[0] = Color.Transparent;
                return new VertexData { Colors = blank, Stride = 1, Height = 1, Columns = 1, CellWidth = 1, CellHeight = 1, FrameCount = 1 };
            }
            // Looping sets read a folder of single-frame files named by the frame value, so they
            // need no Tag. Set 11, the only looping set, has none.
            if (set.IsLooping) return LoadFrameFolder(set, name, set.RawValues[frame]);
            // Sheet path: <root>/<Title>/<name>/<Tag formatted with name and frame value>.
            return LoadSheet(Path.Combine(GetCacheRoot(), set.Title, name, string.Format(set.Tag, name, set.RawValues[frame])), set);
        }

        internal static Texture2D CreateTexture(in VertexData d)
        {
            // The array comes from ArrayPool and may be longer than Stride × Height. Only that many
            // elements are uploaded.
            var texture = new Texture2D(GameSession.GetInstance().GraphicsDevice, d.Stride, d.Height);
            texture.SetData(d.Colors, 0, d.Stride * d.Height);
            // The rented array goes back to the pool uncleared. After this call d.Colors must not
            // be read or returned again by the caller.
            ArrayPool<Color>.Shared.Return(d.Colors, false);
            return texture;
        }

        /// <summary>
        /// Decodes the file to RGBA bytes and lays frames out in a grid of frameWidth×frameHeight.
        /// With Spacing s, each frame shrinks to frameWidth/s × frameHeight/s. For example, a
        /// 1360×1020 image with 340×255 frames gives 4 columns and 4 rows. Columns and rows never
        /// drop below 1.
        /// </summary>
        private static VertexData LoadSheet(string path, SpriteSetData set)
        {
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(path), ColorComponents.RedGreenBlueAlpha);
            int width = image.Width, height = image.Height;
            byte[] data = image.Data;
            int frameWidth = set.Width, frameHeight = set.Height;
            int columns = Math.Max(1, width / frameWidth), rows = Math.Max(1, height / frameHeight);
            int scale = Math.Max(1, set.Spacing), cellWidth = frameWidth / scale, cellHeight = frameHeight / scale;
            // At Spacing 1 the whole image is kept at its own width as the stride, including any
            // leftover strip narrower than a frame. FromNonPremultiplied premultiplies each pixel
            // by its alpha.
            if (scale is 1)
            {
                int count = width * height;
                var pixels = ArrayPool<Color>.Shared.Rent(count);
                for (int pixel = 0; pixel < count; pixel++)
                {
                    int offset = pixel * 4;
                    pixels[pixel] = Color.FromNonPremultiplied(data[offset], data[offset + 1], data[offset + 2], data[offset + 3]);
                }

                return new VertexData
                {
                    Colors = pixels,
                    Stride = width,
                    Height = height,
                    Columns = columns,
                    CellWidth = cellWidth,
                    CellHeight = cellHeight,
                    FrameCount = CountUsedFrames(pixels, width, columns, rows, cellWidth, cellHeight)
                };
            }

            // The downscaled sheet holds only whole frames: columns × cellWidth by rows ×
            // cellHeight. Any partial strip at the right or bottom of the source is dropped.
            int scaledWidth = columns * cellWidth, scaledHeight = rows * cellHeight;
            var scaled = ArrayPool<Color>.Shared.Rent(scaledWidth * scaledHeight);
            for (int y = 0; y < scaledHeight; y++)
            {
                // Maps an output row to its frame's top row and a proportional source row. The
                // neighbour row is clamped to the frame's bottom edge, so the 2×2 average never
                // mixes in the next frame. For example, frame height 128 with Spacing 2 gives
                // cellHeight 64, and y = 70 maps to top 128 + 6·128/64 = 140, with next row 141.
                int top = y / cellHeight * frameHeight, bottom = top + frameHeight - 1, sourceY = top + y % cellHeight * frameHeight / cellHeight, nextY = Math.Min(sourceY + 1, bottom);
                for (int x = 0; x < scaledWidth; x++)
                {
                    int left = x / cellWidth * frameWidth, right = left + frameWidth - 1, sourceX = left + x % cellWidth * frameWidth / cellWidth, nextX = Math.Min(sourceX + 1, right);
                    int p00 = (sourceY * width + sourceX) * 4, p01 = (sourceY * width + nextX) * 4, p10 = (nextY * width + sourceX) * 4, p11 = (nextY * width + nextX) * 4;
                    // Each channel is the integer mean of the four source samples, and alpha is
                    // averaged the same way before premultiplication.
                    scaled[y * scaledWidth + x] = Color.FromNonPremultiplied((data[p00] + data[p01] + data[p10] + data[p11]) / 4, (data[p00 + 1] + data[p01 + 1] + data[p10 + 1] + data[p11 + 1]) / 4, (data[p00 + 2] + data[p01 + 2] + data[p10 + 2] + data[p11 + 2]) / 4, (data[p00 + 3] + data[p01 + 3] + data[p10 + 3] + data[p11 + 3]) / 4);
                }
            }

            return new VertexData
            {
                Colors = scaled,
                Stride = scaledWidth,
                Height = scaledHeight,
                Columns = columns,
                CellWidth = cellWidth,
                CellHeight = cellHeight,
                FrameCount = CountUsedFrames(scaled, scaledWidth, columns, rows, cellWidth, cellHeight)
            };
        }

        /// <summary>
        /// Packs every matching file in
        /// &lt;root&gt;/&lt;Title&gt;/&lt;name&gt;/&lt;sub-folder&gt;/&lt;frame&gt; into a grid up
        /// to 8 cells wide. Files are ordered by case-insensitive ordinal file name, so for example
        /// "frame10" sorts before "frame2".
        /// </summary>
        private static VertexData LoadFrameFolder(SpriteSetData set, string name, string frame)
        {
            string[] files = Directory.GetFiles(Path.Combine(GetCacheRoot(), set.Title, name, StringTable.xL(), frame), StringTable.OB());
            Array.Sort(files, StringComparer.OrdinalIgnoreCase);
            int scale = Math.Max(1, set.Spacing), frameWidth = set.Width, frameHeight = set.Height, cellWidth = frameWidth / scale, cellHeight = frameHeight / scale;
            // For example, 13 files give 8 columns and (13 + 7) / 8 = 2 rows. With no files,
            // frameCount is still 1 and the result is a single transparent cell.
            int frameCount = Math.Max(1, files.Length), columns = Math.Min(8, frameCount), rows = (frameCount + columns - 1) / columns;
            int sheetWidth = columns * cellWidth, sheetHeight = rows * cellHeight;
            var pixels = ArrayPool<Color>.Shared.Rent(sheetWidth * sheetHeight);
            // The pooled array can hold old pixels, and cells past the last file, 3 of the 16 in
            // the 13-file example, are never written. Clearing them keeps them transparent.
            Array.Clear(pixels, 0, sheetWidth * sheetHeight);
            for (int fileIndex = 0; fileIndex < files.Length; fileIndex++)
            {
                ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(files[fileIndex]), ColorComponents.RedGreenBlueAlpha);
                int width = image.Width, height = image.Height;
                byte[] data = image.Data;
                int originX = fileIndex % columns * cellWidth, originY = fileIndex / columns * cellHeight;
                for (int y = 0; y < cellHeight; y++)
                {
                    // Source coordinates are scaled from set.Width and set.Height but clamped to
                    // the decoded image's own size, so a smaller image repeats its edge pixels
                    // rather than reading outside it. Even at Spacing 1, each output pixel
                    // averages its source pixel with the right, lower and diagonal neighbours.
                    int sourceY = Math.Min(y * frameHeight / cellHeight, height - 1), nextY = Math.Min(sourceY + 1, height - 1), rowStart = (originY + y) * sheetWidth + originX;
                    for (int x = 0; x < cellWidth; x++)
                    {
                        int sourceX = Math.Min(x * frameWidth / cellWidth, width - 1), nextX = Math.Min(sourceX + 1, width - 1);
                        int p00 = (sourceY * width + sourceX) * 4, p01 = (sourceY * width + nextX) * 4, p10 = (nextY * width + sourceX) * 4, p11 = (nextY * width + nextX) * 4;
                        pixels[rowStart + x] = Color.FromNonPremultiplied((data[p00] + data[p01] + data[p10] + data[p11]) / 4, (data[p00 + 1] + data[p01 + 1] + data[p10 + 1] + data[p11 + 1]) / 4, (data[p00 + 2] + data[p01 + 2] + data[p10 + 2] + data[p11 + 2]) / 4, (data[p00 + 3] + data[p01 + 3] + data[p10 + 3] + data[p11 + 3]) / 4);
                    }
                }
            }

            return new VertexData
            {
                Colors = pixels,
                Stride = sheetWidth,
                Height = sheetHeight,
                Columns = columns,
                CellWidth = cellWidth,
                CellHeight = cellHeight,
                FrameCount = frameCount
            };
        }

        /// <summary>
        /// Trims trailing empty cells in row-major order and keeps at least 1. For example, a 4×4
        /// grid whose last three cells are transparent gives 13. An empty cell before a used one
        /// still counts.
        /// </summary>
        private static int CountUsedFrames(Color[] pixels, int stride, int columns, int rows, int cellWidth, int cellHeight)
        {
            int count = columns * rows;
            while (count > 1)
            {
                int column = (count - 1) % columns;
                int row = (count - 1) / columns;
                if (!IsCellEmpty(pixels, stride, column * cellWidth, row * cellHeight, cellWidth, cellHeight)) break;

                count--;
            }

            return count;
        }

        /// <summary>
        /// Samples only every fourth pixel in each direction, which is 32×32 samples for a
        /// 128-pixel cell. Opaque pixels that all fall between samples leave a cell counted as
        /// empty.
        /// </summary>
        private static bool IsCellEmpty(Color[] pixels, int stride, int left, int top, int width, int height)
        {
            for (int y = 0; y < height; y += 4)
            {
                int rowStart = (top + y) * stride + left;
                for (int x = 0; x < width; x += 4)
                    if (pixels[rowStart + x].A is not 0)
                        return false;
            }

            return true;
        }
    }
}
