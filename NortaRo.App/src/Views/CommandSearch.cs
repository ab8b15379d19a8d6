using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Tabs;
using Fluent;
using Button = Fluent.Button;
using MenuItem = Fluent.MenuItem;
using TextBox = System.Windows.Controls.TextBox;
using ToggleButton = Fluent.ToggleButton;

namespace NortaRo.App.Views;

/// <summary>
/// Find-in-toolbar: search box top-right of the ribbon that lists matching
/// commands with their full path; running one switches to its tab.
/// </summary>
public static class CommandSearch
{
    public const int MaxResults = 12;

    /// <summary>Walks every tab group in order (lazy tabs are loaded first),
    /// building the searchable index.</summary>
    public static IReadOnlyList<CommandEntry> Index(Ribbon ribbon) =>
        Index(ribbon, null);

    /// <summary>Same, restricted to groups the predicate accepts.</summary>
    public static IReadOnlyList<CommandEntry> Index(Ribbon ribbon,
        Func<RibbonGroupBox, bool>? includeGroup)
    {
        // Lazy tabs must be loaded first, or their groups have no children yet and their commands
        // would never be indexed.
        LazyRibbonTabs.LoadAll(ribbon);
        var list = new List<CommandEntry>();
        // The key is header, command and parameter together, so the same command with a different
        // parameter or caption still gets its own entry.
        var seen = new HashSet<(string Header, ICommand Cmd, object Param)>();
        foreach (var tab in ribbon.Tabs)
        {
            string tabPath = tab.Header as string ?? string.Empty;
            foreach (var g in tab.Groups.Where(g => includeGroup?.Invoke(g) ?? true))
            {
                // Trim('>', ' ') drops a dangling separator when the tab or group header is
                // missing or not a string. For example, tab "" with group "Insert" gives " >
                // Insert", which becomes "Insert", and tab "Home" with a null group header gives
                // "Home > ", which becomes "Home".
                Walk(g, (tabPath + " > " + (((HeaderedItemsControl)g).Header as string)).Trim('>', ' '), list, seen);
            }
        }
        return list;
    }

    /// <summary>Collects entries from one logical node; <paramref name="path"/> is
    /// the breadcrumb of the tab + parent headers above it. Duplicate command
    /// +param+header combos index once.</summary>
    private static void Walk(object? node, string path, List<CommandEntry> list,
        HashSet<(string, ICommand, object)> seen)
    {
        if (node is not DependencyObject d)
            return;
        var here = path;
        if (d is FrameworkElement fe && d is ICommandSource cs && cs.Command is { } cmd)
        {
            var h = Header(d);
            // Only command sources with a non-empty string header are indexed, and the first one
            // met in tab/group order wins for a given key.
            if (h is { Length: > 0 } && seen.Add((h, cmd, cs.CommandParameter)))
                list.Add(new CommandEntry(h, path, fe.ToolTip as string ?? string.Empty,
                    d is IHeaderedControl ? IconOf(d) : null, cmd, cs.CommandParameter, fe));
        }
        // A drop-down (or submenu) contributes its header as one path segment for
        // the items below it; a SplitButton is a command source itself, so its
        // header is added on its own.
        if (d is not ICommandSource && Header(d) is { Length: > 0 } seg
            && d is DropDownButton or MenuItem)
            here = path + " > " + seg;
        else if (d is SplitButton split && Header(split) is { Length: > 0 } sh)
            here = path + " > " + sh;
        foreach (var child in LogicalTreeHelper.GetChildren(d))
            Walk(child, here, list, seen);
    }

    private static string? Header(DependencyObject d)
    {
        var raw = d switch
        {
            IHeaderedControl { } ih => ih.Header,
            HeaderedItemsControl { } hi => hi.Header,
            ContentControl { } cc => cc.Content,
            _ => null,
        };
        // Underscores (access-key markers) are stripped, so "_Save" becomes "Save". Non-string
        // headers such as custom content yield null and are never indexed.
        return raw is string s ? s.Replace("_", string.Empty, StringComparison.Ordinal).Trim() : null;
    }

    private static object? IconOf(DependencyObject d) => d switch
    {
        Button b => b.Icon,
        ToggleButton tb => tb.Icon,
        SplitButton sb => sb.Icon,
        MenuItem mi => mi.Icon,
        _ => null,
    };

    /// <summary>Filters + ranks entries against a query, case-insensitively.
    /// Every word must match somewhere; ranking prefers header prefix/word hits
    /// + actionable commands.</summary>
    public static IReadOnlyList<CommandEntry> Search(IEnumerable<CommandEntry> entries, string query, int max = MaxResults)
    {
        // Runs of spaces collapse: "  bold   text " gives the words ["bold", "text"], and line 112
        // rejoins them as the query "bold text" for the whole-phrase bonus. An empty or null query
        // returns no results.
        var words = (query ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        if (words.Length == 0)
            return Array.Empty<CommandEntry>();
        var q = string.Join(' ', words);
        // Within one Header+Path the best-scoring entry is kept. Actionable commands then always
        // rank above disabled ones whatever their score, followed by score, then shorter header,
        // then alphabetical order.
        return entries.Select(e => (e, score: Score(e, q, words)))
            .Where(x => x.score > 0)
            .GroupBy(x => (x.e.Header, x.e.Path))   // one entry per toolbar spot
            .Select(g => g.OrderByDescending(x => x.score).First())
            .OrderByDescending(x => x.e.CanRun)
            .ThenByDescending(x => x.score)
            .ThenBy(x => x.e.Header.Length)
            .ThenBy(x => x.e.Header, StringComparer.CurrentCultureIgnoreCase)
            .Take(max)
            .Select(x => x.e)
            .ToList();
    }

    public static double Score(CommandEntry e, string query, IReadOnlyList<string> words)
    {
        string hay = e.Header + " " + e.Path + " " + e.ToolTip;
        // Every word must appear in header, path or tooltip, otherwise the score is 0 and the
        // entry is filtered out. Any passing entry scores at least 1.
        if (words.Any(w => hay.IndexOf(w, StringComparison.CurrentCultureIgnoreCase) < 0))
            return 0;
        // Worked example: header "Bold", query "bo". The base is 1, the header-prefix bonus adds
        // 6, and the word-prefix bonus for "bo" adds 2, so the total is 9. The same query against
        // "Text Border" scores 1 + 3 + 2 = 6.
        double s = 1;
        if (e.Header.StartsWith(query, StringComparison.CurrentCultureIgnoreCase)) s += 6;
        else if (e.Header.Contains(query, StringComparison.CurrentCultureIgnoreCase)) s += 3;
        // These separators split a header like "Save As (PDF)" into words, so a query word matches
        // at the start of "PDF".
        var headerWords = e.Header.Split(new[] { ' ', '-', '/', '(', ')', '.' }, StringSplitOptions.RemoveEmptyEntries);
        foreach (var w in words)
        {
            if (headerWords.Any(n => n.StartsWith(w, StringComparison.CurrentCultureIgnoreCase))) s += 2;
            else if (e.Header.Contains(w, StringComparison.CurrentCultureIgnoreCase)) s += 1;
        }
        return s;
    }
}

/// <summary>The search box + its results popup, installed into the Fluent
/// ribbon's tool bar by <see cref="Install"/> (Ribbon.ToolBarItems is a
/// strip above the tab headers; a right-aligned element there sits top-right).</summary>
public sealed class CommandSearchBox : Grid
{
    private readonly Ribbon _ribbon;
    private readonly TextBox _box;
    private readonly TextBlock _hint;
    private readonly ListBox _list;
    private readonly Popup _popup;
    private IReadOnlyList<CommandEntry>? _index;

    public CommandSearchBox(Ribbon ribbon)
    {
        _ribbon = ribbon;
        Margin = new Thickness(4, 1, 8, 1);
        _box = new TextBox
        {
            // Narrows to CompactWidth below CompactBelow (see UpdateCompact).
            Width = 220,
            Height = 22,
            VerticalContentAlignment = System.Windows.VerticalAlignment.Center,
            Padding = new Thickness(22, 0, 4, 0),   // room for the overlaid magnifier glyph
        };
        _hint = new TextBlock
        {
            Text = "Tell me what you want to do",
            Opacity = 0.6,
            IsHitTestVisible = false,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Margin = new Thickness(26, 0, 0, 0),
        };
        _list = new ListBox { MaxHeight = 420, MinWidth = 320, BorderThickness = new Thickness(0) };
        // With StaysOpen false the popup closes on a click elsewhere without clearing the query.
        _popup = new Popup { StaysOpen = false, Placement = PlacementMode.Bottom, AllowsTransparency = false };
        AutomationProperties.SetName(_box, "Tell me what you want to do");
        _box.ToolTip = "Search for a command by name and run it (Alt+Q)";
        var icon = new Image { Width = 16, Height = 16, Margin = new Thickness(4, 0, 0, 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left, IsHitTestVisible = false };
        icon.SetResourceReference(Image.SourceProperty, "Icon.CommandSearch");
        Children.Add(_box);
        Children.Add(_hint);
        Children.Add(icon);
        _list.ItemTemplate = BuildTemplate();
        _popup.Child = new Border { BorderThickness = new Thickness(1), Child = _list };
        ((System.Windows.Controls.Border)_popup.Child).SetResourceReference(System.Windows.Controls.Border.BorderBrushProperty, "PaneBorderBrush");
        ((System.Windows.Controls.Border)_popup.Child).SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, "PaneBackgroundBrush");
        _list.SetResourceReference(System.Windows.Controls.Control.BackgroundProperty, "PaneBackgroundBrush");
        _popup.PlacementTarget = _box;
        Children.Add(_popup);

        _box.TextChanged += (_, _) => { UpdateCompact(); Refresh(); };
        // The cached index is dropped on each focus, so commands or tabs changed since the last
        // search are picked up.
        _box.GotKeyboardFocus += (_, _) => { _index = null; UpdateCompact(); Refresh(); };
        _box.LostKeyboardFocus += (_, _) => UpdateCompact();
        ribbon.SizeChanged += (_, _) => UpdateCompact();
        _box.PreviewKeyDown += OnKey;
        _list.MouseUp += (_, e) =>
        {
            // Only a left-button release on a selected entry runs it.
            if (e.ChangedButton == MouseButton.Left && _list.SelectedItem is CommandEntry) Run((CommandEntry)_list.SelectedItem);
        };
    }

    /// <summary>
    /// 100 sits between CompactWidth (28) and the full width (220), so this reads the mode from the
    /// current width.
    /// </summary>
    public bool IsCompact => _box.Width < 100;

    private void UpdateCompact()
    {
        // Compact mode needs all of: a measured ribbon (ActualWidth 0 before layout doesn't
        // count), width under CompactBelow, no focus, and an empty box. Typing or focusing always
        // restores the full width.
        var w = _ribbon.ActualWidth > 0 && _ribbon.ActualWidth < CompactBelow
            && !_box.IsKeyboardFocusWithin && _box.Text.Length == 0;
        _box.Width = w ? CompactWidth : 220;
        _hint.Visibility = w || _box.Text.Length > 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    /// <summary>Box goes compact (magnifier icon alone) when the ribbon
    /// is narrower than this AND the box isn't in use. Wider, the full box
    /// fits beside the other title-bar elements.</summary>
    public const double CompactBelow = 1200;
    public const double CompactWidth = 28;

    public string Query { get => _box.Text; set => _box.Text = value; }

    /// <summary>Current result entries in display order.</summary>
    public IReadOnlyList<CommandEntry> Results => _list.Items.OfType<CommandEntry>().ToList();

    /// <summary>Focuses the box and selects its text (Alt+Q lands here).</summary>
    public void FocusBox()
    {
        _box.Focus();
        Keyboard.Focus(_box);
        _box.SelectAll();
    }

    /// <summary>Runs an entry: switches to its tab (only when the tab is
    /// visible — a hidden tab keeps the current one), then invokes its command.</summary>
    public bool Run(CommandEntry entry)
    {
        _popup.IsOpen = false;
        // When the command can't run, the popup still closes but the text is kept and nothing is
        // raised.
        if (!entry.Command.CanExecute(entry.Parameter))
            return false;
        var tab = FindTab(entry.Source);
        // Collapsed or hidden tabs aren't selected; the command runs with the current tab left in
        // place.
        if (tab is { Visibility: System.Windows.Visibility.Visible })
            _ribbon.SelectedTabItem = tab;
        entry.Command.Execute(entry.Parameter);
        // Clearing the text re-runs Refresh through TextChanged. With no words there are no
        // results, so the popup stays closed.
        _box.Text = string.Empty;
        CommandRun?.Invoke(this, entry);
        return true;
    }

    public event EventHandler<CommandEntry>? CommandRun;

    /// <summary>Walks up from the entry's source to its owning RibbonTabItem —
    /// elements outside the ribbon's tabs have none and keep the current tab.</summary>
    private static RibbonTabItem? FindTab(DependencyObject d)
    {
        // Logical parents are tried first. The visual parent is used only when an element has no
        // logical parent.
        for (var n = d; n is not null; n = LogicalTreeHelper.GetParent(n) ?? System.Windows.Media.VisualTreeHelper.GetParent(n))
        {
            if (n is RibbonTabItem tab)
                return tab;
        }
        return null;
    }

    private void Refresh()
    {
        _index ??= CommandSearch.Index(_ribbon);
        var results = CommandSearch.Search(_index, _box.Text);
        _list.ItemsSource = results;
        if (results.Count > 0)
            _list.SelectedIndex = 0;
        // The popup opens only while the box has focus, so setting Query from code refreshes the
        // results without showing them.
        _popup.IsOpen = results.Count > 0 && _box.IsKeyboardFocusWithin;
    }

    private void OnKey(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Down when _list.Items.Count > 0:
                // Selection is clamped at both ends. From SelectedIndex -1, Down lands on 0.
                _list.SelectedIndex = Math.Min(_list.Items.Count - 1, _list.SelectedIndex + 1);
                _list.ScrollIntoView(_list.SelectedItem);
                e.Handled = true;
                break;
            case Key.Up when _list.Items.Count > 0:
                _list.SelectedIndex = Math.Max(0, _list.SelectedIndex - 1);
                _list.ScrollIntoView(_list.SelectedItem);
                e.Handled = true;
                break;
            // Enter does nothing (and isn't handled) while no result is selected.
            case Key.Enter when _list.SelectedItem is CommandEntry chosen:
                Run(chosen);
                e.Handled = true;
                break;
            case Key.Escape:
                _popup.IsOpen = false;
                _box.Text = string.Empty;
                // Clearing focus fires LostKeyboardFocus, which lets UpdateCompact shrink the box
                // again.
                Keyboard.ClearFocus();
                e.Handled = true;
                break;
        }
    }

    private static DataTemplate BuildTemplate()
    {
        var row = new FrameworkElementFactory(typeof(StackPanel));
        row.SetValue(StackPanel.OrientationProperty, System.Windows.Controls.Orientation.Horizontal);
        row.SetValue(MarginProperty, new Thickness(2, 3, 8, 3));
        var icon = new FrameworkElementFactory(typeof(Image));
        icon.SetBinding(Image.SourceProperty, new System.Windows.Data.Binding("Icon"));
        icon.SetValue(WidthProperty, 16.0);
        icon.SetValue(HeightProperty, 16.0);
        icon.SetValue(MarginProperty, new Thickness(0, 0, 8, 0));
        row.AppendChild(icon);
        var stack = new FrameworkElementFactory(typeof(StackPanel));
        var header = new FrameworkElementFactory(typeof(TextBlock));
        header.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Header"));
        header.SetValue(TextBlock.FontWeightProperty, FontWeights.SemiBold);
        var path = new FrameworkElementFactory(typeof(TextBlock));
        path.SetBinding(TextBlock.TextProperty, new System.Windows.Data.Binding("Path"));
        path.SetValue(TextBlock.FontSizeProperty, 11.0);
        path.SetValue(OpacityProperty, 0.7);
        stack.AppendChild(header);
        stack.AppendChild(path);
        row.AppendChild(stack);
        return new DataTemplate { VisualTree = row };
    }

    /// <summary>Installs the box into the ribbon's tool bar (top area, far right)
    /// + Alt+Q focus.</summary>
    public static CommandSearchBox Install(Ribbon ribbon, System.Windows.Window window)
    {
        var box = new CommandSearchBox(ribbon);
        ribbon.ToolBarItems.Add(box);
        // The binding lives on the window, so Alt+Q works whatever inside it has focus.
        window.InputBindings.Add(new KeyBinding(new RelayCommand(box.FocusBox), Key.Q, ModifierKeys.Alt));
        return box;
    }
}
