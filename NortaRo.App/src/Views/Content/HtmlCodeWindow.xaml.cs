using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Xml;
using NortaRo.App.Services;
using NortaRo.App.ViewModels.Content;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;

namespace NortaRo.App.Views.Content;

/// <summary>
/// The HTML code editor: a small modal over an AvalonEdit with HTML highlighting, line numbers,
/// and the AccentBrush focus treatment. OK applies the code when it can be applied.
/// </summary>
public partial class HtmlCodeWindow : Window
{
    private readonly HtmlCodeEditorViewModel _vm;
    private bool _sync;   // echo guard between the editor and the view model

    public HtmlCodeWindow(HtmlCodeEditorViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        DataContext = vm;
        Title = vm.IsNew ? "Insert HTML Code" : "Edit HTML";

        Editor.Text = vm.Code;
        Editor.Options.ConvertTabsToSpaces = true;
        Editor.Options.IndentationSize = 2;
        Editor.Options.EnableHyperlinks = false;
        Editor.Options.HighlightCurrentLine = true;

        Editor.TextChanged += (_, __) =>
        {
            // Skips the echo when the text change came from OnVmChanged writing the view model's
            // code into the editor.
            if (_sync) return;
            _sync = true;
            _vm.Code = Editor.Text;
            _sync = false;
        };
        vm.PropertyChanged += OnVmChanged;

        // Keyboard focus rings the editor border in the accent brush.
        Editor.TextArea.SetResourceReference(FocusVisualStyleProperty, "KeyboardFocusVisualInset");
        Editor.IsKeyboardFocusWithinChanged += (_, __) => EditorBorder.SetResourceReference(
            BorderBrushProperty, Editor.IsKeyboardFocusWithin ? "AccentBrush" : "InputBorderBrush");
        for (int i = 0; i < Editor.TextArea.LeftMargins.Count; i++)
        {
            var m = Editor.TextArea.LeftMargins[i];
            System.Windows.Automation.AutomationProperties.SetName(m,
                m is LineNumberMargin ? "Line numbers" : "Line number separator");
        }

        WrapBox.Checked += (_, __) => Editor.WordWrap = true;
        WrapBox.Unchecked += (_, __) => Editor.WordWrap = false;

        Loaded += (_, __) =>
        {
            // Set on Loaded because the theme brushes are looked up through this window's
            // resources.
            Editor.SyntaxHighlighting = HtmlHighlighting.For(IsDarkTheme());
            Editor.TextArea.TextView.CurrentLineBackground = new SolidColorBrush(IsDarkTheme()
                ? Color.FromArgb(40, 255, 255, 255) : Color.FromArgb(18, 37, 99, 235));
            Editor.TextArea.TextView.CurrentLineBorder = new Pen(Brushes.Transparent, 0);
            Editor.Focus();
            // Placing the caret at the start after focusing keeps long snippets scrolled to the
            // top.
            Editor.TextArea.Caret.Offset = 0;
        };
        // Unsubscribes so the view model, which may outlive the dialog, stops holding this window.
        Closed += (_, __) => vm.PropertyChanged -= OnVmChanged;
    }

    /// <summary>Shows the editor owned by <c>Application.Current.MainWindow</c>; returns true on OK.</summary>
    public static bool Show(HtmlCodeEditorViewModel vm)
        => new HtmlCodeWindow(vm) { Owner = Application.Current?.MainWindow }.ShowDialog() == true;

    // Reflect an external change to Code into the editor.
    private void OnVmChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Skips the echo of our own write to Code, which would otherwise reset the editor text and
        // caret.
        if (e.PropertyName != nameof(HtmlCodeEditorViewModel.Code) || _sync) return;
        _sync = true;
        Editor.Text = _vm.Code;
        _sync = false;
    }

    /// <summary>True when the active palette's input background is a dark color.</summary>
    private bool IsDarkTheme()
        => TryFindResource("InputBackgroundBrush") is SolidColorBrush sb && HighContrastPalette.IsDark(sb.Color);

    private void OnOk(object sender, RoutedEventArgs e)
    {
        // Leaving DialogResult unset keeps the dialog open when the code cannot be applied.
        if (!_vm.CanApply) return;
        DialogResult = true;
    }
}

/// <summary>The HTML highlighting definition, with the token colors of it and the definitions it
/// references lightened for the dark palette. Falls back to the stock definition when loading fails.</summary>
public static class HtmlHighlighting
{
    /// <summary>The embedded AvalonEdit definitions file per definition name.</summary>
    private static readonly Dictionary<string, string> s_files = new(StringComparer.OrdinalIgnoreCase)
    {
        ["HTML"] = "HTML-Mode.xshd", ["CSS"] = "CSS-Mode.xshd", ["JavaScript"] = "JavaScript-Mode.xshd",
    };

    // The dark definitions are built once; the light theme uses the bundled definition as-is.
    private static IHighlightingDefinition? s_dark;

    /// <summary>The editor's highlighting for the active theme.</summary>
    public static IHighlightingDefinition For(bool dark)
    {
        // The light theme returns the manager's shared definition directly, so it is never
        // lightened or cached here.
        if (!dark) return HighlightingManager.Instance.GetDefinition("HTML");
        try
        {
            // The result is cached only on success; after a caught failure the next dark request
            // tries loading again.
            return s_dark ??= new DarkResolver().Get("HTML");
        }
        catch (Exception ex) when (ex is XmlException or HighlightingDefinitionInvalidException
                                   or InvalidOperationException or ArgumentException)
        {
            return HighlightingManager.Instance.GetDefinition("HTML");
        }
    }

    /// <summary>Mixes each channel 60% toward white; a color already at relative luminance ≥ 0.6 is
    /// left as authored.</summary>
    public static Color Lighten(Color c)
    {
        // For example, a channel of 100 becomes 100 + 155 × 0.6 = 193, and 0 becomes 153; 255
        // stays 255.
        byte Mix(byte v) => (byte)Math.Round(v + (255 - v) * 0.6);
        // Rec. 709 luma weights on the raw byte values, giving a range of 0 to 1.
        double lum = (0.2126 * c.R + 0.7152 * c.G + 0.0722 * c.B) / 255;
        // Alpha is kept, so translucent colors stay translucent after lightening.
        return lum >= 0.6 ? c : Color.FromArgb(c.A, Mix(c.R), Mix(c.G), Mix(c.B));
    }

    /// <summary>Loads the bundled definitions from the embedded XSHDs and lightens their token colors.</summary>
    private sealed class DarkResolver : IHighlightingDefinitionReferenceResolver
    {
        /// <summary>
        /// Caches each lightened definition per resolver, so an HTML file that references CSS and
        /// JavaScript loads each file once.
        /// </summary>
        private readonly Dictionary<string, IHighlightingDefinition> _loaded = new(StringComparer.OrdinalIgnoreCase);

        public IHighlightingDefinition Get(string name) => GetDefinition(name)
            ?? throw new InvalidOperationException($"No {name} highlighting.");

        /// <summary>Resolves a bundled definition from the embedded XSHD, lifted for the dark palette.</summary>
        public IHighlightingDefinition? GetDefinition(string name)
        {
            if (_loaded.TryGetValue(name, out var d)) return d;
            // Names without an embedded file come back unlightened from the shared manager.
            if (!s_files.TryGetValue(name, out var file)) return HighlightingManager.Instance.GetDefinition(name);
            using var stream = typeof(HighlightingManager).Assembly.GetManifestResourceStream(
                "ICSharpCode.AvalonEdit.Highlighting.Resources." + file);
            if (stream is null) return HighlightingManager.Instance.GetDefinition(name);
            using var reader = new XmlTextReader(stream);
            var xshd = HighlightingLoader.LoadXshd(reader);
            // Only named colors are rewritten; a color with no foreground, or one that yields none
            // here, keeps its original brush.
            foreach (var c in xshd.Elements.OfType<XshdColor>())
            {
                var fg = c.Foreground?.GetColor(null);
                if (fg is { } col) c.Foreground = new SimpleHighlightingBrush(Lighten(col));
            }
            // Passing this resolver makes the definitions HTML references resolve through the same
            // lightening path.
            return _loaded[name] = HighlightingLoader.Load(xshd, this);
        }
    }
}
