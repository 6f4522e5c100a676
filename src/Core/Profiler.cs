/*
 * Times each update and its named segments with one shared Stopwatch, and tracks bytes allocated
 * on the calling thread and GC collections, all in static state. Calls go BeginFrame, then any
 * number of BeginSample/EndSample pairs and AddNote calls, then EndFrame; nothing happens while
 * Enabled is false. Notes are written as they arrive, but the per-frame breakdown is written only
 * when the frame took at least SlowFrameMs. Every line goes through WriteLog, which opens the log
 * file on first use and stops logging for good after any failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using App.Strings;

namespace Core;

/// <summary>Per-frame timing breakdown written to a log file on the desktop while Enabled is true.</summary>
internal static class Profiler
{
    /// <summary>
    /// Frames shorter than this many milliseconds produce no breakdown line; the value is also
    /// written into the log header.
    /// </summary>
    private const double SlowFrameMs = 24d;
    /// <summary>
    /// Capacity of the three parallel sample arrays; segments ended after this many in one frame
    /// are dropped.
    /// </summary>
    private const int MaxSamples = 32;

    /// <summary>Master switch for the timing log.</summary>
    public static bool Enabled = false;

    private static readonly Stopwatch clock = Stopwatch.StartNew();

    /// <summary>
    /// Parallel arrays indexed 0..sampleCount-1 and refilled each frame, so recording a segment
    /// only stores into existing slots.
    /// </summary>
    private static readonly string[] sampleNames = new string[MaxSamples];
    private static readonly double[] sampleTimes = new double[MaxSamples];
    private static readonly long[] sampleAllocs = new long[MaxSamples];
    private static int sampleCount;
    private static readonly List<string> notes = new(4);
    private static readonly StringBuilder builder = new(256);

    private static double frameStart;
    private static string? currentSample;
    private static double sampleStart;
    private static long sampleAllocStart;
    private static long frameAllocStart;
    private static int gen0Start;
    private static int gen1Start;
    private static int gen2Start;
    private static long frameIndex;
    private static System.IO.StreamWriter? writer;
    private static bool writeFailed;

    private static void WriteLog(string? line)
    {
        // Once a write has failed, logging stays off for the rest of the process, because
        // writeFailed is never reset.
        if (writeFailed) return;
        try
        {
            // The file and its two header lines are created lazily on the first logged line, so an
            // enabled profiler that never logs creates no file.
            if (writer == null)
            {
                string folder = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), StringTable.Dt());
                System.IO.Directory.CreateDirectory(folder);
                writer = new System.IO.StreamWriter(System.IO.Path.Combine(folder, StringTable.DU() + DateTime.Now.ToString(StringTable.Du()) + StringTable.DV()), false);
                writer.WriteLine(StringTable.Dv() + DateTime.Now.ToString(StringTable.DW()));
                writer.WriteLine(StringTable.Dw() + SlowFrameMs.ToString(StringTable.DX()) + StringTable.Dx());
            }

            writer.WriteLine(line);
            // Flushing after every line keeps the file current on disk even if the process stops
            // without disposing the writer.
            writer.Flush();
        }
        catch
        {
            writeFailed = true;
            try
            {
                // The writer is disposed and dropped, with any error from Dispose ignored, so a
                // broken stream is not reused.
                writer?.Dispose();
            }
            catch
            {
            }

            writer = null;
        }
    }

    /// <summary>Marks the start of one update with Stopwatch time and GC counters.</summary>
    public static void BeginFrame()
    {
        if (!Enabled)
            return;

        frameIndex++;
        sampleCount = 0;
        notes.Clear();
        currentSample = null;
        gen0Start = GC.CollectionCount(0);
        gen1Start = GC.CollectionCount(1);
        gen2Start = GC.CollectionCount(2);
        // Allocation counts are per thread, so BeginFrame, the samples and EndFrame must run on
        // the same thread for the differences to mean anything.
        frameAllocStart = GC.GetAllocatedBytesForCurrentThread();
        // Read last so the setup above is not counted in the frame time.
        frameStart = clock.Elapsed.TotalMilliseconds;
    }

    /// <summary>Starts the named segment.</summary>
    public static void BeginSample(string name)
    {
        if (!Enabled) return;

        // Only one segment is open at a time: starting a new one before EndSample replaces the
        // open one without recording it.
        currentSample = name;
        sampleAllocStart = GC.GetAllocatedBytesForCurrentThread();
        sampleStart = clock.Elapsed.TotalMilliseconds;
    }

    /// <summary>Ends the current segment.</summary>
    public static void EndSample()
    {
        // EndSample with no open segment does nothing.
        if (!Enabled || currentSample == null) return;

        // Past MaxSamples the segment is discarded silently, but it is still closed.
        if (sampleCount < MaxSamples)
        {
            sampleNames[sampleCount] = currentSample;
            sampleTimes[sampleCount] = clock.Elapsed.TotalMilliseconds - sampleStart;
            sampleAllocs[sampleCount] = GC.GetAllocatedBytesForCurrentThread() - sampleAllocStart;
            sampleCount++;
        }

        currentSample = null;
    }

    /// <summary>Records a note for the current frame and writes it to the log right away.</summary>
    public static void AddNote(string note)
    {
        if (!Enabled) return;

        notes.Add(note);
        // Notes are logged immediately, even on fast frames, and are also kept for repeating in
        // the slow-frame line.
        WriteLog(DateTime.Now.ToString(StringTable.DY()) + StringTable.Dy() + frameIndex + StringTable.DL() + note);
    }

    /// <summary>Ends the current update and writes the detail log on slow frames.</summary>
    public static void EndFrame()
    {
        if (!Enabled) return;

        double elapsed = clock.Elapsed.TotalMilliseconds - frameStart;
        // Example: a 30 ms frame is logged, a 20 ms frame is not.
        if (elapsed < SlowFrameMs) return;

        builder.Clear();
        builder.Append(DateTime.Now.ToString(StringTable.DY())).Append(StringTable.DZ()).Append(frameIndex).Append(' ').Append(elapsed.ToString(StringTable.Dz())).Append(StringTable.dA());
        double sampled = 0;
        for (int i = 0; i < sampleCount; i++)
        {
            sampled += sampleTimes[i];
            builder.Append(' ').Append(sampleNames[i]).Append(' ').Append(sampleTimes[i].ToString(StringTable.Dz()));
            // Only segments allocating more than 262144 bytes (256 KiB) show their allocation,
            // converted to MiB; 524288 bytes prints as 0.5.
            if (sampleAllocs[i] > 262144)
                builder.Append('(').Append((sampleAllocs[i] / 1048576.0).ToString(StringTable.Dz())).Append(StringTable.da());
        }

        // Time not covered by any recorded segment: a 30 ms frame with segments of 10 and 12 ms
        // leaves 8 ms.
        builder.Append(StringTable.dB()).Append((elapsed - sampled).ToString(StringTable.Dz()));
        long allocated = GC.GetAllocatedBytesForCurrentThread() - frameAllocStart;
        builder.Append(StringTable.db()).Append((allocated / 1048576.0).ToString(StringTable.dC())).Append(StringTable.dc());
        int gen0 = GC.CollectionCount(0) - gen0Start;
        int gen1 = GC.CollectionCount(1) - gen1Start;
        int gen2 = GC.CollectionCount(2) - gen2Start;
        // Collection counts appear only when at least one collection happened during the frame.
        if (gen0 + gen1 + gen2 > 0)
            builder.Append(StringTable.dD()).Append(gen0).Append('/').Append(gen1).Append('/').Append(gen2);
        for (int i = 0; i < notes.Count; i++)
            builder.Append(StringTable.dd()).Append(notes[i]);
        WriteLog(builder.ToString());
    }
}
