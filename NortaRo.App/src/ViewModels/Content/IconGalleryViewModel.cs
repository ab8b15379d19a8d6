using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Shapes.Icons;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Content;

/// <summary>
/// The icon browser: search-as-you-type and a category filter over the loaded icon set.
/// </summary>
public sealed partial class IconGalleryViewModel : ObservableObject
{
    /// <summary>
    /// The combo's "no filter" entry; a category equal to this constant matches every icon.
    /// </summary>
    public const string AllCategories = "All categories";

    /// <summary>
    /// Kept so Refresh can re-run the search and Credit can read the set's name after construction.
    /// </summary>
    private readonly IIconSource _source;
    private readonly IReadOnlyList<IconTile> _tiles;

    public IconGalleryViewModel(IIconSource source)
    {
        _source = source;
        // Geometries are built once here; Refresh only picks from this list, so filtering never
        // rebuilds an icon and the grid keeps the source's icon order.
        _tiles = source.Icons.Select(i => new IconTile(
                i.Id, i.Name, i.Category, ShapeVisuals.ToGeometry(IconOutline.Native(i))))
            .ToList();
        // The "no filter" entry goes first; a source category with the same text would also be
        // read as "no filter" by Refresh.
        Categories = new[] { AllCategories }.Concat(source.Categories).ToArray();
        Refresh();
    }

    public ObservableCollection<IconTile> Items { get; } = new();

    /// <summary>The category combo's entries — "All categories" first, then the source's order.</summary>
    public IReadOnlyList<string> Categories { get; }

    /// <summary>Credit line for the set, shown beneath the grid.</summary>
    public string Credit => _source.Name + " icons (ISC license)";

    /// <summary>The item count, e.g. "421 icons", shown under the grid.</summary>
    [ObservableProperty]
    private string _summary = string.Empty;

    [ObservableProperty]
    private string _searchText = string.Empty;

    [ObservableProperty]
    private string _selectedCategory = AllCategories;

    partial void OnSearchTextChanged(string value) => Refresh();
    partial void OnSelectedCategoryChanged(string value) => Refresh();

    private void Refresh()
    {
        // The combo's sentinel becomes null, which is what is passed to Search when no category is
        // chosen.
        string? category = SelectedCategory == AllCategories ? null : SelectedCategory;
        // Ids are matched case-insensitively, so an id whose case differs between Search results
        // and Icons still shows its tile.
        var ids = _source.Search(SearchText, category).Select(i => i.Id).ToHashSet(StringComparer.OrdinalIgnoreCase);
        Items.Clear();
        foreach (var tile in _tiles.Where(t => ids.Contains(t.Id)))
            Items.Add(tile);
        // Singular only for exactly one; zero reads "0 icons".
        Summary = Items.Count == 1 ? "1 icon" : $"{Items.Count} icons";
    }
}
