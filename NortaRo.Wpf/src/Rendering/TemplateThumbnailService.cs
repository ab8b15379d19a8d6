using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;
using NortaRo.Layout;

namespace NortaRo.Wpf.Rendering;

/// <summary>
/// Content-addressed, disk-backed thumbnail renderer. Rendering happens on a
/// DEDICATED STA thread (WPF renderers are single-threaded and the UI thread is
/// busy rendering the editor), results are cached in memory and on disk, and the
/// UI only ever awaits. Keys include the template package hash + variant + part +
/// breakpoint so duplicate requests dedupe and stale entries are never reused.
/// </summary>
public sealed class TemplateThumbnailService : IDisposable
{
    /// <summary>Bump when the renderer output changes.</summary>
    public const int CacheVersion = 1;

    private readonly RenderThread _thread = new();
    private readonly string _dir;

    public TemplateThumbnailService(string? cacheDir = null)
    {
        _dir = cacheDir ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NortaRo", "thumbs");
    }

    public string CacheDirectory => _dir;
    public int RenderThreadId => _thread.ThreadId;

    /// <summary>Physical render width for a breakpoint-targeted thumbnail.</summary>
    public static double WidthOf(Breakpoint bp) => bp switch
    {
        Breakpoint.Tablet => 768,
        Breakpoint.Mobile => 360,
        _ => 1280
    };

    /// <summary>
    /// Renders a template sample slide at the breakpoint's width (or at
    /// <c>viewport</c> when given), scaled to <c>w</c> and cropped to <c>h</c>.
    /// </summary>
    public Task<BitmapSource> SampleAsync(TemplatePackage pkg, TemplateVariant variant,
        int sampleIndex, Breakpoint bp, int w, int h, double? viewport = null) =>
        Get($"sample|{Id(pkg)}|{VariantKey(variant)}|{sampleIndex}|{bp}|{w}x{h}|{viewport}",
            () => RenderSlide(Scratch(pkg, variant), pkg.Samples[sampleIndex].Slide, bp, w, h, viewport));

    /// <summary>
    /// Catalog tile: the first sample at desktop rendered in <see cref="TileViewport"/>,
    /// or the "title" layout when the package has no samples.
    /// </summary>
    public Task<BitmapSource> TileAsync(TemplatePackage pkg, TemplateVariant variant, int w = 240, int h = 135) =>
        pkg.Samples.Count > 0
            ? SampleAsync(pkg, variant, 0, Breakpoint.Desktop, w, h, TileViewport)
            : LayoutAsync(pkg, variant, "title", Breakpoint.Desktop, w, h);

    /// <summary>Device-independent viewport width used for catalog tiles.</summary>
    public const double TileViewport = 640;

    /// <summary>Cached thumbnail of a project TEMPLATE layout (its skeleton
    /// placeholders), used by the gallery per template. Keyed on package+variant+
    /// typeKey+bp; disk + memory cache.</summary>
    public Task<BitmapSource> LayoutAsync(TemplatePackage pkg, TemplateVariant variant, string typeKey, Breakpoint bp, int w, int h)
    {
        return Get($"layout|{Id(pkg)}|{VariantKey(variant)}|{typeKey}|{bp}|{w}x{h}", () =>
        {
            var project = Scratch(pkg, variant);
            // First throws when the package has no slide master or no layout with this type key;
            // the exception surfaces through the returned task.
            var lay = pkg.Masters.First(m => m.Kind == MasterKind.Content).Layouts.First(l => l.TypeKey == typeKey);
            return RenderLayout(project, lay, bp, w, h);
        });
    }

    // ---------------------------------------------------------------- public API

    /// <summary>Uncached thumbnail of the CURRENT in-memory project's layout (for the
    /// theme gallery's "current project" preview).</summary>
    public Task<BitmapSource> ProjectLayoutAsync(Project project, SlideLayout layout, Breakpoint bp, int w, int h)
    {
        // Runs uncached on the render thread; Shadow keeps the renderer from adding scenes or
        // slides to the live project.
        return _thread.Run(() => RenderLayout(Shadow(project), layout, bp, w, h));
    }

    public Task<BitmapSource> PreviewLayoutAsync(Project live, SlideMaster master, SlideLayout layout, Breakpoint bp, int w, int h)
    {
        return _thread.Run(() =>
        {
            var p = Shadow(live);
            // A layout not yet in its master is rendered through a copy of that master holding
            // only this layout, so it resolves without touching the live master.
            if (!master.Layouts.Contains(layout))
            {
                var m = new SlideMaster { Id = master.Id, Name = master.Name, Kind = master.Kind, ThemeId = master.ThemeId, Background = master.Background };
                m.Layouts.Add(layout);
                p.Masters.Clear();
                p.Masters.Add(m);
            }
            return RenderLayout(p, layout, bp, w, h);
        });
    }

    /// <summary>Drops the in-memory AND on-disk cache (after a template hash change).</summary>
    public void ClearCache()
    {
        // Tasks already in flight still complete and write their files after this clear.
        _memory.Clear();
        try
        {
            if (Directory.Exists(_dir))
                foreach (var f in Directory.GetFiles(_dir, "*.png"))
                    File.Delete(f);
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    // --------------------------------------------------------------- core

    // In-memory thumbnail cache is BOUNDED. On overflow the oldest entries are
    // evicted (the disk cache still serves them cheaply on the next request, so
    // eviction never forces a re-render).
    public int MaxMemoryEntries { get; set; } = 400;
    public int MemoryCount => _memory.Count;
    private readonly ConcurrentDictionary<string, Task<BitmapSource>> _memory = new();
    private readonly ConcurrentQueue<string> _order = new();

    private Task<BitmapSource> Get(string key, Func<BitmapSource> render)
    {
        // Two callers can both miss here and both start GetCore; only the first TryAdd is kept and
        // the loser returns the stored task, though its own render still runs.
        if (_memory.TryGetValue(key, out var cached)) return cached;
        var task = GetCore(key, render);
        if (_memory.TryAdd(key, task))
        {
            // The key is queued only when its task was actually stored, so each stored task is
            // queued once.
            Trim(key);
        }
        else if (_memory.TryGetValue(key, out var won))
        {
            return won;
        }
        return task;
    }

    private void Trim(string newest)
    {
        _order.Enqueue(newest);
        // Eviction is by insertion order, not by last use, so a hot key is dropped as readily as a
        // cold one. A removed key may still sit in the queue and is simply skipped later.
        while (_memory.Count > MaxMemoryEntries && _order.TryDequeue(out var k))
            _memory.TryRemove(k, out _);
    }

    private Task<BitmapSource> GetCore(string key, Func<BitmapSource> render)
    {
        return _thread.Run(() =>
        {
            // The disk file name is the first 40 hex characters of SHA-256 over CacheVersion plus
            // the key, so bumping CacheVersion orphans every old file instead of reusing it.
            var file = Path.Combine(_dir, Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(CacheVersion + "|" + key))).Substring(0, 40) + ".png");
            if (Load(file) is { } disk) return disk;
            var bmp = render();
            Save(file, bmp);
            return bmp;
        });
    }

    private static BitmapSource? Load(string file)
    {
        try
        {
            if (!File.Exists(file)) return null;
            // The bytes are read fully into memory and decoded with OnLoad, so the file handle is
            // closed before returning and Save can later overwrite it.
            var frame = BitmapDecoder.Create(new MemoryStream(File.ReadAllBytes(file)), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad).Frames[0];
            // Frozen so the bitmap, decoded on the render thread, can be used from the UI thread.
            frame.Freeze();
            return frame;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or InvalidOperationException or UnauthorizedAccessException or FileFormatException)
        {
            // A missing/corrupt cache file just falls through to a re-render.
            return null;
        }
    }

    private static void Save(string file, BitmapSource bmp)
    {
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            var enc = new PngBitmapEncoder(); enc.Frames.Add(BitmapFrame.Create(bmp));
            using var ms = new MemoryStream();
            enc.Save(ms);
            // The temp name carries the thread id and is moved over the target, so a reader never
            // sees a half-written PNG.
            var tmp = file + "." + Environment.CurrentManagedThreadId + ".tmp";
            File.WriteAllBytes(tmp, ms.ToArray());
            File.Move(tmp, file, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or NotSupportedException)
        {
            // Disk cache is best-effort; the in-memory thumbnail still displays.
        }
    }

    public void Dispose() => _thread.Dispose();

    /// <summary>
    /// The content hash is part of the key, so a changed package never matches its earlier cache
    /// entries.
    /// </summary>
    private static string Id(TemplatePackage p) => p.Manifest.Id + "|" + p.Manifest.ContentHash;
    /// <summary>
    /// A null variant maps to "base", keeping it apart from any named variant.
    /// </summary>
    private static string VariantKey(TemplateVariant? v) => v is null ? "base" : v.Name + "|" + v.ThemeVariantId + "|" + v.Mode;

    // --------------------------------------------------------- scratch projects

    /// <summary>Throwaway project carrying the theme (variant-baked), masters and
    /// layouts — never added to any document, so shell/theme collections stay
    /// untouched while the renderer resolves placeholders/layouts normally.</summary>
    private static Project Scratch(TemplatePackage pkg, TemplateVariant? variant)
    {
        var p = new Project { Title = pkg.Manifest.Name };
        foreach (var th in pkg.Themes)
        {
            // Themes are cloned before the variant is baked so the package's own themes keep their
            // base values.
            var clone = th.Clone(false);
            if (variant is not null && variant.ThemeId == th.Id)
                TemplateVariants.Bake(clone, variant);
            p.ThemeLibrary.Themes.Add(clone);
        }
        foreach (var m in pkg.Masters) p.Masters.Add(m);
        return p;
    }

    private static Project Shadow(Project live)
    {
        var p = new Project
        {
            Title = live.Title,
            SlideWidth = live.SlideWidth,
            SlideHeight = live.SlideHeight,
            Responsive = live.Responsive,
            Theme = live.Theme
        };
        // The shadow shares the live theme and master objects, so only its own collections are
        // separate from the live project.
        p.ThemeLibrary.Themes.AddRange(live.ThemeLibrary.Themes);
        foreach (var m in live.Masters) p.Masters.Add(m);
        return p;
    }

    // --------------------------------------------------------------- render

    private static BitmapSource RenderSlide(Project project, Slide slide, Breakpoint bp, int w, int h, double? viewport = null)
    {
        // RenderSlide mutates the project: it may add a scene and temporarily adds the slide to
        // it, so callers pass a Scratch or Shadow project rather than a live one.
        if (!project.Scenes.Any()) project.Scenes.Add(new Scene { Name = "t" });
        var scene = project.Scenes[0];
        if (!scene.Slides.Contains(slide)) scene.Slides.Add(slide);
        // Example: a 240x135 tile at a 640 viewport gives a responsive height of 640 * 135 / 240 =
        // 360.
        double width = viewport ?? WidthOf(bp);
        // h is at the same scale as w, so the responsive height keeps the tile's aspect.
        var canvas = SlideRenderer.Render(slide, new RenderContext
        {
            Project = project,
            Breakpoint = bp,
            ResponsiveWidth = width,
            ResponsiveHeight = width * h / w,
            ShowContainerOutlines = false,
            GhostHiddenObjects = false,
            MeasureText = true
        });
        // The slide is removed once the canvas is built, so repeated renders into the same project
        // never leave slides behind.
        scene.Slides.Remove(slide);
        canvas.Measure(new Size(canvas.Width, canvas.Height));
        canvas.Arrange(new Rect(0, 0, canvas.Width, canvas.Height));
        // Scale maps the canvas width onto w; e.g. a 1280 wide desktop canvas into a 240 px tile
        // gives 0.1875. Max(1, …) avoids a divide by zero on an empty canvas.
        double scale = w / Math.Max(1, canvas.Width);
        var vis = new DrawingVisual();
        using (var dc = vis.RenderOpen())
        {
            dc.DrawRectangle(canvas.Background ?? Brushes.White, null, new Rect(0, 0, w, h));
            dc.PushClip(new RectangleGeometry(new Rect(0, 0, w, h)));
            dc.PushTransform(new ScaleTransform(scale, scale));
            dc.DrawRectangle(new VisualBrush(canvas) { Stretch = Stretch.None, AlignmentX = AlignmentX.Left, AlignmentY = AlignmentY.Top },
                             null, new Rect(0, 0, canvas.Width, canvas.Height));
            dc.Pop();
            dc.Pop();
            // Frame: without a border a dark template bleeds into a dark tile interior.
            dc.DrawRectangle(null, new Pen(new SolidColorBrush(Color.FromArgb(70, 128, 128, 128)), 1), new Rect(0.5, 0.5, w - 1, h - 1));
        }
        return ThemePreview.ToBitmap(vis, w, h);
    }

    private static BitmapSource RenderLayout(Project project, SlideLayout layout, Breakpoint bp, int w, int h)
    {
        var slide = new Slide { Name = layout.Name, Mode = SlideLayoutMode.Responsive, LayoutId = layout.Id };
        slide.BaseLayer.Objects.Add(Slide.CreateRootContainer());
        if (layout.Skeleton is not null) slide.ResponsiveRoot.Children.Add(ModelCloner.CloneObject(layout.Skeleton, true));
        return RenderSlide(project, slide, bp, w, h);
    }
}
