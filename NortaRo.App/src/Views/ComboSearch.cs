using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using NortaRo.App.ViewModels.Properties;
using DataObject = System.Windows.DataObject;

namespace NortaRo.App.Views;

/// <summary>
/// Makes any pick-one <see cref="ComboBox"/> type-ahead searchable.
/// A combo with enough items turns into an editable box whose drop-down is
/// filtered by what the user types, case-insensitively. Enter with nothing
/// picked takes the exact label match, otherwise the first remaining
/// suggestion. Escape, closing the list or leaving the box puts the text back
/// to the current selection.
///
/// Lists shorter than <see cref="MinItemsProperty"/> stay a plain list.
/// </summary>
public static class ComboSearch
{
    /// <summary>
    /// Turning this on wires the handlers below, and turning it off removes them, so flipping it on
    /// a live combo leaves no duplicates behind.
    /// </summary>
    public static readonly DependencyProperty EnabledProperty =
        DependencyProperty.RegisterAttached("Enabled", typeof(bool), typeof(ComboSearch),
            new PropertyMetadata(false, OnEnabledChanged));

    /// <summary>Lists shorter than this stay a plain drop-down.</summary>
    public static readonly DependencyProperty MinItemsProperty =
        DependencyProperty.RegisterAttached("MinItems", typeof(int), typeof(ComboSearch),
            new PropertyMetadata(8));

    // Whether the combo is currently searchable, decided on each refresh.
    private static readonly DependencyProperty SearchableProperty =
        DependencyProperty.RegisterAttached("Searchable", typeof(bool), typeof(ComboSearch),
            new PropertyMetadata(false));

    // Whether this class flipped IsEditable on for the combo. False both while
    // the class is off and for a combo that is editable on its own terms, so
    // disabling the class never reverts a substitution made elsewhere.
    private static readonly DependencyProperty OwnsEditableProperty =
        DependencyProperty.RegisterAttached("OwnsEditable", typeof(bool), typeof(ComboSearch),
            new PropertyMetadata(false));

    // Guards the two-way text/selection sync against its own programmatic writes.
    private static readonly DependencyProperty SyncingProperty =
        DependencyProperty.RegisterAttached("Syncing", typeof(bool), typeof(ComboSearch),
            new PropertyMetadata(false));

    /// <summary>
    /// The pick the combo had when the text box took focus. Reset puts it back if typing cleared
    /// the selection, and only while the item is still in Items.
    /// </summary>
    private static readonly DependencyProperty RestoreProperty =
        DependencyProperty.RegisterAttached("Restore", typeof(object), typeof(ComboSearch));

    // The text the user typed last, which a change made by code is reverted to.
    private static readonly DependencyProperty TypedTextProperty =
        DependencyProperty.RegisterAttached("TypedText", typeof(string), typeof(ComboSearch));

    // Set by the text box's own input handlers and consumed by the first text
    // change that follows, so an edit made by code is told apart from one made
    // by typing.
    private static readonly DependencyProperty UserEditPendingProperty =
        DependencyProperty.RegisterAttached("UserEditPending", typeof(bool), typeof(ComboSearch),
            new PropertyMetadata(false));

    /// <summary>
    /// Calls OnItemsSourceChanged when ItemsSource changes, but only while the watch is attached.
    /// That is from Loaded, or from enabling on an already-loaded combo, until Unloaded or
    /// disabling.
    /// </summary>
    private static readonly DependencyProperty ItemsSourceWatch = SelfWatch.Register(
        "ItemsSourceWatch", typeof(ComboSearch),
        static d => OnItemsSourceChanged(d));

    public static bool GetEnabled(DependencyObject d) => (bool)d.GetValue(EnabledProperty);

    public static void SetEnabled(DependencyObject d, bool v) => d.SetValue(EnabledProperty, v);

    public static int GetMinItems(DependencyObject d) => (int)d.GetValue(MinItemsProperty);

    public static void SetMinItems(DependencyObject d, int v) => d.SetValue(MinItemsProperty, v);

    public static bool IsSearchable(ComboBox cb) => (bool)cb.GetValue(SearchableProperty);

    private static void OnEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Handlers are added and removed symmetrically so the property can be
        // toggled on a live combo without doubling up or leaving orphaned ones
        // behind.
        if (d is not ComboBox cb) return;
        // Every handler is removed first, even on enable, so a repeated true never registers a
        // handler twice.
        cb.Loaded -= OnLoaded;
        cb.Unloaded -= OnUnloaded;
        cb.DropDownClosed -= OnClosed;
        cb.LostKeyboardFocus -= OnLostFocus;
        cb.PreviewKeyDown -= OnKeyDown;
        cb.SelectionChanged -= OnSelectionChanged;
        SelfWatch.Unwatch(cb, ItemsSourceWatch);

        if (e.NewValue is not true)
        {
            // Undoes what a refresh set up: filter, text box handlers and editability.
            if (IsSearchable(cb)) Reset(cb);
            if (cb.Template?.FindName("PART_EditableTextBox", cb) is TextBox tb)
            {
                tb.TextChanged -= OnText;
                tb.GotKeyboardFocus -= OnTextFocus;
                tb.PreviewTextInput -= OnUserTextInput;
                tb.PreviewKeyDown -= OnUserEditKey;
                DataObject.RemovePastingHandler(tb, OnUserPaste);
            }
            Refresh(cb);
            return;
        }

        cb.Loaded += OnLoaded;
        cb.Unloaded += OnUnloaded;
        cb.DropDownClosed += OnClosed;
        cb.LostKeyboardFocus += OnLostFocus;
        cb.PreviewKeyDown += OnKeyDown;
        cb.SelectionChanged += OnSelectionChanged;

        // A combo that is already loaded when the property is set would never
        // fire Loaded, so initialise it directly in that case.
        if (!cb.IsLoaded) return;
        // The watch is only attached while the combo is live, matching OnLoaded and OnUnloaded.
        SelfWatch.Watch(cb, ItemsSourceWatch, ItemsControl.ItemsSourceProperty);
        Refresh(cb);
    }

    // Drops the ItemsSource watch while the combo is out of the tree; Loaded
    // puts it back.
    private static void OnUnloaded(object sender, RoutedEventArgs e) =>
        SelfWatch.Unwatch((ComboBox)sender, ItemsSourceWatch);

    private static void OnItemsSourceChanged(DependencyObject d)
    {
        // An ItemsSource assigned after the first Loaded never fires Loaded
        // again, so this is the only place that can re-decide editability for
        // it. The watch is dropped while the combo is unloaded, so this only
        // runs while it is live.
        if (d is ComboBox cb && cb.IsLoaded) Refresh(cb);
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var cb = (ComboBox)sender;
        SelfWatch.Watch(cb, ItemsSourceWatch, ItemsControl.ItemsSourceProperty);
        Refresh(cb);
    }

    private static void Refresh(ComboBox cb)
    {
        // Evaluated again on every Loaded and every ItemsSource change, so a list that grows past
        // or shrinks under MinItems switches mode.
        bool searchable = GetEnabled(cb) && IsSearchCandidate(cb);
        cb.SetValue(SearchableProperty, searchable);

        if (searchable && !cb.IsEditable)
        {
            // The flag is set before IsEditable so that a later refresh below the threshold
            // reverts only what this class turned on.
            cb.SetValue(OwnsEditableProperty, true);
            cb.IsEditable = true;
            // The filtered drop-down would otherwise start jumping to the first
            // item matching each keystroke.
            cb.IsTextSearchEnabled = false;
        }
        else if (!searchable && (bool)cb.GetValue(OwnsEditableProperty))
        {
            cb.SetValue(OwnsEditableProperty, false);
            // IsTextSearchEnabled is not turned back on here, so it stays off after reverting.
            cb.IsEditable = false;
        }

        if (!searchable) return;

        // Option combos without a text path of their own search by label.
        if (GetTextPath(cb).Length == 0 && FirstItem(cb) is ChoiceOption)
            TextSearch.SetTextPath(cb, "Label");

        // PART_EditableTextBox exists only once the editable template is applied, so the template
        // is forced here, before the lookup.
        cb.ApplyTemplate();
        if (cb.Template.FindName("PART_EditableTextBox", cb) is TextBox tb)
        {
            // Guard against double registration: WPF does not dedupe these, so
            // a Loaded that fires twice (as happens when a combo is removed
            // from the tree and re-added) would otherwise queue every text
            // change twice.
            tb.TextChanged -= OnText;
            tb.TextChanged += OnText;
            tb.GotKeyboardFocus -= OnTextFocus;
            tb.GotKeyboardFocus += OnTextFocus;
            tb.PreviewTextInput -= OnUserTextInput;
            tb.PreviewTextInput += OnUserTextInput;
            tb.PreviewKeyDown -= OnUserEditKey;
            tb.PreviewKeyDown += OnUserEditKey;
            DataObject.RemovePastingHandler(tb, OnUserPaste);
            DataObject.AddPastingHandler(tb, OnUserPaste);
        }

        // Runs after the handlers are in place, so the box shows the current pick from the first
        // refresh on.
        SyncText(cb);
    }

    private static object? FirstItem(ComboBox cb)
    {
        if (cb.ItemsSource is null) return null;
        // Only the first item is read. An empty source yields null.
        foreach (var item in cb.ItemsSource) return item;
        return null;
    }

    private static void OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Only react to changes made directly on the combo and keep the box
        // from lagging behind a selection made by code.
        if (e.OriginalSource is ComboBox cb && IsSearchable(cb)) SyncText(cb);
    }

    // Puts the selection's text into the box. Setting SelectedItem alone does
    // not refresh the text of an editable combo, so it is written here. Unless
    // forced, a box the caret is sitting in keeps its own text so a
    // programmatic selection change cannot wipe what is being typed.
    private static void SyncText(ComboBox cb, bool force = false)
    {
        // SyncingProperty stops re-entry when writing Text raises SelectionChanged or TextChanged.
        if (!IsSearchable(cb) || (bool)cb.GetValue(SyncingProperty)) return;

        if (!force)
        {
            var tb = cb.Template?.FindName("PART_EditableTextBox", cb) as TextBox;
            if (tb is not null && tb.IsKeyboardFocused) return;
        }

        object? item = cb.SelectedItem;
        // With no selection, the box is emptied. For example, setting SelectedItem to null by code
        // clears the text.
        var text = item is not null ? TextOf(cb, item) : "";
        // Skips the write when nothing would change, so no needless TextChanged is raised.
        if (cb.Text == text) return;

        cb.SetValue(SyncingProperty, true);
        try { cb.Text = text; }
        finally { cb.SetValue(SyncingProperty, false); }
    }

    // A combo needs an ItemsSource, enough items, and either a text path or
    // items that read as text (strings, values or labelled options).
    private static bool IsSearchCandidate(ComboBox cb)
    {
        if (cb.ItemsSource is null) return false;
        // A combo that is already editable on its own terms is searchable
        // whatever the threshold says.
        bool owns = (bool)cb.GetValue(OwnsEditableProperty);
        // A non-ICollection source falls back to Items.Count, which counts the items after any
        // filter currently in the view.
        int count = cb.ItemsSource is System.Collections.ICollection c
            ? c.Count
            : cb.Items.Count;
        // With MinItems 8, a plain combo with 7 items stays a plain list. A combo that was already
        // editable on its own terms passes at any count.
        if (!owns && !cb.IsEditable && count < GetMinItems(cb)) return false;
        // A combo this class made editable reverts once it falls below the
        // threshold.
        if (owns && count < GetMinItems(cb)) return false;

        if (GetTextPath(cb).Length > 0) return true;

        return HasTextItems(cb);
    }

    private static bool HasTextItems(ComboBox cb)
    {
        foreach (var item in cb.ItemsSource)
            return item is string or ValueType or ChoiceOption;
        return false;
    }

    // DisplayMemberPath wins, otherwise TextSearch.TextPath.
    private static string GetTextPath(ComboBox cb)
    {
        return string.IsNullOrEmpty(cb.DisplayMemberPath)
            ? TextSearch.GetTextPath(cb) ?? ""
            : cb.DisplayMemberPath;
    }

    // choice options are matched by label, and anything else through the
    // combo's own text path.
    internal static string TextOf(ComboBox cb, object item)
    {
        if (item is null) return "";
        if (item is ChoiceOption option) return option.Label;

        object current = item;
        // A dotted path such as "A.B" is walked one property at a time. A missing property or a
        // null value anywhere gives "".
        foreach (string part in GetTextPath(cb).Split('.', StringSplitOptions.RemoveEmptyEntries))
        {
            var prop = current.GetType().GetProperty(part, BindingFlags.Public | BindingFlags.Instance);
            var value = prop?.GetValue(current);
            if (value is null) return "";
            current = value;
        }
        // Formats with the current culture, so numbers and dates match as the user sees them.
        return Convert.ToString(current, System.Globalization.CultureInfo.CurrentCulture) ?? "";
    }

    // Remembers the pick the combo had before typing started, and selects
    // whatever is already in the box, so a first keystroke replaces it outright.
    private static void OnTextFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var cb = FindCombo(sender as DependencyObject);
        if (cb is not null && cb.SelectedItem is { } picked)
            cb.SetValue(RestoreProperty, picked);
        ((TextBox)sender).SelectAll();
    }

    // Real input only. These are preview handlers rather than TextChanged so
    // that typing and text written by code can be told apart.
    private static void OnUserTextInput(object sender, TextCompositionEventArgs e) =>
        MarkUserEdit((TextBox)sender);

    private static void OnUserPaste(object sender, DataObjectPastingEventArgs e) =>
        MarkUserEdit((TextBox)sender);

    private static void OnUserEditKey(object sender, KeyEventArgs e)
    {
        // Only keys that delete or rewrite the box: Back and Delete, and with
        // Control held paste, cut, redo and undo.
        bool control = (Keyboard.Modifiers & ModifierKeys.Control) != 0;
        // With && binding tighter than ||, Control gates only V, X, Y and Z. Back and Delete count
        // without it.
        bool rewrites = e.Key is Key.Back or Key.Delete
                        || control && e.Key is Key.V or Key.X or Key.Y or Key.Z;
        if (rewrites)
            MarkUserEdit((TextBox)sender);
    }

    private static void MarkUserEdit(TextBox tb)
    {
        var cb = FindCombo(tb);
        if (cb is not null && IsSearchable(cb))
            cb.SetValue(UserEditPendingProperty, true);
    }

    // Typed text filters the drop-down and opens it. A change that was not
    // typed never filters: if it overwrote what was typed, the typed text is
    // put back.
    private static void OnText(object sender, TextChangedEventArgs e)
    {
        var tb = (TextBox)sender;
        var cb = FindCombo(tb);
        // Text changes while the box lacks the caret, such as a selection sync, never filter or
        // reopen the list.
        if (cb is null || !tb.IsKeyboardFocused || !IsSearchable(cb)) return;
        if ((bool)cb.GetValue(SyncingProperty)) return;

        // Only genuinely typed text sets TypedText.
        if ((bool)cb.GetValue(UserEditPendingProperty))
        {
            cb.SetValue(UserEditPendingProperty, false);
            // Consumes the pending flag, so exactly one text change is attributed to the user's
            // input.
            cb.SetValue(TypedTextProperty, tb.Text);
        }
        else if (cb.GetValue(TypedTextProperty) is string typed && tb.Text != typed)
        {
            // Something wrote over what was typed without the caret being
            // involved, such as the drop-down's own navigation replacing the
            // text with the highlighted label, so the typed text goes back.
            cb.SetValue(SyncingProperty, true);
            try
            {
                // This runs with Syncing set, so the TextChanged it raises returns early and does
                // not loop.
                tb.Text = typed;
                tb.CaretIndex = typed.Length;
            }
            finally { cb.SetValue(SyncingProperty, false); }
            return;
        }
        else return;

        // Only text confirmed as typed reaches the filter. Every other path above has already
        // returned.
        ApplyFilter(cb, tb.Text);

        // Text that is all whitespace filters nothing and leaves the list closed.
        if (tb.Text.Trim().Length > 0 && !cb.IsDropDownOpen)
            cb.IsDropDownOpen = true;

        // Leave the caret at the end of what was typed rather than a selection
        // over it, so the next keystroke extends the text.
        if (tb.SelectionLength > 0 && tb.Text == (string)cb.GetValue(TypedTextProperty))
        {
            tb.SelectionLength = 0;
            tb.CaretIndex = tb.Text.Length;
        }
    }

    public static void ApplyFilter(ComboBox cb, string query)
    {
        string q = query.Trim();
        // This is the shared default view of ItemsSource, so the filter also applies to any other
        // control bound to the same source.
        var view = CollectionViewSource.GetDefaultView(cb.ItemsSource);
        if (view is null) return;

        // An empty query or the current pick's exact label clears the filter. For example, with
        // "Quiz" picked, showing "Quiz" lists every item.
        view.Filter = q.Length == 0
            ? null
            // The pick's own label in the box shows the whole list.
            : cb.SelectedItem is { } picked && TextOf(cb, picked) == q
                ? null
                : item => TextOf(cb, item).Contains(q, StringComparison.CurrentCultureIgnoreCase);
    }

    private static void OnKeyDown(object sender, KeyEventArgs e)
    {
        var cb = (ComboBox)sender;
        if (!IsSearchable(cb)) return;

        if (e.Key == Key.Enter && cb.SelectedItem is null &&
            cb.Template?.FindName("PART_EditableTextBox", cb) is TextBox box &&
            box.Text.Trim().Length > 0)
        {
            // An exact label match wins, otherwise the first remaining
            // suggestion. The key is swallowed on a match.
            string query = box.Text.Trim();
            // Items reflects the active filter, so "first" means the first suggestion still
            // visible.
            var matches = cb.Items.Cast<object>().ToList();
            // The exact match is case-insensitive. For example, "quiz" picks "Quiz" even when
            // "Quiz 2" comes first.
            var pick = matches.FirstOrDefault(o =>
                string.Equals(TextOf(cb, o), query, StringComparison.CurrentCultureIgnoreCase))
                    ?? matches.FirstOrDefault();
            if (pick is not null)
            {
                // Setting SelectedItem raises SelectionChanged, which calls SyncText. SyncText
                // leaves the text alone while the box has the caret.
                cb.SelectedItem = pick;
                cb.IsDropDownOpen = false;
                e.Handled = true;
            }
        }
        else if (e.Key == Key.Escape && cb.IsKeyboardFocusWithin)
        {
            // Escape is not marked handled, so the combo's own Escape handling still runs after
            // the reset.
            Reset(cb);
            cb.IsDropDownOpen = false;
        }
    }

    private static ComboBox? FindCombo(DependencyObject? d)
    {
        while (d is not null && d is not ComboBox)
            d = VisualTreeHelper.GetParent(d);
        return d as ComboBox;
    }

    // Clears the filter and what was typed, and puts the text back to the
    // current selection.
    private static void Reset(ComboBox cb)
    {
        if (!IsSearchable(cb)) return;

        // The typed state is dropped so that the forced sync below is not put back by OnText as an
        // overwrite.
        cb.ClearValue(TypedTextProperty);
        cb.ClearValue(UserEditPendingProperty);
        var view = CollectionViewSource.GetDefaultView(cb.ItemsSource);
        if (view is not null) view.Filter = null;
        // A selection lost while typing goes back to the pick remembered on
        // focus before the text is synced.
        if (cb.SelectedItem is null &&
            cb.GetValue(RestoreProperty) is { } restore &&
            cb.Items.Contains(restore))
            cb.SelectedItem = restore;
        // The remembered pick is cleared even when it was not used, so a stale item is never
        // restored on a later reset.
        cb.ClearValue(RestoreProperty);

        // Forced so the text is rewritten even while the box still has keyboard focus, as with
        // Escape.
        SyncText(cb, force: true);
    }

    private static void OnClosed(object sender, EventArgs e) => Reset((ComboBox)sender);

    private static void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
        var cb = (ComboBox)sender;
        // Focus moving between the combo and its own text box or drop-down does not count as
        // leaving.
        if (!cb.IsKeyboardFocusWithin) Reset(cb);
    }
}
