using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Views;

namespace NortaRo.App.Services;

/// <summary>One bound gesture, addressable for rebinding.</summary>
public sealed class ShortcutEntry
{
    internal ShortcutEntry(string id, string name, KeyBinding binding, UIElement owner, KeyGesture defaultGesture)
    {
        Id = id;
        Name = name;
        Binding = binding;
        Owner = owner;
        DefaultGesture = defaultGesture;
        Gesture = defaultGesture;
    }

    internal KeyBinding Binding { get; }
    internal UIElement Owner { get; }
    public KeyGesture DefaultGesture { get; }

    public string Id { get; }
    public string Name { get; }
    public KeyGesture? Gesture { get; internal set; }
    public string GestureText => ShortcutService.Display(Gesture);
    public string DefaultText => ShortcutService.Display(DefaultGesture);
    /// <summary>
    /// Compared through the invariant text form, since two KeyGesture instances with equal keys are
    /// different objects.
    /// </summary>
    public bool IsCustom => ShortcutService.Format(Gesture)
        != ShortcutService.Format(DefaultGesture);
}

/// <summary>
/// The editor's shortcuts, editable instead of fixed. Every bound gesture is enumerated off the
/// shared frame's input bindings - there is no list to keep in sync - so rebinding is just a matter
/// of changing the binding's gesture.
/// </summary>
public sealed class ShortcutService
{
    private readonly SettingsService? _settings;
    private readonly List<ShortcutEntry> _entries = [];

    private ShortcutService(SettingsService? settings) => _settings = settings;

    /// <summary>The live registry, so the gesture host can consult bindings a button never needed.</summary>
    public static ShortcutService? Current { get; private set; }

    /// <summary>Releases <see cref="Current"/> when the editor goes away. Without it the registry stayed
    /// pinned for the rest of the session and the host kept answering keystrokes at a closed editor.</summary>
    public void Release()
    {
        // Only clears Current if this instance still owns it, so a newer editor's registry is not
        // released by an older one.
        if (ReferenceEquals(Current, this))
            Current = null;
    }

    public IReadOnlyList<ShortcutEntry> Entries => _entries;

    /// <summary>Enumerates the frame's current bindings and applies any saved overrides.</summary>
    public static ShortcutService Attach(FrameworkElement root, SettingsService? settings, bool makeCurrent = true)
    {
        var service = new ShortcutService(settings);
        var seen = new HashSet<DependencyObject>();

        void Walk(DependencyObject node)
        {
            // Guards against visiting a node twice through the logical tree.
            if (!seen.Add(node))
                return;
            if (node is UIElement ui)
                foreach (var kb in ui.InputBindings.OfType<KeyBinding>().ToList())
                    service.Add(kb, ui);
            foreach (var child in LogicalTreeHelper.GetChildren(node).OfType<DependencyObject>())
                Walk(child);
        }

        Walk(root);
        // Sorted by display name for the editor list.
        service._entries.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));

        if (settings is not null)
            foreach (var (id, text) in settings.Current.Shortcuts)
            {
                var entry = service.Find(id);
                if (entry is not null)
                    ApplyCore(entry, string.IsNullOrWhiteSpace(text) ? null : Parse(text));
            }

        if (makeCurrent)
            Current = service;
        return service;
    }

    private void Add(KeyBinding kb, UIElement owner)
    {
        // Mouse gestures and other non-key gestures are not rebindable here.
        if (kb.Gesture is not KeyGesture gesture)
            return;

        var path = BindingOperations.GetBinding(kb, InputBinding.CommandProperty)?.Path?.Path;
        // Strips the "DataContext." prefix (12 characters) so the id names the command, not the
        // binding route.
        if (path?.StartsWith("DataContext.", StringComparison.Ordinal) == true)
            path = path[12..];
        var parameter = kb.CommandParameter?.ToString();

        // Unbound commands are keyed by their gesture text, e.g. "gesture:Ctrl+F"; bound ones by
        // path, plus "|parameter" when one is set.
        var id = path is null ? "gesture:" + Format(gesture) : path + (string.IsNullOrEmpty(parameter) ? "" : "|" + parameter);
        // The first binding of an id wins; later duplicates in other elements are not listed.
        if (_entries.Any(e => e.Id == id))
            return;

        var name = s_names.TryGetValue(id, out var known) ? known : Humanize(path ?? id, parameter);
        _entries.Add(new ShortcutEntry(id, name, kb, owner, gesture));
    }

    /// <summary>"FrameFirstCommand" + "GoToPrev" -> "Frame first (Go to prev)" - good enough for a list
    /// with no table of own; the handful of terse names that read badly are overridden below.</summary>
    public static string Humanize(string path, string? parameter)
    {
        var core = path.EndsWith("Command", StringComparison.Ordinal) ? path[..^7] : path;
        var spaced = new StringBuilder();
        for (var i = 0; i < core.Length; i++)
        {
            // Spaces only at a lower-to-upper change, so runs of capitals such as "PDF" stay
            // together.
            if (i > 0 && char.IsUpper(core[i]) && !char.IsUpper(core[i - 1]))
                spaced.Append(' ');
            spaced.Append(i == 0 ? core[i] : char.ToLowerInvariant(core[i]));
        }
        if (string.IsNullOrEmpty(parameter))
            return spaced.ToString();
        // Identifier parameters are PascalCase too - "SparkleEffect" reads as "Sparkle effect",
        // not the unreadable "SparkleEffect". Numeric ones ("150") are left alone.
        var pretty = parameter.All(char.IsLetter) ? Regex.Replace(parameter, "(?<=[a-z])(?=[A-Z])", " ") : parameter;
        // Only lowercases after the first letter when a split happened, so single words keep their
        // case.
        if (pretty != parameter)
            pretty = pretty[0] + pretty[1..].ToLowerInvariant();
        return $"{spaced} ({pretty})";
    }

    public ShortcutEntry? Find(string id) => _entries.FirstOrDefault(e => e.Id == id);

    /// <summary>The entry currently bound to this gesture, or null.</summary>
    public ShortcutEntry? ConflictWith(KeyGesture gesture, ShortcutEntry? except = null) =>
        _entries.FirstOrDefault(e => e != except && e.Gesture is { } g && g.Key == gesture.Key
                                     && g.Modifiers == gesture.Modifiers);

    /// <summary>Binds the entry to a new gesture, unbinding whatever had it.</summary>
    public void Assign(ShortcutEntry entry, KeyGesture? gesture)
    {
        // A gesture can belong to one entry only: the previous holder is unbound and that removal
        // is stored too.
        if (gesture is not null && ConflictWith(gesture, entry) is { } clash)
        {
            ApplyCore(clash, null);
            Store(clash);
        }
        ApplyCore(entry, gesture);
        Store(entry);
        _settings?.SaveInBackground();
    }

    public void Reset(ShortcutEntry? entry = null)
    {
        foreach (var e in entry is null ? (IEnumerable<ShortcutEntry>)_entries : [entry])
        {
            ApplyCore(e, e.DefaultGesture);
            // Dropping the override means the default applies on next load.
            _settings?.Current.Shortcuts.Remove(e.Id);
        }
        _settings?.SaveInBackground();
    }

    private void Store(ShortcutEntry e)
    {
        if (_settings is null)
            return;
        // Gestures equal to the default are not stored, so only overrides reach the settings file.
        if (!e.IsCustom)
            _settings.Current.Shortcuts.Remove(e.Id);
        else
            _settings.Current.Shortcuts[e.Id] = Format(e.Gesture);
    }

    private static void ApplyCore(ShortcutEntry e, KeyGesture? gesture)
    {
        e.Gesture = gesture;
        var bindings = e.Owner.InputBindings;
        if (gesture is null)
        {
            // Unbinding removes the binding from its owner; it is re-added if a gesture is
            // assigned later.
            bindings.Remove(e.Binding);
            return;
        }
        e.Binding.Gesture = gesture;
        // Re-adds a binding that an earlier unbind removed.
        if (!bindings.Contains(e.Binding))
            bindings.Add(e.Binding);
    }

    private static readonly KeyGestureConverter s_converter = new();

    public static string Format(KeyGesture? g) =>
        g is null ? string.Empty : s_converter.ConvertToString(null, CultureInfo.InvariantCulture, g) ?? string.Empty;

    /// <summary>"Ctrl+Shift+S" style - the converter writes keys in their neutral English spelling, which
    /// is also the least confusing form to edit.</summary>
    public static string Display(KeyGesture? g)
    {
        if (g is null)
            return string.Empty;
        var parts = Format(g).Split('+');
        // Only the key part is respelled: Ctrl+OemPlus shows as Ctrl+=, and D5 shows as 5.
        parts[^1] = KeyName(g.Key) ?? parts[^1];
        return string.Join("+", parts);
    }

    private static string? KeyName(Key key) => key switch
    {
        >= Key.D0 and <= Key.D9 => ((int)key - (int)Key.D0).ToString(CultureInfo.InvariantCulture),
        Key.OemMinus => "-",
        Key.OemPlus => "=",
        Key.OemComma => ",",
        Key.OemPeriod => ".",
        Key.OemSemicolon => ";",
        Key.OemQuotes => "'",
        Key.OemPipe => "\\",
        Key.OemQuestion => "/",
        Key.OemOpenBrackets => "[",
        Key.OemCloseBrackets => "]",
        Key.OemTilde => "`",
        Key.Add => "Num +",
        Key.Subtract => "Num -",
        Key.Multiply => "Num *",
        Key.Divide => "Num /",
        Key.PageUp => "Page Up",
        Key.PageDown => "Page Down",
        Key.Back => "Backspace",
        Key.Return => "Enter",
        Key.Escape => "Esc",
        _ => null,
    };

    public static KeyGesture? Parse(string text)
    {
        // An unparsable saved string gives null, which applies as unbound.
        try { return s_converter.ConvertFromString(null, CultureInfo.InvariantCulture, text) as KeyGesture; }
        catch (Exception ex) when (ex is NotSupportedException or ArgumentException or FormatException) { return null; }
    }

    /// <summary>The gesture a key-down described, or null when it is a modifier on its own.</summary>
    public static KeyGesture? FromKeyPress(Key key, ModifierKeys modifiers)
    {
        // A lone modifier press is not a complete gesture, so the editor keeps waiting for a real
        // key.
        if (key is Key.None or Key.LeftCtrl or Key.RightCtrl or Key.LeftAlt or Key.RightAlt
            or Key.LeftShift or Key.RightShift or Key.LWin or Key.RWin or Key.System)
            return null;
        // KeyGesture rejects some combinations, such as a letter without modifier; these give null
        // instead of throwing.
        try { return new KeyGesture(key, modifiers); }
        catch (NotSupportedException) { return null; }
    }

    /// <summary>Two stock gestures the wiring layer binds under quieter names.</summary>
    private static readonly Dictionary<string, string> s_names = new(StringComparer.Ordinal)
    {
        ["gesture:Ctrl+F"] = "Find",
        ["gesture:Ctrl+H"] = "Replace",
    };

    /// <summary>Opens the shortcuts editor over the main window for the live registry.</summary>
    public static ICommand ShowDialogCommand { get; } = new RelayCommand(() =>
    {
        var svc = Current; if (svc is null) return;
        var owner = Application.Current?.MainWindow; if (owner is null) return;
        ShortcutsWindow.Show(owner, svc);
    });
}
