using System.Diagnostics;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Web.WebView2.Core;
using Microsoft.Web.WebView2.Wpf;
using NortaRo.App.Services.Preview;

namespace NortaRo.App.Views;

/// <summary>A slide of the preview's chapter list: its thumbnail file and its name.</summary>
public sealed record PreviewSlide(string Thumbnail, string Name);

/// <summary>
/// The course preview: the built player in a browser view, with the scope's slides as chapters
/// beside it (picking one also selects it in the editor).
/// </summary>
public sealed class PreviewWindow : Window
{
    /// <summary>How long a preview waits for the player's first frame before it shows anyway.</summary>
    public static readonly TimeSpan RevealFallback = TimeSpan.FromSeconds(3);

    private readonly WebView2 _web = new();
    private readonly TextBlock _status = new() { Margin = new Thickness(8, 4, 8, 4) };

    private PreviewWindow(string entry, string title, double contentWidth, IReadOnlyList<PreviewSlide> chapters, Action<string>? goToSlide, long started)
    {
        Title = title;
        Width = contentWidth > 0 ? Math.Min(contentWidth + (chapters.Count > 1 ? 220 : 0) + 40, SystemParameters.WorkArea.Width) : 1100;
        Height = 760;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        Owner = Application.Current?.MainWindow;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        var root = new DockPanel();
        DockPanel.SetDock(_status, Dock.Bottom);
        root.Children.Add(_status);
        if (chapters.Count > 1)
        {
            var list = new ListBox { Width = 220, ItemsSource = chapters, DisplayMemberPath = nameof(PreviewSlide.Name) };
            list.SelectionChanged += (_, _) =>
            {
                // The player shows the picked chapter, and the editor follows it.
                if (list.SelectedIndex < 0 || ChapterId(list.SelectedIndex) is not { Length: > 0 } id) return;
                _ = _web.CoreWebView2?.ExecuteScriptAsync($"window.NortaRoPlayer&&window.NortaRoPlayer.goToSlide({JsonSerializer.Serialize(id)})");
                goToSlide?.Invoke(id);
            };
            DockPanel.SetDock(list, Dock.Left);
            root.Children.Add(list);
        }
        root.Children.Add(_web);
        Content = root;
        _chapters = chapters;
        Loaded += async (_, _) => await OpenAsync(entry, started);
        Closed += (_, _) => _web.Dispose();
    }

    private readonly IReadOnlyList<PreviewSlide> _chapters;

    /// <summary>The slide id of chapter <paramref name="index"/>, read from the player.</summary>
    private string ChapterId(int index) => _slideIds.Count > index ? _slideIds[index] : string.Empty;

    private IReadOnlyList<string> _slideIds = [];

    /// <summary>Shows a built package (a folder with its start page, or the start file itself).</summary>
    public static void Show(string entry, string title)
        => Show(entry, title, false, 0, false, [], null, Stopwatch.GetTimestamp());

    /// <summary>Shows the built preview of <paramref name="entry"/>.</summary>
    /// <param name="multi">Whether the preview holds more than one web-interactive slide.</param>
    /// <param name="contentWidth">The width the slides are previewed at.</param>
    /// <param name="showChapters">Whether the chapter list shows.</param>
    public static void Show(string entry, string title, bool multi, double contentWidth, bool showChapters,
        IReadOnlyList<PreviewSlide> chapters, Action<string>? goToSlide, long started)
    {
        var window = new PreviewWindow(entry, title, contentWidth, showChapters ? chapters : [], goToSlide, started);
        // Several interactive slides need room to scroll, so the window can be resized freely.
        window.ResizeMode = multi ? ResizeMode.CanResize : ResizeMode.CanResizeWithGrip;
        window.Show();
    }

    /// <summary>The string a script returned, from its JSON text; null for anything that is not a string.</summary>
    public static string? ParseScriptString(string json)
    {
        try
        {
            using var document = JsonDocument.Parse(json);
            return document.RootElement.ValueKind == JsonValueKind.String ? document.RootElement.GetString() : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    private async Task OpenAsync(string entry, long started)
    {
        var file = Directory.Exists(entry) ? Path.Combine(entry, "index.html") : new Uri(entry).LocalPath;
        try
        {
            await _web.EnsureCoreWebView2Async(await PreviewWebHost.GetEnvironmentAsync());
        }
        catch (Exception ex) when (ex is WebView2RuntimeNotFoundException or InvalidOperationException or System.Runtime.InteropServices.COMException)
        {
            _status.Text = "The preview needs the WebView2 runtime: " + ex.Message;
            return;
        }
        _web.CoreWebView2.NavigationCompleted += async (_, e) =>
        {
            _status.Text = e.IsSuccess
                ? $"Opened in {Stopwatch.GetElapsedTime(started).TotalSeconds:0.0} s"
                : $"The preview could not be opened ({e.WebErrorStatus}).";
            if (e.IsSuccess && _chapters.Count > 1)
            {
                var ids = ParseScriptString(await _web.ExecuteScriptAsync(
                    "(function(){var p=window.NortaRoPlayer&&window.NortaRoPlayer.state;return p&&p.story?JSON.stringify(p.story.slides.map(function(s){return s.id;})):null;})()"));
                if (ids is not null) _slideIds = JsonSerializer.Deserialize<string[]>(ids) ?? [];
            }
        };
        // Served from a host name rather than file:, so a package in the SCORM test harness's frame can
        // reach the harness's runtime (file: pages are each their own origin to the browser).
        _web.CoreWebView2.SetVirtualHostNameToFolderMapping(PreviewHost, Path.GetDirectoryName(file)!,
            CoreWebView2HostResourceAccessKind.Allow);
        _web.Source = new Uri($"https://{PreviewHost}/{Uri.EscapeDataString(Path.GetFileName(file))}");
    }

    /// <summary>The host name the built folder is served under.</summary>
    private const string PreviewHost = "nortaro-preview.example";
}
