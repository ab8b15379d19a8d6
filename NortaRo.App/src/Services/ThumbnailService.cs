using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using NortaRo.Core.Model;
using NortaRo.Wpf.Export;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Services;

/// <summary>
/// Keeps slide and layer thumbnails current. Slides are drawn on request (cards scrolled into
/// view); a watch list (the current slide's layer rows) is redrawn as a whole. After an edit the
/// invalidated thumbnails are redrawn together in one batch, at background priority.
/// </summary>
public sealed class ThumbnailService : IDisposable
{
    /// <summary>The width thumbnails are drawn at, in pixels.</summary>
    public const int ThumbnailWidth = 240;

    private readonly Dictionary<Slide, (Action<ImageSource?> Set, Action Clear)> _requests = new();
    private readonly HashSet<string> _dirty = new(StringComparer.Ordinal);
    private readonly DispatcherTimer _timer;
    private Func<Project>? _project;
    private Func<Asset, string>? _assetPath;
    private Func<IReadOnlyList<(Slide Slide, string LayerId, Action<ImageSource?> Set)>>? _watch;
    private bool _allDirty;

    public ThumbnailService()
    {
        _timer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(120) };
        _timer.Tick += (_, _) =>
        {
            _timer.Stop();
            RunBatch();
        };
    }

    /// <summary>How many slides have a thumbnail on request.</summary>
    public int RequestedCount => _requests.Count;

    /// <summary>How many thumbnails the last batch drew.</summary>
    public int LastBatchSerialized { get; private set; }

    /// <summary>How many batches have run.</summary>
    public int BatchCount { get; private set; }

    /// <summary>Draws slides only when they are requested.</summary>
    public void AttachLazy(Func<Project> project, Func<Asset, string> assetPath)
    {
        _project = project;
        _assetPath = assetPath;
    }

    /// <summary>Draws the thumbnails of <paramref name="watch"/> (slide, layer id, setter) in every batch.</summary>
    public void Attach(Func<Project> project, Func<Asset, string> assetPath,
        Func<IReadOnlyList<(Slide Slide, string LayerId, Action<ImageSource?> Set)>> watch)
    {
        AttachLazy(project, assetPath);
        _watch = watch;
        Invalidate();
    }

    /// <summary>Asks for the slide's thumbnail; <paramref name="set"/> receives it, and
    /// <paramref name="clear"/> runs when the service is disposed.</summary>
    public void Request(Slide slide, Action<ImageSource?> set, Action clear)
    {
        _requests[slide] = (set, clear);
        _dirty.Add(slide.Id);
        Schedule();
    }

    /// <summary>Redraws the thumbnails of these slides.</summary>
    public void Invalidate(IEnumerable<string> slideIds)
    {
        _dirty.UnionWith(slideIds);
        Schedule();
    }

    /// <summary>Redraws every thumbnail.</summary>
    public void Invalidate()
    {
        _allDirty = true;
        Schedule();
    }

    private void Schedule()
    {
        if (!_timer.IsEnabled) _timer.Start();
    }

    private void RunBatch()
    {
        if (_project?.Invoke() is not { } project) return;
        BatchCount++;
        var drawn = 0;
        foreach (var (slide, (set, _)) in _requests.ToList())
        {
            if (!_allDirty && !_dirty.Contains(slide.Id)) continue;
            set(TryRender(slide, project, null));
            drawn++;
        }
        foreach (var (slide, layerId, set) in _watch?.Invoke() ?? [])
        {
            set(TryRender(slide, project, layerId));
            drawn++;
        }
        _dirty.Clear();
        _allDirty = false;
        LastBatchSerialized = drawn;
    }

    private ImageSource? TryRender(Slide slide, Project project, string? layerId)
    {
        try { return Render(slide, project, _assetPath, ThumbnailWidth, layerId); }
        catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or NotSupportedException) { return null; }
    }

    /// <summary>
    /// Draws <paramref name="slide"/> <paramref name="width"/> pixels wide; with
    /// <paramref name="layerId"/>, only the base layer and that layer are drawn.
    /// </summary>
    public static ImageSource Render(Slide slide, Project project, Func<Asset, string>? assetPath, int width, string? layerId)
    {
        if (layerId is null)
            return SlideImageExporter.Render(slide, project, a => assetPath?.Invoke(a), Breakpoint.Desktop, 1, width, opaque: true);
        var canvas = SlideRenderer.Render(slide, new RenderContext
        {
            Project = project,
            AssetPath = a => assetPath?.Invoke(a)!,
            ShowContainerOutlines = false,
            GhostHiddenObjects = false,
            LayerFilter = l => l.IsBase || l.Id == layerId,
        });
        var scale = width / Math.Max(1, canvas.Width);
        var height = Math.Max(1, (int)Math.Round(canvas.Height * scale));
        canvas.LayoutTransform = new ScaleTransform(scale, scale);
        var host = new System.Windows.Controls.Border { Child = canvas, Width = width, Height = height, ClipToBounds = true, Background = Brushes.White };
        host.Measure(new Size(width, height));
        host.Arrange(new Rect(0, 0, width, height));
        host.UpdateLayout();
        var bitmap = new System.Windows.Media.Imaging.RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(host);
        bitmap.Freeze();
        return bitmap;
    }

    public void Dispose()
    {
        _timer.Stop();
        foreach (var (_, clear) in _requests.Values) clear();
        _requests.Clear();
        _watch = null;
    }
}
