/*
 * Builds a colour picker entirely in code as a WPF Border whose stack holds a clear button, a
 * saturation/brightness square, hue and transparency sliders, a preview swatch, an entry row and a
 * palette grid. The colour lives in four fields as hue, saturation, brightness and alpha.
 * Dragging, typing, swatch clicks, the eyedropper and Load each write those fields and then call
 * Sync, which pushes them back to every control while the _syncing flag swallows the echoed
 * events. Values reach the host through Committed, and each one committed through Commit is also
 * added to the recents in ColorPickerState. The palette kind and entry format are read from and
 * written to ColorPickerState's static members, so the choice carries across instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>
/// The shared colour-picker UI: spectrum square, hue slider, alpha slider, current
/// swatch, entry fields (Hex / RGB / HSL), eyedropper, theme-aware and custom palettes,
/// and "no fill".
/// </summary>
public sealed class ColorPickerSurface : Border
{
    /// <summary>
    /// A theme change goes through PaletteChanged, which rebuilds the swatches at once if the
    /// surface is visible and otherwise only marks them stale.
    /// </summary>
    public static readonly DependencyProperty ThemeProperty = DependencyProperty.Register(
        nameof(Theme), typeof(Theme), typeof(ColorPickerSurface),
        new PropertyMetadata(null, (d, _) => ((ColorPickerSurface)d).PaletteChanged()));
    /// <summary>The course theme, used for theme colour swatches and <c>@role</c> refs.</summary>
    public Theme? Theme { get => (Theme?)GetValue(ThemeProperty); set => SetValue(ThemeProperty, value); }

    /// <summary>
    /// Toggling this shows or hides the transparency row and rewrites the entries, because the hex
    /// text and preview read AllowAlpha.
    /// </summary>
    public static readonly DependencyProperty AllowAlphaProperty = DependencyProperty.Register(
        nameof(AllowAlpha), typeof(bool), typeof(ColorPickerSurface),
        new PropertyMetadata(false, (d, _) => ((ColorPickerSurface)d).UpdateAlphaVisibility()));
    /// <summary>Whether the transparency slider and entry are shown.</summary>
    public bool AllowAlpha { get => (bool)GetValue(AllowAlphaProperty); set => SetValue(AllowAlphaProperty, value); }

    public static readonly DependencyProperty NoneTextProperty = DependencyProperty.Register(
        nameof(NoneText), typeof(string), typeof(ColorPickerSurface),
        new PropertyMetadata(null, (d, e) =>
        {
            // A null label hides the button; any other value shows it, including an empty string.
            var p = (ColorPickerSurface)d;
            p._noneButton.Content = e.NewValue;
            p._noneButton.Visibility = e.NewValue is null ? Visibility.Collapsed : Visibility.Visible;
        }));
    /// <summary>Shows a "clear the colour" entry at the top with this label (e.g. No fill, Clear).</summary>
    public string? NoneText { get => (string?)GetValue(NoneTextProperty); set => SetValue(NoneTextProperty, value); }

    /// <summary>Raised with the chosen value ("" for none); the bool is "close the host".</summary>
    public event Action<string, bool>? Committed;
    /// <summary>Raised when the user dismisses from inside the surface (Escape).</summary>
    public event Action? Dismissed;
    /// <summary>The eyedropper window opens/closes — hosts close their chrome around it.</summary>
    public event Action<bool>? PickingChanged;

    readonly ColorSquare _square;
    readonly ColorSlider _hue;
    readonly ColorSlider _alphaSlider;
    readonly Border _current;
    readonly Border _currentFill;
    readonly ComboBox _format;
    readonly TextBox _hex;
    readonly TextBox[] _triple;
    readonly TextBox _alphaBox;
    readonly DockPanel _alphaRow;
    readonly ComboBox _paletteCombo;
    readonly Panel _paletteHost;
    readonly Grid _entryRow;
    readonly UniformGrid _tripleHost;
    readonly Button _noneButton;

    const double FullyOpaque = 1.0;
    /// <summary>
    /// Hue is in degrees from 0 to 360; saturation, brightness and alpha run from 0 to 1. The
    /// picker starts at hue 0 with full saturation, full brightness and full opacity.
    /// </summary>
    double _h, _s = 1, _v = 1, _a = 1;
    /// <summary>
    /// True while Sync or UpdateEntries write into the controls, so the change and focus events
    /// those writes raise do not loop back into FromControls or CommitEntries.
    /// </summary>
    bool _syncing;
    string? _original;
    bool _paletteStale;   // theme/user colours changed while hidden — rebuild when shown

    public ColorPickerSurface()
    {
        _square = new ColorSquare();
        _hue = new ColorSlider(isHue: true);
        _alphaSlider = new ColorSlider(isHue: false);
        _current = new Border { Width = 28, Height = 28, BorderThickness = new Thickness(1),
            BorderBrush = Brushes.Gray, Margin = new Thickness(0, 0, 8, 0) };
        _currentFill = new Border();
        _format = new ComboBox { Width = 64, ItemsSource = new[] { "RGB", "Hex", "HSL" }, Margin = new Thickness(4, 0, 4, 0) };
        _hex = new TextBox { MaxLength = 9, VerticalContentAlignment = VerticalAlignment.Center };
        _triple = [new TextBox(), new TextBox(), new TextBox()];
        _alphaBox = new TextBox { Width = 48, ToolTip = "Transparency %", Margin = new Thickness(6, 0, 0, 0) };
        _alphaRow = new DockPanel
        {
            Margin = new Thickness(0, 6, 0, 0),
            LastChildFill = true
        };
        _paletteCombo = new ComboBox
        {
            ItemsSource = new[] { "Theme Colors", "Project Colors", "Standard Colors", "Recent Colors" },
            Margin = new Thickness(0, 8, 0, 4)
        };
        _paletteHost = new StackPanel();
        _entryRow = new Grid { Margin = new Thickness(0, 8, 0, 0) };
        _tripleHost = new UniformGrid { Columns = 3 };
        _noneButton = new Button { HorizontalAlignment = HorizontalAlignment.Left,
            Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 0, 0, 6) };

        // 276 wide less 8 padding on each side leaves 260, which holds the 256-wide swatch
        // WrapPanel built in BuildPalette.
        Width = 276;
        Padding = new Thickness(8);
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        KeyboardNavigation.SetTabNavigation(this, KeyboardNavigationMode.Continue);

        var stack = new StackPanel();

        // "No colour" — at the top, and the host closes on it
        _noneButton.Visibility = Visibility.Collapsed;
        // The empty string is the "none" value, and true asks the host to close.
        _noneButton.Click += (_, _) => Committed?.Invoke(string.Empty, true);
        stack.Children.Add(_noneButton);

        stack.Children.Add(_square);

        _currentFill.Background = Brushes.White;
        _current.Child = _currentFill;
        // The checker sits behind the fill, so a translucent current colour shows the pattern
        // through it.
        _current.Background = ColorSlider.Checker;
        var rightColumn = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        rightColumn.Children.Add(_hue);
        var huePreview = new DockPanel { Margin = new Thickness(0, 6, 0, 0) };
        DockPanel.SetDock(_current, Dock.Left);
        huePreview.Children.Add(_current);
        huePreview.Children.Add(rightColumn);   // fills the rest — hue + transparency stretch to align
        stack.Children.Add(huePreview);

        DockPanel.SetDock(_alphaBox, Dock.Right);
        _alphaRow.Children.Add(_alphaBox);
        _alphaRow.Children.Add(_alphaSlider);
        rightColumn.Children.Add(_alphaRow);
        _alphaRow.Margin = new Thickness(0, 6, 0, 0);

        var eyedrop = IconButton(EyedropperGlyph, "Pick a color from the screen");
        AutomationProperties.SetName(eyedrop, "Eyedropper");
        eyedrop.Click += (_, _) => Eyedrop();
        // Restored before the SelectionChanged handler is attached below, so this assignment
        // neither writes back to the shared state nor refreshes the entries.
        _format.SelectedIndex = ColorPickerState.Format;
        AutomationProperties.SetName(_format, "Value format");
        AutomationProperties.SetName(_hex, "Hex value");
        AutomationProperties.SetName(_alphaBox, "Transparency percent");
        for (int c = 0; c < 3; c++) AutomationProperties.SetName(_triple[c], $"Component {c + 1}");
        var add = IconButton(PlusGlyph, "Add this color to the project palette");
        AutomationProperties.SetName(add, "Add to project colors");
        // The colour is stored without alpha, and the palette is rebuilt so a visible project
        // palette shows the new swatch at once.
        add.Click += (_, _) => { ColorPickerState.AddUserColor(CurrentString(withAlpha: false)); BuildPalette(); };

        // [eyedropper][format][#RRGGBB or three components][+]
        _entryRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        // The column layout is eyedropper (column 0 by default), format, a star column shared by
        // the hex box and the three-box grid, and the add button. UpdateEntryVisibility keeps only
        // one of the shared pair visible.
        _entryRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _entryRow.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        _entryRow.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        _format.Margin = new Thickness(6, 0, 6, 0);
        _format.VerticalAlignment = VerticalAlignment.Center;
        for (int c = 0; c < 3; c++)
        {
            _triple[c].Margin = new Thickness(c == 0 ? 0 : 3, 0, 0, 0);
            _tripleHost.Children.Add(_triple[c]);
        }
        Grid.SetColumn(_format, 1);
        Grid.SetColumn(_hex, 2);
        Grid.SetColumn(_tripleHost, 2);
        Grid.SetColumn(add, 3);
        add.Margin = new Thickness(6, 0, 0, 0);
        foreach (var child in (UIElement[])[eyedrop, _format, _hex, _tripleHost, add]) _entryRow.Children.Add(child);
        stack.Children.Add(_entryRow);

        stack.Children.Add(_paletteCombo);
        stack.Children.Add(_paletteHost);
        Child = stack;
        // This is also set before its handler is attached, so restoring the stored palette does
        // not trigger a rebuild here.
        _paletteCombo.SelectedIndex = (int)ColorPickerState.Palette;
        _paletteCombo.SelectionChanged += (_, _) =>
        {
            // Math.Max maps a cleared selection of -1 to the first palette rather than casting -1
            // to the enum.
            ColorPickerState.Palette = (ColorPaletteKind)Math.Max(0, _paletteCombo.SelectedIndex);
            BuildPalette();
        };
        _format.SelectionChanged += (_, _) =>
        {
            ColorPickerState.Format = Math.Max(0, _format.SelectedIndex);
            UpdateEntryVisibility();
            UpdateEntries();
        };

        // Changed only refreshes the display. Completed also commits, so the host is notified once
        // per gesture rather than on every move.
        _square.Changed += (_, _) => FromControls(false);
        _square.Completed += (_, _) => FromControls(true);
        _hue.Changed += (_, _) => FromControls(false);
        _hue.Completed += (_, _) => FromControls(true);
        _alphaSlider.Changed += (_, _) => FromControls(false);
        _alphaSlider.Completed += (_, _) => FromControls(true);

        foreach (var entry in (TextBox[])[_hex, _alphaBox, _triple[0], _triple[1], _triple[2]])
        {
            // Return parses and commits. Losing focus parses and redisplays without raising
            // Committed.
            entry.KeyDown += (_, e) => { if (e.Key == Key.Return) { CommitEntries(true); e.Handled = true; } };
            entry.LostKeyboardFocus += (_, _) => CommitEntries(false);
        }

        // PreviewKeyDown tunnels, so Escape is seen here before a focused text box or combo box
        // can handle it.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { Dismissed?.Invoke(); e.Handled = true; }
        };

        UpdateEntryVisibility();
        UpdateAlphaVisibility();
        BuildPalette();
        // A rebuild skipped while hidden happens the next time the surface becomes visible.
        IsVisibleChanged += (_, e) => { if (e.NewValue is true && _paletteStale) BuildPalette(); };
        Sync();
    }

    /// <summary>Reads a value into the pickers — hue run and all.</summary>
    public void Load(string value)
    {
        _original = value;
        // A theme reference is first resolved through Theme. With no theme, the raw text is
        // parsed. If parsing fails, the previous hue, saturation and brightness stay and only
        // alpha is reset to opaque.
        if (ColorValue.TryParse(Theme?.ResolveColor(value) ?? value, out byte r, out byte g, out byte b, out byte a))
        {
            var (hue, sat, bri) = ColorMath.ToHsv(r, g, b);
            _h = hue; _s = sat; _v = bri;
            // A parsed alpha of 0 loads as fully opaque rather than invisible. Any other value
            // scales linearly, so 128 gives about 0.502.
            _a = a == 0 ? 1 : a / 255.0;
            // greys keep the hue slider's position
            if (sat <= 0 && _hue.Position > 0) _h = _hue.Position * 360.0;
        }
        else _a = 1;
        Sync();
    }

    /// <summary>The current value as "#RRGGBB" or "#RRGGBBAA".</summary>
    public string CurrentColor => CurrentString(AllowAlpha);

    /// <summary>Pushes an RGB colour into the current one (eyedropper, palette).</summary>
    public void SetRgb(byte r, byte g, byte b, byte a = 255, bool commit = true)
    {
        var (h, s, v) = ColorMath.ToHsv(r, g, b);
        // keep hue continuity when desaturating (max=min would drop it to 0)
        _h = s <= 0 ? _h : h;
        _s = s; _v = v; _a = a / 255.0;
        Sync();
        // close: false tells the host to stay open. The eyedropper and palette still commit
        // immediately.
        if (commit) Commit(close: false);
    }

    string CurrentString(bool withAlpha)
    {
        var (r, g, b) = ColorMath.FromHsv(_h, _s, _v);
        // Alpha is rounded to a byte. For example, _a of 0.5 gives 127.5, which Math.Round's
        // round-half-to-even turns into 128. Without alpha, 255 is passed.
        return ColorValue.Format(r, g, b, withAlpha ? (byte)Math.Round(_a * 255) : (byte)255);
    }

    void FromControls(bool commit)
    {
        // Without this guard, each position that Sync writes into a slider would re-enter here and
        // rebuild the state from rounded control values.
        if (_syncing) return;
        _h = _hue.Position * 360;
        _s = _square.Saturation;
        _v = _square.Brightness;
        // With alpha hidden, the slider is ignored and _a keeps whatever Load or SetRgb last set.
        if (AllowAlpha) _a = _alphaSlider.Position;
        Sync();
        if (commit) Commit(close: false);
    }

    void Commit(bool close)
    {
        var value = CurrentString(AllowAlpha);
        // Every commit, including the end of each slider drag, lands in the recent list before the
        // host hears of it.
        ColorPickerState.AddRecent(value);
        Committed?.Invoke(value, close);
    }

    // ── Entries ───────────────────────────────────────────────────────────

    void Sync()
    {
        // The flag is raised for the whole update, covering the square, the sliders, the preview
        // and the entries, and is lowered only at the end.
        _syncing = true;
        _square.Hue = _h;
        _square.Saturation = _s;
        _square.Brightness = _v;
        // The hue slider works in the 0 to 1 range, so 270 degrees becomes position 0.75.
        _hue.Position = _h / 360.0;
        var (r, g, b) = ColorMath.FromHsv(_h, _s, _v);
        _alphaSlider.BaseColor = Color.FromRgb(r, g, b);
        _alphaSlider.Position = _a;
        // The preview shows transparency only when alpha is allowed, matching what Commit will
        // send.
        _currentFill.Background = new SolidColorBrush(Color.FromArgb(
            AllowAlpha ? (byte)Math.Round(_a * 255) : (byte)255, r, g, b));
        UpdateEntries();
        _syncing = false;
    }

    /// <summary>Re-reads every entry control from the current colour.</summary>
    void UpdateEntries()
    {
        // The previous flag value is saved and restored rather than cleared, because Sync calls
        // this while already syncing and must keep its own guard up afterwards.
        bool prev = _syncing;
        _syncing = true;
        var (r, g, b) = ColorMath.FromHsv(_h, _s, _v);
        _hex.Text = CurrentString(AllowAlpha);
        // Index 0 is RGB and index 2 is HSL. For Hex, the three boxes are left as they are, since
        // they are hidden.
        if (_format.SelectedIndex == 0)
        {
            _triple[0].Text = r.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _triple[1].Text = g.ToString(System.Globalization.CultureInfo.InvariantCulture);
            _triple[2].Text = b.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        else if (_format.SelectedIndex == 2)
        {
            var (hh, ss, ll) = ColorMath.ToHsl(r, g, b);
            _triple[0].Text = Math.Round(hh).ToString(System.Globalization.CultureInfo.InvariantCulture);
            // Saturation and lightness are shown as whole percentages, so 0.456 becomes 46.
            _triple[1].Text = Math.Round(ss * 100).ToString(System.Globalization.CultureInfo.InvariantCulture);
            _triple[2].Text = Math.Round(ll * 100).ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
        // The box shows transparency, not opacity. For example, _a of 0.75 is displayed as "25%".
        _alphaBox.Text = Math.Round((1 - _a) * 100).ToString(System.Globalization.CultureInfo.InvariantCulture) + "%";
        _syncing = prev;
    }

    public void CommitEntries(bool commit = true)
    {
        // Focus loss caused by a Sync rewrite must not parse the boxes back in half-updated form.
        if (_syncing) return;
        int format = _format.SelectedIndex;
        byte r, g, b;
        bool hexAlpha = false;
        if (format == 1)
        {
            string text = _hex.Text.Trim();
            // A missing leading '#' is added, so "ff8800" parses as "#ff8800".
            if (text.Length > 0 && text[0] != '#') text = "#" + text;
            // Unparsable hex text is replaced by the current colour instead of being left in the
            // box.
            if (!ColorValue.TryParse(text, out r, out g, out b, out byte a)) { UpdateEntries(); return; }
            // Lengths 9 and 5 are the forms that carry an alpha pair or digit.
            if (text.Length is 9 or 5)
            {
                // Alpha typed into the hex field takes precedence over the transparency box.
                hexAlpha = !string.Equals(text, CurrentString(true), StringComparison.OrdinalIgnoreCase);
                _a = a / 255.0;
            }
        }
        else if (double.TryParse(_triple[0].Text, System.Globalization.NumberStyles.Float,
                     System.Globalization.CultureInfo.InvariantCulture, out double x) &&
                 double.TryParse(_triple[1].Text.TrimEnd('%'), System.Globalization.NumberStyles.Float,
                     System.Globalization.CultureInfo.InvariantCulture, out double y) &&
                 double.TryParse(_triple[2].Text.TrimEnd('%'), System.Globalization.NumberStyles.Float,
                     System.Globalization.CultureInfo.InvariantCulture, out double z))
        {
            if (format == 0)
            {
                // Values are clamped and then truncated, so 300 becomes 255 and 12.7 becomes 12.
                r = (byte)Math.Clamp(x, 0, 255);
                g = (byte)Math.Clamp(y, 0, 255);
                b = (byte)Math.Clamp(z, 0, 255);
            }
            else
                (r, g, b) = ColorMath.FromHsl(x, y / 100.0, z / 100.0);
        }
        else { UpdateEntries(); return; }

        // The percentage is inverted into opacity, so "25%" gives _a 0.75. Values outside 0 to 100
        // are clamped first.
        if (AllowAlpha && !hexAlpha && double.TryParse(_alphaBox.Text.TrimEnd('%'),
                System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double pct))
            _a = 1 - Math.Clamp(pct, 0, 100) / 100.0;
        var (h, s, v) = ColorMath.ToHsv(r, g, b);
        _h = s <= 0 ? _h : h;       // keep the hue run when the type desaturated it
        _s = s; _v = v;
        Sync();
        if (commit) Commit(close: false);   // a Tab over a field must not paint along the way
    }

    void UpdateEntryVisibility()
    {
        // Only the Hex format uses the single text box. RGB and HSL share the three-box grid in
        // the same column.
        bool hex = _format.SelectedIndex == 1;
        _hex.Visibility = hex ? Visibility.Visible : Visibility.Collapsed;
        _tripleHost.Visibility = hex ? Visibility.Collapsed : Visibility.Visible;
    }

    void UpdateAlphaVisibility()
    {
        _alphaRow.Visibility = AllowAlpha ? Visibility.Visible : Visibility.Collapsed;
        // The guard keeps this from writing into entries that do not exist yet.
        if (_hex is not null) UpdateEntries();
    }

    // ── Eyedropper ────────────────────────────────────────────────────────

    void Eyedrop()
    {
        // Hosts are told before the modal window opens. The finally block tells them it closed,
        // even if the dialog throws.
        PickingChanged?.Invoke(true);
        Color? picked;
        try
        {
            var dropper = new EyedropperWindow();
            dropper.ShowDialog();
            picked = dropper.Result;
        }
        finally
        {
            PickingChanged?.Invoke(false);
        }
        // A cancelled pick leaves the colour unchanged.
        if (picked is { } c)
            SetRgb(c.R, c.G, c.B, AllowAlpha ? (byte)Math.Round(_a * 255) : (byte)255);
    }

    // ── Theme palettes ─────────────────────────────────────────────────────

    static readonly string[] s_standard =
        ["#C00000", "#FF0000", "#FFC000", "#FFFF00", "#92D050", "#00B050",
         "#00B0F0", "#0070C0", "#002060", "#7030A0"];
    static readonly string[] s_extraHues = ["#E11D48", "#EA580C", "#CA8A04", "#16A34A", "#0D9488", "#0284C7", "#9333EA"];

    /// <summary>The theme grid: 16 hues across, grayscale first, three tints over two shades.</summary>
    public static IReadOnlyList<(string Value, string Display, string Tip)> ThemeGrid(Theme theme)
    {
        // With no theme, there is no resolver, and every role swatch falls back to a mid-grey
        // display.
        var resolver = theme is null ? null : NortaRo.Core.Theming.ThemeView.ResolverOf(theme);
        // role colours first, then — when the theme has fewer than 16 — the extras, so the
        // grid always shares roles across all three tinting rows
        string[] bases = [.. Theme.ColorNames, "success", "warning", "error", "info"];
        var hues = new List<(string Value, string Display, string Tip, string? Ramp)>();
        foreach (string name in bases) hues.Add(("@" + name, resolver?.ResolveColor("@" + name) ?? "#808080", name, name));
        // The extras pad the row to 16. With 12 bases, for example, 4 extras are added. With 16 or
        // more, Take receives zero or a negative count and adds none.
        foreach (string extra in s_extraHues.Take(16 - bases.Length)) hues.Add((extra, extra, extra, null));
        var grid = new List<(string, string, string)>();
        // The first row holds each base hue unchanged. Role swatches keep their "@name" reference
        // as the value.
        foreach (var (value, display, tip, _) in hues) grid.Add((value, display, tip));   // the bare hue, not its ramp
        int[] steps = [80, 60, 40, -25, -50];                                     // above, below
        // Each step adds one full row with one swatch per hue, so 16 hues give 6 rows of 16, which
        // is 96 swatches.
        for (int i = 0; i < steps.Length; i++)
            foreach (var (_, display, tip, ramp) in hues)
            {
                // For example, a label reads "warning darker 25%".
                string label = $"{tip} {(steps[i] > 0 ? "lighter" : "darker")} {Math.Abs(steps[i])}%";
                if (ramp is not null)
                {
                    // Role swatches keep a ramp reference as their value, which Load later
                    // resolves through the theme. Only the displayed colour is resolved here.
                    string value = NortaRo.Core.Theming.ThemeColorRef.Ramp(ramp, steps[i]).ToString();
                    grid.Add((value, resolver?.ResolveColor(value) ?? display, label));
                }
                else
                {
                    // Extra hues have no ramp, so they are shaded directly by the row's entry in
                    // ColorMath.ShadeRamp and stored as a plain hex value.
                    ColorValue.TryParse(display, out byte r, out byte g, out byte b, out _);
                    var (sr, sg, sb) = ColorMath.Shade(r, g, b, ColorMath.ShadeRamp[i]);
                    string value = ColorValue.Format(sr, sg, sb, 255);
                    grid.Add((value, value, label));
                }
            }
        return grid;
    }

    /// <summary>Project colours: the greyscale run, user swatches, document colours.</summary>
    public static IReadOnlyList<string> ProjectPalette()
    {
        var list = new List<string>();
        // Sixteen greys span black to white in even steps: i = 0 gives 0, i = 1 gives 17 and i =
        // 15 gives 255.
        for (int i = 0; i < 16; i++)
        {
            byte v = (byte)Math.Round(i * 255.0 / 15);
            list.Add(ColorValue.Format(v, v, v, 255));
        }
        foreach (var line in ColorPickerState.UserColors) Add(line);
        if (ColorPickerState.ProjectColorsProvider is { } provider)
            foreach (var line in provider()) Add(line);
        return list;

        void Add(string c)
        {
            // Only literal colours are kept. Theme references starting with '@' and blank lines
            // are dropped.
            if (string.IsNullOrWhiteSpace(c) || c.StartsWith('@')) return;      // raw refs only
            // Text that fails to parse is skipped, as is anything with zero alpha.
            if (!ColorValue.TryParse(c, out byte r, out byte g, out byte b, out byte a) || a == 0) return;
            string formatted = ColorValue.Format(r, g, b, a);
            // Entries are deduplicated case-insensitively after formatting, against the greys and
            // earlier entries, so "#fff" and "#FFFFFF" can collapse into one.
            if (!list.Contains(formatted, StringComparer.OrdinalIgnoreCase)) list.Add(formatted);
        }
    }

    void PaletteChanged()
    {
        // Rebuilding while hidden is wasted work, so the rebuild is deferred until the surface
        // becomes visible.
        if (IsVisible)
        {
            BuildPalette();
            return;
        }
        _paletteStale = true;
    }

    /// <summary>Fills the swatch grid for the selected palette.</summary>
    void BuildPalette()
    {
        // The stale flag is cleared first, so any later change marks it again.
        _paletteStale = false;
        // The guard keeps this from running before the palette host exists.
        if (_paletteHost is null) return;
        _paletteHost.Children.Clear();
        var kind = ColorPickerState.Palette;
        // The combo is brought back in line with the shared palette kind, which may have changed
        // elsewhere since this surface last built.
        if (_paletteCombo.SelectedIndex != (int)kind) _paletteCombo.SelectedIndex = (int)kind;

        var grid = new WrapPanel { Width = 256, HorizontalAlignment = HorizontalAlignment.Left };
        // Contained directional navigation keeps the arrow keys cycling within the swatches
        // instead of leaving the grid.
        KeyboardNavigation.SetDirectionalNavigation(grid, KeyboardNavigationMode.Contained);
        KeyboardNavigation.SetTabNavigation(grid, KeyboardNavigationMode.Once);   // one Tab lands in the grid
        switch (kind)
        {
            case ColorPaletteKind.Theme:
                // A null theme still produces grey role swatches through ThemeGrid's fallback.
                foreach (var (value, display, tip) in ThemeGrid(Theme!))
                    grid.Children.Add(Swatch(value, display, tip, 14, 14));
                break;
            case ColorPaletteKind.Project:
                // At most 48 swatches are shown, which is three rows of 16 at 14 plus 2 margin in
                // a 256-wide grid.
                foreach (string line in ProjectPalette().Take(48))
                    grid.Children.Add(Swatch(line, line, line, 14, 14));
                break;
            case ColorPaletteKind.Standard:
                // Standard swatches are larger. At 22 plus 2 margin, all 10 fit in one 240-wide
                // row.
                foreach (string line in s_standard) grid.Children.Add(Swatch(line, line, line, 22, 22));
                break;
            default:
                // With no recents, only the message is shown. The empty grid is then skipped
                // below.
                if (ColorPickerState.Recent.Count == 0)
                    _paletteHost.Children.Add(new TextBlock { Text = "No recent colors yet.",
                        Opacity = 0.7, Margin = new Thickness(0, 4, 0, 4) });
                foreach (string line in ColorPickerState.Recent) grid.Children.Add(Swatch(line, line, line, 14, 14));
                break;
        }
        // An empty WrapPanel is not added, so the empty-recent case shows just its text.
        if (grid.Children.Count > 0) _paletteHost.Children.Add(grid);
    }

    static Button IconButton(string pathData, string tip)
    {
        var path = new Path { Data = Geometry.Parse(pathData), Width = 16, Height = 16,
            Stretch = Stretch.Uniform, VerticalAlignment = VerticalAlignment.Center,
            HorizontalAlignment = HorizontalAlignment.Center };
        // The glyph's fill is bound to the enclosing Button's Foreground, so the icon follows the
        // button's text colour.
        path.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding("Foreground")
        { RelativeSource = new System.Windows.Data.RelativeSource(
            System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(Button), 1) });
        var button = new Button { Content = path, Width = 28, Height = 26, Padding = new Thickness(0), ToolTip = tip };
        AutomationProperties.SetName(button, tip);
        return button;
    }

    const string EyedropperGlyph =
        "M11.5,1.5 L14.5,4.5 L12.2,6.8 L12.9,7.5 L11.5,8.9 L10.8,8.2 L5.6,13.4 L2.2,14 L2.8,10.6 L8,5.4 L7.3,4.7 L8.7,3.3 L9.2,3.8 Z";
    const string PlusGlyph = "M7,2 L9,2 L9,7 L14,7 L14,9 L9,9 L9,14 L7,14 L7,9 L2,9 L2,7 L7,7 Z";

    // a template, so the swatch draws only its fill and a border that lights up on hover and focus
    static readonly ControlTemplate s_swatchTemplate = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
        """
        <ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'>
          <Border x:Name='b' xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'
                  Background='{TemplateBinding Background}' BorderBrush='#46000000' BorderThickness='1'/>
          <ControlTemplate.Triggers>
            <Trigger Property='IsMouseOver' Value='True'>
              <Setter TargetName='b' Property='BorderBrush' Value='DodgerBlue'/>
              <Setter TargetName='b' Property='BorderThickness' Value='2'/>
            </Trigger>
            <Trigger Property='IsFocused' Value='True'>
              <Setter TargetName='b' Property='BorderBrush' Value='DodgerBlue'/>
              <Setter TargetName='b' Property='BorderThickness' Value='2'/>
            </Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
        """);

    /// <summary>
    /// The display string decides how the swatch looks, while value is what gets loaded and
    /// committed. Theme swatches use a reference as value and a resolved colour as display.
    /// </summary>
    Button Swatch(string value, string display, string tip, double width, double height)
    {
        // An unparsable display string yields a transparent swatch, drawn over the checker below.
        var color = NortaRo.Wpf.Rendering.WpfColors.ToColor(display) ?? Colors.Transparent;
        var button = new Button { Width = width, Height = height, Margin = new Thickness(1),
            Padding = new Thickness(0), Template = s_swatchTemplate,
            ToolTip = tip, Cursor = Cursors.Hand };
        // semi-transparent swatches are drawn over a checker
        Brush fill;
        // Only fully opaque colours get a plain brush.
        if (color.A >= 0xFF)
            fill = new SolidColorBrush(color);
        else
        {
            // Both layers fill the same unit rectangle, and the DrawingBrush stretches them over
            // the whole button.
            var layers = new DrawingGroup();
            layers.Children.Add(new GeometryDrawing(ColorSlider.Checker, null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
            layers.Children.Add(new GeometryDrawing(new SolidColorBrush(color), null, new RectangleGeometry(new Rect(0, 0, 1, 1))));
            fill = new DrawingBrush(layers);
        }
        button.Background = fill;
        AutomationProperties.SetName(button, tip + " " + value);
        // The value is also stored in Tag.
        button.Tag = value;
        button.Click += (_, _) =>
        {
            // A swatch click loads the value into the pickers, records it as recent, and asks the
            // host to close, unlike slider and entry commits.
            Load(value);
            ColorPickerState.AddRecent(value);
            Committed?.Invoke(value, true);
        };
        return button;
    }
}
