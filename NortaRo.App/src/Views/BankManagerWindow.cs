/*
 * Lets an instructor manage the project's question banks in one window: a list of banks, the
 * selected bank's questions, and the draw slides whose draw reads from that bank. Every edit
 * becomes a model command executed through the DocumentViewModel, mostly via Run, which then
 * rebuilds the lists and re-selects the same bank and question by Id. Refilling the question list
 * leads to ShowQuestion, SyncFlags and the tag and draw editors, so the form and captions always
 * follow the current selection. The _loading flag is raised while commands run and lists refill,
 * so ShowQuestion does not rebuild the form halfway through. Export to GIFT, Aiken or QTI is a
 * static helper that needs only the document and a bank.
 */
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using NortaRo.App.ViewModels;
using NortaRo.Core.Commands;
using NortaRo.Core.Import;
using NortaRo.Core.Model;

namespace NortaRo.App.Views;

/// <summary>The question-bank manager. An instructor builds a bank of questions here, edits them,
/// and sets up the draw slides that draw from it.</summary>
public sealed partial class BankManagerWindow : Window
{
    /// <summary>
    /// The document whose Project holds the banks and slides; all commands run through its Execute
    /// so they go through the same path as the rest of the editor.
    /// </summary>
    private readonly DocumentViewModel _doc;
    private readonly ListBox _banks;
    private readonly ListBox _questions;
    private readonly StackPanel _tagHost;
    private readonly StackPanel _drawHost;
    private readonly QuestionFormView _form;
    private readonly ComboBox _drawSlides;
    private readonly CheckBox _locked;
    private readonly CheckBox _excluded;
    private readonly TextBlock _info;
    /// <summary>
    /// True while a command runs or a list is being refilled; ShowQuestion returns early while it
    /// is set, so selection changes during a rebuild don't reload the question form.
    /// </summary>
    private bool _loading;
    /// <summary>
    /// These three buttons are assigned after construction of the fields begins; SyncSlideButtons
    /// sets their IsEnabled, so it must not run before they exist.
    /// </summary>
    private Button _makeSlide = null!;
    private Button _editSlide = null!;
    private Button _plainQuestion = null!;

    /// <summary>Show as a modal dialog on the owner.</summary>
    public static void Show(Window owner, DocumentViewModel doc) => new BankManagerWindow(doc) { Owner = owner }.ShowDialog();

    /// <summary>
    /// Unlike Show, this returns the window without an owner and without showing it, so the caller
    /// decides how and when to display it.
    /// </summary>
    public static BankManagerWindow Create(DocumentViewModel doc) => new(doc);

    /// <summary>Select a bank, optionally a question in it and a draw slide drawing from it.</summary>
    public void Select(QuestionBank bank, QuizQuestionObject? question = null, Slide? drawSlide = null)
    {
        // Setting the bank first matters: the question and draw-slide lookups below search the
        // lists that belong to the selected bank.
        _banks.SelectedItem = bank;
        if (question is not null) SelectQuestion(question);
        // Draw slides are matched by reference against each item's Tag, so a Slide that is equal
        // but a different object is not found.
        if (drawSlide is not null) foreach (ComboBoxItem i in _drawSlides.Items)
                if (i.Tag == drawSlide) _drawSlides.SelectedItem = i;
    }

    /// <summary>The manager's questions, in display order: for tests.</summary>
    public IReadOnlyList<string> QuestionLines => _questions.Items.Cast<ListBoxItem>()
        .Select(i => i.Content?.ToString() ?? string.Empty).ToList();

    /// <summary>
    /// Text of the draw summary caption, rebuilt by BuildDrawEditor; it is empty while no draw
    /// slide or no bank is selected.
    /// </summary>
    public string? DrawSummary { get; private set; }

    public void SetQuestionTags(string tags)
    {
        var q = Question;
        // Comparing the normalized text with the stored Tags skips a command when the edit changes
        // only formatting that Normalize removes; the raw text is still what the command receives.
        if (q is not null && QuestionTags.Normalize(tags) != q.Tags) Run(SetPropertyCommand.Create(q, "Tags", tags));
    }

    public void SetQuestionDifficulty(QuestionDifficulty difficulty)
    {
        var q = Question;
        if (q is not null && q.Difficulty != difficulty) Run(SetPropertyCommand.Create(q, "Difficulty", difficulty));
    }

    /// <summary>
    /// Property names are passed as strings to SetPropertyCommand, so they must match the names of
    /// the draw's properties exactly, such as "Count", "Tags" or "Shuffle".
    /// </summary>
    public void SetDraw(string property, object value)
    {
        var d = DrawSlide?.Draw;
        if (d is not null) Run(SetPropertyCommand.Create(d, property, value));
    }

    /// <summary>
    /// The order of these rows is also the index order of the combo box built from them.
    /// </summary>
    private static readonly (string Label, QuestionDifficulty Value)[] Difficulties =
    [("Not set", QuestionDifficulty.None), ("Easy", QuestionDifficulty.Easy),
        ("Medium", QuestionDifficulty.Medium), ("Hard", QuestionDifficulty.Hard)];

    /// <summary>A Not set / Easy / Medium / Hard picker: <c>commit</c> runs only on a real change.</summary>
    private static ComboBox DifficultyCombo(QuestionDifficulty value, string noneText,
        Action<QuestionDifficulty> commit, string name)
    {
        var cb = new ComboBox { MinWidth = 110, Padding = new Thickness(6, 3, 6, 3) };
        foreach (var (label, difficulty) in Difficulties)
            cb.Items.Add(new ComboBoxItem { Content = difficulty == QuestionDifficulty.None ? noneText : label, Tag = difficulty });
        // Selecting by the enum's integer value works only while that value equals the row's
        // position in Difficulties; this runs before the handler is attached, so the initial
        // selection never calls commit.
        cb.SelectedIndex = (int)value;
        AutomationProperties.SetName(cb, name);
        cb.SelectionChanged += (_, _) =>
        {
            // The captured value is never updated; after a commit, Run refreshes the lists and the
            // editors build a new combo box that starts from the new value.
            var chosen = cb.SelectedItem is ComboBoxItem item && item.Tag is QuestionDifficulty d ? d : value;
            if (chosen != value) commit(chosen);
        };
        return cb;
    }

    private void BuildTagEditor()
    {
        // The editor is rebuilt from scratch on each call, and stays empty when no question is
        // selected.
        _tagHost.Children.Clear();
        var q = Question;
        if (q is null) return;
        // Tags from the whole bank are listed in the tooltip as hints; with no bank the list is
        // empty and the hint is left out.
        var tags = Bank?.AllTags() ?? Array.Empty<string>();
        var tagsBox = FormControls.Text(q.Tags, SetQuestionTags, false, minWidth: 150, automationName: "Question tags");
        tagsBox.ToolTip = "Comma-separated tags, for example: fire, evacuation. Draw slides can draw only questions with given tags."
            + (tags.Count > 0 ? "\nTags in this bank: " + string.Join(", ", tags) : string.Empty);
        _tagHost.Children.Add(FormControls.Caption("Selected question", secondary: false));
        _tagHost.Children.Add(FormControls.Wrap(
            FormControls.Field("Tags", tagsBox),
            FormControls.Field("Difficulty", DifficultyCombo(q.Difficulty, "Not set", SetQuestionDifficulty,
                "Question difficulty"))));
    }

    private void BuildDrawEditor()
    {
        _drawHost.Children.Clear();
        DrawSummary = string.Empty;
        var d = DrawSlide?.Draw;
        // The draw controls appear only when a draw slide is selected and a bank is selected;
        // otherwise a single caption points to Insert draw slide.
        if (d is null || Bank is not { } bank)
        {
            _drawHost.Children.Add(FormControls.Caption("No draw slide uses this bank yet: click Insert draw slide.", secondary: false));
            return;
        }
        // The number box limits the count to 1–999 and rounds the value, so 4.6 becomes a command
        // setting Count to 5.
        var count = FormControls.Number(d.Count, v => SetDraw("Count", (int)Math.Round(v)), 1, 999, width: 60,
            name: "Questions to draw");
        var tags = FormControls.Text(d.Tags, v => SetDraw("Tags", v), false, minWidth: 140, automationName: "Draw only tags");
        var bankTags = bank.AllTags();
        tags.ToolTip = "Draw only questions with at least one of these tags (comma-separated); empty = any question."
            + (bankTags.Count > 0 ? "\nTags in this bank: " + string.Join(", ", bankTags)
                : "\nNo question in this bank has tags yet.");
        _drawHost.Children.Add(FormControls.Wrap(
            FormControls.Field("Draw", count),
            FormControls.Field("Only tags", tags),
            FormControls.Field("Difficulty",
                DifficultyCombo(d.Difficulty, "Any", v => SetDraw("Difficulty", v), "Draw difficulty"))));
        _drawHost.Children.Add(FormControls.Wrap(
            FormControls.Check("Shuffle", d.Shuffle, v => SetDraw("Shuffle", v)),
            FormControls.Check("Skip questions drawn earlier", d.ExcludeAlreadyDrawn,
                v => SetDraw("ExcludeAlreadyDrawn", v))));
        // Example: a bank of 12 questions where 3 pass the draw's filters and Count is 5 gives "3
        // of 12 question(s) can be drawn", the filter note when HasFilter is true, and "Too few
        // for 5: the slide draws 3." shown in the warning brush.
        var eligible = bank.Eligible(d).Count;
        DrawSummary = $"{eligible} of {bank.AllQuestions().Count} question(s) can be drawn"
            + (d.HasFilter ? " (tag / difficulty filter; locked questions always count)" : string.Empty)
            + (eligible < d.Count ? $". Too few for {d.Count}: the slide draws {eligible}." : ".");
        var summary = FormControls.Caption(DrawSummary, secondary: false);
        summary.TextWrapping = TextWrapping.Wrap;
        if (eligible < d.Count) summary.SetResourceReference(TextBlock.ForegroundProperty, "WarningBrush");
        _drawHost.Children.Add(summary);
    }

    /// <summary>
    /// The bank list holds QuestionBank objects directly, while the question list wraps each
    /// question in a ListBoxItem whose Tag is the question.
    /// </summary>
    private QuestionBank? Bank => _banks.SelectedItem as QuestionBank;
    private QuizQuestionObject? Question => (_questions.SelectedItem as ListBoxItem)?.Tag as QuizQuestionObject;

    private void RefreshLists()
    {
        // The selected bank and question are remembered by Id, not by reference, so they can be
        // selected again after the lists are rebuilt from the project.
        _loading = true;
        var selBank = Bank?.Id;
        var selQuestion = Question?.Id;
        _banks.Items.Clear();
        foreach (var b in _doc.Project.Banks) _banks.Items.Add(b);
        // When the old bank no longer exists, for example after a delete, the first bank is
        // selected; with no banks the selection is null.
        _banks.SelectedItem = _doc.Project.Banks.FirstOrDefault(b => b.Id == selBank) ?? _doc.Project.Banks.FirstOrDefault();
        _loading = false;
        FillQuestions(selQuestion);
    }

    private void FillQuestions(string? keep = null)
    {
        _loading = true;
        _questions.Items.Clear();
        // AllQuestions is read on every pass of the loop; a question's number in the label is its
        // position plus one.
        if (Bank is { } bank)
            for (var i = 0; i < bank.AllQuestions().Count; i++)
            {
                var q = bank.AllQuestions()[i];
                // Example: the third question, tagged "fire", of Easy difficulty and placed on a
                // slide, is shown as "3. <type>: <prompt>  [fire]  (easy)  [slide]".
                var tag = (q.Tags.Length > 0 ? "  [" + q.Tags + "]" : string.Empty)
                    + (q.Difficulty != QuestionDifficulty.None ? "  (" + q.Difficulty.ToString().ToLowerInvariant() + ")" : string.Empty);
                var slide = bank.SlideOf(q) is not null ? "  [slide]" : string.Empty;
                var item = new ListBoxItem { Tag = q, Content = $"{i + 1}. {QuestionTypes.InfoFor(q).Name}: {Snippet(q.Prompt)}{tag}{slide}" };
                _questions.Items.Add(item);
                if (q.Id == keep) item.IsSelected = true;
            }
        // When the kept question is gone, the first question is selected so the form never stays
        // empty while the bank has questions.
        if (_questions.SelectedItem is null && _questions.Items.Count > 0) _questions.SelectedIndex = 0;

        _drawSlides.Items.Clear();
        // Only slides whose Draw points to the selected bank by BankId are offered, and the first
        // one is selected by default.
        foreach (var s in _doc.Project.AllSlides().Where(s => s.Draw is not null && s.Draw.BankId == Bank?.Id))
            _drawSlides.Items.Add(new ComboBoxItem { Content = s.Name, Tag = s });
        if (_drawSlides.Items.Count > 0) _drawSlides.SelectedIndex = 0;
        _loading = false;
        _info.Text = Bank is null ? "Create a bank, then add questions or import them from your slides."
            : $"{Bank.AllQuestions().Count} question(s). {_drawSlides.Items.Count} draw slide(s) use this bank. Drawn questions count towards the quiz score.";
        // Called explicitly because selection changes made while _loading was set did not update
        // the form.
        ShowQuestion();
        SyncFlags();
    }

    /// <summary>
    /// Prompts longer than 40 characters are cut: a 45-character prompt shows its first 40
    /// characters followed by "...".
    /// </summary>
    private static string Snippet(string s) => s.Length <= 40 ? s : s[..40] + "...";

    private void ShowQuestion()
    {
        if (_loading) return;
        var q = Question;
        if (q is not null)
            _form.Edit(_doc, q, Bank?.SlideOf(q));
        else
            _form.Edit(_doc, new QuizQuestionObject { Prompt = "No question selected" }, null);
        BuildTagEditor();
        SyncFlags();
        SyncSlideButtons();
    }

    private Slide? DrawSlide => (_drawSlides.SelectedItem as ComboBoxItem)?.Tag as Slide;

    private void SyncFlags()
    {
        var d = DrawSlide?.Draw;
        var q = Question;
        // Lock and exclude apply to one question within one draw, so both boxes are disabled
        // unless a draw slide and a question are both selected.
        _locked.IsEnabled = _excluded.IsEnabled = d is not null && q is not null;
        _locked.IsChecked = d is not null && q is not null && d.LockedQuestionIds.Contains(q.Id);
        _excluded.IsChecked = d is not null && q is not null && d.ExcludedQuestionIds.Contains(q.Id);

        // The draw editor is rebuilt here so its summary follows every flag or selection change.
        BuildDrawEditor();

        // Grey out the questions this draw slide can never get.
        var eligible = d is not null ? Bank?.Eligible(d) : null;
        foreach (ListBoxItem item in _questions.Items)
            item.Opacity = eligible is null || item.Tag is not QuizQuestionObject question || eligible.Contains(question) ? 1.0 : 0.5;
    }

    private void ToggleFlag(bool locked)
    {
        var d = DrawSlide?.Draw;
        var q = Question;
        if (d is null || q is null) return;
        // One toggle handles both lists: the question's Id is removed when already present,
        // otherwise inserted, and the command's label follows the list and direction.
        var list = locked ? d.LockedQuestionIds : d.ExcludedQuestionIds;
        _loading = true;
        try
        {
            IModelCommand c = list.Contains(q.Id)
                ? new RemoveItemCommand<string>(list, q.Id, locked ? "Unlock question" : "Include question")
                : new InsertItemCommand<string>(list, q.Id, -1, locked ? "Lock question" : "Exclude question");
            _doc.Execute(c);
        }
        finally { _loading = false; }
        // Only the flags and the draw editor are refreshed; the question list labels do not depend
        // on these lists.
        SyncFlags();
    }

    private string? Ask(string title, string initial)
    {
        var box = new TextBox { Text = initial, Margin = new Thickness(12), MinWidth = 260 };
        var ok = new Button { Content = "OK", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 12) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 0, 12, 12) };
        var dlg = new Window { Title = title, Owner = this, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false };
        dlg.SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        ok.Click += (_, _) => dlg.DialogResult = true;
        dlg.Content = new StackPanel
        {
            Children = { box, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } } },
        };
        dlg.Loaded += (_, _) => { box.Focus(); box.SelectAll(); };
        // Returns the trimmed text, or null when the dialog is cancelled or the text is blank, so
        // callers need only a null check.
        return dlg.ShowDialog() != true || box.Text.Trim().Length == 0 ? null : box.Text.Trim();
    }

    /// <summary>Apply a command and refresh without the selection handlers rebuilding the form meanwhile.</summary>
    private void Run(IModelCommand c)
    {
        _loading = true;
        try { _doc.Execute(c); }
        finally { _loading = false; }
        // Refreshing after the command rebuilds the lists and editors from the model, keeping the
        // selection by Id.
        RefreshLists();
    }

    private void NewBank()
    {
        // The proposed name counts the existing banks, so with two banks the prompt starts with
        // "Question bank 3".
        var name = Ask("New question bank", "Question bank " + (_doc.Project.Banks.Count + 1));
        if (name is null) return;
        var (bank, command) = QuestionBankCommands.CreateBank(_doc.Project, name);
        Run(command);
        // Selected explicitly because RefreshLists, run inside Run, kept the previously selected
        // bank.
        _banks.SelectedItem = bank;
    }

    private void RenameBank()
    {
        if (Bank is { } bank && Ask("Rename bank", bank.Name) is { } name)
            if (ScoreRowRenames.RenameBank(_doc.Project, bank, name) is { } command) Run(command);
    }

    private void DeleteBank()
    {
        if (Bank is not { } bank) return;
        // Deletion asks first and states how many questions the bank holds.
        if (MessageBox.Show(this, $"Delete the bank '{bank.Name}' and its {bank.AllQuestions().Count} question(s)?",
                "Delete bank", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.OK)
            Run(QuestionBankCommands.RemoveBank(_doc.Project, bank));
    }

    private void AddQuestion()
    {
        if (Bank is not { } bank) return;
        var picked = QuestionWizardWindow.Show(this, _doc);
        if (picked is null) return;
        // All picked question types are gathered into one CompositeCommand so they are executed
        // together, and the last one created is selected afterwards.
        var commands = new List<IModelCommand>();
        QuizQuestionObject? last = null;
        foreach (var info in picked.Entries)
        {
            var (q, cmd) = QuestionSlideGenerator.CreateBankQuestion(bank, info);
            commands.Add(cmd);
            last = q;
        }
        Run(new CompositeCommand("Add questions to bank", commands));
        if (last is not null) SelectQuestion(last);
    }

    private void SyncSlideButtons()
    {
        var q = Question;
        var s = q is not null ? Bank?.SlideOf(q) : null;
        // Make slide is offered only for a question that is not yet on a slide; Edit slide and
        // Plain question only for one that is.
        _makeSlide.IsEnabled = Question is not null && s is null;
        _editSlide.IsEnabled = _plainQuestion.IsEnabled = s is not null;
    }

    private void AddBankSlide()
    {
        if (Bank is not { } bank) return;
        var picked = QuestionWizardWindow.Show(this, _doc);
        if (picked is null) return;
        var commands = new List<IModelCommand>();
        QuizQuestionObject? last = null;
        foreach (var info in picked.Entries)
        {
            // Like AddQuestion, but each entry is created as a bank slide; only the question from
            // each result is kept, to select the last one.
            var (_, q, cmd) = QuestionBankCommands.AddBankSlide(bank, info, _doc.Project);
            commands.Add(cmd);
            last = q;
        }
        Run(new CompositeCommand("Add question slides to bank", commands));
        if (last is not null) SelectQuestion(last);
    }

    private void MakeSlide()
    {
        if (Bank is { } bank && Question is { } q)
            if (QuestionBankCommands.ToBankSlide(_doc.Project, bank, q) is { } cmd)
            {
                Run(cmd);
                SelectQuestion(q);
            }
    }

    private void MakePlain()
    {
        if (Bank is not { } bank || Question is not { } q || bank.SlideOf(q) is not { } s) return;
        if (QuestionBankCommands.ToPlainQuestion(bank, s) is not { } cmd) return;
        Run(cmd);
        // After the conversion the question is looked up again in the bank by Id rather than
        // reusing q, and selected only when found.
        var moved = bank.Find(q.Id);
        if (moved is not null) SelectQuestion(moved);
    }

    internal void EditSlide()
    {
        if (Bank is not { } bank || Question is not { } q || bank.SlideOf(q) is not { } s) return;
        // The window closes only when the document reports that it opened the slide.
        if (_doc.OpenBankSlide(s)) Close();
    }

    private static Button IconButton(string icon, string text, string tooltip, Action click)
    {
        var img = new Image { Width = 16, Height = 16, Margin = new Thickness(0, 0, 6, 0), VerticalAlignment = VerticalAlignment.Center };
        // The icon argument is a resource key, so the image follows the current resource
        // dictionaries.
        img.SetResourceReference(Image.SourceProperty, icon);
        var panel = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { img, new TextBlock { Text = text, VerticalAlignment = VerticalAlignment.Center } },
        };
        var b = new Button { Content = panel, Padding = new Thickness(8, 3, 8, 3), Margin = new Thickness(0, 0, 6, 0), ToolTip = tooltip };
        // The button's visible text and tooltip also become its automation name and help text.
        AutomationProperties.SetName(b, text);
        AutomationProperties.SetHelpText(b, tooltip);
        b.Click += (_, _) => click();
        return b;
    }

    private void SelectQuestion(QuizQuestionObject q)
    {
        foreach (ListBoxItem item in _questions.Items)
            if (item.Tag == q) _questions.SelectedItem = item;
    }

    /// <summary>Export the bank's questions as GIFT, Aiken or a QTI 2.1 package. Returns the message to show,
    /// or null when cancelled.</summary>
    public static string? ExportBank(DocumentViewModel doc, QuestionBank bank)
    {
        // The save dialog suggests a .gift name; the chosen file's extension, not the filter
        // index, picks the format.
        var path = doc.Dialogs.ShowSaveFile("GIFT questions (*.gift)|*.gift|Aiken questions (*.txt)|*.txt|QTI 2.1 package (*.zip)|*.zip",
            bank.Name + ".gift", "Export questions");
        if (path is null) return null;
        // A .zip extension, in any letter case, writes a QTI 2.1 package as raw bytes.
        if (Path.GetExtension(path).Equals(".zip", StringComparison.OrdinalIgnoreCase))
        {
            var package = QtiPackage.Write(bank.AllQuestions(), bank.Name);
            try { File.WriteAllBytes(path, package.Zip); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return "The file could not be saved: " + ex.Message; }
            var qtiMessage = $"{package.Written} question(s) saved as a QTI 2.1 package.";
            if (package.Skipped.Count > 0) qtiMessage += Environment.NewLine + Environment.NewLine
                + "Not supported by the format, skipped: " + string.Join(", ", package.Skipped);
            return qtiMessage;
        }
        // The flag named gift is true for a .txt path, which writes Aiken; every other extension
        // writes GIFT.
        var gift = Path.GetExtension(path).Equals(".txt", StringComparison.OrdinalIgnoreCase);
        var export = gift ? QuestionTextFormats.WriteAiken(bank.AllQuestions()) : QuestionTextFormats.WriteGift(bank.AllQuestions());
        // The text is written as UTF-8 without a byte order mark.
        try { File.WriteAllText(path, export.Text, new System.Text.UTF8Encoding(false)); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return "The file could not be saved: " + ex.Message; }
        var message = $"{export.Written} question(s) saved as {(gift ? "Aiken" : "GIFT")}.";
        // Questions the chosen format cannot hold are listed after a blank line, so the message
        // reports both what was written and what was skipped.
        if (export.Skipped.Count > 0) message += Environment.NewLine + Environment.NewLine
            + "Not supported by the format, skipped: " + string.Join(", ", export.Skipped);
        return message;
    }

    private void ImportFromSlides()
    {
        if (Bank is not { } bank) return;
        // Every question object found on the project's slides is offered; with none, an
        // information message is shown and nothing else happens.
        var pool = QuestionBankCommands.SlideQuestions(_doc.Project).ToList();
        if (pool.Count == 0)
        {
            MessageBox.Show(this, "The course has no question objects on its slides.", "Import", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }
        var list = new ListBox { SelectionMode = SelectionMode.Multiple, Margin = new Thickness(12), Height = 260, MinWidth = 420 };
        foreach (var (slide, q) in pool)
            list.Items.Add(new ListBoxItem { Content = $"{slide.Name}: {QuestionTypes.InfoFor(q).Name} - {Snippet(q.Prompt)}", Tag = q });
        var move = new CheckBox { Content = "Move (delete the question from its slide)", Margin = new Thickness(12, 0, 12, 8) };
        var ok = new Button { Content = "Import", IsDefault = true, MinWidth = 80, Margin = new Thickness(0, 0, 8, 12) };
        var cancel = new Button { Content = "Cancel", IsCancel = true, MinWidth = 80, Margin = new Thickness(0, 0, 12, 12) };
        var dlg = new Window { Title = "Import questions into " + bank.Name, Owner = this, SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner, ShowInTaskbar = false };
        dlg.SetResourceReference(BackgroundProperty, "PaneBackgroundBrush");
        ok.Click += (_, _) => dlg.DialogResult = true;
        dlg.Content = new StackPanel { Children = { list, move, new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right, Children = { ok, cancel } } } };
        if (dlg.ShowDialog() != true) return;
        // Each selected item's Tag holds the question itself, so the chosen objects go straight to
        // the import command.
        var chosen = list.SelectedItems.Cast<ListBoxItem>().Select(i => (QuizQuestionObject)i.Tag!).ToList();
        if (chosen.Count == 0) return;
        // The Move checkbox decides whether the questions are also removed from their slides; an
        // unset state counts as not moving.
        var (_, command) = QuestionBankCommands.ImportQuestions(_doc.Project, bank, chosen, move.IsChecked ?? false);
        Run(command);
    }

    private void MoveQuestion(int delta)
    {
        if (Bank is not { } bank || Question is not { } q) return;
        var all = bank.AllQuestions();
        // Delta is an offset from the current position, for example -1 to move up or 1 to move
        // down.
        var to = all.ToList().IndexOf(q) + delta;
        // A move past either end is ignored, as is a move between a question on a slide and a
        // plain one: with plain questions at 0 and 1 and a slide question at 2, moving question 1
        // down is refused.
        if (to < 0 || to >= all.Count || (bank.SlideOf(q) is null) != (bank.SlideOf(all[to]) is null)) return;
        Run(QuestionBankCommands.MoveQuestion(bank, q, to));
        SelectQuestion(q);
    }

    private void DeleteQuestion()
    {
        if (Bank is { } bank && Question is { } q)
            Run(QuestionBankCommands.RemoveQuestion(_doc.Project, bank, q));
    }

    private void InsertDrawSlide()
    {
        if (Bank is not { } bank) return;
        var text = Ask("Questions to draw from " + bank.Name, "5");
        // Anything that is not a whole number of at least 1 cancels quietly; the prompt proposes
        // 5.
        if (text is null || !int.TryParse(text, out var count) || count < 1) return;
        // The slide goes into the selected slide's scene, or the project's first scene when no
        // slide is selected.
        var scene = _doc.SelectedSlide?.Scene ?? _doc.Project.Scenes.First();
        // The new slide is placed right after the current slide; -1 is passed when there is no
        // current slide.
        var at = _doc.CurrentSlide is { } cur ? scene.Slides.IndexOf(cur) + 1 : -1;
        var (slide, command) = QuestionBankCommands.CreateDrawSlide(scene, bank, count, at, QuizSettings.QuestionSlideModeFor(_doc.Project));
        Run(command);
        // After the command runs, the new slide is selected in the document.
        _doc.Select(slide);
    }
}
