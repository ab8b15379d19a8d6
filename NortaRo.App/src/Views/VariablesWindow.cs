using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Import;
using NortaRo.Core.Integrity;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>The project's variables: add, rename, retype, set the default, file into a folder
/// and delete, each as an undoable command.</summary>
public static class VariablesWindow
{
    public static void Show(Window owner, DocumentViewModel doc)
    {
        var project = doc.Project;
        var grid = new GridView();
        foreach (var (header, path) in new[] { ("Name", nameof(Variable.Name)), ("Type", nameof(Variable.Type)), ("Default", nameof(Variable.DefaultValue)), ("Folder", nameof(Variable.Folder)) })
            grid.Columns.Add(new GridViewColumn { Header = header, DisplayMemberBinding = new Binding(path), Width = 140 });
        var list = new ListView { View = grid, ItemsSource = project.Variables, SelectionMode = SelectionMode.Extended };

        var name = new TextBox { Width = 220 };
        var type = new ComboBox { ItemsSource = new[] { VariableType.Text, VariableType.Number, VariableType.TrueFalse, VariableType.List }, Width = 140 };
        var value = new TextBox { Width = 220 };
        var folder = new TextBox { Width = 220 };
        IReadOnlyList<Variable> Selected() => list.SelectedItems.OfType<Variable>().ToList();
        void Run(IModelCommand? command)
        {
            if (command is null) return;
            doc.Execute(command);
            doc.Document.Undo.SealMerge();
            list.Items.Refresh();
        }
        var loading = false;
        list.SelectionChanged += (_, _) =>
        {
            loading = true;
            var first = Selected().FirstOrDefault();
            name.Text = first?.Name ?? string.Empty;
            type.SelectedItem = first?.Type;
            value.Text = first?.DefaultValue.ToString() ?? string.Empty;
            folder.Text = first?.Folder ?? string.Empty;
            loading = false;
        };
        name.LostFocus += (_, _) =>
        {
            if (Selected() is [var one] && name.Text.Trim() is { Length: > 0 } text && text != one.Name && project.FindVariable(text) is null)
                Run(IntegrityCommands.RenameVariable(project, one, text));
        };
        type.SelectionChanged += (_, _) => { if (!loading && type.SelectedItem is VariableType t && Selected() is { Count: > 0 } v) Run(VariableCommands.SetType(v, t)); };
        value.LostFocus += (_, _) => { if (Selected() is { Count: > 0 } v) Run(VariableCommands.SetDefault(v, value.Text)); };
        folder.LostFocus += (_, _) => { if (Selected() is { Count: > 0 } v) Run(VariableCommands.MoveToFolder(v, folder.Text)); };

        var add = new Button { Content = "Add", Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(0, 0, 6, 0) };
        add.Click += (_, _) =>
        {
            var n = 1;
            while (project.FindVariable($"Variable{n}") is not null) n++;
            var variable = new Variable { Name = $"Variable{n}", Type = VariableType.Text };
            Run(ModelCommands.AddVariable(project, variable));
            list.SelectedItem = variable;
        };
        var delete = new Button { Content = "Delete", Padding = new Thickness(10, 2, 10, 2) };
        delete.Click += (_, _) => { if (Selected() is { Count: > 0 } v) Run(VariableCommands.DeleteMany(project, v)); };
        var import = new Button { Content = "Import CSV...", Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(6, 0, 0, 0) };
        import.Click += (_, _) => ImportCsv(doc, Run);
        var export = new Button { Content = "Export CSV...", Padding = new Thickness(10, 2, 10, 2), Margin = new Thickness(6, 0, 0, 0) };
        export.Click += (_, _) => ExportCsv(doc);

        var editors = new StackPanel
        {
            Margin = new Thickness(0, 8, 0, 0),
            Children =
            {
                new StackPanel { Orientation = Orientation.Horizontal, Children = { add, delete, import, export } },
                DialogShell.Row("Name", name), DialogShell.Row("Type", type), DialogShell.Row("Default value", value), DialogShell.Row("Folder", folder),
            },
        };
        DockPanel.SetDock(editors, Dock.Bottom);
        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(close, Dock.Bottom);
        var window = new Window
        {
            Title = "Variables", Owner = owner, Width = 640, Height = 560, ShowInTaskbar = false,
            WindowStartupLocation = WindowStartupLocation.CenterOwner,
            Content = new DockPanel { Margin = new Thickness(12), Children = { close, editors, list } },
        };
        window.SetResourceReference(Control.BackgroundProperty, "PaneBackgroundBrush");
        window.ShowDialog();
    }

    /// <summary>Reads a variable CSV and adds its variables (updating same-named ones when the
    /// author agrees) as one undoable step.</summary>
    private static void ImportCsv(DocumentViewModel doc, Action<IModelCommand?> run)
    {
        var path = doc.Dialogs.ShowOpenFile("CSV files (*.csv)|*.csv", "Import Variables");
        if (path is null) return;
        VariableImportResult result;
        try
        {
            using var stream = File.OpenRead(path);
            result = VariableCsv.Read(stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            doc.Dialogs.ShowError("The file could not be read: " + ex.Message, "Import Variables");
            return;
        }
        if (result.FatalError is { } fatal)
        {
            doc.Dialogs.ShowError(fatal, "Import Variables");
            return;
        }
        var mode = result.Rows.Any(r => doc.Project.FindVariable(r.Name) is not null)
            ? doc.Dialogs.AskYesNoCancel("Some variables already exist. Update them from the file?", "Import Variables") switch
            {
                true => VariableMergeMode.AddAndUpdate,
                false => VariableMergeMode.AddOnly,
                null => (VariableMergeMode?)null,
            }
            : VariableMergeMode.AddOnly;
        if (mode is null) return;
        run(VariableCsv.CreateImportCommand(doc.Project, result.Rows, mode.Value, out var added, out var updated));
        var message = $"{added} variable(s) added, {updated} updated.";
        if (result.Errors.Count > 0)
            message += Environment.NewLine + string.Join(Environment.NewLine, result.Errors.Select(e => $"Row {e.Row}: {e.Message}"));
        doc.Dialogs.ShowMessage(message, "Import Variables");
    }

    /// <summary>Writes every variable of the project to a CSV file.</summary>
    private static void ExportCsv(DocumentViewModel doc)
    {
        var path = doc.Dialogs.ShowSaveFile("CSV files (*.csv)|*.csv", "Variables.csv", "Export Variables");
        if (path is null) return;
        try
        {
            using var stream = File.Create(path);
            VariableCsv.Write(doc.Project.Variables, stream);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            doc.Dialogs.ShowError("The file could not be saved: " + ex.Message, "Export Variables");
        }
    }
}
