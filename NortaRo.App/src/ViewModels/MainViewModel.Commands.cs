using System.IO;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Imaging;
using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using Microsoft.Extensions.Logging;

namespace NortaRo.App.ViewModels;

/// <summary>
/// The document commands of the File menu and the Home tab: New, Save, Save As, Undo, Redo,
/// New Slide, and the responsive inserts (object, rows and columns, stacking).
/// </summary>
public sealed partial class MainViewModel
{
    private const string ProjectFilter = "NortaRo project (*.cfproj)|*.cfproj";

    /// <summary>New: a blank project, once the open one may close.</summary>
    public async Task NewAsync()
    {
        if (!await ConfirmCloseAsync()) return;
        SetDocument(ProjectDocument.CreateNew());
        StatusText = "New project";
    }

    /// <summary>
    /// Asks whether to save unsaved changes. True when the caller may go on: nothing to save,
    /// saved, or discarded; false on Cancel or a failed save.
    /// </summary>
    public async Task<bool> ConfirmCloseAsync()
    {
        if (Document?.Document is not { IsDirty: true } doc) return true;
        var answer = _dialogs.AskYesNoCancel(
            $"Save changes to \"{doc.DisplayName}\" before closing?", "NortaRo");
        if (answer is null) return false;
        return answer == false || await SaveDocumentAsync(false);
    }

    /// <summary>File ▸ Save: writes the project to its file; a new project asks where.</summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task Save() => await SaveDocumentAsync(false);

    /// <summary>File ▸ Save As: writes the project to a file the user picks.</summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task SaveAs()
    {
        await SaveDocumentAsync(true);
        FileMenuCloseRequested?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>Saves the open project (asking for a path when it has none or
    /// <paramref name="saveAs"/> is set); true when it was written.</summary>
    private async Task<bool> SaveDocumentAsync(bool saveAs)
    {
        if (Document?.Document is not { } doc) return false;
        string? path = doc.FilePath;
        if (saveAs || path is null)
        {
            path = _dialogs.ShowSaveFile(ProjectFilter, doc.DisplayName + ".cfproj", "Save As");
            if (path is null) return false;
        }
        try
        {
            await Busy.RunAsync("Saving " + Path.GetFileNameWithoutExtension(path) + "…",
                (_, ct) => doc.SaveAsync(path, ct));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.LogError(ex, "Failed to save {Path}", path);
            _dialogs.ShowError("Could not save the project:\n" + ex.Message, null);
            StatusText = "Save failed";
            return false;
        }
        _settings.AddRecent(doc.FilePath!);
        OnPropertyChanged(nameof(RecentFiles));
        OnPropertyChanged(nameof(WindowTitle));
        StatusText = "Saved " + doc.DisplayName;
        return true;
    }

    /// <summary>The Preview menu's command, by scope: "Project", "Scene", "Slide" or "FromSlide".</summary>
    public IAsyncRelayCommand<string> PreviewCommand => PreviewProjectCommand;

    /// <summary>Opens the About window with the given text; wired by the window.</summary>
    public Action<string>? ShowAboutWindow { get; set; }

    /// <summary>Help ▸ About: the program, its version and what it makes.</summary>
    [RelayCommand]
    private void ShowAbout() => ShowAboutWindow?.Invoke(
        $"NortaRo {typeof(MainViewModel).Assembly.GetName().Version}\n\n" +
        "Authoring of e-learning courses: slides, media, questions, triggers and variables, " +
        "published as web courses (HTML, SCORM 1.2/2004, xAPI) that play in a browser.");

    private bool CanUndo() => Document?.Undo.CanUndo == true;

    private bool CanRedo() => Document?.Undo.CanRedo == true;

    /// <summary>Undo the last step of the document's undo stack.</summary>
    [RelayCommand(CanExecute = nameof(CanUndo))]
    private void Undo() => Document?.Undo.Undo();

    /// <summary>Redo the last undone step.</summary>
    [RelayCommand(CanExecute = nameof(CanRedo))]
    private void Redo() => Document?.Undo.Redo();

    /// <summary>
    /// Adds <paramref name="slide"/> to <paramref name="scene"/> at <paramref name="index"/>
    /// (-1 appends) and applies <paramref name="layout"/> to it, as one step.
    /// </summary>
    private IModelCommand AddSlideCommand(Scene scene, Slide slide, int index, SlideLayout? layout)
    {
        var add = ModelCommands.AddSlide(scene, slide, index);
        return layout is null || Document is null
            ? add
            : new CompositeCommand(add.Description, [add, ThemeCommands.ApplyLayout(Document.Project, [slide], layout)]);
    }

    /// <summary>Home ▸ New Slide: a slide after the selected one, on its layout (a blank fixed
    /// layout when it has none).</summary>
    [RelayCommand]
    private void NewSlide()
    {
        if (Document is not { IsMasterView: false } doc) return;
        var project = doc.Project;
        var scene = doc.SelectedSlide?.Scene ?? project.Scenes.First();
        var at = doc.SelectedSlide is { } current ? scene.Slides.IndexOf(current.Slide) + 1 : -1;
        var layout = project.FindLayout(doc.SelectedSlide?.Slide.LayoutId) ?? BlankFixedLayout();
        var slide = layout?.Mode == SlideLayoutMode.Responsive
            ? Slide.CreateResponsive(layout.Name)
            : Slide.CreateFixed(layout?.Name ?? "Slide");
        doc.Execute(AddSlideCommand(scene, slide, at, layout));
        doc.Select(slide);
        StatusText = "New slide added";
    }

    /// <summary>
    /// Inserts a new object of <paramref name="kind"/> (text, image, button, shape, video): into
    /// the selected empty column when there is one, else on the current slide.
    /// </summary>
    [RelayCommand]
    private void InsertObject(string? kind)
    {
        if (Document?.CurrentSlide is not { } slide || kind is null) return;
        switch (kind)
        {
            case ObjectKinds.Image:
                if (_dialogs.ShowOpenFile(PictureImporter.DialogFilter(true), "Insert Picture") is { } picture)
                    _ = InsertPictureFilesAsync([picture]);
                return;
            case ObjectKinds.Video:
                InsertMediaFromFileCommand.Execute(kind);
                return;
        }
        var obj = ObjectKinds.Create(kind, ObjectKinds.NextName(ObjectKinds.Get(kind).DisplayName, slide.AllObjects()));
        ApplyObjectDefaults(Document.Project, obj);
        if (Document.Selection.Primary is ContainerObject { IsGroup: false } column
            && column.Role == ContainerRole.Column)
        {
            Document.Execute(new InsertItemCommand<SlideObject>(column.Children, obj, -1,
                "Insert " + ObjectKinds.Get(kind).DisplayName));
            Document.Selection.Select(obj);
        }
        else
        {
            Insert(slide, obj);
        }
        Document.Undo.SealMerge();
    }

    /// <summary>Insert ▸ Shapes: a preset shape at its default size near the middle of the slide
    /// (the freeform keys start their drawing tool instead).</summary>
    [RelayCommand]
    private void InsertShape(string? key)
    {
        if (Document is null || key is null || StartFreeformTool(key)) return;
        var at = new System.Windows.Point(Document.Project.SlideWidth / 2 - 60, Document.Project.SlideHeight / 2 - 40);
        AddDrawnShape(new NortaRo.Wpf.Controls.ShapeDrawing(key, new System.Windows.Rect(at, at), at, at, true));
    }

    /// <summary>The container options new rows and columns take from the slide's theme.</summary>
    public StructureOptions StructureOptionsFromTheme => StructureOptions.FromTokens(
        Document is { } doc ? NortaRo.Core.Theming.ProjectThemes.ThemeFor(doc.Project, doc.CurrentSlide)?.Tokens : null);

    /// <summary>Rows and columns: inserts the preset <paramref name="id"/> (or a grid such as
    /// "3x2") where the selection says, on a responsive slide.</summary>
    [RelayCommand]
    private void InsertStructure(string? id)
    {
        if (Document?.CurrentSlide is not { } slide) return;
        if ((StructurePresets.Find(id ?? "") ?? StructurePresets.ParseGrid(id)) is not { } spec) return;
        if (slide.Mode != SlideLayoutMode.Responsive)
        {
            StatusText = "Rows and columns can only be inserted on a responsive slide";
            return;
        }
        var layer = Document.ActiveLayer is { } active && slide.AllLayers().Contains(active) ? active : slide.BaseLayer;
        var target = StructureTarget.Resolve(slide, layer, Document.Selection.Primary);
        Document.Execute(StructureCommands.InsertStructure(target, spec, StructureOptionsFromTheme,
            out var created, slide.AllObjects()));
        Document.Undo.SealMerge();
        Document.Selection.Select(created);
        StatusText = "Inserted " + spec.Name;
    }

    /// <summary>Containers: a container preset (hero, columns, sidebar, static box) where the
    /// selection says, on a responsive slide.</summary>
    [RelayCommand]
    private void InsertContainer(string? id)
    {
        if (Document?.CurrentSlide is not { } slide || ContainerPresets.All.FirstOrDefault(p => p.Item1 == id) is not (string key, string name)) return;
        var layer = Document.ActiveLayer is { } active && slide.AllLayers().Contains(active) ? active : slide.BaseLayer;
        if (slide.Mode != SlideLayoutMode.Responsive || layer.ResponsiveRoot is null)
        {
            StatusText = "Containers can only be inserted on a responsive slide";
            return;
        }
        var target = StructureTarget.Resolve(slide, layer, Document.Selection.Primary);
        var container = ContainerPresets.Create(key);
        Document.Execute(new InsertItemCommand<SlideObject>(target.Parent.Children, container, target.Index, "Insert " + name));
        Document.Undo.SealMerge();
        Document.Selection.Select(container);
        StatusText = "Inserted " + name;
    }

    /// <summary>Zooms the slide canvas in a step.</summary>
    [RelayCommand]
    private void ZoomIn() => (TextTarget as NortaRo.Wpf.Controls.SlideCanvas)?.ZoomIn();

    /// <summary>Zooms the slide canvas out a step.</summary>
    [RelayCommand]
    private void ZoomOut() => (TextTarget as NortaRo.Wpf.Controls.SlideCanvas)?.ZoomOut();

    /// <summary>Stacking of the selected row or grid of rows (a selected column's row) on
    /// smaller screens.</summary>
    [RelayCommand]
    private void SetStackMode(string? mode)
    {
        if (Document?.CurrentSlide is not { } slide || !Enum.TryParse<StackMode>(mode, true, out var stack)) return;
        var x = StructureEditing.Find(slide, Document.Selection.Primary);
        if ((x.Row ?? x.Grid) is not { } target || !StackModes.RowsOf(target).Any()) return;
        Document.Execute(StructureCommands.SetStackMode(target, stack));
        Document.Undo.SealMerge();
        StatusText = "Stack on " + StackModes.Label(stack);
    }

    /// <summary>Column widths of the selected row (or the selected column's row) from a ratio
    /// preset, at the breakpoint being edited.</summary>
    [RelayCommand]
    private void SetColumnRatio(string? id)
    {
        if (Document?.CurrentSlide is not { } slide || string.IsNullOrEmpty(id)) return;
        if (StructureEditing.RowOf(slide, Document.Selection.Primary) is not { } row) return;
        Document.Execute(StructureCommands.SetRatioPreset(row, Document.EditBreakpoint, id));
        Document.Undo.SealMerge();
    }

    /// <summary>A structure action by name (add, duplicate, move, remove a row or column) on the
    /// selection, the same path the canvas's handle bar takes.</summary>
    [RelayCommand]
    private void RunStructureAction(string? name)
    {
        if (Document?.CurrentSlide is not { } slide || !Enum.TryParse<StructureAction>(name, true, out var action)) return;
        if (TextTarget is NortaRo.Wpf.Controls.SlideCanvas canvas)
        {
            canvas.RunStructureAction(action);
            return;
        }
        var result = StructureEditing.Run(Document.Undo, slide, Document.Selection.Primary, action, StructureOptionsFromTheme);
        if (!result.Done)
        {
            if (result.Message is { } why) StatusText = why;
            return;
        }
        Document.Undo.SealMerge();
        if (result.Select is { } select) Document.Selection.Select(select);
        else Document.Selection.Clear();
    }

    /// <summary>Whether rows and columns can go on the current slide.</summary>
    public bool IsStructureAvailable => Document is { IsMasterView: false, CurrentSlide.Mode: SlideLayoutMode.Responsive };

    /// <summary>Where Insert Rows and Columns puts the structure, for the picker's caption.</summary>
    public string StructureTargetText
    {
        get
        {
            if (!IsStructureAvailable || Document?.CurrentSlide is not { } slide) return "Rows and columns go on a responsive slide";
            var layer = Document.ActiveLayer is { } active && slide.AllLayers().Contains(active) ? active : slide.BaseLayer;
            if (layer.ResponsiveRoot is not { } root) return "Rows and columns go on a responsive slide";
            var target = StructureTarget.Resolve(slide, layer, Document.Selection.Primary);
            return ReferenceEquals(target.Parent, root) ? "Adds to the slide" : "Adds into " + target.Parent.Name;
        }
    }

    /// <summary>Re-reads the structure state before the structure menus open.</summary>
    public void RefreshStructureState()
    {
        OnPropertyChanged(nameof(IsStructureAvailable));
        OnPropertyChanged(nameof(StructureTargetText));
    }
}
