using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace NortaRo.App.Views;

/// <summary>
/// Gives interactive controls a speakable name when the views supply none. An explicit
/// AutomationProperties.Name or LabeledBy always wins; then the peer's own name; then a name derived from
/// the surroundings — content text, tooltip, or the caption standing next to the control.
/// Names this class wrote itself are marked, so they are re-derived rather than trusted.
/// </summary>
public static class AutomationNames
{
    /// <summary>
    /// Guards Install so the class handlers are registered once per process; a second registration
    /// would run every handler twice.
    /// </summary>
    private static bool s_installed;

    /// <summary>
    /// Marks names this class wrote, so Apply can tell its own derived names from author-written
    /// ones and re-derive them.
    /// </summary>
    private static readonly DependencyProperty AutoProperty = DependencyProperty.RegisterAttached(
        "Auto", typeof(bool), typeof(AutomationNames), new PropertyMetadata(false));

    public static void Install()
    {
        if (s_installed)
            return;
        s_installed = true;

        // Apply when a control first gets a size: by then its template parts and headers are available.
        SizeChangedEventHandler h = (s, e) =>
        {
            // Only the first transition from zero size counts; later resizes would otherwise
            // re-derive names on every layout pass.
            if (e.PreviousSize.Width == 0 && e.PreviousSize.Height == 0)
                Schedule((FrameworkElement)s);
        };
        EventManager.RegisterClassHandler(typeof(Control), FrameworkElement.SizeChangedEvent, h);
        EventManager.RegisterClassHandler(typeof(ContentPresenter), FrameworkElement.SizeChangedEvent, h);
    }

    private static void Schedule(FrameworkElement fe)
    {
        if (!Wanted(fe))
            return;

        // A button whose Content is already a plain string gets the right name from its peer alone.
        if (fe is ButtonBase { Content: string bc } && bc.Length > 0)
            return;
        if (fe is Fluent.IHeaderedControl { Header: string headerStr } && headerStr.Length > 0)
            return;

        // Non-container controls get a second attempt at Loaded priority only if the first found
        // nothing, since template parts may not be realised yet.
        if (Apply(fe).Length == 0 && !IsItemContainer(fe))
            fe.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Func<string>(() => Apply(fe)));
        if (IsItemContainer(fe))
        {
            // The DataContextChanged hook is added once per container; recycled containers would
            // otherwise accumulate handlers that each re-apply.
            var hooked = fe.GetValue(HookedProperty);
            if (hooked is not true)
            {
                fe.SetValue(HookedProperty, true);
                fe.DataContextChanged += (_, _) => fe.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Func<string>(() => Apply(fe)));
            }
        }

        // Item containers whose content template populates after the first layout. The dispatcher
        // re-apply catches the generated content.
        if (IsItemContainer(fe))
            fe.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Func<string>(() => Apply(fe)));
    }

    private static bool Wanted(FrameworkElement fe) =>
        fe is ButtonBase or TextBoxBase or PasswordBox or ComboBox or Slider or ListBoxItem
            or TreeViewItem or DataGridRow or TabItem
        || (fe is ContentPresenter && IsItemContainer(fe));

    /// <summary>
    /// A ContentPresenter counts as a container only when its ItemsControl maps it back to an item;
    /// other presenters return UnsetValue.
    /// </summary>
    private static bool IsItemContainer(DependencyObject d) =>
        d is ListBoxItem or TreeViewItem or DataGridRow
        || (d is ContentPresenter && ItemsControl.ItemsControlFromItemContainer(d) is { } ic
            && ic.ItemContainerGenerator.ItemFromContainer(d) != DependencyProperty.UnsetValue);

    private static readonly DependencyProperty HookedProperty = DependencyProperty.RegisterAttached(
        "Hooked", typeof(bool), typeof(AutomationNames), new PropertyMetadata(false));

    public static string Apply(FrameworkElement fe)
    {
        // GetName returns an empty string, not null, when no name is set, so the Length checks
        // below are safe.
        var explicitName = AutomationProperties.GetName(fe);
        var ours = (bool)fe.GetValue(AutoProperty);

        // An author-written name or a LabeledBy target wins over everything.
        if ((explicitName.Length > 0 && !ours) || AutomationProperties.GetLabeledBy(fe) is not null)
            return explicitName;

        // The editable text box inside a ComboBox is labelled by the combo itself.
        if (fe is TextBox && fe.TemplatedParent is ComboBox combo)
        {
            // Names the combo first so the LabeledBy link below has something to read.
            if (string.IsNullOrEmpty(PeerName(combo)))
                Apply(combo);
            if (ours)
            {
                // A name this class once wrote on the text box would shadow LabeledBy, so it is
                // cleared.
                fe.ClearValue(AutomationProperties.NameProperty);
                fe.ClearValue(AutoProperty);
            }
            AutomationProperties.SetLabeledBy(fe, combo);

            return PeerName(combo);
        }

        // The peer's own name, unless it is only a type name.
        if (!ours)
        {
            // A peer name that merely echoes a type, such as a data item's ToString, is treated as
            // no name.
            var chrome = PeerName(fe);
            if (chrome is { Length: > 0 } && !LooksLikeType(chrome))
                return chrome;
        }

        var v = Derive(fe);
        if (string.IsNullOrWhiteSpace(v))
        {
            // Nothing to say — don't leave a stale derived name behind.
            if (ours)
            {
                fe.ClearValue(AutomationProperties.NameProperty);
                fe.ClearValue(AutoProperty);
            }
            return "";
        }

        // A text box inside a named templated parent is labelled by that parent.
        if (fe is TextBoxBase && fe.TemplatedParent is Control { } labelParent && PeerName(labelParent).Length > 0)
        {
            // Here the parent is linked rather than copied, and AutoProperty is not set, so the
            // derived text is returned without being stored.
            AutomationProperties.SetLabeledBy(fe, labelParent);
            return v;
        }

        // Stored with the marker so a later Apply re-derives this name instead of returning it as
        // explicit.
        AutomationProperties.SetName(fe, v);
        fe.SetValue(AutoProperty, true);
        return v;
    }

    /// <summary>
    /// CreatePeerForElement can return null; that is reported as an empty name too.
    /// </summary>
    private static string PeerName(FrameworkElement fe)
    {
        // Some peers cannot produce a name; treat that as having none.
        try { return UIElementAutomationPeer.CreatePeerForElement(fe)?.GetName() ?? ""; }
        catch (InvalidOperationException) { return ""; }
    }

    // Matches a namespace-qualified type name or an anonymous-type style ToString.
    private static readonly Regex BareType = new(
        @"^(System|NortaRo|Fluent|MS|HelixToolkit)\.[\w.`+]+$|^\w+ \{ .* \}$");

    /// <summary>
    /// Trimmed before matching, so padded type names are still rejected.
    /// </summary>
    public static bool LooksLikeType(string name) => BareType.IsMatch(name.Trim());

    private static string? Derive(FrameworkElement fe)
    {
        // A text box inside a templated control takes the parent's name, header or tooltip.
        if (fe is TextBoxBase && fe.TemplatedParent is Control { } parent)
        {
            var peer = PeerName(parent);
            if (string.IsNullOrEmpty(peer) && parent is Fluent.IHeaderedControl { Header: string h } && h.Length > 0)
                return h.Trim().TrimEnd(':');
            // Falls back to the parent's string tooltip, then a ScreenTip title, then the literal
            // "Value".
            return string.IsNullOrEmpty(peer) ? parent.ToolTip as string ?? ((parent.ToolTip as Fluent.ScreenTip)?.Title as string ?? "Value") : peer;
        }

        // Compound controls own their internal repeat buttons.
        if (fe is RepeatButton repeat
            && fe.TemplatedParent is Control parent2
            && parent2 is not ScrollBar)
        {
            // Matched by element name, case-insensitive; a repeat button whose name mentions
            // neither direction stays unnamed.
            if (repeat.Name.Contains("Up", StringComparison.OrdinalIgnoreCase)
                || repeat.Name.Contains("Increase", StringComparison.OrdinalIgnoreCase))
                return "Increase";
            if (repeat.Name.Contains("Down", StringComparison.OrdinalIgnoreCase)
                || repeat.Name.Contains("Decrease", StringComparison.OrdinalIgnoreCase))
                return "Decrease";
            return null;
        }

        // Item containers: the first literal text in the chrome.
        if (IsItemContainer(fe))
            return FirstText(fe);

        // String content is excluded because the peer already names such controls from it.
        if (fe is ContentControl { Content: not null and not string } && FirstText(fe) is { } named)
            return named;

        if (fe.ToolTip is string tt && tt.Trim().Length > 0)
            return tt.Trim();

        // Only a ToolTip whose Content is a string is read; richer tooltip content is ignored.
        if (fe.ToolTip is ToolTip { Content: string } st && st.Content is string stx && stx.Trim().Length > 0)
            return stx.Trim();

        // Inputs with no text of their own are named by the caption beside them.
        return fe is TextBoxBase or PasswordBox or ComboBox or Slider
            or ToggleButton { Content: null }
                ? Caption(fe)
                : null;
    }

    /// <summary>
    /// The first visible literal text in the element's visual tree, or the name of a descendant that
    /// already has one. Long texts are shortened.
    /// </summary>
    public static string? FirstText(DependencyObject root)
    {
        string? found = null;
        void Walk(DependencyObject d)
        {
            // Stops the walk as soon as anything is found, so the first match in depth-first order
            // wins.
            if (found != null)
                return;
            // Skip hidden branches, but never prune the root itself.
            if (d is UIElement u && !u.IsVisible && d != root)
                return;
            switch (d)
            {
                case TextBlock { Text: { } t } when t.Trim().Length > 0 && !LooksLikeType(t):
                    found = t.Trim();
                    return;
                case TextBox tb when tb.Text.Trim().Length > 0:
                    found = tb.Text.Trim();
                    return;
                case FrameworkElement child when d != root:
                    // A descendant with its own name names itself and is not walked into.
                    if (AutomationProperties.GetName(child) is { Length: > 0 } named && !LooksLikeType(named))
                    {
                        found = named;
                        return;
                    }
                    break;
            }
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(d); i++)
                Walk(VisualTreeHelper.GetChild(d, i));
        }
        Walk(root);
        // Texts over 120 characters become 117 characters plus "...", giving exactly 120.
        return found is { Length: > 120 } longText ? longText[..117] + "..." : found;
    }

    /// <summary>
    /// The caption for a form control — the TextBlock/Label standing by it, walking up through up to two
    /// wrapper elements that hold only the control.
    /// </summary>
    public static string? Caption(FrameworkElement fe)
    {
        FrameworkElement node = fe;
        // Climbs at most two single-child wrappers; a panel with siblings or the window ends the
        // climb.
        for (var skipped = 0; skipped < 2; skipped++)
        {
            if (node.Parent is not FrameworkElement { } up)
                break;
            // A panel with several children may be the one holding the caption, so climbing stops
            // below it.
            if (up is Panel { Children.Count: > 1 })
                break;
            if (up is Window)
                break;
            node = up;
        }
        if (node.Parent is not Panel { } panel)
            return null;
        var index = panel.Children.IndexOf(node);
        // In a grid, child order says nothing about layout, so row and column are checked before
        // siblings.
        if (panel is Grid)
        {
            // In a grid the caption is a text in the same row, nearest column first; failing that, the
            // text directly above in the same column.
            var row = Grid.GetRow(node);
            var col = Grid.GetColumn(node);
            if (panel.Children.OfType<FrameworkElement>()
                    .Where(c => Grid.GetRow(c) == row && Grid.GetColumn(c) < col)
                    .OrderByDescending(Grid.GetColumn)
                    .Select(TextOf)
                    .FirstOrDefault(t => t != null) is { } onRow)
                return onRow;
            // Falls back to the text one row up in the same column; row 0 finds nothing here.
            if (panel.Children.OfType<FrameworkElement>()
                    .Where(c => Grid.GetColumn(c) == col && Grid.GetRow(c) == row - 1)
                    .Select(TextOf)
                    .FirstOrDefault(t => t != null) is { } above)
                return above;
        }
        // Looks at most two earlier siblings, nearest first; index 0 skips the loop.
        for (var i = index - 1; i >= 0 && i >= index - 2; i--)
        {
            if (panel.Children[i] is FrameworkElement sib && TextOf(sib) is { } text)
                return text;
        }
        return null;
    }

    private static string? TextOf(FrameworkElement e)
    {
        var s = e switch
        {
            TextBlock tb => tb.Text,
            Label lb => lb.Content as string ?? (lb.Content as System.Windows.Controls.AccessText)?.Text,
            StackPanel { Orientation: Orientation.Horizontal } sp =>
                sp.Children.OfType<TextBlock>().Select(t => t.Text).FirstOrDefault(t => t.Trim().Length > 0),
            _ => null,
        };
        if (string.IsNullOrWhiteSpace(s))
            return null;
        // Removes access-key underscores and a trailing colon, so "_Name:" becomes "Name".
        s = s.Replace("_", "").Trim().TrimEnd(':').Trim();
        // Very long texts are unlikely to be captions and are dropped, as are texts empty after
        // trimming.
        return s.Length is > 80 or 0 ? null : s;
    }
}
