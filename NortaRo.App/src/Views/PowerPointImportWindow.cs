using System.Windows;
using System.Windows.Controls;
using NortaRo.App.Services;
using NortaRo.App.ViewModels;
using NortaRo.Core.Import;

namespace NortaRo.App.Views;

/// <summary>Imports the slides of a PowerPoint file after the current slide, with the choices
/// of how they come in, as one undoable step.</summary>
public static class PowerPointImportWindow
{
    public static void Show(Window owner, DocumentViewModel doc)
    {
        var path = new DialogService().ShowOpenFile("PowerPoint presentation (*.pptx)|*.pptx", "Import PowerPoint");
        if (path is null) return;
        PptxDocument source;
        try
        {
            source = PptxReader.Read(path);
        }
        catch (Exception e) when (e is ImportException or IOException or UnauthorizedAccessException or InvalidDataException or System.Xml.XmlException or FormatException)
        {
            MessageBox.Show(owner, "The presentation could not be read: " + e.Message, "Import PowerPoint", MessageBoxButton.OK, MessageBoxImage.Warning);
            return;
        }

        var responsive = new CheckBox { Content = "Make the slides responsive", IsChecked = true };
        var notes = new CheckBox { Content = "Import the speaker notes", IsChecked = true, Margin = new Thickness(0, 4, 0, 0) };
        var layouts = new CheckBox { Content = "Use the project's layouts", IsChecked = true, Margin = new Thickness(0, 4, 0, 0) };
        var only = new TextBox { Width = 200, ToolTip = "For example 1-3, 7. Empty imports every slide." };
        var body = new StackPanel { Children = { new TextBlock { Text = Path.GetFileName(path), FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 8) }, responsive, notes, layouts, DialogShell.Row("Only slides", only) } };
        if (!DialogShell.Run(owner, "Import PowerPoint", body, 460, 300, okText: "Import")) return;

        var options = new PptxImportOptions
        {
            Responsive = responsive.IsChecked == true,
            ImportNotes = notes.IsChecked == true,
            UseLayouts = layouts.IsChecked == true,
            OnlySlides = Numbers(only.Text),
        };
        var slide = doc.CurrentSlide;
        var scene = doc.Project.Scenes.FirstOrDefault(s => slide is not null && s.Slides.Contains(slide)) ?? doc.Project.Scenes.First();
        var index = slide is null ? -1 : scene.Slides.IndexOf(slide) + 1;
        var result = PptxBuilder.Build(doc.Project, scene, source, options, doc.Document.Assets, index);
        if (result.Command is { } command)
        {
            doc.Execute(command);
            doc.Document.Undo.SealMerge();
        }
        if (result.Report.Count > 0)
            MessageBox.Show(owner, result.ToText(), "Import PowerPoint", MessageBoxButton.OK, MessageBoxImage.Information);
    }

    /// <summary>The slide numbers of "1-3, 7"; null for an empty text.</summary>
    private static ISet<int>? Numbers(string text)
    {
        if (text.Trim().Length == 0) return null;
        var set = new HashSet<int>();
        foreach (var part in text.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var range = part.Split('-', StringSplitOptions.TrimEntries);
            if (range.Length == 2 && int.TryParse(range[0], out var from) && int.TryParse(range[1], out var to))
                for (var n = from; n <= to; n++) set.Add(n);
            else if (int.TryParse(part, out var single)) set.Add(single);
        }
        return set;
    }
}
