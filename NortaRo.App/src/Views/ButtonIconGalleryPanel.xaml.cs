using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

public partial class ButtonIconGalleryPanel : UserControl
{
    /// <summary>Tiles per row; it is how the keyboard moves up and down a row.</summary>
    public const int Columns = 10;

    /// <summary>Tile rows the popup shows before it starts scrolling.</summary>
    public const int VisibleRows = 7;

    /// <summary>Every icon, unfiltered, in their library order. Kept so that closing the search and
    /// reopening has something to fall back to without rebuilding the catalogue.</summary>
    private IReadOnlyList<ButtonIconItem> _all = Array.Empty<ButtonIconItem>();

    /// <summary>What the <see cref="Tiles"/> grid currently shows.</summary>
    public IReadOnlyList<ButtonIconItem> Shown { get; private set; } = Array.Empty<ButtonIconItem>();

    public ButtonIconGalleryPanel()
    {
        InitializeComponent();

        // The popup is created once and shown again and again, so becoming visible is the only
        // notification of a reopen, and the only moment the catalogue can have changed.
        IsVisibleChanged += (_, e) =>
        {
            if (e.NewValue is bool shown && shown)
                Opened();
        };

        Search.LayoutUpdated += (_, _) => AlignPlaceholder();
    }

    /// <summary>
    /// Slides the "Search icons" prompt to where the caret is, so that it reads as the box's empty
    /// text rather than as a row of words of its own.
    /// </summary>
    /// <remarks>
    /// <c>TextBoxView</c>, the box's editable line, is the one element whose position tracks the text.
    /// Mapping its origin onto the prompt's parent keeps the prompt where the first glyph is drawn.
    /// </remarks>
    private void AlignPlaceholder()
    {
        if (Placeholder.Visibility != Visibility.Visible
            || Placeholder.Parent is not UIElement row
            || Search.ActualWidth <= 0)
            return;

        // The lookup is retried on every layout pass while it returns null, because the template's
        // parts exist only once the box has been templated; after the first hit the element is
        // cached.
        if ((_textView ??= TextStart(Search)) is not { IsVisible: true } view)
            return;

        var x = view.TranslatePoint(default, row).X;
        // The half-pixel tolerance matters because setting Margin triggers another layout pass,
        // which raises LayoutUpdated again; without it the prompt could keep re-laying out over
        // sub-pixel differences.
        if (Math.Abs(Placeholder.Margin.Left - x) > 0.5)
            Placeholder.Margin = new Thickness(x, 0, 0, 0);
    }

    private FrameworkElement? _textView;

    /// <summary>
    /// Finds the <c>TextBoxView</c> inside the box's template, whose position is the first glyph's.
    /// </summary>
    /// <remarks>
    /// Matched by type-name string because <c>TextBoxView</c> is not a public type. If the lookup
    /// misses, the placeholder simply stays where it first appeared.
    /// </remarks>
    private static FrameworkElement? TextStart(DependencyObject root)
    {
        for (var i = 0; i < System.Windows.Media.VisualTreeHelper.GetChildrenCount(root); i++)
        {
            var child = System.Windows.Media.VisualTreeHelper.GetChild(root, i);
            // The search is depth-first and takes the first match, so it finds the box's single
            // editable line.
            if (child.GetType().Name == "TextBoxView")
                return (FrameworkElement)child;

            if (TextStart(child) is { } found)
                return found;
        }

        return null;
    }

    /// <summary>The search box, exposed for tests.</summary>
    public TextBox SearchBox => Search;

    /// <summary>The tile grid, exposed for tests.</summary>
    public ListBox TileList => Tiles;

    /// <summary>
    /// Filters the whole icon library, on its name and on the keywords its icon definition
    /// carries, so searching "printer" finds the printer and "lock" finds every padlock.
    /// </summary>
    /// <remarks>
    /// Static so that the filtering, which is the only part of the gallery that can go subtly wrong,
    /// can be tested without standing up a window and its theme resources.
    /// </remarks>
    public static IReadOnlyList<ButtonIconItem> Filter(IReadOnlyList<ButtonIconItem> all, string? query)
    {
        // An empty or blank query returns the same list instance, not a copy. Opened relies on
        // this when it uses ReferenceEquals(Shown, _all) to skip a needless Apply.
        if (string.IsNullOrWhiteSpace(query))
            return all;

        var q = query.Trim();
        return all.Where(i =>
        {
            var definition = Core.Shapes.Icons.IconLibrary.Default.Find(i.Key);
            // An icon with no library definition can still be found, but only by a
            // case-insensitive substring of its name.
            return definition is null ? i.Name.Contains(q, StringComparison.OrdinalIgnoreCase)
                                      : definition.Matches(q);
        }).ToList();
    }

    private MainViewModel? Vm => DataContext as MainViewModel;

    private void Opened()
    {
        if (Vm is not { } vm)
            return;

        // A different list instance means the catalogue was replaced. Shown is cleared so the
        // branch below is sure to rebuild the grid from the new list.
        if (!ReferenceEquals(_all, vm.ButtonIconItems))
        {
            _all = vm.ButtonIconItems;
            Shown = Array.Empty<ButtonIconItem>();
        }

        // The query, and therefore the grid, is per opening: reopening the gallery starts from a
        // clean search rather than wherever the last one was left.
        if (Search.Text.Length > 0)
            Search.Text = "";
        else if (Shown.Count == 0 || !ReferenceEquals(Shown, _all))
            Apply();

        // And the tile carrying the selected button's icon is selected, so the gallery reopens
        // showing which icon is in use.
        var current = vm.Document?.Selection.Items.OfType<ButtonObject>()
                           .Select(b => b.IconId).FirstOrDefault(id => id is not null);
        // When no selected button has an icon, current is null and no tile is selected.
        Tiles.SelectedItem = Shown.FirstOrDefault(i => string.Equals(i.Key, current, StringComparison.OrdinalIgnoreCase));

        if (Tiles.SelectedItem is { } selected)
            Tiles.ScrollIntoView(selected);
        else
            ScrollToTop();

        // Focus has to wait for the popup's window to be laid out and focusable, which it is not yet
        // at the moment it becomes visible.
        Dispatcher.BeginInvoke(FocusSearch, System.Windows.Threading.DispatcherPriority.Input);
    }

    /// <summary>Points the keyboard at the search box.</summary>
    public void FocusSearch()
    {
        Search.Focus();
        Keyboard.Focus(Search);
        Search.CaretIndex = Search.Text.Length;
    }

    private void OnSearchChanged(object sender, TextChangedEventArgs e) => Apply();

    /// <summary>Rebuilds <see cref="Tiles"/> from the current query.</summary>
    private void Apply()
    {
        // The selection is worth keeping through a retype that still matches it, and forgetting
        // otherwise: a highlight on a tile that is no longer shown would survive past Close.
        var selected = Tiles.SelectedItem as ButtonIconItem;

        Shown = Filter(_all, Search.Text);
        Tiles.ItemsSource = Shown;
        // A tile the new query filters out is dropped from the selection rather than left
        // highlighted.
        Tiles.SelectedItem = selected is not null && Shown.Contains(selected) ? selected : null;

        ScrollToTop();

        Placeholder.Visibility = Search.Text.Length == 0 ? Visibility.Visible : Visibility.Collapsed;
        NoMatches.Visibility = Shown.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        // The message is kept current even while hidden, so it is already correct when a query
        // first matches nothing.
        NoMatches.Text = $"No icons match “{Search.Text.Trim()}”";
        Summary.Text = string.IsNullOrWhiteSpace(Search.Text)
            ? $"{_all.Count} icons - type to search by name or keyword"
            : Shown.Count == 1 ? "1 icon" : $"{Shown.Count} icons";
    }

    /// <summary>
    /// Brings the first matching icon to the top of the view, so that a search never opens scrolled
    /// somewhere stale.
    /// </summary>
    private void ScrollToTop()
    {
        if (Shown.Count > 0)
            Tiles.ScrollIntoView(Shown[0]);
    }

    private void OnSearchKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Enter picks the selected tile, or the first one.
            case Key.Enter when Shown.Count > 0:
                // With no tile selected, Enter applies the first match. For example, typing "lock"
                // and pressing Enter applies the first padlock.
                Pick(Tiles.SelectedItem as ButtonIconItem ?? Shown[0]);
                e.Handled = true;
                break;

            case Key.Escape:
                Close();
                e.Handled = true;
                break;

            // Down leaves the box for the grid, at whichever tile was last selected.
            case Key.Down when Shown.Count > 0:
                Move(Tiles.SelectedIndex < 0 ? 0 : Tiles.SelectedIndex);
                e.Handled = true;
                break;
        }
    }

    private void OnTilesKeyDown(object sender, KeyEventArgs e)
    {
        var last = Shown.Count - 1;
        // SelectedIndex is -1 when nothing is selected, so every arrow key then moves relative to
        // tile 0.
        var index = Math.Max(0, Tiles.SelectedIndex);

        switch (e.Key)
        {
            case Key.Left: Move(Math.Max(0, index - 1)); break;
            // When the grid is empty, last is -1. Move rejects any index outside 0..Count-1, so no
            // key can select past the end.
            case Key.Right: Move(Math.Min(last, index + 1)); break;

            // The row is wrapped, so up and down move a whole row.
            case Key.Down: Move(Math.Min(last, index + Columns)); break;
            case Key.Up when index >= Columns: Move(index - Columns); break;

            // On the top row, up goes back to the box rather than stopping dead.
            case Key.Up: FocusSearch(); break;

            // One page is Columns × VisibleRows, which is 70 tiles.
            case Key.PageDown: Move(Math.Min(last, index + Columns * VisibleRows)); break;
            case Key.PageUp: Move(Math.Max(0, index - Columns * VisibleRows)); break;
            case Key.Home: Move(0); break;
            case Key.End: Move(last); break;

            case Key.Enter:
            case Key.Space:
                if (Tiles.SelectedItem is ButtonIconItem item) Pick(item);
                else return;
                break;

            case Key.Escape:
                Close();
                break;

            default:
                return;
        }

        e.Handled = true;
    }

    /// <summary>Selects tile <paramref name="index"/> and puts it on screen, keeping the keyboard in
    /// the grid.</summary>
    private void Move(int index)
    {
        if (index < 0 || index >= Shown.Count)
            return;

        Tiles.SelectedIndex = index;
        Tiles.ScrollIntoView(Shown[index]);

        // Focus has to follow the selection, or the next arrow key would be taken by whoever holds
        // the keyboard already; the container is only there after the grid has been measured.
        Tiles.UpdateLayout();
        if (Tiles.ItemContainerGenerator.ContainerFromIndex(index) is ListBoxItem container)
            container.Focus();
        else
            Tiles.Focus();
    }

    private void OnTileClicked(object sender, MouseButtonEventArgs e)
    {
        // OriginalSource is usually an element inside the tile's Button, so the walk climbs up to
        // the ListBoxItem that carries the item.
        if (Ancestor<ListBoxItem>(e.OriginalSource as DependencyObject)?.DataContext is ButtonIconItem item)
            Pick(item);
    }

    /// <summary>Applies an icon and gets out of the way.</summary>
    public void Pick(ButtonIconItem item)
    {
        // The popup closes even when the command declines to run, so a pick always ends the
        // gallery.
        if (item.Command.CanExecute(item.Key))
            item.Command.Execute(item.Key);
        PopupCloser.CloseAfterPick(this);
    }

    private void Close() => PopupCloser.Close(this);

    private static T? Ancestor<T>(DependencyObject? d) where T : DependencyObject
    {
        while (d is not null)
        {
            if (d is T match) return match;
            // VisualTreeHelper accepts only Visual and Visual3D. Content elements such as text
            // runs are climbed through their logical parent instead.
            d = d is Visual or System.Windows.Media.Media3D.Visual3D
                ? VisualTreeHelper.GetParent(d)
                : LogicalTreeHelper.GetParent(d);
        }
        return null;
    }
}
