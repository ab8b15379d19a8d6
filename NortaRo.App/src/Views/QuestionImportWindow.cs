using System.IO;
using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.Core.Import;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>Import Questions: reads a CSV, XLSX, GIFT, Aiken or QTI file into questions, shows the
/// row report, and adds the questions as slides or into a bank as one undoable step. Also writes
/// the blank CSV and XLSX templates.</summary>
public static class QuestionImportWindow
{
    public static void Show(Window owner, DocumentViewModel doc)
    {
        ImportReport? report = null;
        var file = new TextBox { Width = 320, IsReadOnly = true, Margin = new Thickness(0, 0, 6, 0) };
        var text = new TextBox
        {
            IsReadOnly = true, TextWrapping = TextWrapping.Wrap, AcceptsReturn = true, Margin = new Thickness(0, 8, 0, 8),
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            Text = "Choose a question file (.csv, .xlsx, .gift, Aiken .txt, QTI .xml or .zip), or save a blank template to fill in.",
        };
        var asSlides = new RadioButton { Content = "As question slides after the current slide", IsChecked = true, Margin = new Thickness(0, 3, 0, 3) };
        var toBank = new RadioButton { Content = "Into the question bank", Margin = new Thickness(0, 3, 12, 3), IsEnabled = doc.Project.Banks.Count > 0 };
        var banks = new ComboBox { MinWidth = 180, ItemsSource = doc.Project.Banks, DisplayMemberPath = nameof(QuestionBank.Name), SelectedIndex = doc.Project.Banks.Count > 0 ? 0 : -1 };

        var browse = Button("Browse...");
        browse.Click += (_, _) =>
        {
            var path = doc.Dialogs.ShowOpenFile(
                "Question files (*.csv;*.xlsx;*.gift;*.txt;*.xml;*.zip)|*.csv;*.xlsx;*.gift;*.txt;*.xml;*.zip|All files (*.*)|*.*", "Import Questions");
            if (path is null) return;
            file.Text = path;
            try
            {
                Table table;
                if (QtiPackage.IsQtiFile(path))
                {
                    using var stream = File.OpenRead(path);
                    table = QtiPackage.Read(stream, zip: Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase));
                }
                else
                {
                    table = QuestionTextFormats.Read(path);
                }
                report = QuestionImporter.Import(table, ColumnMapping.AutoDetect(table.Headers));
                text.Text = report.ToText();
            }
            catch (Exception ex) when (ex is ImportException or IOException or UnauthorizedAccessException or InvalidDataException or System.Xml.XmlException)
            {
                report = null;
                text.Text = "The file could not be read: " + ex.Message;
            }
        };
        var csvTemplate = Button("Blank CSV Template...");
        csvTemplate.Click += (_, _) => SaveTemplate(doc, "CSV file (*.csv)|*.csv", "Questions.csv", QuestionImportTemplate.WriteCsv, text);
        var xlsxTemplate = Button("Blank Excel Template...");
        xlsxTemplate.Click += (_, _) => SaveTemplate(doc, "Excel workbook (*.xlsx)|*.xlsx", "Questions.xlsx", QuestionImportTemplate.WriteXlsx, text);

        var top = new StackPanel
        {
            Children =
            {
                DialogShell.Row("File", new StackPanel { Orientation = Orientation.Horizontal, Children = { file, browse } }),
                new StackPanel { Orientation = Orientation.Horizontal, Children = { csvTemplate, xlsxTemplate } },
            },
        };
        DockPanel.SetDock(top, Dock.Top);
        var target = new StackPanel
        {
            Children = { asSlides, new StackPanel { Orientation = Orientation.Horizontal, Children = { toBank, banks } } },
        };
        DockPanel.SetDock(target, Dock.Bottom);
        var body = new DockPanel { Children = { top, target, text } };

        DialogShell.Run(owner, "Import Questions", body, 640, 560, () =>
        {
            var questions = report?.Questions.ToList() ?? [];
            if (questions.Count == 0)
            {
                text.Text = "There are no valid questions to import." + Environment.NewLine + Environment.NewLine + report?.ToText();
                return false;
            }
            if (toBank.IsChecked == true && banks.SelectedItem is QuestionBank bank)
            {
                doc.Execute(QuestionImportApply.ToBank(bank, questions));
            }
            else
            {
                var current = doc.CurrentSlide;
                var scene = (current is null ? null : doc.Project.FindSceneOf(current)) ?? doc.Project.Scenes.FirstOrDefault();
                if (scene is null) return false;
                var index = current is null ? -1 : scene.Slides.IndexOf(current) + 1;
                var (_, command) = QuestionImportApply.ToSlides(doc.Project, scene, questions, index);
                doc.Execute(command);
            }
            doc.Document.Undo.SealMerge();
            return true;
        }, "Import");
    }

    /// <summary>Saves a blank import template where the author chooses.</summary>
    private static void SaveTemplate(DocumentViewModel doc, string filter, string name, Action<string> write, TextBox text)
    {
        var path = doc.Dialogs.ShowSaveFile(filter, name, "Save Blank Template");
        if (path is null) return;
        try
        {
            write(path);
            text.Text = "Template saved: " + path;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            text.Text = "The template could not be saved: " + ex.Message;
        }
    }

    private static Button Button(string text)
        => new() { Content = text, Padding = new Thickness(8, 2, 8, 2), Margin = new Thickness(0, 4, 6, 0), HorizontalAlignment = HorizontalAlignment.Left };
}
