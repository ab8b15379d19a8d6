using System.Diagnostics;
using System.IO;
using System.Windows.Media.Imaging;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Retires the shell's one-time imaging start-up on a background STA thread at launch, so the first
/// picture the UI thread decodes does not pay for it.
/// </summary>
public static class ImagingWarmUp
{
    private static int s_started;

    private static readonly Lazy<double> s_done = new(Run, LazyThreadSafetyMode.ExecutionAndPublication);

    /// <summary>Whether the background pass has already run.</summary>
    public static bool IsDone => s_done.IsValueCreated;

    /// <summary>
    /// Runs the warm-up right now if the background thread has not got to it, and returns how long it took
    /// in milliseconds. Runs at most once.
    /// </summary>
    public static double Ensure() => s_done.Value;

    /// <summary>
    /// Starts the pass once, on a background STA thread, unless it already ran or is running, or the
    /// <c>NORTARO_WARMUP</c> environment variable is <c>0</c>. Failures are swallowed.
    /// </summary>
    public static void Start()
    {
        // Once the pass is done, or a thread was already started, Start does nothing; the exchange
        // lets only one caller through.
        if (IsDone || Interlocked.Exchange(ref s_started, 1) == 1)
        {
            return;
        }
        // Setting the variable to 0 turns off the background start; Ensure can still run the pass.
        if (Environment.GetEnvironmentVariable("NORTARO_WARMUP") == "0")
        {
            return;
        }
        // Out-of-memory still propagates; every other failure is dropped, and the Lazy then
        // rethrows it on the next Ensure.
        var thread = new Thread(() => { try { Ensure(); } catch (Exception ex) when (ex is not OutOfMemoryException) { } })
        {
            IsBackground = true,
            Name = "NortaRo imaging warm-up",
            Priority = ThreadPriority.BelowNormal,
        };
        // WPF imaging objects are created here, so the thread runs in a single-threaded apartment.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    private static double Run()
    {
        var clock = Stopwatch.StartNew();

        // A tiny 4 x 4, 32bpp gradient, written as PNG and JPEG and decoded through the shared loader.
        var pixels = new byte[64];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = (byte)(i * 13);
        }
        // The stride is 16 bytes per row, 4 pixels of 4 bytes, so the 64 bytes fill exactly 4
        // rows.
        var mark = BitmapSource.Create(4, 4, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixels, 16);

        // A fresh folder per run keeps concurrent launches from sharing files.
        string root = Path.Combine(Path.GetTempPath(), "cf-warmup-" + Guid.NewGuid().ToString("N"));
        try
        {
            Directory.CreateDirectory(root);
            foreach (var (encoder, extension) in new (BitmapEncoder Encoder, string Extension)[]
            {
                (new PngBitmapEncoder(), ".png"),
                (new JpegBitmapEncoder(), ".jpg"),
            })
            {
                encoder.Frames.Add(BitmapFrame.Create(mark));
                string path = Path.Combine(root, "warm-up" + extension);
                using (var stream = File.Create(path))
                {
                    encoder.Save(stream);
                }
                SlideRenderer.LoadImage(path, 2);
            }
        }
        finally
        {
            // Without this the warm-up's throw-away decodes stay cached forever, for nothing.
            SlideRenderer.ForgetImagesUnder(root);
            // A folder that cannot be deleted is left behind instead of failing the warm-up.
            try { Directory.Delete(root, true); }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }

        return clock.Elapsed.TotalMilliseconds;
    }
}
