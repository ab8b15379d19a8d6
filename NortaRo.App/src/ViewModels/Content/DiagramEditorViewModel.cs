using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Content;

/// <summary>One diagram layout and its caption.</summary>
/// <param name="Type">The layout the row represents.</param>
/// <param name="Name">Its caption in the type list.</param>
public sealed record DiagramTypeItem(DiagramType Type, string Name);

/// <summary>Diagram editor behavior: type list, outline, preview.</summary>
public sealed partial class DiagramEditorViewModel : ObservableObject
{
    /// <summary>Constructs the view model bound to source style.</summary>
    public DiagramEditorViewModel(DiagramObject source)
    {
        // Lists every DiagramType value in enum order. Each item's caption comes from
        // DiagramSamples.Name.
        Types = Enum.GetValues<DiagramType>().Select(
            t => new DiagramTypeItem(t, DiagramSamples.Name(t))).ToList();
        // First throws if the source type is not in the list. The generated field is used here so
        // that no change handler runs before every field is set.
        _selectedType = Types.First(t => t.Type == source.Type);
        _outline = source.Outline;
        _filled = source.Style == DiagramStyle.Filled;
        _rounded = source.Rounded;
        _fontSize = source.FontSize;
        // Width is fixed when the editor is created. The preview height is calculated again for
        // this width on each refresh.
        Width = source.Width;
        // The preview is built last because it reads all the fields set above.
        _preview = BuildPreview();
    }

    /// <summary>All diagram types offered by the dialog list.</summary>
    public IReadOnlyList<DiagramTypeItem> Types { get; }

    [ObservableProperty] private DiagramTypeItem _selectedType;
    [ObservableProperty] private string _outline;
    [ObservableProperty] private bool _filled;
    [ObservableProperty] private bool _rounded;
    [ObservableProperty] private double _fontSize;
    [ObservableProperty] private DiagramObject _preview;

    /// <summary>The width the diagram will keep on the slide.</summary>
    public double Width { get; }

    /// <summary>Current fill style from the Filled checkbox.</summary>
    public DiagramStyle Style => Filled ? DiagramStyle.Filled : DiagramStyle.Outline;

    /// <summary>Live node count in the outline text.</summary>
    public int NodeCount => DiagramOutline.Parse(Outline).Count;

    /// <summary>Diagram height the layout needs at the current width.</summary>
    public double LayoutHeight => Math.Ceiling(
        DiagramLayouts.Compute(SelectedType.Type, Outline, Width, FontSize, false, Rounded).Height);

    /// <summary>Whether OK may run (at least one node).</summary>
    public bool CanApply => NodeCount > 0;

    private DiagramObject BuildPreview() => new DiagramObject
    {
        Type = SelectedType.Type, Outline = Outline, Style = Style, Rounded = Rounded,
        FontSize = FontSize, Width = Width, Height = LayoutHeight,
    };

    private void Refresh()
    {
        // Every property that affects the preview calls this method. NodeCount and CanApply are
        // computed values, so their change notices are raised here by hand.
        Preview = BuildPreview();
        OnPropertyChanged(nameof(NodeCount));
        OnPropertyChanged(nameof(CanApply));
        // The generated OK command caches its CanExecute state, so it must be re-queried whenever
        // the outline changes.
        OkCommand.NotifyCanExecuteChanged();
    }

    /// <summary>Pushes a new type onto the preview.</summary>
    /// <param name="value">The new type selection.</param>
    partial void OnSelectedTypeChanged(DiagramTypeItem value) => Refresh();

    /// <summary>Reflects outline edits in the preview and OK availability.</summary>
    /// <param name="value">The current outline text.</param>
    partial void OnOutlineChanged(string value) => Refresh();

    /// <summary>Reflects filled checkbox in the preview.</summary>
    /// <param name="value">The new filled state.</param>
    partial void OnFilledChanged(bool value) => Refresh();

    /// <summary>Reflects rounded checkbox in the preview.</summary>
    /// <param name="value">The new corner state.</param>
    partial void OnRoundedChanged(bool value) => Refresh();

    /// <summary>Reflects font-size edits in the preview.</summary>
    /// <param name="value">The new font size.</param>
    partial void OnFontSizeChanged(double value) => Refresh();

    /// <summary>Raised after the user confirms with a valid outline.</summary>
    public event EventHandler? Confirmed;

    [RelayCommand(CanExecute = nameof(CanApply))]
    private void Ok() => Confirmed?.Invoke(this, EventArgs.Empty);
}
