using System.Collections.ObjectModel;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.ViewModels;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>Where the wizard's new questions go.</summary>
public enum QuestionTarget
{
    /// <summary>New question slides after the current slide.</summary>
    Slides,

    /// <summary>New questions in a question bank.</summary>
    Bank,
}

/// <summary>One question type in the wizard with how many of it to add.</summary>
public sealed partial class QuestionWizardRow : ObservableObject
{
    public QuestionWizardRow(QuestionTypeInfo info) => Info = info;

    public QuestionTypeInfo Info { get; }

    [ObservableProperty]
    private int _count;
}

/// <summary>
/// The "Add questions" wizard: a count per question type, where the questions go (slides or a
/// bank) and, for slides, fixed or responsive layout.
/// </summary>
public partial class QuestionWizardWindow : Window
{
    public QuestionWizardWindow(DocumentViewModel doc)
    {
        Rows = new(QuestionTypes.All.Select(i => new QuestionWizardRow(i)));
        Banks = doc.Project.Banks;
        InitializeComponent();
        DataContext = this;
    }

    public ObservableCollection<QuestionWizardRow> Rows { get; }

    public IReadOnlyList<QuestionBank> Banks { get; }

    public bool ToBank { get; set; }

    /// <summary>The bank to add to; null makes a new bank.</summary>
    public QuestionBank? Bank { get; set; }

    public bool Responsive { get; set; }

    public QuestionWizardResult? Result { get; private set; }

    /// <summary>Shows the wizard over <paramref name="owner"/>; null when it is cancelled or nothing
    /// was counted.</summary>
    public static QuestionWizardResult? Show(Window owner, DocumentViewModel doc)
    {
        var window = new QuestionWizardWindow(doc) { Owner = owner };
        return window.ShowDialog() == true ? window.Result : null;
    }

    private void OnOk(object sender, RoutedEventArgs e)
    {
        // Each type is listed once per question counted, in catalog order.
        var entries = Rows.Where(r => r.Count > 0).SelectMany(r => Enumerable.Repeat(r.Info, r.Count)).ToList();
        if (entries.Count == 0) return;
        Result = new QuestionWizardResult(entries, ToBank ? QuestionTarget.Bank : QuestionTarget.Slides,
            ToBank ? Bank : null, Responsive ? SlideLayoutMode.Responsive : SlideLayoutMode.Fixed);
        DialogResult = true;
    }
}
