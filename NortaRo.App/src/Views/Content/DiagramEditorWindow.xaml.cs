using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.Views.Content;

public partial class DiagramEditorWindow : Window
{
    /// <summary>The slide theme the preview renders with.</summary>
    private readonly Theme? _theme;

    public DiagramEditorWindow(DiagramEditorViewModel vm, Theme? theme = null)
    {
        InitializeComponent();
        // The theme must be set before the first ShowPreview call below.
        _theme = theme;
        DataContext = vm;
        // Setting DialogResult closes the modal window and makes ShowDialog return true.
        vm.Confirmed += (_, _) => DialogResult = true;
        // The preview row renders the generated diagram: not document content,
        // so it is re-pointed at the built preview whenever the editor rebuilds.
        vm.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(DiagramEditorViewModel.Preview))
                ShowPreview(vm.Preview);
        };
        // Rendered once now, because the handler only fires on later rebuilds.
        ShowPreview(vm.Preview);
    }

    private void ShowPreview(DiagramObject preview)
    {
        PreviewHost.Content =
            ContentVisuals.CreateDiagram(preview, preview.Width, preview.Height, _theme, compact: false);
    }
}
