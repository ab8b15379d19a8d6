using Fluent;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using NortaRo.App.Tabs;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;

namespace NortaRo.App.Views;

/// <summary>
/// Ribbon presentation polish derived rather than authored per control:
/// every leaf control that names itself in its header gets a unique key tip (ALT navigation) and a
/// quick-access tooltip carrying its action name and live keyboard shortcut. Reapplied as lazy tabs materialise.
/// </summary>
public static class RibbonPolish
{
    private static Window? s_window;
    private static MainViewModel? s_vm;

    /// <summary>Installs polishing on the ribbon and on every tab included as it materialises.</summary>
    public static void Install(Ribbon ribbon, Window window, MainViewModel vm)
    {
        s_window = window;
        s_vm = vm;
        // Static state is released only if it still points at this window and view model, so a
        // later Install for another window is not cleared when an earlier window closes.
        window.Closed += (_, _) => { if (ReferenceEquals(s_window, window)) s_window = null; if (ReferenceEquals(s_vm, vm)) s_vm = null; };
        foreach (var tab in ribbon.Tabs)
        {
            // Unloaded lazy tabs are skipped here because their controls do not exist yet;
            // WhenLoaded applies them once their content materialises.
            if (tab is not ILazyRibbonTab lazy || lazy.IsContentLoaded) Apply(tab);
        }
        LazyRibbonTabs.WhenLoaded(ribbon, Apply);
    }

    /// <summary>Tags and tips every leaf header control under <paramref name="tab"/>. Safe to rerun.</summary>
    public static void Apply(RibbonTabItem tab)
    {
        RibbonAdaptive.Apply(tab);
        // Key tips are compared case-insensitively, so "a" and "A" count as the same tip.
        var used = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
        var items = new List<DependencyObject>();
        Collect(tab, items);
        // Reserve the explicit tips first so auto-tips never steal one this tab already publishes.
        foreach (var it in items) if (it is IKeyTipedControl k && k.KeyTip is { Length: > 0 } bound) used.Add(bound);
        foreach (var it in items)
        {
            if (it is IKeyTipedControl kt && string.IsNullOrEmpty(kt.KeyTip) && it is IHeaderedControl h && h.Header is string header && header.Length > 0)
                kt.KeyTip = Unique(header, used);
            if (it is FrameworkElement fe && fe.ToolTip is null && it is IHeaderedControl hh && hh.Header is string title && title.Length > 0)
                AddTooltip(fe, title);
        }
    }

    private static void Collect(DependencyObject root, List<DependencyObject> into)
    {
        foreach (var child in LogicalTreeHelper.GetChildren(root))
        {
            if (child is not DependencyObject dep) continue;
            // Menu items are left out of the key tip and tooltip pass, but their children are
            // still walked.
            if (dep is IKeyTipedControl && dep is not Fluent.MenuItem) into.Add(dep);
            Collect(dep, into);
        }
    }

    /// <summary>A key tip derived from the header, free of every tip this tab already uses.</summary>
    private static string Unique(string header, HashSet<string> used)
    {
        bool Take(string tip)
        {
            // ALT presses resolve by prefix. A tip that is a prefix of another (ZOOM and ZO, for instance) would make the
            // shorter one unreachable, so a tip is refused when it is a prefix of a used one or the other way round.
            if (used.Any(u => u.StartsWith(tip, System.StringComparison.OrdinalIgnoreCase) || tip.StartsWith(u, System.StringComparison.OrdinalIgnoreCase))) return false;
            used.Add(tip);
            return true;
        }
        // The header's letters, each alone first and then in pairs.
        var acronym = new string(header.Where(char.IsLetter).ToArray()).ToUpperInvariant();
        // The first free single letter wins. For "Zoom In" the letters are ZOOMIN, so Z is tried
        // first, then O, O, M, I, N.
        foreach (var c in acronym) if (Take(c.ToString())) return c.ToString();
        // Pairs keep the header's letter order without repeating a position. For ZOOMIN, ZO comes
        // first, then ZO again, then ZM.
        for (var i = 0; i < acronym.Length; i++)
            for (var j = i + 1; j < acronym.Length; j++)
            {
                var two = $"{acronym[i]}{acronym[j]}";
                if (Take(two)) return two;
            }
        // A single Z already in use blocks every Z-numbered tip by the prefix rule, and so does
        // any one of Z01 to Z99.
        for (var n = 1; n < 100; n++) // Every letter and pair taken: fall back to numbered tips.
            if (Take($"Z{n:00}")) return $"Z{n:00}";
        // This tip is not checked against used tips, so it can repeat or clash with another.
        return "ZZZ"; // Keeps every control's tip non-empty.
    }

    private static void AddTooltip(FrameworkElement fe, string title)
    {
        var shortcut = ShortcutFor(fe);
        // For example, "Bold" with a Ctrl+B binding reads "Bold (Ctrl+B)".
        var baseText = shortcut is null ? title : $"{title} ({shortcut})";
        fe.ToolTip = baseText;
        ToolTipService.SetShowOnDisabled(fe, true); // Disabled controls still explain themselves instead of going silent.
        fe.IsEnabledChanged += (_, _) =>
            fe.ToolTip = fe.IsEnabled ? baseText : $"{baseText}\nUnavailable: {Reason()}";
        // The handler only fires on later changes, so a control that starts disabled needs its
        // reason set here.
        if (!fe.IsEnabled) fe.ToolTip = $"{baseText}\nUnavailable: {Reason()}";
    }

    /// <summary>The most fundamental reason an action isn't available right now, in plain words.</summary>
    private static string Reason()
    {
        var doc = s_vm?.Document;
        // Checks run from the broadest missing context to the narrowest, so the first unmet one is
        // reported.
        if (doc is null) return "open or create a project first.";
        if (doc.CurrentSlide is null) return "add or select a slide first.";
        if (doc.Selection.IsEmpty) return "select an object on the slide first.";
        return "it does not apply to the current selection or slide.";
    }

    /// <summary>The window binding that invokes the same command with the same parameter, as display text.</summary>
    private static string? ShortcutFor(FrameworkElement fe)
    {
        // Before Install, or after the window closes, no shortcut is looked up.
        if (s_window is null) return null;
        var command = (fe as System.Windows.Input.ICommandSource)?.Command;
        if (command is null) return null;
        var param = (fe as System.Windows.Input.ICommandSource)?.CommandParameter;
        foreach (InputBinding binding in s_window.InputBindings)
        {
            // Only the exact command instance counts; a different command object bound to the same
            // keys is ignored.
            if (!ReferenceEquals(binding.Command, command)) continue;
            // A binding without a parameter matches any parameter. Otherwise parameters match by
            // their ToString text, so 1 and "1" are treated as equal.
            if (binding.CommandParameter is not null && !Equals(binding.CommandParameter?.ToString(), param?.ToString())) continue;
            if (binding is not KeyBinding kb) continue;
            var shown = new System.Text.StringBuilder();
            if (kb.Modifiers.HasFlag(ModifierKeys.Control)) shown.Append("Ctrl+");
            if (kb.Modifiers.HasFlag(ModifierKeys.Shift)) shown.Append("Shift+");
            if (kb.Modifiers.HasFlag(ModifierKeys.Alt)) shown.Append("Alt+");
            // When Key is None, the key comes from the gesture text, which may carry modifiers of
            // its own.
            shown.Append(kb.Key == Key.None ? kb.Gesture?.ToString() : kb.Key.ToString());
            return shown.ToString();
        }
        return null;
    }
}
