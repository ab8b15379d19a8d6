using System.Windows;
using System.Windows.Controls;
using NortaRo.App.ViewModels;

namespace NortaRo.App.Views;

/// <summary>The manager's layout: banks on the left, the bank's questions and their editor in
/// the middle, and the draw slides that use the bank below.</summary>
public sealed partial class BankManagerWindow
{
    private BankManagerWindow(DocumentViewModel doc)
    {
        _doc = doc;
        Title = "Question Banks";
        Width = 1100; Height = 760; MinWidth = 760; MinHeight = 520;
        ShowInTaskbar = false;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");

        _banks = new ListBox { DisplayMemberPath = "Name", MinWidth = 180 };
        _questions = new ListBox { MinHeight = 160 };
        _tagHost = new StackPanel();
        _drawHost = new StackPanel();
        _form = new QuestionFormView();
        _drawSlides = new ComboBox { MinWidth = 200 };
        _locked = new CheckBox { Content = "Always draw this question", Margin = new Thickness(0, 4, 14, 4) };
        _excluded = new CheckBox { Content = "Never draw this question", Margin = new Thickness(0, 4, 14, 4) };
        _info = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 6) };

        _banks.SelectionChanged += (_, _) => { if (!_loading) FillQuestions(); };
        _questions.SelectionChanged += (_, _) => ShowQuestion();
        _drawSlides.SelectionChanged += (_, _) => { if (!_loading) SyncFlags(); };
        _locked.Click += (_, _) => ToggleFlag(locked: true);
        _excluded.Click += (_, _) => ToggleFlag(locked: false);

        var bankButtons = new WrapPanel
        {
            Margin = new Thickness(0, 6, 0, 0),
            Children =
            {
                IconButton("Icon.Add", "New", "Create a question bank", NewBank),
                IconButton("Icon.Rename", "Rename", "Rename the selected bank", RenameBank),
                IconButton("Icon.Delete", "Delete", "Delete the selected bank and its questions", DeleteBank),
                IconButton("Icon.Export", "Export", "Export the bank's questions as GIFT, Aiken or a QTI 2.1 package", () =>
                {
                    if (Bank is { } bank && ExportBank(_doc, bank) is { } message)
                        MessageBox.Show(this, message, "Export questions", MessageBoxButton.OK, MessageBoxImage.Information);
                }),
            },
        };
        var left = new DockPanel { Width = 220, Margin = new Thickness(0, 0, 10, 0) };
        var banksCaption = FormControls.Caption("Banks", secondary: false);
        DockPanel.SetDock(banksCaption, Dock.Top);
        DockPanel.SetDock(bankButtons, Dock.Bottom);
        left.Children.Add(banksCaption);
        left.Children.Add(bankButtons);
        left.Children.Add(_banks);

        _makeSlide = IconButton("Icon.Slide", "Make slide", "Give the question a slide of its own", MakeSlide);
        _editSlide = IconButton("Icon.Edit", "Edit slide", "Open the question's slide in the editor", EditSlide);
        _plainQuestion = IconButton("Icon.Question", "Plain question", "Turn the slide back into a plain question", MakePlain);
        var questionButtons = new WrapPanel
        {
            Margin = new Thickness(0, 6, 0, 6),
            Children =
            {
                IconButton("Icon.Add", "Add question", "Add a question to the bank", AddQuestion),
                IconButton("Icon.Slide", "Add question slide", "Add question slides to the bank", AddBankSlide),
                IconButton("Icon.Import", "Import from slides", "Copy questions from the course's question slides", ImportFromSlides),
                IconButton("Icon.MoveUp", "Up", "Move the question up", () => MoveQuestion(-1)),
                IconButton("Icon.MoveDown", "Down", "Move the question down", () => MoveQuestion(1)),
                IconButton("Icon.Delete", "Delete", "Delete the question", DeleteQuestion),
                _makeSlide, _editSlide, _plainQuestion,
            },
        };
        var draw = new StackPanel
        {
            Margin = new Thickness(0, 10, 0, 0),
            Children =
            {
                FormControls.Caption("Draw slides", secondary: false),
                FormControls.Wrap(_drawSlides, IconButton("Icon.Add", "Insert draw slide", "Insert a slide that draws questions from this bank", InsertDrawSlide)),
                FormControls.Wrap(_locked, _excluded),
                _drawHost,
            },
        };
        var middle = new StackPanel { Children = { _info, _questions, questionButtons, _tagHost, _form, draw } };
        var close = new Button { Content = "Close", IsCancel = true, MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };
        DockPanel.SetDock(close, Dock.Bottom);
        DockPanel.SetDock(left, Dock.Left);
        Content = new DockPanel
        {
            Margin = new Thickness(12),
            Children = { close, left, new ScrollViewer { Content = middle, VerticalScrollBarVisibility = ScrollBarVisibility.Auto } },
        };
        RefreshLists();
    }
}
