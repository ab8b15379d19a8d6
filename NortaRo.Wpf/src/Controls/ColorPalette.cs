namespace NortaRo.Wpf.Controls;

/// <summary>
/// A colour palette control: it hosts a <see cref="ColorPickerSurface"/> as its content,
/// hands each committed colour to <see cref="Command"/> and closes whatever popup or
/// drop-down is hosting it.
/// </summary>
public sealed class ColorPalette : System.Windows.Controls.ContentControl
{
    /// <summary>May be null; the popup is then self-contained.</summary>
    public static readonly System.Windows.DependencyProperty CommandProperty =
        System.Windows.DependencyProperty.Register(nameof(Command), typeof(System.Windows.Input.ICommand), typeof(ColorPalette));

    /// <summary>The theme whose palette the surface offers; passed on to the live surface.</summary>
    public static readonly System.Windows.DependencyProperty ThemeProperty =
        System.Windows.DependencyProperty.Register(
            nameof(Theme), typeof(NortaRo.Core.Model.Theme), typeof(ColorPalette),
            new System.Windows.PropertyMetadata(null, (d, e) =>
            {
                // Before the surface exists, the value stays on the dependency property and
                // CreateSurface copies it; the same applies to NoneText and AllowAlpha.
                if (((ColorPalette)d)._surface is { } s) s.Theme = (NortaRo.Core.Model.Theme)e.NewValue;
            }));

    /// <summary>Text for the palette's None entry; passed on to the live surface.</summary>
    public static readonly System.Windows.DependencyProperty NoneTextProperty =
        System.Windows.DependencyProperty.Register(
            nameof(NoneText), typeof(string), typeof(ColorPalette),
            new System.Windows.PropertyMetadata(null, (d, e) =>
            {
                if (((ColorPalette)d)._surface is { } s) s.NoneText = (string)e.NewValue;
            }));

    public static readonly System.Windows.DependencyProperty AllowAlphaProperty =
        System.Windows.DependencyProperty.Register(
            nameof(AllowAlpha), typeof(bool), typeof(ColorPalette),
            new System.Windows.PropertyMetadata(false, (d, e) =>
            {
                if (((ColorPalette)d)._surface is { } s) s.AllowAlpha = (bool)e.NewValue;
            }));

    private ColorPickerSurface _surface;

    /// <summary>The smallest drop-down height limit the palette asks of its host.</summary>
    private const double MaxHostHeight = 640;

    public ColorPalette()
    {
        // A hosting drop-down with a smaller height limit would cut the palette off,
        // so the limit is raised once the control is in the tree.
        Loaded += (_, _) => RaiseDropDownLimit();
    }

    /// <summary>Grows an owner's drop-down ceiling to fit the palette, leaving a larger one alone.</summary>
    private void RaiseDropDownLimit()
    {
        // The walk prefers the logical parent and falls back to the visual parent, so it crosses a
        // Popup boundary, where only the logical link leads out.
        for (System.Windows.DependencyObject owner = this; owner is not null;
            owner = System.Windows.LogicalTreeHelper.GetParent(owner)
                ?? (owner is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(owner) : null))
        {
            // Reflection, so any owner kind that declares the property is covered.
            var limit = owner.GetType().GetProperty("MaxDropDownHeight");
            if (limit is null || !limit.CanWrite || limit.PropertyType != typeof(double)) continue;
            // Only the first owner that has a writable double MaxDropDownHeight is considered; a
            // larger limit is left as it is, and the walk stops there either way.
            if ((double)limit.GetValue(owner) < MaxHostHeight) limit.SetValue(owner, MaxHostHeight);
            return;
        }
    }

    /// <summary>Builds the <see cref="Surface"/> on first measure, so it copies the
    /// properties XAML has set by then.</summary>
    protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
    {
        // Reading Surface forces creation, which also sets Content, before the base measures the
        // content.
        _ = Surface;
        return base.MeasureOverride(constraint);
    }

    private ColorPickerSurface CreateSurface()
    {
        var s = new ColorPickerSurface { Theme = Theme, NoneText = NoneText, AllowAlpha = AllowAlpha };
        s.Committed += OnCommitted;
        s.Dismissed += CloseHost;
        s.PickingChanged += picking =>
        {
            // The host popup is StaysOpen=False, so the first click the eyedropper
            // watches for would dismiss it before the filter could see the pixel.
            if (FindHostPopup() is { } p) p.StaysOpen = picking;
        };
        Content = s;
        return s;
    }

    // ---- public API ----

    public System.Windows.Input.ICommand Command
    {
        get => (System.Windows.Input.ICommand)GetValue(CommandProperty);
        set => SetValue(CommandProperty, value);
    }

    public NortaRo.Core.Model.Theme Theme
    {
        get => (NortaRo.Core.Model.Theme)GetValue(ThemeProperty);
        set => SetValue(ThemeProperty, value);
    }

    public string NoneText
    {
        get => (string)GetValue(NoneTextProperty);
        set => SetValue(NoneTextProperty, value);
    }

    public bool AllowAlpha
    {
        get => (bool)GetValue(AllowAlphaProperty);
        set => SetValue(AllowAlphaProperty, value);
    }

    public ColorPickerSurface Surface => _surface ??= CreateSurface();

    /// <summary>Tints or shades a colour through the core colour maths, so the same
    /// hex comes out everywhere.</summary>
    public static System.Windows.Media.Color Shade(System.Windows.Media.Color c, double amount)
    {
        var (r, g, b) = NortaRo.Core.Model.ColorMath.Shade(c.R, c.G, c.B, amount);
        return System.Windows.Media.Color.FromRgb(r, g, b);
    }

    // ---- internals ----

    private void OnCommitted(string value, bool close)
    {
        // A null command or a refused CanExecute drops the value, though close still dismisses the
        // host.
        if (Command?.CanExecute(value) == true) Command.Execute(value);
        if (close) CloseHost();
    }

    /// <summary>The Popup whose child is this control, if that is how it is hosted.</summary>
    private System.Windows.Controls.Primitives.Popup FindHostPopup()
    {
        for (System.Windows.DependencyObject owner = this; owner is not null;
            owner = System.Windows.LogicalTreeHelper.GetParent(owner)
                ?? (owner is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(owner) : null))
        {
            if (owner is System.Windows.Controls.Primitives.Popup p) return p;
        }
        return null;
    }

    /// <summary>Dismisses whatever is hosting the surface, whether a Popup or a drop-down.</summary>
    private void CloseHost()
    {
        for (System.Windows.DependencyObject owner = this; owner is not null;
            owner = System.Windows.LogicalTreeHelper.GetParent(owner)
                ?? (owner is System.Windows.Media.Visual ? System.Windows.Media.VisualTreeHelper.GetParent(owner) : null))
        {
            // The nearest Popup or writable IsDropDownOpen owner is closed, and the walk stops
            // there; with neither, nothing is closed.
            if (owner is System.Windows.Controls.Primitives.Popup popup) { popup.IsOpen = false; return; }
            var prop = owner.GetType().GetProperty("IsDropDownOpen");
            if (prop is not null && prop.CanWrite && prop.PropertyType == typeof(bool))
            { prop.SetValue(owner, false); return; }
        }
    }
}
