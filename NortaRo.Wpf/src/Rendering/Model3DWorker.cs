/*
 * Runs 3D scene builds on one background STA thread with its own dispatcher, and caches the build
 * tasks by file content. Get turns a path into a key of file name, length and a SHA-256 of the
 * first and last 64 KiB, remembered per path, size and write time, then hands out a shared build
 * task queued on that thread. At most 12 scenes are kept, the earliest added evicted first. Wait
 * blocks for a task's result and maps the listed exceptions to null.
 */
using System.IO;
using System.Security.Cryptography;
using System.Windows.Media.Media3D;
using System.Windows.Threading;

namespace NortaRo.Wpf.Rendering;

public static class Model3DWorker
{
    /// <summary>
    /// ExecutionAndPublication ensures concurrent first callers start only one thread.
    /// </summary>
    private static readonly Lazy<Dispatcher> s_dispatcher = new(Start, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>
    /// Checking IsValueCreated first keeps this property from starting the thread.
    /// </summary>
    public static bool IsCurrent => s_dispatcher.IsValueCreated && s_dispatcher.Value.CheckAccess();

    /// <summary>Runs work on the STA 3D thread, or inline when already on it.</summary>
    public static Task<T> Run<T>(Func<T> work)
    {
        ArgumentNullException.ThrowIfNull(work);
        // Work already on the 3D thread runs inline, with exceptions returned as a faulted task so
        // callers see the same shape of result as the dispatcher path.
        if (IsCurrent)
        {
            try { return Task.FromResult(work()); }
            catch (Exception exception) { return Task.FromException<T>(exception); }
        }
        return s_dispatcher.Value.InvokeAsync(work, DispatcherPriority.Background).Task;
    }

    private static Dispatcher Start()
    {
        // The caller waits on the event until the new thread has created its dispatcher, so the
        // captured variable is set before it is returned.
        using var ready = new ManualResetEventSlim();
        Dispatcher? dispatcher = null;
        var thread = new Thread(() =>
        {
            dispatcher = Dispatcher.CurrentDispatcher;
            ready.Set();
            Dispatcher.Run();
        })
        { IsBackground = true, Name = "NortaRo 3D", Priority = ThreadPriority.BelowNormal };
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        ready.Wait();
        return dispatcher!;
    }
}

internal static class Model3DSceneCache
{
    private const int MaxScenes = 12;
    private const int SampleBytes = 64 * 1024;
    private static int s_builds;

    public static int Builds => Volatile.Read(ref s_builds);

    public const long WaitBytes = 1024L * 1024;

    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Lazy<Task<Model3DScene?>>>
        s_scenes = new(StringComparer.Ordinal);
    private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, string> s_contentKeys
        = new(StringComparer.OrdinalIgnoreCase);
    private static readonly System.Collections.Concurrent.ConcurrentQueue<string> s_order = new();

    public static Task<Model3DScene?>? Get(string path) => Get(path, out _);

    /// <summary>Returns the scene task for a file together with its byte size;
    /// null when the file is missing or unreadable.</summary>
    public static Task<Model3DScene?>? Get(string path, out long bytes)
    {
        bytes = 0;
        if (string.IsNullOrEmpty(path)) { return null; }

        FileInfo fi;
        string stamp, key;
        try
        {
            fi = new FileInfo(path);
            if (!fi.Exists) { return null; }
        }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException or ArgumentException or NotSupportedException)
        {
            return null;
        }

        bytes = fi.Length;
        // The stamp lets an unchanged file skip rehashing on later calls.
        stamp = $"{fi.FullName}|{fi.Length}|{fi.LastWriteTimeUtc.Ticks}";
        if (!s_contentKeys.TryGetValue(stamp, out key!))
        {
            // A touched or copied file with the same content still shares a
            // scene; only the head and tail of the file are sampled.
            try { key = ContentKey(fi); }
            catch (Exception exception) when (exception is IOException or UnauthorizedAccessException)
            {
                return null;
            }
            // The stamp table is emptied wholesale once past 256 entries to bound its size.
            if (s_contentKeys.Count > 256) { s_contentKeys.Clear(); }
            s_contentKeys[stamp] = key;
        }
        var full = fi.FullName;
        // The Lazy defers the build until Value is read below and runs it at most once per stored
        // entry; the file's bytes are read inside the build, on the 3D thread.
        var scene = s_scenes.GetOrAdd(key, k =>
        {
            s_order.Enqueue(k);
            return new Lazy<Task<Model3DScene?>>(
                () => Model3DWorker.Run(() =>
                    {
                        Interlocked.Increment(ref s_builds);
                        return Model3DVisuals.TryBuild(() => File.ReadAllBytes(full), withProxy: true);
                    }),
                LazyThreadSafetyMode.ExecutionAndPublication);
        });
        // Oldest keys are dropped until at most 12 remain; the loop stops if it reaches the
        // current key. Tasks already handed out remain usable after eviction.
        while (s_scenes.Count > MaxScenes && s_order.TryDequeue(out var oldest) && oldest != key)
        {
            s_scenes.TryRemove(oldest, out _);
        }
        return scene.Value;
    }

    public static Model3DScene? Wait(Task<Model3DScene?> task)
    {
        // An unfinished task needs the 3D thread to complete, so blocking on that thread would
        // never return.
        if (!task.IsCompleted && Model3DWorker.IsCurrent)
        {
            throw new InvalidOperationException("A 3D scene cannot be awaited on the 3D worker thread.");
        }
        // GetResult rethrows the original exception rather than an AggregateException; exception
        // types not listed propagate.
        try { return task.GetAwaiter().GetResult(); }
        catch (Exception exception) when (exception is IOException or UnauthorizedAccessException
            or InvalidOperationException or OutOfMemoryException)
        {
            return null;
        }
    }

    private static string ContentKey(FileInfo fi)
    {
        using var stream = new FileStream(fi.FullName, FileMode.Open, FileAccess.Read,
            FileShare.ReadWrite | FileShare.Delete, 4096);
        long length = stream.Length;
        var head = new byte[(int)Math.Min(SampleBytes, length)];
        stream.ReadExactly(head);
        byte[] tail = Array.Empty<byte>();
        if (length > SampleBytes)
        {
            // The tail starts after the head, so a 100 KiB file hashes bytes 0..64 KiB and 64..100
            // KiB without overlap.
            tail = new byte[(int)Math.Min(SampleBytes, length - SampleBytes)];
            stream.Seek(-tail.Length, SeekOrigin.End);
            stream.ReadExactly(tail);
        }
        using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
        hash.AppendData(head);
        hash.AppendData(tail);
        return $"{fi.Name}|{length}|{Convert.ToHexString(hash.GetHashAndReset())}";
    }
}
