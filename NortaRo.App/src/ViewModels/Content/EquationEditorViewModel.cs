/*
 * Keeps an equation's LaTeX, font size, display mode and color, and re-renders a preview whenever
 * the text, size or mode changes. Each render stores the geometry, a padded object size, up to
 * three error lines and a spoken form, then re-checks whether OK may run. OK only raises
 * Confirmed, so subscribers read the values from this object.
 */
using NortaRo.Core.Equations;
using NortaRo.Core.Model;
using NortaRo.Wpf.Equations;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace NortaRo.App.ViewModels.Content;

public sealed partial class EquationEditorViewModel : ObservableObject
{
    /// <summary>
    /// Added on every side, so a 100x40 drawing gives a 116x56 object size.
    /// </summary>
    public const double ObjectPadding = 8;

    private readonly IEquationRenderer _renderer;

    [ObservableProperty] private string _latex;
    [ObservableProperty] private double _fontSize;
    [ObservableProperty] private bool _display;
    [ObservableProperty] private string _color;
    [ObservableProperty] private System.Windows.Media.Geometry? _previewGeometry;
    [ObservableProperty] private string _problems = string.Empty;
    [ObservableProperty] private string _spoken = string.Empty;

    public IReadOnlyList<EquationSnippet> Snippets { get; } =
    [
        new("Fraction", @"\frac{a}{b}"), new("Square root", @"\sqrt{x}"),
        new("Power", @"x^{2}"), new("Subscript", @"x_{i}"),
        new("Sum", @"\sum_{i=1}^{n} i"), new("Integral", @"\int_{a}^{b} f(x)\,dx"),
        new("Limit", @"\lim_{x \to 0} f(x)"), new("Matrix", @"\begin{pmatrix} a & b \\ c & d \end{pmatrix}"),
        new("Cases", @"\begin{cases} 1 & x > 0 \\ 0 & x \le 0 \end{cases}"), new("Greek", @"\alpha \beta \gamma \pi \theta"),
        new("Brackets", @"\left( \frac{a}{b} \right)"), new("Vector", @"\vec{v}")
    ];

    public static EquationEditorViewModel For(EquationObject e, IEquationRenderer? renderer = null)
        => new(e.Latex, e.FontSize, e.Display, e.Color, renderer);

    public EquationEditorViewModel(string latex, double fontSize, bool display,
        string color, IEquationRenderer? renderer = null)
    {
        _renderer = renderer ?? WpfMathRenderer.Default;
        _latex = latex;
        _fontSize = fontSize;
        _display = display;
        _color = color;
        // The constructor sets the backing fields directly, so the generated change handlers don't
        // fire, and the preview is built here once instead.
        Refresh();
    }

    public System.Windows.Size ObjectSize { get; private set; }

    public bool CanApply => PreviewGeometry is not null;

    private void Refresh()
    {
        // Only the render size is limited: a FontSize of 2 renders at 8 and 1000 at 400, while the
        // property keeps the value that was entered.
        var size = Math.Clamp(FontSize, 8, 400);
        var drawing = _renderer.Render(Latex, size, Display);
        PreviewGeometry = drawing.Geometry;
        // A failed render leaves no geometry, which gives a zero size and also makes CanApply
        // false.
        ObjectSize = drawing.Geometry is null
            ? new System.Windows.Size(0, 0)
            : new System.Windows.Size(drawing.Size.Width + ObjectPadding * 2,
                drawing.Size.Height + ObjectPadding * 2);
        Problems = drawing.Errors.Count == 0 ? string.Empty
            : string.Join(Environment.NewLine, drawing.Errors.Take(3));
        Spoken = MathSpeech.FromLatex(Latex);
        // CanApply is computed and raises no notification itself, so the binding and the OK
        // command are told here after each render.
        OnPropertyChanged(nameof(CanApply));
        OkCommand.NotifyCanExecuteChanged();
    }

    public event EventHandler? Confirmed;

    [RelayCommand(CanExecute = nameof(CanApply))]
    private void Ok() => Confirmed?.Invoke(this, EventArgs.Empty);

    partial void OnLatexChanged(string value) => Refresh();

    partial void OnFontSizeChanged(double value) => Refresh();

    partial void OnDisplayChanged(bool value) => Refresh();
}

public sealed record ScaleOption(string Label, double Scale);
