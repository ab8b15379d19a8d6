/*
 * Opens the modal dialogs behind the content commands and the editor hooks. Show picks a dialog by
 * ContentWindow kind. Equation and Diagram go to helpers that edit the current selection, and the
 * media library can hand over to the media replacement dialog once it closes. The remaining
 * replace and export dialogs share one construction path and one DialogService. EditChartData,
 * ShowEquationEditor and ConfirmNewDiagram are not reached from Show; ContentRibbon.Install
 * assigns them as delegates.
 */
using System.Windows;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Content;
using NortaRo.Core.Export;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Export;

namespace NortaRo.App.Views.Content;

public static class ContentWindows
{
    /// <summary>Opens the content window for the current document.</summary>
    public static void Show(Window owner, MainViewModel shell, ContentWindow kind)
    {
        DocumentViewModel? doc = shell.Document;
        // Without an open document no window opens, including the equation and diagram editors.
        if (doc is null) return;

        // Equation and Diagram edit the selection in place: they manage their own
        // dialog lifetime and apply live.
        if (kind == ContentWindow.Equation)
        {
            ShowEquation(owner, shell);
            return;
        }
        if (kind == ContentWindow.Diagram)
        {
            ShowDiagram(owner, shell);
            return;
        }

        // One DialogService is shared by whichever dialog is built below.
        var dialogs = new DialogService();

        if (kind == ContentWindow.MediaLibrary)
        {
            // Thumbnails are made only for image assets, loaded from their stored file path; every
            // other kind gets null.
            var library = new MediaLibraryWindow(new MediaLibraryViewModel(
                doc,
                dialogs,
                shell.InsertAssetOnSlide,
                a => a.Kind == AssetKind.Image
                    ? Wpf.Rendering.SlideRenderer.LoadImage(doc.Document.Assets.GetFilePath(a), 200)
                    : null,
                shell.CompressMediaAsync)
            {
                FilePath = a => doc.Document.Assets.GetFilePath(a),
                ImportFile = path => shell.ImportIntoLibraryAsync(path),
                GoTo = shell.GoToAssetPlace,
                EditFile = shell.EditAssetEverywhere,
            })
            { Owner = owner };
            library.ShowDialog();
            // The library has closed by now, so a replace request opens the replacement dialog as
            // a new Show call rather than on top of the library.
            if (library.ReplaceRequested) Show(owner, shell, ContentWindow.ReplaceMedia);
            return;
        }

        Window replace;
        switch (kind)
        {
            case ContentWindow.ReplaceMedia:
                replace = new ReplaceMediaWindow(new ReplaceMediaViewModel(doc, dialogs));
                break;
            case ContentWindow.ReplaceFonts:
                replace = new ReplaceFontsWindow(
                    new ReplaceFontsViewModel(doc,
                        System.Windows.Media.Fonts.SystemFontFamilies.Select(f => f.Source)));
                break;
            case ContentWindow.ExportImages:
                replace = new ExportImagesWindow(new ExportImagesViewModel(doc, dialogs,
                    new SlideImageExporter()));
                break;
            case ContentWindow.ExportTranscript:
                replace = new ExportTranscriptWindow(
                    new ExportTranscriptViewModel(doc, dialogs, new TranscriptExporter()));
                break;
            case ContentWindow.ExportVideo:
                replace = new ExportVideoWindow(new ExportVideoViewModel(
                    doc, dialogs, new CourseVideoExporter(shell.Media.Runner, shell.Media.Probe),
                    shell.Media));
                break;
            default:
                // Equation, Diagram and MediaLibrary have already returned, so any other kind not
                // handled above is rejected here.
                throw new ArgumentOutOfRangeException(nameof(kind));
        }
        replace.Owner = owner;
        // ShowDialog gives null or false on cancel; both count as not applied.
        bool applied = replace.ShowDialog() == true;
        // Only the two replace dialogs report a status; the exports leave the status text
        // unchanged.
        if (applied && kind == ContentWindow.ReplaceMedia) shell.StatusText = "Media replaced";
        else if (applied && kind == ContentWindow.ReplaceFonts) shell.StatusText = "Fonts replaced";
    }

    /// <summary>Edit Data: the chart's values in a grid, committed as one undoable step on OK.</summary>
    public static void EditChartData(Window owner, DocumentViewModel doc, ChartObject chart)
    {
        var editor = new ChartDataEditorViewModel(chart);
        // Adding rows in the grid is turned off, so rows change only through the toolbar commands.
        var grid = new System.Windows.Controls.DataGrid { ItemsSource = editor.Table.DefaultView, CanUserAddRows = false };
        // When the editor swaps in a new table, the grid is re-bound; otherwise it would keep
        // showing the old table's view.
        editor.TableReplaced += (_, _) => grid.ItemsSource = editor.Table.DefaultView;
        var tools = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 8) };
        foreach (var (text, command) in new (string, System.Windows.Input.ICommand)[]
        {
            ("Add Category", editor.AddCategoryCommand), ("Remove Category", editor.RemoveCategoryCommand),
            ("Add Series", editor.AddSeriesCommand), ("Remove Series", editor.RemoveSeriesCommand),
            ("Switch Row/Column", editor.SwitchRowColumnCommand),
        })
            tools.Children.Add(new System.Windows.Controls.Button { Content = text, Command = command, Margin = new Thickness(0, 0, 6, 0) });
        // The tools dock at the top, and the grid, added last, fills the rest of the DockPanel.
        System.Windows.Controls.DockPanel.SetDock(tools, System.Windows.Controls.Dock.Top);
        // Apply runs only when the dialog shell reports OK; on cancel the chart is not touched
        // here.
        if (DialogShell.Run(owner, "Edit Chart Data · " + chart.Name, new System.Windows.Controls.DockPanel { Children = { tools, grid } }))
            editor.Apply(doc);
    }

    /// <summary>
    /// Opens the equation editor with the slide's selected equation, or a blank
    /// one to insert at the middle of the slide.
    /// </summary>
    private static void ShowEquation(Window owner, MainViewModel shell)
    {
        global::NortaRo.Core.Model.EquationObject? selected = shell.SelectedEquation;
        // With no selection, the editor starts from a fresh EquationObject's LaTeX and colour.
        var editor = selected is null
            ? new EquationEditorViewModel(new global::NortaRo.Core.Model.EquationObject().Latex,
                32, true, new global::NortaRo.Core.Model.EquationObject().Color)
            : EquationEditorViewModel.For(selected);
        var window = new EquationEditorWindow(editor)
        {
            Owner = owner,
            Title = selected is null ? "Insert Equation" : "Edit Equation",
        };
        // ApplyEquation receives the selection, which is null when inserting.
        if (window.ShowDialog() == true)
            shell.ApplyEquation(editor, selected);
    }

    /// <summary>
    /// Opens the equation editor for the given editor and reports whether it
    /// was confirmed.
    /// </summary>
    public static bool ShowEquationEditor(EquationEditorViewModel editor)
    {
        // If there is no application or main window, Owner stays null and the window opens
        // unowned.
        var window = new EquationEditorWindow(editor)
        {
            Owner = System.Windows.Application.Current?.MainWindow,
            Title = "Edit Equation",
        };
        return window.ShowDialog() == true;
    }

    /// <summary>
    /// Opens the diagram editor with the current slide's theme preview (the
    /// caller commits the editor's preview; nothing is applied here).
    /// </summary>
    public static bool ConfirmNewDiagram(Window owner, MainViewModel shell,
        DiagramEditorViewModel editor)
    {
        var slide = shell.Document?.CurrentSlide;
        // Without a current slide there is no theme to preview with, so the insert is declined.
        if (slide is null) return false;
        var window = new DiagramEditorWindow(editor,
            ThemeView.ForSlide(shell.Document!.Project, slide))
        {
            Owner = owner,
        };
        // Only the button label differs from editing an existing diagram.
        window.OkButton.Content = "Insert";
        return window.ShowDialog() == true;
    }

    /// <summary>Opens the diagram editor for the selected diagram.</summary>
    private static void ShowDiagram(Window owner, MainViewModel shell)
    {
        // Editing needs both a selected diagram and a current slide; if either is missing, the
        // method only sets a status hint.
        if (shell.SelectedDiagram is not global::NortaRo.Core.Model.DiagramObject diagram
            || shell.Document?.CurrentSlide is not { } slide)
        {
            shell.StatusText = "Select a diagram to edit it";
            return;
        }
        var editor = new DiagramEditorViewModel(diagram);
        var window = new DiagramEditorWindow(editor,
            ThemeView.ForSlide(shell.Document!.Project, slide))
        {
            Owner = owner,
        };
        // The diagram changes only through ApplyDiagram, and only after OK.
        if (window.ShowDialog() == true)
            shell.ApplyDiagram(editor, diagram);
    }
}
