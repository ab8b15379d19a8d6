/*
 * Describes an embedded HTML activity: a source kind with a URL and two asset ids, an entry file,
 * sandbox flags, display mode, title and open label, load and fullscreen switches, and an optional
 * window size. Entry and both window dimensions are normalised in their setters, while the other
 * properties are stored as given. HasWindowSize is derived and reports whether both stored
 * dimensions are usable.
 */
namespace NortaRo.Core.Model;

/// <summary>
/// An embedded HTML activity.
/// </summary>
public sealed class WebObject : SlideObject
{
    public const string DefaultEntry = "index.html";
    /// <summary>
    /// The default combines the Scripts and SameOrigin flags, and setting Sandbox replaces the
    /// whole flag set.
    /// </summary>
    public const WebSandbox DefaultSandbox =
        WebSandbox.Scripts | WebSandbox.SameOrigin;
    public const int MaxWindowSize = 10_000;

    private WebSourceKind _source;
    private string? _url;
    private string? _packageAssetId;
    private string? _htmlAssetId;
    private string _entry = DefaultEntry;
    private WebSandbox _sandbox = DefaultSandbox;
    private string? _title;
    private string? _openLabel;
    private WebDisplay _display;
    private bool _allowFullscreen;
    private bool _loadOnClick;
    private int _windowWidth;
    private int _windowHeight;

    protected override string KindCore => "web";

    public WebSourceKind Source { get => _source; set => SetProperty(ref _source, value); }
    public string? Url { get => _url; set => SetProperty(ref _url, value); }
    public string? PackageAssetId { get => _packageAssetId; set => SetProperty(ref _packageAssetId, value); }
    public string? HtmlAssetId { get => _htmlAssetId; set => SetProperty(ref _htmlAssetId, value); }
    /// <summary>
    /// Null, empty or whitespace input falls back to index.html, and anything else is trimmed, so "
    /// app.html " is stored as "app.html".
    /// </summary>
    public string Entry { get => _entry; set => SetProperty(ref _entry, string.IsNullOrWhiteSpace(value) ? DefaultEntry : value.Trim()); }
    public WebDisplay Display { get => _display; set => SetProperty(ref _display, value); }
    public WebSandbox Sandbox { get => _sandbox; set => SetProperty(ref _sandbox, value); }
    public bool AllowFullscreen { get => _allowFullscreen; set => SetProperty(ref _allowFullscreen, value); }
    public string? Title { get => _title; set => SetProperty(ref _title, value); }
    public string? OpenLabel { get => _openLabel; set => SetProperty(ref _openLabel, value); }
    public bool LoadOnClick { get => _loadOnClick; set => SetProperty(ref _loadOnClick, value); }

    // The size a windowed presentation opens at; it only applies when both
    // axes are above zero.
    public int WindowWidth { get => _windowWidth; set => SetProperty(ref _windowWidth, Math.Clamp(value, 0, MaxWindowSize)); }
    /// <summary>
    /// Clamped like WindowWidth, so -20 becomes 0 and 12000 becomes 10000.
    /// </summary>
    public int WindowHeight { get => _windowHeight; set => SetProperty(ref _windowHeight, Math.Clamp(value, 0, MaxWindowSize)); }
    /// <summary>
    /// Width 800 with height 0 gives false.
    /// </summary>
    public bool HasWindowSize => WindowWidth > 0 && WindowHeight > 0;
}
