/*
 * Keeps dependent state in step when observable properties of the main view model change: swapping
 * the document resets per-document state and refreshes command availability, grid spacing is
 * snapped to a whole number in range, and the theme choice is applied and saved to settings. Guide
 * locking updates the status text, and gallery visibility re-raises the derived gallery property.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{

    /// <summary>True while the in-document template gallery (Project > Templates) covers the editor.</summary>
    [ObservableProperty]
    private bool _isTemplateGalleryVisible;

    /// <summary>
    /// Each change also raises change notifications for the three pane-open properties.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsFormatBackgroundOpen))]
    [NotifyPropertyChangedFor(nameof(IsAnimationPaneOpen))]
    [NotifyPropertyChangedFor(nameof(IsSidePaneOpen))]
    private string _sidePane = "";

    partial void OnDocumentChanged(DocumentViewModel? value)
    {
        _ungrouped.Clear();
        ReleaseModel3DWatch(value);
        CloseProjectCommand.NotifyCanExecuteChanged();
        SaveCommand.NotifyCanExecuteChanged();
        SaveAsCommand.NotifyCanExecuteChanged();
        // Re-queries these commands so bound controls re-enable or disable for the new document.
        foreach (var command in new IRelayCommand[]
        {
            SaveVersionCommand, ShowVersionHistoryCommand, InsertSlidesFromProjectCommand, PackageProjectCommand,
            FindMissingMediaCommand, ExportPdfHandoutCommand, InsertPhotoAlbumCommand, CheckAndRepairProjectCommand,
            AddCommentCommand, ExportReviewPackageCommand, ImportReviewCommentsCommand, InsertSimulationCommand
        })
        {
            command.NotifyCanExecuteChanged();
        }
    }

    partial void OnGridSpacingChanged(double value)
    {
        // For example, 12.6 becomes 13 and 3 becomes 5, while NaN falls back to GlyphHeight.
        var snapped = double.IsNaN(value) ? GlyphHeight : Math.Clamp(Math.Round(value), 5d, 200d);
        // The assignment re-enters this handler once, and a whole value in range then matches
        // itself and stops.
        if (snapped != value) GridSpacing = snapped;
    }

    partial void OnIsDarkThemeChanged(bool value)
    {
        EditorSkinService.Apply(value);
        _settings.Current.DarkTheme = value;
        // The setting is written on a background save rather than waiting here.
        _settings.SaveInBackground();
    }

    partial void OnLockGuidesChanged(bool value)
    {
        StatusText = value
            ? "Guides locked: they cannot be moved or deleted on the slide"
            : "Guides unlocked";
    }

    partial void OnIsTemplateGalleryVisibleChanged(bool value)
    {
        OnPropertyChanged(nameof(ShownTemplateGallery));
    }
}
