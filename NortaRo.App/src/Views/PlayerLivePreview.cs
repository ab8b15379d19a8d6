using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NortaRo.App.Services;
using NortaRo.App.Services.Preview;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;
using NortaRo.Publish;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using Serilog;
using Color = System.Drawing.Color;

namespace NortaRo.App.Views;

/// <summary>
/// The Player window's designer preview as the real player: the built course runs live in a
/// WebView2 and takes first spot once it has rendered. While it builds, and where WebView2 is
/// missing, the drawn mock-up shows.
/// </summary>
/// <remarks>
/// Edits are debounced into one preview build at a time, started at the slide the live preview is on.
/// A new build is swapped in behind a picture of the old one. Build folders are deleted once a newer
/// one is showing, and the rest when the window closes.
/// </remarks>
public sealed class PlayerLivePreview : Grid
{
    /// <summary>The preview viewport in CSS pixels.</summary>
    public const double ViewportWidth = 1024;
    public const double ViewportHeight = 640;

    /// <summary>The virtual host the built course is served from.</summary>
    private const string Host = "player-preview.nortaro.example";

    /// <summary>
    /// Hides the preview-only tabs and panels from the document's start, so the preview shows the
    /// course as published.
    /// </summary>
    public const string HideAuthorToolsScript =
        "(function(){function add(){var s=document.createElement('style');" +
        "s.textContent='.cf-pv-tab,.cf-pv{display:none!important}';" +
        "(document.head||document.documentElement).appendChild(s);}" +
        "if(document.documentElement)add();else document.addEventListener('DOMContentLoaded',add);})();";
    /// <summary>
    /// The editor document whose model changes count towards the state key and whose project gives
    /// the course start.
    /// </summary>
    private readonly DocumentViewModel _doc;
    private readonly MenuEditorViewModel _menu;
    private readonly BuildPreview? _build;
    private readonly Func<Task<CoreWebView2Environment>>? _environment;
    private readonly DispatcherTimer _timer;
    private readonly DockPanel _live;
    private readonly Border _frame;
    private readonly Grid _screen;
    private readonly Image _shot;
    private readonly Border _area;
    /// <summary>
    /// Build folders not yet deleted, oldest first; the newest is kept once it is showing.
    /// </summary>
    private readonly List<string> _folders = [];
    private WebView2? _web;
    private CancellationTokenSource? _cts;
    private DispatcherTimer? _revealFallback;
    private string? _entry;
    /// <summary>
    /// The state key of the last completed build; a refresh with the same key builds nothing.
    /// </summary>
    private string? _builtKey;
    /// <summary>
    /// Counts model edits so every edit yields a new state key even when the menu is unchanged.
    /// </summary>
    private int _changes;
    private bool _building;
    /// <summary>
    /// Set when a refresh arrives mid-build, so one more refresh is queued once the build ends.
    /// </summary>
    private bool _again;
    private bool _closed;
    /// <summary>
    /// The folder the virtual host currently serves; remapping happens only when a build lands
    /// elsewhere.
    /// </summary>
    private string? _mapped;
    /// <summary>
    /// True from a navigation until its reveal, so a late message or timer tick reveals at most
    /// once per navigation.
    /// </summary>
    private bool _awaitingReveal;

    /// <summary>
    /// Builds a preview and returns its entry file; prepare edits the build's project copy,
    /// startSlideId null means the course's own start.
    /// </summary>
    public delegate Task<string> BuildPreview(Action<Project>? prepare, string? startSlideId,
        CancellationToken cancellationToken);

    /// <summary>How long edits settle before one preview build is triggered: a typed word is one rebuild, not one per letter.</summary>
    public static TimeSpan Debounce { get; set; } = TimeSpan.FromMilliseconds(450);

    public PlayerPreviewMock Mock { get; }

    /// <summary>The live player; null while the mock-up is what is shown.</summary>
    public WebView2? Browser => _web;

    /// <summary>True while the built course is the thing on screen (from its first visible slide onwards).</summary>
    public bool IsLive { get; private set; }

    /// <summary>Why the live player is not available; null when it is.</summary>
    public string? FallbackReason { get; private set; }

    /// <summary>Preview builds completed (each one a full course build).</summary>
    public int BuildCount { get; private set; }

    /// <summary>True while the next build waits out the debounce.</summary>
    public bool IsRefreshPending => _timer.IsEnabled;

    /// <summary>The built entry file.</summary>
    public string? EntryFile => _entry;

    /// <summary>The slide the last build started at, null for the course's own start.</summary>
    public string? LastStartSlideId { get; private set; }

    /// <summary>The scale the viewport is fitted with, also the live page's zoom factor.</summary>
    public double Zoom { get; private set; }

    /// <summary>Raised after every preview build.</summary>
    public event EventHandler? Built;

    /// <summary>Raised when the live player takes first spot over the mock-up.</summary>
    public event EventHandler? Shown;

    /// <summary>
    /// The preview of <paramref name="doc"/> with the menu being edited in <paramref name="menu"/>;
    /// without <paramref name="build"/> only the mock-up shows. <paramref name="environment"/>
    /// replaces the shared preview host's WebView2 environment.
    /// </summary>
    public PlayerLivePreview(DocumentViewModel doc, MenuEditorViewModel menu, BuildPreview? build,
        Func<Task<CoreWebView2Environment>>? environment = null)
    {
        _doc = doc;
        _menu = menu;
        _build = build;
        _environment = environment;
        _timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = Debounce };
        _timer.Tick += OnTimerTick;

        // The live player: a frame of the viewport's proportions, centred in the area and holding
        // the browser with the picture that stands in for it during a swap.
        _shot = new Image { Stretch = Stretch.Fill, Visibility = Visibility.Collapsed };
        _screen = new Grid { Children = { _shot } };
        _frame = new Border { BorderThickness = new Thickness(1), Child = _screen, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        _frame.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        _area = new Border { Child = _frame };
        _area.SizeChanged += OnSizeChanged;
        // Hidden rather than collapsed, so the frame is fitted before the browser is made.
        _live = new DockPanel { Visibility = Visibility.Hidden, Children = { _area } };
        Mock = new PlayerPreviewMock { DataContext = menu };
        Children.Add(_live);
        Children.Add(Mock);

        _doc.ModelChanged += OnModelChanged;
        _menu.PropertyChanged += OnMenuChanged;
        Loaded += OnLoaded;
        // The first build starts at once; the browser shows it when it is ready.
        RequestRefresh();
    }

    private void OnModelChanged(object? sender, EventArgs e)
    {
        _changes++;
        RequestRefresh();
    }

    private void OnMenuChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Changing the selected menu entry alters nothing the preview shows, so it causes no
        // rebuild.
        if (e.PropertyName == nameof(MenuEditorViewModel.Selected)) return;
        RequestRefresh();
    }

    /// <summary>Edits settle first: one preview build at most per <see cref="Debounce"/>.</summary>
    public void RequestRefresh()
    {
        // Without the live player there is nothing to refresh.
        if (_closed || _build is null || FallbackReason is not null) return;
        // Restarting the timer is what makes this a debounce: each request pushes the build out by
        // a full interval.
        _timer.Stop();
        // Read on every request so a changed Debounce applies to the next wait.
        _timer.Interval = Debounce;
        _timer.Start();
    }

    private void OnTimerTick(object? sender, EventArgs e)
    {
        _timer.Stop();
        _ = RefreshNowAsync();
    }

    /// <summary>Everything the preview depends on.</summary>
    private string? StateKey()
    {
        // An unedited menu contributes nothing beyond the change count, which avoids building the
        // menu text on every edit.
        if (!_menu.IsDirty) return _changes.ToString(CultureInfo.InvariantCulture);
        var menu = _menu.ToMenu();
        return _changes + "|" + string.Join(";", menu.Entries.Select(e => $"{e.SlideId}/{e.SceneId}/{e.Level}/{e.Title}")) +
               "|" + string.Join(",", menu.RemovedSlideIds);
    }

    private async void OnLoaded(object sender, RoutedEventArgs e)
    {
        await InitializeBrowserAsync();
    }

    private async Task InitializeBrowserAsync()
    {
        try
        {
            // The injected environment comes first; the shared preview host is the default.
            var env = await (_environment ?? PreviewWebHost.GetEnvironmentAsync)();
            if (_closed) return;
            _web = new WebView2
            {
                Visibility = Visibility.Hidden,
                DefaultBackgroundColor = ThemeColor("CanvasBackgroundBrush", Color.FromArgb(230, 230, 230)),
                ZoomFactor = Zoom
            };
            AutomationProperties.SetName(_web, "Player preview");
            _screen.Children.Add(_web);
            _live.Visibility = Visibility.Visible;
            // The mock-up stays on top (z-index 1) above the hidden browser until the first build
            // has rendered.
            Mock.Visibility = Visibility.Visible;
            Panel.SetZIndex(Mock, 1);
            // Fitting now sets Zoom before the core exists, so the first page opens at the right
            // scale.
            Fit();
            await _web.EnsureCoreWebView2Async(env);
            if (_closed) return;
            var core = _web.CoreWebView2;
            core.Settings.IsStatusBarEnabled = false;
            core.Settings.IsZoomControlEnabled = false;
            core.Settings.AreDefaultContextMenusEnabled = false;
            core.WebMessageReceived += OnWebMessage;
            core.NavigationCompleted += OnNavigationCompleted;
            // Posts one message once the player root marks its first slide or readiness; the
            // top-window and __cfProbe guards keep frames and reruns from posting twice.
            await core.AddScriptToExecuteOnDocumentCreatedAsync(
                "(function(){if(window.top!==window||!window.chrome||!chrome.webview||window.__cfProbe)return;window.__cfProbe=1;" +
                "var sent=false,o;function check(){if(sent)return;var r=document.getElementById('cf-player');" +
                "if(r&&(r.hasAttribute('data-cf-first-slide')||r.hasAttribute('data-cf-ready'))){sent=true;if(o)o.disconnect();" +
                "chrome.webview.postMessage('cf-preview-first-slide');}}o=new MutationObserver(check);" +
                "o.observe(document,{subtree:true,childList:true,attributes:true,attributeFilter:['data-cf-first-slide','data-cf-ready']});check();})();");
            await core.AddScriptToExecuteOnDocumentCreatedAsync(HideAuthorToolsScript);
            // Applied again after core creation, since the size may have changed while it
            // initialised.
            _web.ZoomFactor = Zoom;
            // A build that finished before the browser was ready is shown now.
            if (_entry is not null) Navigate(_entry);
        }
        catch (Exception ex) when (ex is Microsoft.Web.WebView2.Core.WebView2RuntimeNotFoundException
                                       or InvalidOperationException or COMException
                                       or UnauthorizedAccessException or ArgumentException or IOException)
        {
            Log.Information(ex, "Player window live preview: WebView2 unavailable, the drawn preview stays");
            UseFallback("WebView2 is not available (" + ex.GetType().Name + ": " + ex.Message + ")");
        }
    }

    private void UseFallback(string reason)
    {
        FallbackReason = reason;
        _timer.Stop();
        // Cancelling drops a build in flight; its result is never shown.
        _cts?.Cancel();
        IsLive = false;
        _live.Visibility = Visibility.Collapsed;
        Mock.Visibility = Visibility.Visible;
        if (_web is not null)
        {
            _screen.Children.Remove(_web);
            _web.Dispose();
            _web = null;
        }
    }

    public async Task RefreshNowAsync()
    {
        _timer.Stop();
        // Fallback or closure ends refreshing for good: RequestRefresh returns early under the
        // same conditions.
        if (_closed || _build is null || FallbackReason is not null) return;
        if (_building)
        {
            // Only one build runs at a time; a request during a build becomes one follow-up after
            // it.
            _again = true;
            return;
        }
        var key = StateKey();
        // Nothing changed since the last build, for instance a menu edit undone back to the built
        // state.
        if (key == _builtKey) return;
        _building = true;
        try
        {
            var dirty = _menu.IsDirty;
            CourseMenu? custom = null;
            // A story menu needs no custom menu; prepare then clears the custom menu to null.
            if (dirty && !_menu.IsStoryMenu) custom = _menu.ToMenu();
            var start = await CurrentSlideAsync();
            // Starting at the course's own start is sent as null, so the build takes the normal
            // route.
            if (start is not null && start == CourseStart()) start = null;
            LastStartSlideId = start;
            _cts = new CancellationTokenSource();
            // The prepare hook works on the build's snapshot: the saved project stays untouched.
            var entry = await _build(project =>
            {
                if (dirty) project.Player.CustomMenu = custom;
            }, start, _cts.Token);
            // The window closed mid-build: the new folder was never tracked, so it is deleted
            // here.
            if (_closed)
            {
                TryDelete(Path.GetDirectoryName(entry));
                return;
            }
            _builtKey = key;
            BuildCount++;
            _entry = entry;
            // Tracked so Reveal or Shutdown deletes it later.
            _folders.Add(Path.GetDirectoryName(entry)!);
            Built?.Invoke(this, EventArgs.Empty);
            if (_web?.CoreWebView2 is not null) await ReplaceAsync(entry);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException
                                       or ArgumentException or NotImplementedException)
        {
            Log.Warning(ex, "Player window live preview failed");
        }
        finally
        {
            _building = false;
            if (_again && !_closed)
            {
                _again = false;
                // Goes through the debounce again rather than building at once.
                RequestRefresh();
            }
        }
    }

    /// <summary>
    /// The course's own start: its start slide, or its first slide when that is unset or no longer there.
    /// </summary>
    private string? CourseStart()
    {
        var p = _doc.Project;
        var id = p.StartSlideId;
        // A start slide that was deleted falls back to the first slide; an empty course gives
        // null.
        if (id is null || !p.AllSlides().Any(s => s.Id == id)) return p.AllSlides().FirstOrDefault()?.Id;
        return id;
    }

    /// <summary>The slide id the preview is on right now, or null while the live player is not showing.</summary>
    private async Task<string?> CurrentSlideAsync()
    {
        // Before the first reveal there is no slide to resume from, so the build starts at the
        // course start.
        if (!IsLive || _web?.CoreWebView2 is null) return null;
        try
        {
            return PreviewWindow.ParseScriptString(await _web.ExecuteScriptAsync(
                "(function(){var a=window.NortaRoPlayer&&window.NortaRoPlayer.api,s=a&&a.currentSlide;return s?s.id:null;})()"));
        }
        catch (Exception ex) when (ex is InvalidOperationException or COMException)
        {
            return null;
        }
    }

    /// <summary>
    /// While the new build loads, a picture of the current preview stands in for it.
    /// Without a successful capture the new page just shows as it loads.
    /// </summary>
    private async Task ReplaceAsync(string entry)
    {
        // Only a preview that is showing is worth picturing; otherwise the mock-up already covers
        // the load.
        if (IsLive && _web?.CoreWebView2 is { } core)
        {
            try
            {
                using var png = new MemoryStream();
                await core.CapturePreviewAsync(CoreWebView2CapturePreviewImageFormat.Png, png);
                // Rewound so the decoder reads the PNG just written.
                png.Position = 0;
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                // OnLoad decodes now, so the stream may be disposed when the method ends; Freeze
                // keeps the bitmap immutable.
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.StreamSource = png;
                bitmap.EndInit();
                bitmap.Freeze();
                _shot.Source = bitmap;
                _shot.Visibility = Visibility.Visible;
                _web.Visibility = Visibility.Hidden; // the picture stands in, the player keeps its size
            }
            catch (Exception ex) when (ex is InvalidOperationException or COMException or NotSupportedException or IOException)
            {
                Log.Debug(ex, "Player window live preview picture failed");
            }
        }
        Navigate(entry);
    }

    /// <summary>The folder the virtual host is mapped to: the one above the entry file's own folder.</summary>
    public static string ServedRoot(string entry) => Path.GetDirectoryName(Path.GetDirectoryName(Path.GetFullPath(entry)))!;

    /// <summary>The URL one entry file is reached at: its folder and file name under the virtual host.</summary>
    public static string PreviewUrl(string entry)
    {
        var full = Path.GetFullPath(entry);
        return $"https://{Host}/{Uri.EscapeDataString(Path.GetFileName(Path.GetDirectoryName(full))!)}/{Uri.EscapeDataString(Path.GetFileName(full))}";
    }

    private void Navigate(string entry)
    {
        if (_web?.CoreWebView2 is not { } core) return;
        _revealFallback?.Stop(); // a superseded navigation must not reveal under the new one
        var root = ServedRoot(entry);
        if (!string.Equals(root, _mapped, StringComparison.OrdinalIgnoreCase))
        {
            // The old mapping is cleared before the new root is set, since the host name is the
            // same.
            if (_mapped is not null) core.ClearVirtualHostNameToFolderMapping(Host);
            core.SetVirtualHostNameToFolderMapping(Host, root, CoreWebView2HostResourceAccessKind.DenyCors);
            _mapped = root;
        }
        // Set before navigating so the completion handler and the first-slide message know this
        // load is waiting to reveal.
        _awaitingReveal = true;
        core.Navigate(PreviewUrl(entry));
    }

    /// <summary>
    /// The first-slide script posts a web message once the player shows its first slide: the proof
    /// the player rendered.
    /// </summary>
    private void OnWebMessage(object? sender, CoreWebView2WebMessageReceivedEventArgs e)
    {
        string msg;
        // A message that is not a string is ignored.
        try { msg = e.TryGetWebMessageAsString(); }
        catch (ArgumentException) { return; }
        if (msg == "cf-preview-first-slide") Reveal();
    }

    /// <summary>
    /// The other half of the handshake: if the message never comes, a navigation that completed must
    /// not sit forever under the drawn mock-up. A failed navigation reveals at once.
    /// </summary>
    private void OnNavigationCompleted(object? sender, CoreWebView2NavigationCompletedEventArgs e)
    {
        // Any earlier fallback timer belongs to a previous navigation.
        _revealFallback?.Stop();
        if (!_awaitingReveal) return;
        if (!e.IsSuccess)
        {
            Reveal();
            return;
        }
        _revealFallback = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = PreviewWindow.RevealFallback };
        _revealFallback.Tick += (_, _) => Reveal();
        _revealFallback.Start();
    }

    /// <summary>The live player takes first spot: the mock-up and the picture step aside.</summary>
    private void Reveal()
    {
        _revealFallback?.Stop();
        // Closed, torn down, or already revealed: a late timer tick or duplicate message does
        // nothing.
        if (_closed || _web is null || !_awaitingReveal) return;
        _awaitingReveal = false;
        _web.Visibility = Visibility.Visible;
        _shot.Visibility = Visibility.Collapsed;
        // Releases the captured picture once the live page covers it.
        _shot.Source = null;
        _live.Visibility = Visibility.Visible;
        Mock.Visibility = Visibility.Hidden;
        IsLive = true;
        // Older build folders are no longer needed.
        var keep = _entry is null ? null : Path.GetDirectoryName(_entry);
        // Everything but the showing build's folder goes; ToList lets the loop remove from the
        // list it filters.
        foreach (var f in _folders.Where(f => !string.Equals(f, keep, StringComparison.OrdinalIgnoreCase)).ToList())
        {
            TryDelete(f);
            _folders.Remove(f);
        }
        Shown?.Invoke(this, EventArgs.Empty);
    }

    private void Fit()
    {
        // The 2 pixels are the frame's border strokes on both sides, taken off and added back
        // below.
        var w = _area.ActualWidth - 2; // the frame's border strokes
        var h = _area.ActualHeight - 2;
        if (w <= 0) return;
        var scale = w / ViewportWidth;
        // Example: a 1000×500 area gives width scale 0.977, but 640×0.977 exceeds 500, so the
        // scale becomes 500/640 = 0.78.
        if (h > 0 && ViewportHeight * scale > h) scale = h / ViewportHeight; // the whole frame stays on screen
        // The scale stays between 0.25 and 2 however small or large the area is.
        scale = Math.Clamp(scale, 0.25, 2);
        Zoom = scale;
        _frame.Width = ViewportWidth * scale + 2;
        _frame.Height = ViewportHeight * scale + 2;
        if (_web is not null) _web.ZoomFactor = scale;
    }

    private void OnSizeChanged(object sender, SizeChangedEventArgs e) => Fit();

    /// <summary>A theme brush's colour, made opaque, or the fallback when there is no such brush.</summary>
    private Color ThemeColor(string key, Color fallback)
    {
        if (TryFindResource(key) is not SolidColorBrush brush) return fallback;
        var c = brush.Color;
        // Forced opaque, since the WebView2 default background is given without transparency here.
        return Color.FromArgb(255, c.R, c.G, c.B);
    }

    /// <summary>The window is closing (must run on the UI thread): stop reacting, shut the preview down, drop what is no longer used.</summary>
    public void Shutdown()
    {
        // Shutdown runs once; later calls return at once.
        if (_closed) return;
        _closed = true;
        _timer.Stop();
        _revealFallback?.Stop();
        _cts?.Cancel();
        _doc.ModelChanged -= OnModelChanged;
        _menu.PropertyChanged -= OnMenuChanged;
        if (_web is not null)
        {
            // Disposed before the folders are deleted, so no page still holds their files.
            _web.Dispose(); // nothing is served after the window closed
            _web = null;
        }
        var folders = _folders.ToList();
        _folders.Clear();
        // Deletion runs off the UI thread so closing does not wait on disk; the list is copied
        // first.
        _ = Task.Run(() =>
        {
            foreach (var f in folders) TryDelete(f);
        });
    }

    /// <summary>Deleting is tidying: a folder that cannot be deleted is left.</summary>
    private static void TryDelete(string? folder)
    {
        if (folder is null) return;
        try
        {
            if (Directory.Exists(folder)) Directory.Delete(folder, true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
        }
    }

    /// <summary>
    /// The player-window way of building: the saved editor document through the preview service,
    /// all builds of one preview sharing one asset reuse.
    /// </summary>
    public static BuildPreview FromService(PreviewService service, DocumentViewModel doc)
    {
        // One reuse object per preview, so later builds of this preview share the same asset
        // reuse.
        var reuse = new PreviewAssetReuse();
        return new BuildPreview(async (prepare, start, ct) =>
            (await service.BuildAsync(doc.Project, doc.Document.Assets, PublishScope.All, null, null, ct,
                start, prepare, reuse)).EntryFile);
    }
}
