/*
 * Switches a Fluent ribbon between three display modes: always shown, tabs only, and auto-hide,
 * where a reveal bar stands in for the ribbon. Install builds the instance and wires the window's
 * preview key and mouse events, the reveal bar's click and the ribbon's minimize change. It then
 * applies the starting mode and puts the mode menu into the tab control's display-options button.
 * Set is the one path that changes Mode: it applies visibility and minimize state, calls the
 * persist callback and raises ModeChanged, which keeps the menu checks in step. While auto-hiding,
 * Reveal and Conceal only flip IsRevealed and swap the ribbon with the bar; Mode stays AutoHide.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Fluent;
using System;
using System.Collections.Generic;
using System.Linq;
using Keyboard = System.Windows.Input.Keyboard;

namespace NortaRo.App.Views;

public sealed class RibbonDisplayOptions
{
    readonly Window _window;
    readonly Ribbon _ribbon;
    readonly FrameworkElement _revealBar;
    readonly Action<RibbonDisplayMode>? _persist;
    /// <summary>
    /// True only while Apply writes IsMinimized, so the IsMinimizedChanged handler in Install can
    /// tell those writes from Ctrl+F1 or user ones and does not feed them back into Set.
    /// </summary>
    bool _applying;
    /// <summary>
    /// The dropdown now holding the mode items; AttachMenu uses it to take them out before moving
    /// them to a different button.
    /// </summary>
    DropDownButton? _menuHost;

    RibbonDisplayOptions(Window window, Ribbon ribbon, FrameworkElement revealBar, Action<RibbonDisplayMode>? persist)
    {
        _window = window;
        _ribbon = ribbon;
        _revealBar = revealBar;
        _persist = persist;
    }

    public RibbonDisplayMode Mode { get; private set; }
    public bool IsRevealed { get; private set; }

    public event EventHandler? ModeChanged;

    /// <summary>
    /// Matching ignores case; a null or unrecognised name falls back to Full.
    /// </summary>
    public static RibbonDisplayMode Parse(string? name) =>
        Enum.TryParse(name, true, out RibbonDisplayMode mode) ? mode : RibbonDisplayMode.Full;

    public static RibbonDisplayOptions Install(
        Window window,
        Ribbon ribbon,
        FrameworkElement revealBar,
        RibbonDisplayMode initial,
        Action<RibbonDisplayMode>? persist = null)
    {
        var options = new RibbonDisplayOptions(window, ribbon, revealBar, persist);
        window.PreviewKeyDown += options.OnPreviewKeyDown;
        window.PreviewKeyUp += options.OnPreviewKeyUp;
        window.PreviewMouseDown += options.OnPreviewMouseDown;
        revealBar.MouseLeftButtonDown += (_, e) =>
        {
            options.Reveal();
            e.Handled = true;
        };
        ribbon.IsMinimizedChanged += (_, _) =>
        {
            // While auto-hiding, a minimize change is ignored so the mode stays AutoHide.
            if (!options._applying && options.Mode != RibbonDisplayMode.AutoHide)
            {
                // Fluent's ctrl+F1 must keep working; keep our mode in step with it.
                options.Set(ribbon.IsMinimized ? RibbonDisplayMode.TabsOnly : RibbonDisplayMode.Full);
            }
        };

        // Assigned directly rather than through Set, so the starting mode is neither persisted nor
        // announced through ModeChanged.
        options.Mode = initial;
        options.Apply();
        options.AttachMenu();
        // AttachMenu is tried now and again on both Loaded events, since the button may only exist
        // once the template is in place; later calls return early when the items are already
        // attached.
        ribbon.Loaded += (_, _) => options.AttachMenu();
        if (ribbon.TabControl is { } tabControl)
        {
            tabControl.Loaded += (_, _) => options.AttachMenu();
        }

        return options;
    }

    readonly List<MenuItem> _items = [];

    public IReadOnlyList<MenuItem> MenuItems
    {
        get
        {
            EnsureItems();
            return _items;
        }
    }

    /// <summary>
    /// Only the first item is checked, as AttachMenu inserts all of them together.
    /// </summary>
    public bool IsMenuAttached => _menuHost is not null && _items.Count > 0
        && _menuHost.Items.Contains(_items[0]);

    void EnsureItems()
    {
        // The items are built once; the early return also keeps the ModeChanged subscription below
        // from being added twice.
        if (_items.Count > 0)
        {
            return;
        }

        var specs = new (string Label, string ToolTip, RibbonDisplayMode Mode, string Key)[]
        {
            ("Always Show Ribbon", "Keep the tabs and their commands on screen.",
                RibbonDisplayMode.Full, "A"),
            ("Show Tabs Only (Ctrl+F1)", "Show only the tab names; click a tab to open its commands over the slide.",
                RibbonDisplayMode.TabsOnly, "T"),
            ("Auto-hide Ribbon", "Hide the ribbon for the most room. Click the bar at the top, press Alt or Ctrl+F1 to show it again.",
                RibbonDisplayMode.AutoHide, "H")
        };

        foreach (var spec in specs)
        {
            var item = new MenuItem
            {
                Header = spec.Label,
                ToolTip = spec.ToolTip,
                IsCheckable = true,
                Tag = spec.Mode
            };
            KeyTip.SetKeys(item, spec.Key);
            // Each iteration captures its own spec, so each item sets its own mode.
            item.Click += (_, _) => Set(spec.Mode);
            _items.Add(item);
        }

        ModeChanged += (_, _) => SyncChecks();
        SyncChecks();
    }

    void SyncChecks()
    {
        foreach (var item in _items)
        {
            // Tag holds the mode set in EnsureItems, so the one item matching Mode is checked and
            // the rest cleared.
            item.IsChecked = (RibbonDisplayMode)item.Tag! == Mode;
        }
    }

    public void AttachMenu()
    {
        EnsureItems();
        if (_ribbon.TabControl is not { } tabControl)
        {
            return;
        }

        // The TabControl builds its widgets when the ribbon measures; apply the template
        // first so the button is there whichever order the events arrive in.
        tabControl.ApplyTemplate();
        if (tabControl.Template?.FindName("PART_DisplayOptionsButton", tabControl) is not DropDownButton button)
        {
            return;
        }

        // Same button that already holds the items: nothing to do, so repeated Loaded calls cost
        // little.
        if (ReferenceEquals(button, _menuHost) && button.Items.Contains(_items[0]))
        {
            return;
        }

        // A MenuItem can belong to only one items control, so the items leave the old host before
        // joining a new one.
        if (_menuHost is not null)
        {
            foreach (var item in _items)
            {
                _menuHost.Items.Remove(item);
            }
        }

        // A button fed by ItemsSource does not accept direct edits to Items, so the menu is not
        // attached there.
        if (button.ItemsSource is not null)
        {
            return;
        }

        _menuHost = button;
        button.Icon = _window.TryFindResource("Icon.RibbonDisplay");
        button.ToolTip = "Ribbon Display Options: always show the ribbon, show only the tabs, or hide it automatically.";

        // Hide the button's own entries so only these options show.
        foreach (var item in button.Items.OfType<FrameworkElement>().ToList())
        {
            if (item is not MenuItem menu || !_items.Contains(menu))
            {
                // The button's own entries are collapsed rather than removed, so they stay in its
                // collection.
                item.Visibility = Visibility.Collapsed;
            }
        }

        // Inserted from index 0 in spec order, so Always Show, Tabs Only and Auto-hide come ahead
        // of the collapsed entries.
        var index = 0;
        foreach (var item in _items)
        {
            button.Items.Insert(index++, item);
        }

        SyncChecks();
    }

    public void Set(RibbonDisplayMode mode)
    {
        // Choosing auto-hide again while the ribbon is revealed hides it again.
        if (Mode == mode && (mode != RibbonDisplayMode.AutoHide || !IsRevealed))
        {
            return;
        }

        Mode = mode;
        Apply();
        _persist?.Invoke(mode);
        ModeChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Ctrl+F1: show the whole ribbon over the slide, or hide it for the most room.</summary>
    public void Toggle()
    {
        // Full and TabsOnly swap with each other; in AutoHide the mode is kept and only the reveal
        // state flips.
        switch (Mode)
        {
            case RibbonDisplayMode.Full:
                Set(RibbonDisplayMode.TabsOnly);
                break;
            case RibbonDisplayMode.TabsOnly:
                Set(RibbonDisplayMode.Full);
                break;
            default:
                if (IsRevealed)
                {
                    Conceal();
                }
                else
                {
                    Reveal();
                }
                break;
        }
    }

    public void Reveal()
    {
        if (Mode != RibbonDisplayMode.AutoHide || IsRevealed)
        {
            return;
        }

        IsRevealed = true;
        _ribbon.Visibility = Visibility.Visible;
        _revealBar.Visibility = Visibility.Collapsed;

        // You asked to reach the commands, so put one properly in front of you rather than
        // leaving the ribbon as a title bar you must guess at: open whichever tab you were
        // last on, or the first plain tab when none is selected.
        if (_ribbon.SelectedTabItem is null)
        {
            // The first visible tab outside any contextual group; this can be null when there is
            // none.
            _ribbon.SelectedTabItem = _ribbon.Tabs.FirstOrDefault(t => t.IsVisible && t.Group is null);
        }
    }

    public void Conceal()
    {
        if (Mode != RibbonDisplayMode.AutoHide || !IsRevealed)
        {
            return;
        }

        IsRevealed = false;
        _ribbon.Visibility = Visibility.Collapsed;
        _revealBar.Visibility = Visibility.Visible;
    }

    void Apply()
    {
        _applying = true;
        try
        {
            // Cleared for every mode, so switching into AutoHide always starts with the ribbon
            // hidden.
            IsRevealed = false;
            switch (Mode)
            {
                case RibbonDisplayMode.Full:
                    _ribbon.Visibility = Visibility.Visible;
                    _ribbon.IsMinimized = false;
                    _revealBar.Visibility = Visibility.Collapsed;
                    break;
                case RibbonDisplayMode.TabsOnly:
                    _ribbon.Visibility = Visibility.Visible;
                    _ribbon.IsMinimized = true;
                    _revealBar.Visibility = Visibility.Collapsed;
                    break;
                default:
                    // Un-minimized before collapsing, so a later Reveal shows the commands and not
                    // just the tab names.
                    _ribbon.IsMinimized = false;
                    _ribbon.Visibility = Visibility.Collapsed;
                    _revealBar.Visibility = Visibility.Visible;
                    break;
            }
        }
        finally
        {
            _applying = false;
        }
    }

    void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        // Modifiers must equal Control alone, so Ctrl+Shift+F1 does not toggle; marking the event
        // handled stops the key going further.
        if (e.Key == Key.F1 && Keyboard.Modifiers == ModifierKeys.Control)
        {
            Toggle();
            e.Handled = true;
            return;
        }

        // Escape conceals only when keyboard focus is outside the ribbon, leaving it to the
        // ribbon's own controls otherwise; the event is not marked handled.
        if (e.Key == Key.Escape && Mode == RibbonDisplayMode.AutoHide && IsRevealed
            && !_ribbon.IsKeyboardFocusWithin)
        {
            Conceal();
        }
    }

    void OnPreviewKeyUp(object? sender, KeyEventArgs e)
    {
        // Alt or F10 alone reveals the ribbon while auto-hiding without putting keyboard
        // focus in it, so the slide keeps its shortcuts.
        if (Mode != RibbonDisplayMode.AutoHide || IsRevealed)
        {
            return;
        }

        // WPF reports Alt and F10 as Key.System, with the real key in SystemKey.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (key is Key.LeftAlt or Key.RightAlt or Key.F10)
        {
            // Runs on key-up, and no focus is moved here.
            Reveal();
        }
    }

    void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        if (Mode != RibbonDisplayMode.AutoHide || !IsRevealed)
        {
            return;
        }

        // A click outside the ribbon hides it again.
        if (e.OriginalSource is DependencyObject source && IsInside(source, _ribbon))
        {
            return;
        }

        Conceal();
    }

    static bool IsInside(DependencyObject d, DependencyObject root)
    {
        // Visual parents are followed for visual elements and logical parents for the rest, such
        // as content elements, until the root is met or the chain ends.
        for (var current = d; current is not null;
             current = (current is Visual or System.Windows.Media.Media3D.Visual3D)
                 ? VisualTreeHelper.GetParent(current)
                 : System.Windows.LogicalTreeHelper.GetParent(current))
        {
            if (ReferenceEquals(current, root))
            {
                return true;
            }
        }

        return false;
    }
}
