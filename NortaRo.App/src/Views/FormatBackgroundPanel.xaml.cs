using System.ComponentModel;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Design;

namespace NortaRo.App.Views;

/// <summary>
/// The Format Background pane over <see cref="MainViewModel.FormatBackground"/>, shown in the side
/// pane while <c>MainViewModel.IsFormatBackgroundOpen</c>; it re-reads the target when the slide,
/// layer or master view changes.
/// </summary>
public partial class FormatBackgroundPanel : UserControl
{
    private MainViewModel? _main;
    private DocumentViewModel? _doc;

    public FormatBackgroundPanel()
    {
        InitializeComponent();
        TargetBox.ItemsSource = Enum.GetValues<BackgroundTarget>();
        KindBox.ItemsSource = Enum.GetValues<BackgroundKind>();
        DataContextChanged += (_, _) =>
        {
            if (_main is not null) _main.PropertyChanged -= OnMainChanged;
            _main = DataContext as MainViewModel;
            if (_main is not null) _main.PropertyChanged += OnMainChanged;
            Watch();
        };
    }

    private void OnMainChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(MainViewModel.Document)) Watch();
    }

    private void Watch()
    {
        if (_doc is not null) _doc.PropertyChanged -= OnDocumentChanged;
        _doc = _main?.Document;
        if (_doc is not null) _doc.PropertyChanged += OnDocumentChanged;
    }

    private void OnDocumentChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (IsVisible && e.PropertyName is nameof(DocumentViewModel.CurrentSlide)
                or nameof(DocumentViewModel.ActiveLayer) or nameof(DocumentViewModel.IsMasterView))
            _main?.FormatBackground.Refresh();
    }
}
