/*
 * Builds a floating formatting bar whose combo boxes and buttons turn user actions into run-format
 * or paragraph-format calls on an ITextEditTarget. After each such call, Refresh reads the
 * target's SelectionFormat back into the controls so their checked and selected states match the
 * text. Refresh raises _updating while it writes, so the SelectionChanged handlers on the font and
 * size boxes don't send its own changes back to the target. Theme is passed straight through to
 * the color palette, which also resolves the brush for the strip under the font-color letter.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using NortaRo.Core.Model;
using NortaRo.Wpf.Editing;
using NortaRo.Wpf.Rendering;

namespace NortaRo.Wpf.Controls
{
    /// <summary>
    /// Floating text format toolbar: a font row (font, size, size +/-) above a character row
    /// (bold / italic / underline, font color with a palette popup, list styles, alignment).
    /// </summary>
    public sealed class MiniToolbar : Border
    {
        /// <summary>
        /// In device-independent units: a 24-unit button with 2 units of padding on each side
        /// leaves 20 units, so the 16-unit icon fits without scaling.
        /// </summary>
        private const double ButtonSize = 24, IconSize = 16;

        private readonly ITextEditTarget _target;
        private readonly Border _shadow, _panel;
        private readonly ComboBox _font, _size;
        private readonly ToggleButton _bold, _italic, _underline;
        private readonly ToggleButton[] _align;
        private readonly Rectangle _colorBar;     // the letter strip in the font-color button
        private readonly Popup _colorPopup;       // anchored under the font-color button
        private readonly ColorPalette _palette;
        /// <summary>
        /// True only while Refresh is writing control state; the combo box handlers check it to
        /// skip applying formats.
        /// </summary>
        private bool _updating;

        // Fixed point sizes offered in the size box.
        private static readonly double[] s_sizes = { 8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 28, 32, 36, 44, 54, 72 };

        public MiniToolbar(ITextEditTarget target)
        {
            _target = target;
            UseLayoutRounding = true;
            SnapsToDevicePixels = true;
            // These inherited text settings give every child control the system message font and
            // size; Display formatting mode snaps small text to pixels.
            TextElement.SetFontSize(this, SystemFonts.MessageFontSize);
            TextElement.SetFontFamily(this, SystemFonts.MessageFontFamily);
            TextOptions.SetTextFormattingMode(this, TextFormattingMode.Display);
            AutomationProperties.SetName(this, "Text formatting");

            _font = new ComboBox { Width = 132, IsEditable = false, ToolTip = "Font" };
            // Editable so sizes outside s_sizes can be typed; they are applied only when Return is
            // pressed (see the PreviewKeyDown handler).
            _size = new ComboBox { Width = 58, IsEditable = true, ItemsSource = s_sizes, ToolTip = "Font size", Margin = new Thickness(3, 0, 0, 0) };

            // Firebrick is only the starting fill; from then on the strip changes only when a
            // palette color is picked, because Refresh never touches it.
            _colorBar = new Rectangle { Height = 3, Margin = new Thickness(2, 0, 2, 0), Fill = Brushes.Firebrick, VerticalAlignment = VerticalAlignment.Bottom };
            // None = inherit.
            _palette = new ColorPalette { NoneText = "Automatic" };

            // A shadow layer behind the panel; both share the pane background.
            DropShadowEffect shadowEffect = new DropShadowEffect { BlurRadius = 8, ShadowDepth = 2, Opacity = 0.30 };

            // The shadow sits in a separate border so the effect is kept off the panel and its
            // controls. It ignores hit tests, so clicks reach the panel above it.
            _shadow = new Border
            {
                CornerRadius = new CornerRadius(4),
                IsHitTestVisible = false,
                Effect = shadowEffect
            };
            _shadow.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");

            _panel = new Border { CornerRadius = new CornerRadius(4), BorderThickness = new Thickness(1), Padding = new Thickness(4) };
            _panel.SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");
            _panel.SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");

            // Items are plain family-name strings sorted case-insensitively. Refresh selects by
            // string equality, so a family name not in this list leaves the box with no selection.
            _font.ItemsSource = Fonts.SystemFontFamilies.Select(f => f.Source).OrderBy(n => n, StringComparer.CurrentCultureIgnoreCase).ToList();
            AutomationProperties.SetName(_font, "Font");
            AutomationProperties.SetName(_size, "Font size");
            // Both handlers do nothing while _updating is set, which stops Refresh from
            // re-applying the format it has just read.
            _font.SelectionChanged += (_, _) => { if (!_updating && _font.SelectedItem is string f) Apply(new RunFormat { FontFamily = f }); };
            _size.SelectionChanged += (_, _) => { if (!_updating && _size.SelectedItem is double d) Apply(new RunFormat { FontSize = d }); };
            // The parse uses the current culture. Typing "13" and pressing Return applies 13 even
            // though it isn't in the list. Text that doesn't parse, or a value of zero or less, is
            // ignored and the key is left unhandled.
            _size.PreviewKeyDown += (_, e) => { if (e.Key == Key.Return && double.TryParse(_size.Text, out double d) && d > 0) { Apply(new RunFormat { FontSize = d }); e.Handled = true; } };

            var fontRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Children = {
                    _font, _size,
                    IconButton("Icon.FontSizeUp", "Increase font size", () => Apply(new RunFormat { FontSizeStep = 1 })),
                    IconButton("Icon.FontSizeDown", "Decrease font size", () => Apply(new RunFormat { FontSizeStep = -1 })),
                }
            };

            // The Click event fires after the toggle has flipped IsChecked, so the lambda sends
            // the new state.
            _bold = Toggle("Icon.Bold", "Bold (Ctrl+B)", () => Apply(new RunFormat { Bold = _bold.IsChecked == true }));
            _italic = Toggle("Icon.Italic", "Italic (Ctrl+I)", () => Apply(new RunFormat { Italic = _italic.IsChecked == true }));
            _underline = Toggle("Icon.Underline", "Underline (Ctrl+U)", () => Apply(new RunFormat { Underline = _underline.IsChecked == true }));

            // The font-color button shows the picked color in a bar under the letter.
            var fontColorButton = IconButton("Icon.FontColor", "Font color", () => _colorPopup.IsOpen = !_colorPopup.IsOpen);
            var byContent = new Grid();
            // The icon Image has to be removed from the button's Content before it can be added to
            // the grid, because an element can have only one parent.
            UIElement colorIcon = (UIElement)fontColorButton.Content!;
            fontColorButton.Content = null;
            byContent.Children.Add(colorIcon);
            byContent.Children.Add(_colorBar);
            fontColorButton.Content = byContent;

            // StaysOpen = false closes the palette on any click outside it. The palette button
            // only flips IsOpen.
            _colorPopup = new Popup
            {
                PlacementTarget = fontColorButton,
                Placement = PlacementMode.Bottom,
                StaysOpen = false,
                AllowsTransparency = true
            };
            _colorPopup.Child = new Border { Child = _palette, BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(4), Margin = new Thickness(0, 2, 6, 6) };
            ((Border)_colorPopup.Child).SetResourceReference(Border.BackgroundProperty, "PaneBackgroundBrush");
            ((Border)_colorPopup.Child).SetResourceReference(Border.BorderBrushProperty, "PaneBorderBrush");

            _palette.Command = new Relay(o =>
            {
                // A null parameter is treated as an empty string. An empty string is the palette's
                // "Automatic" (no color) choice, which is passed on to the target as an empty
                // Color.
                string hex = (string?)o ?? "";
                // For "Automatic", the strip shows the theme's "@text" color instead. If ToBrush
                // returns null, the strip falls back to black.
                _colorBar.Fill = WpfColors.ToBrush(hex.Length == 0 ? "@text" : hex, Theme) ?? Brushes.Black;
                Apply(new RunFormat { Color = hex });
            });

            var charRow = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 3, 0, 0),
                Children = { _bold, _italic, _underline, fontColorButton, _colorPopup, Separator(),
                    IconButton("Icon.BulletList", "Bullets", () => _target.ApplyParagraphFormat(p => { p.List = p.List == ListStyle.Bullet ? ListStyle.None : ListStyle.Bullet; return p; })),
                    IconButton("Icon.NumberList", "Numbering", () => _target.ApplyParagraphFormat(p => { p.List = p.List == ListStyle.Number ? ListStyle.None : ListStyle.Number; return p; })),
                    Separator(),
                }
            };

            // Each alignment button stores its TextAlign in Tag, which Refresh compares to decide
            // which one is checked.
            _align = new[]
            {
                AlignButton("Icon.TextLeft", "Align left (Ctrl+L)", TextAlign.Left),
                AlignButton("Icon.TextCenter", "Center (Ctrl+E)", TextAlign.Center),
                AlignButton("Icon.TextRight", "Align right (Ctrl+R)", TextAlign.Right),
            };
            foreach (var b in _align) charRow.Children.Add(b);

            _panel.Child = new StackPanel { Children = { fontRow, charRow } };

            // Both borders share one grid cell, so the shadow is drawn exactly behind the panel.
            Child = new Grid { Children = { _shadow, _panel } };
        }

        private static Image IconImage(string key)
        {
            var image = new Image { Width = IconSize, Height = IconSize, Stretch = Stretch.Uniform };
            // A resource reference rather than a one-time lookup, so the icon follows later
            // changes to the resource key, such as a theme switch.
            image.SetResourceReference(Image.SourceProperty, key);
            return image;
        }

        private static Border Separator() => new Border { Width = 1, Margin = new Thickness(4, 2, 4, 2), Background = Brushes.Gray, Opacity = 0.4 };

        /// <summary>
        /// Focusable = false means clicking a button leaves keyboard focus where it was.
        /// </summary>
        private static Button IconButton(string iconKey, string tip, Action click)
        {
            var b = new Button
            {
                Content = IconImage(iconKey),
                Width = ButtonSize,
                Height = ButtonSize,
                Padding = new Thickness(2),
                Focusable = false,
                ToolTip = tip,
                Margin = new Thickness(1, 0, 0, 0)
            };
            b.SetResourceReference(Control.StyleProperty, "IconButton");
            AutomationProperties.SetName(b, tip);
            b.Click += (_, _) => click();
            return b;
        }

        /// <summary>
        /// Same as IconButton but uses the "IconToggle" style. Its checked state is overwritten by
        /// Refresh after each apply.
        /// </summary>
        private static ToggleButton Toggle(string iconKey, string tip, Action click)
        {
            var b = new ToggleButton
            {
                Content = IconImage(iconKey),
                Width = ButtonSize,
                Height = ButtonSize,
                Padding = new Thickness(2),
                Focusable = false,
                ToolTip = tip,
                Margin = new Thickness(1, 0, 0, 0)
            };
            b.SetResourceReference(Control.StyleProperty, "IconToggle");
            AutomationProperties.SetName(b, tip);
            b.Click += (_, _) => click();
            return b;
        }

        private ToggleButton AlignButton(string iconKey, string tip, TextAlign align)
        {
            // Refresh runs after the paragraph change, so the other alignment buttons uncheck.
            // Clicking the already-checked button re-checks it, because the alignment is
            // unchanged.
            var b = Toggle(iconKey, tip, () => { _target.ApplyParagraphFormat(p => { p.Align = align; return p; }); Refresh(); });
            b.Tag = align;
            return b;
        }

        /// <summary>
        /// Every run-format change goes through here, so the controls always re-sync with the
        /// selection afterwards.
        /// </summary>
        private void Apply(RunFormat f) { _target.ApplyRunFormat(f); Refresh(); }

        public Theme Theme { get => _palette.Theme; set => _palette.Theme = value; }

        public void Refresh()
        {
            var sel = _target.SelectionFormat;
            // With no selection format, the controls keep whatever state they last showed.
            if (sel == null) return;
            _updating = true;
            _bold.IsChecked = sel.Bold == true; 
            _italic.IsChecked = sel.Italic == true; 
            _underline.IsChecked = sel.Underline == true;
            _font.SelectedItem = sel.FontFamily;
            // The nearest fixed size within 0.5 is chosen. For example, 11.2 selects 11, while
            // 12.5 matches nothing (12 is exactly 0.5 away), so the selection stays null.
            _size.SelectedItem = sel.FontSize is double d ? s_sizes.Cast<double?>().FirstOrDefault(x => Math.Abs(x!.Value - d) < 0.5) : null;
            // For a size with no list match, the text is written directly: 12.5 shows as "12.5"
            // and 13 as "13".
            if (sel.FontSize is double sv && _size.SelectedItem == null) _size.Text = sv.ToString("0.#", System.Globalization.CultureInfo.CurrentCulture);
            // A null Align leaves every alignment button unchecked.
            foreach (var b in _align) b.IsChecked = sel.Align is { } a && (TextAlign)b.Tag! == a;
            _updating = false;
        }

        /// <summary>
        /// Minimal ICommand used only to pass the palette's picked color to the lambda. CanExecute
        /// is always true, so CanExecuteChanged is never raised and its accessors do nothing.
        /// </summary>
        private sealed class Relay : ICommand
        {
            private readonly Action<object?> _run;

            public Relay(Action<object?> run) { _run = run; }

            public event EventHandler? CanExecuteChanged { add { } remove { } }

            public bool CanExecute(object? parameter) => true;

            public void Execute(object? parameter) => _run(parameter);
        }
    }
}
