using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Samples;

namespace NortaRo.App.Views;

/// <summary>
/// The File → Sample Library view. Every shipped sample is a card that shows its first
/// slide as a thumbnail. Clicking Open opens an unsaved copy of the sample.
/// </summary>
/// <remarks>
/// Thumbnails render lazily, the first time the view is loaded. Sample files that
/// cannot be read get no card. They are listed by file name above the cards instead.
/// </remarks>
public sealed class SampleGalleryPanel : ScrollViewer
{
    private SampleLibrary? _library;
    private bool _rendered;

    /// <summary>
    /// The designer and XAML need a parameterless constructor; the library is then taken from the
    /// view model on Loaded.
    /// </summary>
    public SampleGalleryPanel() : this(null) { }

    private readonly List<(SampleEntry Entry, Image Image)> _tiles = new();
    private readonly WrapPanel _wrap = new();
    private readonly TextBlock _problems = new()
    {
        TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 12), Visibility = Visibility.Collapsed,
    };

    public SampleGalleryPanel(SampleLibrary? library)
    {
        _library = library;
        VerticalScrollBarVisibility = ScrollBarVisibility.Auto;

        var stack = new StackPanel();
        var heading = new TextBlock
        {
            Text = "Sample courses", FontSize = 24, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, 4),
        };
        heading.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");
        var intro = new TextBlock
        {
            Text = "Open a finished course to see how it is made. Each sample opens as a new, unsaved copy.",
            TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 16),
        };
        intro.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        _problems.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");
        AutomationProperties.SetName(_problems, "Sample files that could not be read");
        stack.Children.Add(heading);
        stack.Children.Add(intro);
        stack.Children.Add(_problems);
        stack.Children.Add(_wrap);
        Content = stack;
        // Building the cards here lets TileCount and TileIds be read before the panel is ever
        // loaded.
        Reload();

        Loaded += (_, _) =>
        {
            // A library passed in the constructor always wins; only the parameterless path takes
            // the view model's library.
            if (library is null && DataContext is MainViewModel vm)
                _library = vm.SampleLibrary;

            // Loaded can fire again after the panel is re-attached, so Reload runs each time, and
            // RenderThumbnails draws only after a rebuild.
            Reload();
            RenderThumbnails();
        };
    }

    /// <summary>How many sample cards the gallery holds.</summary>
    public int TileCount => _tiles.Count;

    /// <summary>Ids of the sample cards, in display order.</summary>
    public IReadOnlyList<string> TileIds => _tiles.Select(t => t.Entry.Id).ToList();

    /// <summary>The "could not be read" line. It is only there when some sample files failed,
    /// because an unreadable entry never gets a card. Null means nothing failed.</summary>
    public string? ProblemText => _problems.Visibility == Visibility.Visible ? _problems.Text : null;

    /// <summary>True when every card has its thumbnail.</summary>
    public bool HasThumbnails => _tiles.All(t => t.Image.Source is not null);

    /// <summary>
    /// Reads the sample list again. The cards are rebuilt only when the set of readable
    /// samples has changed.
    /// </summary>
    public void Reload()
    {
        // With no library given or found, a default library built with null arguments is used and
        // then kept for later calls.
        var all = (_library ?? (_library = new SampleLibrary(null, null))).List();
        var readable = all.Where(e => e.Error is null).ToList();
        var problems = all.Where(e => e.Error is not null).ToList();
        // The problem text is updated on every reload, even when the cards are kept.
        _problems.Text = problems.Count == 0
            ? ""
            : "Some sample files could not be read and are not shown:\n"
                + string.Join("\n", problems.Select(p => $"• {Path.GetFileName(p.Path)}: {p.Error}"));
        _problems.Visibility = problems.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        // Compare by (Id, Name, Path). Adding or removing a sample changes this set and rebuilds the cards.
        if (readable.Select(e => (e.Id, e.Name, e.Path)).SequenceEqual(_tiles.Select(t => (t.Entry.Id, t.Entry.Name, t.Entry.Path))))
            return;
        _tiles.Clear();
        _wrap.Children.Clear();
        foreach (var s in readable)
            _wrap.Children.Add(Tile(s));
        // New cards have no images, so the next RenderThumbnails must run again.
        _rendered = false;
    }

    private Border Tile(SampleEntry s)
    {
        var image = new Image { Width = 280, Height = 158, Stretch = Stretch.UniformToFill };
        // The card is registered here, inside Tile, so _tiles keeps the same order as _wrap's
        // children.
        _tiles.Add((s, image));

        var tile = new Border
        {
            Child = image, Width = 280, Height = 158, BorderThickness = new Thickness(1),
            CornerRadius = new CornerRadius(4), ClipToBounds = true
        };
        tile.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");
        tile.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");

        var name = new TextBlock
        {
            Text = s.Name, FontSize = 15, FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 8, 0, 2),
        };
        name.SetResourceReference(TextBlock.ForegroundProperty, "TextPrimaryBrush");

        var desc = new TextBlock
        {
            Text = s.Description, TextWrapping = TextWrapping.Wrap, Height = 54, TextTrimming = TextTrimming.WordEllipsis,
        };
        desc.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondaryBrush");

        var features = new TextBlock
        {
            Text = string.Join(" · ", s.Features), FontSize = 11,
            Margin = new Thickness(0, 4, 0, 8), TextWrapping = TextWrapping.Wrap,
        };
        features.SetResourceReference(TextBlock.ForegroundProperty, "AccentBrush");

        var open = new Button
        {
            Content = "Open sample",
            Padding = new Thickness(12, 4, 12, 4),
            HorizontalAlignment = HorizontalAlignment.Left,
            CommandParameter = s.Id
        };
        // The binding has no source, so the command is found through the inherited DataContext,
        // which is expected to be the MainViewModel.
        open.SetBinding(Button.CommandProperty, new System.Windows.Data.Binding(nameof(MainViewModel.NewFromSampleCommand)));
        // Each button gets a distinct name; otherwise a screen reader would read every button as
        // "Open sample".
        AutomationProperties.SetName(open, "Open sample " + s.Name);

        var panel = new StackPanel { Width = 280 };
        panel.Children.Add(tile);
        panel.Children.Add(name);
        panel.Children.Add(desc);
        panel.Children.Add(features);
        panel.Children.Add(open);

        // A sample from the user's own folder also shows where it lives.
        string tip = s.Source == SampleSource.Personal ? s.Description + "\n(My samples: " + s.Path + ")" : s.Description;
        return new Border { Child = panel, Margin = new Thickness(0, 0, 20, 20), ToolTip = tip };
    }

    /// <summary>
    /// Renders each card's first slide as a thumbnail. This happens only once after each
    /// rebuild of the cards. A card that already has an image is skipped.
    /// </summary>
    public void RenderThumbnails()
    {
        if (_rendered)
            return;
        // The flag is set before the loop, so a failure part-way through does not cause repeated
        // attempts on every Loaded.
        _rendered = true;
        foreach (var (entry, image) in _tiles)
        {
            if (image.Source is not null)
                continue;
            try
            {
                // _library is set by the time this runs, because the constructor calls Reload,
                // which assigns it.
                var project = _library!.LoadPreview(entry);
                // A sample with no slides keeps an empty thumbnail.
                if (project.AllSlides().FirstOrDefault() is { } s)
                    image.Source = ThumbnailService.Render(s, project, null, 280, null);
            }
            // A sample that cannot be loaded or rendered keeps an empty thumbnail.
            catch (Exception ex) when (ex is InvalidOperationException or ArgumentException or NotSupportedException or ProjectFormatException) { }
        }
    }
}
