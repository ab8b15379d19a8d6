using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Design;
using NortaRo.App.ViewModels.Templates;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

// MainViewModel's template system — the gallery, thumbnails, quick
// layout action and side panes, shell-owned so they outlive any one document
// (Document may be null).
public sealed partial class MainViewModel
{
    /// <summary>
    /// Built without a user folder or a remote source.
    /// </summary>
    public TemplateLibrary TemplateLibrary => _templateLibrary ??=
        new TemplateLibrary();

    public TemplateThumbnailService TemplateThumbnails => _templateThumbs ??= new TemplateThumbnailService(null);

    /// <summary>The in-document gallery, built lazily; closing it hides it and
    /// a project created from it opens as the document.</summary>
    public TemplateGalleryViewModel TemplateGallery
    {
        get
        {
            if (_templateGallery == null)
            {
                _templateGallery = new TemplateGalleryViewModel(
                    TemplateLibrary, TemplateThumbnails, _settings, _dialogs) { ShowClose = true };
                // Closing only hides the gallery; the instance stays built and is reused.
                _templateGallery.CloseRequested += (_, _) => IsTemplateGalleryVisible = false;
                // An async lambda on an event makes this async void, so OpenCreatedProjectAsync's
                // exceptions are not awaited by the raiser.
                _templateGallery.ProjectCreated += async (_, project) =>
                    await OpenCreatedProjectAsync(project, _templateGallery.LastStore);
            }
            return _templateGallery;
        }
    }

    /// <summary>The start page's own, always-loaded gallery instance.</summary>
    public TemplateGalleryViewModel StartGallery
    {
        get
        {
            if (_startGallery == null)
            {
                _startGallery = new TemplateGalleryViewModel(
                    TemplateLibrary, TemplateThumbnails, _settings, _dialogs);
                // The start page begins with no template selected.
                _startGallery.Selected = null;
                _startGallery.ProjectCreated += async (_, project) =>
                    await OpenCreatedProjectAsync(project, _startGallery.LastStore);
            }
            return _startGallery;
        }
    }

    /// <summary>The gallery the main view shows; null while it is hidden and
    /// has never been built.</summary>
    public TemplateGalleryViewModel? ShownTemplateGallery => IsTemplateGalleryVisible || _templateGallery != null
        ? TemplateGallery : null;

    [RelayCommand]
    private void ShowTemplateGallery()
    {
        // Refresh, so a template added while the app runs shows now.
        TemplateGallery.Refresh();
        TemplateGallery.ShowClose = true;
        IsTemplateGalleryVisible = true;
    }

    [RelayCommand]
    private void HideTemplateGallery() => IsTemplateGalleryVisible = false;

    private async Task OpenCreatedProjectAsync(Project project, IAssetStore? store)
    {
        // If the user keeps the current document, the created project's store has no owner, so it
        // is disposed here.
        if (!await ConfirmCloseAsync())
        {
            (store as IDisposable)?.Dispose();
            return;
        }
        SetDocument(ProjectDocument.FromProject(Project.WithStarterBank(project), store));
        // MarkSaved makes the new project start in the saved state, with nothing to save on close.
        Document?.Undo.MarkSaved();
        IsStartPageVisible = false;
        IsTemplateGalleryVisible = false;
        StatusText = $"New project from template {project.Template?.Name}";
    }

    // Template actions that need a dialog: the view opens it.
    [RelayCommand]
    private void ChangeTemplate() => RequestTemplateDialog("Change");
    [RelayCommand]
    private void InsertFromTemplate() => RequestTemplateDialog("Insert");
    [RelayCommand]
    private void SaveAsTemplate() => RequestTemplateDialog("Save");

    private void RequestTemplateDialog(string kind)
    {
        // In master view only Insert is allowed; Change and Save do nothing.
        if (Document == null || (Document.IsMasterView && kind != "Insert")) return;
        ViewRequested?.Invoke(this, "Template:" + kind);
    }

    // The Format Background pane's editor.
    public FormatBackgroundViewModel FormatBackground => _formatBackground ??=
        new FormatBackgroundViewModel(() => Document, _dialogs, s => StatusText = s);

    /// <summary>Use This Layout: retarget the current slide's layout,
    /// or — in the gallery's New Slide mode — a new slide on it; an absent
    /// layout of the chosen theme materializes first, one undoable step.</summary>
    public void UseLayout(SlideMaster master, LayoutVocabularyEntry entry, bool newSlide)
    {
        var document = Document;
        if (document == null || document.IsMasterView) return;
        var project = document.Project;
        var layout = entry.Existing;
        IModelCommand? materialize = null;
        // An absent layout is built first; its command runs below, together with the apply step.
        if (layout == null)
        {
            (materialize, layout) = LayoutTools.Materialize(project, master, entry.Key, null);
        }
        IModelCommand apply;
        Slide? created = null;
        if (newSlide)
        {
            var scene = document.SelectedSlide?.Scene ?? project.Scenes.First();
            // With no selected slide the index is -1 and the slide goes into the first scene.
            var at = document.SelectedSlide is { } current ? scene.Slides.IndexOf(current.Slide) + 1 : -1;
            created = layout.Mode == SlideLayoutMode.Responsive
                ? Slide.CreateResponsive(layout.Name)
                : Slide.CreateFixed(layout.Name);
            apply = AddSlideCommand(scene, created, at, layout);
        }
        else
        {
            if (document.CurrentSlide is not { } slide) return;
            apply = ThemeCommands.ApplyLayout(project, [slide], layout);
        }
        // Materialize and apply are wrapped as one composite, so a single undo removes both the
        // layout and its use.
        IModelCommand command = materialize == null
            ? apply
            : new ThemeStep(new CompositeCommand(apply.Description, [materialize, apply]));
        document.Execute(command);
        // The new slide is selected only after the command has added it.
        if (created != null) document.Select(created);
        StatusText = newSlide ? $"New slide with layout {layout.Name}" : $"Applied layout {layout.Name}";
    }

    // Format Background opens as a shell-owned side pane.
    public bool IsFormatBackgroundOpen => SidePane == "FormatBackground";

    /// <summary>
    /// An empty string means no side pane is open.
    /// </summary>
    public bool IsSidePaneOpen => SidePane.Length > 0;

    [RelayCommand]
    private void ToggleFormatBackground()
    {
        // The pane toggles, and it is refreshed only when this call has opened it.
        SidePane = IsFormatBackgroundOpen ? "" : "FormatBackground";
        if (IsFormatBackgroundOpen) FormatBackground.Refresh();
    }

    [RelayCommand]
    private void CloseSidePane() => SidePane = "";
}
