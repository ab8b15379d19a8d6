/*
 * Drives the translation panel: it follows the main view model's current document, keeps the
 * language lists and a filtered table of translation rows in step with the project, and turns user
 * actions into document commands. Each change goes through a TranslationStore built over the
 * project, runs through the document's Execute and then seals the undo merge, so it stays one undo
 * step. Model changes always rebuild the language lists. The table itself is rebuilt only while
 * the panel is active, on one deferred pass per burst of changes. The canvas language picked here
 * sets the document's text view (source, a translation or pseudo-localized). Export, import and
 * the overflow check work on the selected target language, with file reading and writing run
 * through the busy service in the background.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services.Busy;
using NortaRo.App.Views;
using NortaRo.Core.Localization;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

/// <summary>Translation workflow: language selection, table with filters,
/// inline editing, identical fill and export/import.</summary>
public sealed partial class TranslationViewModel : ObservableObject
{
    /// <summary>
    /// Used for the status line, the busy service, navigation, and for noticing when the open
    /// document changes.
    /// </summary>
    readonly MainViewModel _main;
    readonly Services.IDialogService _dialogs;
    /// <summary>
    /// The attached document, or null when no project is open; every command and most properties
    /// check it before touching the store.
    /// </summary>
    DocumentViewModel? _doc;
    /// <summary>
    /// True from queuing an idle refresh until it runs, so a burst of model changes rebuilds the
    /// table only once.
    /// </summary>
    bool _refreshQueued;

    /// <summary>
    /// Target language that the table, export, import and most commands act on; null when the
    /// project has no target languages.
    /// </summary>
    [ObservableProperty] string? _selectedLanguage;
    [ObservableProperty] TranslationFilter _filter;
    [ObservableProperty] TranslationRowViewModel? _selectedRow;
    /// <summary>
    /// Language shown on the canvas: null for the source, otherwise a target code or the
    /// pseudo-localization code.
    /// </summary>
    [ObservableProperty] string? _viewLanguage;
    /// <summary>While set, model changes also refresh the table.</summary>
    [ObservableProperty] bool _isActive;

    /// <summary>
    /// Target codes in store order. ViewLanguages puts the source in front of them,
    /// ViewLanguageItems adds display names and the pseudo entry, and LanguageItems holds the
    /// targets with display names.
    /// </summary>
    public ObservableCollection<string> Languages { get; } = [];
    public ObservableCollection<string> ViewLanguages { get; } = [];
    public ObservableCollection<LanguageItem> ViewLanguageItems { get; } = [];
    public ObservableCollection<LanguageItem> LanguageItems { get; } = [];

    /// <summary>Language picker for "Add language".</summary>
    public Func<IReadOnlyCollection<string>, LanguagePick?>
        PickLanguage { get; set; } = AddLanguageWindow.Pick;
    public ObservableCollection<TranslationRowViewModel> Rows { get; } = [];
    /// <summary>Shows the language media window.</summary>
    public System.Action<LanguageMediaViewModel> ShowLanguageMedia { get; set; }
        = LanguageMediaWindow.Show;
    /// <summary>Object texts that do not fit their placed box.</summary>
    public ObservableCollection<TextOverflowItem> OverflowItems { get; } = [];

    /// <summary>Store key → slot, so table rows can be refreshed after an edit.</summary>
    Dictionary<string, TextSlot> _slots = new(StringComparer.Ordinal);
    /// <summary>
    /// Space-separated words; a row is kept only when every word occurs in it, ignoring case.
    /// </summary>
    [ObservableProperty] string _search = string.Empty;
    [ObservableProperty] string _summary = "Add a language to start translating.";
    /// <summary>
    /// Set by each overflow check and cleared when the report is closed; null hides the report, and
    /// each change re-raises OverflowText and HasOverflowReport.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(OverflowText),
        nameof(HasOverflowReport))]
    string? _overflowLanguage;
    [ObservableProperty] TextOverflowItem? _selectedOverflow;

    /// <summary>
    /// Every value of each enum, in declaration order, as item sources for the filter and state
    /// pickers.
    /// </summary>
    public IReadOnlyList<TranslationFilter> Filters { get; } = Enum.GetValues<TranslationFilter>();
    public IReadOnlyList<TranslationState> States { get; } = Enum.GetValues<TranslationState>();

    /// <summary>
    /// Re-attaches whenever MainViewModel.Document changes, and also attaches the current document
    /// right away so the panel starts in step with it.
    /// </summary>
    public TranslationViewModel(MainViewModel main, Services.IDialogService dialogs)
    {
        _main = main;
        _dialogs = dialogs;
        main.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.Document)) Attach(main.Document);
        };
        Attach(main.Document);
    }

    /// <summary>ComboBox selection: the source language means "no translations".</summary>
    public string? CanvasLanguage
    {
        // Never null while a document is open. With source "en", setting "EN" stores null in
        // ViewLanguage and setting "de" stores "de".
        get => _doc is null ? null : ViewLanguage ?? SourceLanguage;
        set => ViewLanguage = value is null || string.Equals(value, SourceLanguage,
            StringComparison.OrdinalIgnoreCase) ? null : value;
    }
    public string DefaultLanguageText => _doc is null ? string.Empty
        : "Default language: " + LanguageCatalog.DisplayName(SourceLanguage);
    public bool HasLanguages => Languages.Count > 0;

    /// <summary>
    /// Falls back to "en" when the project has no language or an empty one.
    /// </summary>
    public string SourceLanguage => _doc?.Project.Language is { Length: > 0 } l ? l : "en";
    public string ViewText => ViewLanguage is null ? string.Empty
        : "Viewing " + ViewLanguage + " (read-only)";

    /// <summary>
    /// Builds a new store over the current project on every read, so methods read it once into a
    /// local and then use that.
    /// </summary>
    TranslationStore? Store => _doc is null ? null : new TranslationStore(_doc.Project);

    /// <summary>
    /// Unsubscribes from the old document before subscribing to the new one; otherwise edits in a
    /// closed document would still rebuild this panel. Resetting ViewLanguage clears the new
    /// document's text view when it was showing a translation.
    /// </summary>
    void Attach(DocumentViewModel? doc)
    {
        if (_doc is not null) _doc.ModelChanged -= OnModelChanged;
        _doc = doc;
        ViewLanguage = null;
        if (doc is not null) doc.ModelChanged += OnModelChanged;
        RefreshLanguages();
        Refresh();
    }

    void OnModelChanged(object? sender, EventArgs e)
    {
        RefreshLanguages();
        // Inactive panels skip the table rebuild. The flag stops a second idle callback from being
        // queued while one is pending.
        if (!IsActive || _refreshQueued) return;
        _refreshQueued = true;
        // ApplicationIdle delays the rebuild until the dispatcher has finished its busier work, so
        // many quick edits cause a single Refresh.
        Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle,
            () => { _refreshQueued = false; Refresh(); });
    }

    /// <summary>
    /// Each bound collection is rewritten only when its new contents differ, so unchanged lists
    /// raise no collection events.
    /// </summary>
    public void RefreshLanguages()
    {
        var langs = Store?.Targets.Select(l => l.Code).ToList() ?? [];
        if (!langs.SequenceEqual(Languages))
        {
            Languages.Clear();
            foreach (var c in langs) Languages.Add(c);
            OnPropertyChanged(nameof(HasLanguages));
        }
        // The source comes first, followed by the targets. For source "en" with targets "de" and
        // "fr" this gives en, de, fr, and only the item at index 0 gets the " - default" suffix.
        List<string> viewable =
        [.. (_doc is null ? [] : new[] { SourceLanguage }).Concat(langs)];
        if (!viewable.SequenceEqual(ViewLanguages))
        {
            ViewLanguages.Clear();
            foreach (var c in viewable) ViewLanguages.Add(c);
        }
        var items = viewable.Select((c, i) => new LanguageItem(
            c, LanguageCatalog.DisplayName(c) + (i == 0 ? " - default" : string.Empty))).ToList();
        // The pseudo-localization entry is not a project language, so it appears only in the
        // canvas picker and only while a document is open.
        if (_doc is not null)
            items.Add(new LanguageItem("qps-ploc", "Pseudo-localized (overflow test)"));
        if (!items.SequenceEqual(ViewLanguageItems))
        {
            ViewLanguageItems.Clear();
            foreach (var item in items) ViewLanguageItems.Add(item);
        }
        var targets = langs.Select(c => new LanguageItem(
            c, LanguageCatalog.DisplayName(c))).ToList();
        if (!targets.SequenceEqual(LanguageItems))
        {
            LanguageItems.Clear();
            foreach (var item in targets) LanguageItems.Add(item);
        }
        OnPropertyChanged(nameof(DefaultLanguageText));
        OnPropertyChanged(nameof(CanvasLanguage));
        // Keeps the selection valid. After its language is removed, the selection moves to the
        // first remaining target, or to null when none is left.
        if (SelectedLanguage is null || !Languages.Contains(SelectedLanguage))
            SelectedLanguage = Languages.FirstOrDefault();
        // A canvas language that is no longer a target falls back to the source, but the pseudo
        // code is kept because it never is a target.
        if (ViewLanguage is not null && !langs.Contains(ViewLanguage)
            && !PseudoLocalizer.IsPseudo(ViewLanguage)) ViewLanguage = null;
        OnPropertyChanged(nameof(SourceLanguage));
    }

    /// <summary>
    /// Both generated change hooks run. This one rebuilds the table, and the other re-evaluates
    /// commands that need a selected language.
    /// </summary>
    partial void OnSelectedLanguageChanged(string? value) => Refresh();

    partial void OnSelectedLanguageChanged(string? oldValue, string? newValue)
    {
        RemoveLanguageCommand.NotifyCanExecuteChanged();
        ExportAllCommand.NotifyCanExecuteChanged();
        ExportNeedsWorkCommand.NotifyCanExecuteChanged();
        ImportCommand.NotifyCanExecuteChanged();
        AcceptOutdatedCommand.NotifyCanExecuteChanged();
        FillIdenticalCommand.NotifyCanExecuteChanged();
        LanguageMediaCommand.NotifyCanExecuteChanged();
        CheckOverflowCommand.NotifyCanExecuteChanged();
    }

    partial void OnFilterChanged(TranslationFilter value) => Refresh();

    partial void OnSearchChanged(string value) => Refresh();

    /// <summary>
    /// Turns the chosen canvas language into the document's text view: null for the source, a
    /// pseudo view, or a view over that language's translations. Without a document, only the bound
    /// texts are raised.
    /// </summary>
    partial void OnViewLanguageChanged(string? value)
    {
        if (_doc is not null)
        {
            IObjectTextView? view;
            if (value is null || string.Equals(value, SourceLanguage, StringComparison.OrdinalIgnoreCase))
                view = null;
            else if (PseudoLocalizer.IsPseudo(value))
                view = new PseudoTextView();
            else
                view = new TranslatedTextView(_doc.Project, value);
            _doc.TextView = view;
        }
        OnPropertyChanged(nameof(ViewText));
        OnPropertyChanged(nameof(CanvasLanguage));
        CheckOverflowCommand.NotifyCanExecuteChanged();
        _main.StatusText = value is null ? "Source language"
            : PseudoLocalizer.IsPseudo(value)
                ? "Pseudo-localized: texts are about 40 % longer, accented and in [brackets]; look for text that is cut off or overflows"
                : "Showing " + value + ": texts without a translation are framed in amber";
    }

    [RelayCommand]
    public void Refresh()
    {
        // Rows and the slot map are cleared first, so after an early return the table is empty and
        // Edit finds no slot for any row.
        Rows.Clear();
        _slots = [];
        OnPropertyChanged(nameof(DoNotTranslateText));
        var store = Store;
        if (store is null || SelectedLanguage is null)
        {
            Summary = store is null ? "No project open." : "Add a language to start translating.";
            return;
        }
        var slots = store.Slots();
        _slots = slots.ToDictionary(s => s.Key, s => s, StringComparer.Ordinal);
        var words = Search.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        foreach (var row in store.Rows(SelectedLanguage, slots))
        {
            if (!Matches(row, words)) continue;
            Rows.Add(new TranslationRowViewModel(this, row));
        }
        var s2 = store.Summarize(SelectedLanguage);
        // Translated is the applicable total minus missing and outdated. For example, Total 20,
        // NotApplicable 2, Missing 3 and Outdated 1 give "14 of 18 translated".
        Summary = $"{SelectedLanguage}: {s2.Total - s2.NotApplicable - s2.Missing - s2.Outdated} of {s2.Total - s2.NotApplicable} translated, {s2.Missing} missing, {s2.Outdated} outdated, {s2.WordsToTranslate} words to translate.";
    }

    /// <summary>Terms that stay untranslated in every language
    /// (one per line).</summary>
    public string? DoNotTranslateText
    {
        // Terms are shown one per line, formatted from the project's stored list.
        get => _doc is null ? string.Empty
            : DoNotTranslateTerms.Format(_doc.Project.Localization.DoNotTranslate);
        set
        {
            // A command is executed only when the store returns one. The property is raised either
            // way, so the box re-shows the text formatted from the stored list.
            if (_doc is null || Store is not { } store) return;
            var cmd = store.SetDoNotTranslate(DoNotTranslateTerms.Parse(value));
            if (cmd is not null) { _doc.Execute(cmd); _doc.Undo.SealMerge(); }
            OnPropertyChanged(nameof(DoNotTranslateText));
        }
    }

    /// <summary>The translator note of a key, empty when there is none.</summary>
    internal string NoteOf(string key) => Store?.TranslatorNote(key) ?? string.Empty;

    /// <summary>Saves a row's translator note to the project (one
    /// undoable step) and refreshes the row.</summary>
    internal void SetNote(TranslationRowViewModel row, string note)
    {
        // The note becomes its own undo step when the store returns a command; the row is told to
        // re-read it in every case.
        if (_doc is null || Store is not { } store) return;
        var cmd = store.SetTranslatorNote(row.Key, note);
        if (cmd is not null) { _doc.Execute(cmd); _doc.Undo.SealMerge(); }
        row.NotifyNote();
    }

    /// <summary>
    /// The filter is applied first, and NeedsReview keeps only rows whose state is exactly
    /// Translated. Search then checks the plain-text source and target, the context and the note
    /// together in lower case. For example, "save tool" matches a row with source "Save" and
    /// context "toolbar".
    /// </summary>
    bool Matches(TranslationRow row, string[] words)
    {
        switch (Filter)
        {
            case TranslationFilter.Missing when !row.IsMissing: return false;
            case TranslationFilter.Outdated when !row.IsOutdated: return false;
            case TranslationFilter.NeedsReview when row.State != TranslationState.Translated: return false;
        }
        if (words.Length == 0) return true;
        var hay = (InlineMarkup.ToPlainText(row.Source) + " " + InlineMarkup.ToPlainText(row.Target)
            + " " + row.Context + " " + NoteOf(row.Key)).ToLowerInvariant();
        return words.All(w => hay.Contains(w.ToLowerInvariant(), StringComparison.Ordinal));
    }

    /// <summary>Saves an inline edit from the grid (empty target → Missing).</summary>
    internal void Edit(TranslationRowViewModel row, string tokens)
    {
        // Needs the slot recorded by the last Refresh; an edit for a key no longer in that map is
        // dropped silently.
        if (_doc is null || SelectedLanguage is null || Store is not { } store ||
            !_slots.TryGetValue(row.Key, out var slot)) return;
        var text = InlineMarkup.FromTokens(tokens);
        // Clearing the text marks the row NotTranslated; any other text marks it Translated.
        var state = text.Length == 0 ? TranslationState.NotTranslated : TranslationState.Translated;
        _doc.Execute(store.SetTranslation(SelectedLanguage, slot, text, state));
        _doc.Undo.SealMerge();
        AfterEdit(row, store, SelectedLanguage);
    }

    /// <summary>
    /// Changes the state of this one key only, as a single undo step.
    /// </summary>
    internal void ChangeState(TranslationRowViewModel row, TranslationState state)
    {
        if (_doc is null || SelectedLanguage is null || Store is not { } store) return;
        _doc.Execute(store.SetState(SelectedLanguage, new[] { row.Key }, state));
        _doc.Undo.SealMerge();
        AfterEdit(row, store, SelectedLanguage);
    }

    /// <summary>
    /// Re-reads only the edited row instead of rebuilding the table, so the row stays visible even
    /// if it no longer matches the current filter or search. The summary is recomputed from the
    /// store.
    /// </summary>
    void AfterEdit(TranslationRowViewModel row, TranslationStore store, string lang)
    {
        if (_slots.TryGetValue(row.Key, out var slot))
            row.Update(store.Rows(lang, new[] { slot })[0]);
        var s = store.Summarize(lang);
        Summary = $"{lang}: {s.Total - s.NotApplicable - s.Missing - s.Outdated} of {s.Total - s.NotApplicable} translated, {s.Missing} missing, {s.Outdated} outdated, {s.WordsToTranslate} words to translate.";
        // refresh the on-canvas text when this language is shown
        if (string.Equals(ViewLanguage, lang, StringComparison.OrdinalIgnoreCase) && _doc is not null)
            _doc.TextView = new TranslatedTextView(_doc.Project, lang);
    }

    /// <summary>
    /// Raised only after a language was added without error.
    /// </summary>
    public event EventHandler? LanguageAdded;

    [RelayCommand]
    void AddLanguage()
    {
        if (_doc is null || Store is not { } store) return;
        // The picker receives the source and every existing target code.
        var pick = PickLanguage([SourceLanguage, .. Languages]);
        if (pick is null || string.IsNullOrWhiteSpace(pick.Code)) return;
        try
        {
            // Uses the catalog's normalized code, or the picked code as typed when normalization
            // returns null.
            var code = LanguageCatalog.Normalize(pick.Code) ?? pick.Code;
            var cmd = store.AddLanguage(code, pick.Direction);
            // The same texts already translated into the project's other
            // languages are reused (reviewable, state Translated).
            var reused = store.IdenticalMatches(code).Count;
            // Languages must be refreshed before the new code is selected; otherwise
            // RefreshLanguages would see a selection outside the list and replace it.
            _doc.Execute(cmd);
            _doc.Undo.SealMerge();
            RefreshLanguages();
            SelectedLanguage = code;
            if (reused > 0) _main.StatusText =
                $"Added {code}: {reused} text{(reused == 1 ? "" : "s")} filled from the translation memory (state Translated, please review)";
            LanguageAdded?.Invoke(this, EventArgs.Empty);
        }
        catch (Exception ex) when (ex is ArgumentException or InvalidOperationException)
        {
            _dialogs.ShowError(ex.Message, "Add language");
        }
    }

    bool HasSelectedLanguage() => SelectedLanguage is not null;

    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    void RemoveLanguage()
    {
        // Asks for confirmation first. Afterwards RefreshLanguages moves the selection to the
        // first remaining target.
        if (_doc is null || Store is not { } store || SelectedLanguage is not { } lang) return;
        if (!_dialogs.AskYesNo($"Remove {lang} and all of its translations? You can undo this.", "Remove language"))
            return;
        _doc.Execute(store.RemoveLanguage(lang));
        _doc.Undo.SealMerge();
        RefreshLanguages();
    }

    /// <summary>Opens the language media window for the selected language.</summary>
    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    void LanguageMedia()
    {
        if (_doc is not { } doc || SelectedLanguage is not { } lang) return;
        // File choosing in the media window goes through the same dialog service as the rest of
        // this panel.
        var viewModel = new LanguageMediaViewModel(doc, lang, null)
        {
            PickFile = (filter, title) => _dialogs.ShowOpenFile(filter, title),
        };
        ShowLanguageMedia(viewModel);
        if (string.Equals(ViewLanguage, lang, StringComparison.OrdinalIgnoreCase))
            doc.TextView = new TranslatedTextView(doc.Project, lang);   // picks up changes
    }

    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    void AcceptOutdated()
    {
        // Many rows can change state at once, so the whole table is rebuilt afterwards.
        if (_doc is null || Store is not { } store || SelectedLanguage is not { } lang) return;
        _doc.Execute(store.AcceptOutdated(lang));
        _doc.Undo.SealMerge();
        Refresh();
    }

    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    void FillIdentical()
    {
        if (_doc is null || Store is not { } store || SelectedLanguage is not { } lang) return;
        // Also reuses texts already translated into another project language
        // (state Translated).
        var reused = store.IdenticalMatches(lang).Count;
        var cmd = store.FillIdentical(lang);
        if (cmd is not null) { _doc.Execute(cmd); _doc.Undo.SealMerge(); }
        Refresh();
        if (string.Equals(ViewLanguage, lang, StringComparison.OrdinalIgnoreCase))
            _doc.TextView = new TranslatedTextView(_doc.Project, lang);
        _main.StatusText = reused > 0
            ? $"Filled {reused} identical text{(reused == 1 ? "" : "s")} in {lang} (state Translated)"
            : "No missing " + lang + " text has an identical translated source";
    }

    /// <summary>
    /// The extension is lower-cased first, so "Tour-de.XLIFF" maps to XLIFF 2.0, while ".xlf" or
    /// any unknown extension maps to XLIFF 1.2.
    /// </summary>
    static ITranslationFormat FormatForExport(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".xliff" => TranslationFormats.Xliff20,
        ".csv" => TranslationFormats.Csv,
        ".docx" => TranslationFormats.Word,
        _ => TranslationFormats.Xliff12,
    };

    const string ExportFilter =
        "XLIFF 1.2 (*.xlf)|*.xlf|XLIFF 2.0 (*.xliff)|*.xliff|CSV (*.csv)|*.csv|Word table (*.docx)|*.docx";

    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    Task ExportAll() => ExportAsync(ExportScope.All);

    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    Task ExportNeedsWork() => ExportAsync(ExportScope.NeedsWork);

    async Task ExportAsync(ExportScope scope)
    {
        if (_doc is null || Store is not { } store || SelectedLanguage is not { } lang) return;
        // Suggests the project title without extension plus the language, for example
        // "Tour-de.xlf".
        var path = _dialogs.ShowSaveFile(ExportFilter,
            Path.GetFileNameWithoutExtension(_doc.Project.Title) + "-" + lang + ".xlf",
            "Export translations");
        if (path is null) return;
        try
        {
            // The export document is built on the calling thread. Only serializing and writing run
            // in the background, and the format is fully serialized into memory before the file is
            // written.
            var document = store.CreateDocument(lang, scope);
            var format = FormatForExport(path);
            await _main.Busy.RunInBackgroundAsync(
                "Writing " + Path.GetFileName(path) + "…", (_, _) =>
            {
                using var stream = new MemoryStream();
                format.Write(document, stream);
                File.WriteAllBytes(path, stream.ToArray());
                return true;
            });
            _main.StatusText = $"Exported {document.Units.Count} texts to {Path.GetFileName(path)}";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The file could not be written:\n" + ex.Message, "Export translations");
        }
    }

    const string ImportFilter =
        "Translation files (*.xlf;*.xliff;*.csv;*.docx)|*.xlf;*.xliff;*.csv;*.docx|All files (*.*)|*.*";

    [RelayCommand(CanExecute = nameof(HasSelectedLanguage))]
    async Task Import()
    {
        if (_doc is null || Store is not { } store || SelectedLanguage is not { } lang) return;
        var path = _dialogs.ShowOpenFile(ImportFilter, "Import translations");
        if (path is null) return;
        try
        {
            // Reading, format detection from the path and the content, and parsing run in the
            // background. An unrecognized file raises TranslationFormatException, which is shown
            // as an error dialog.
            var document = await _main.Busy.RunInBackgroundAsync(
                "Reading " + Path.GetFileName(path) + "…", (_, _) =>
            {
                using var stream = new MemoryStream(File.ReadAllBytes(path));
                var format = TranslationFormats.ForFile(path, stream)
                    ?? throw new TranslationFormatException(
                        "Unknown file type. Use .xlf, .xliff, .csv or .docx.");
                return format.Read(stream);
            });
            // Nothing is changed until the plan is shown. A plan with nothing to apply and nothing
            // unmatched only shows its summary, and otherwise the user must confirm.
            var plan = store.PlanImport(document, lang);
            if (plan.AppliedCount == 0 && plan.Unmatched.Count == 0)
            {
                _dialogs.ShowMessage(plan.Summarize(), "Import translations");
                return;
            }
            if (!_dialogs.AskYesNo(plan.Summarize() + "\n\nApply these translations?", "Import translations"))
                return;
            _doc.Execute(store.ApplyImport(plan));
            _doc.Undo.SealMerge();
            Refresh();
            // After applying the import, the overflow check runs for the imported language, so the
            // status line can say whether the new texts fit.
            var overflowing = RunOverflowCheck(lang);
            _main.StatusText = $"Imported {plan.AppliedCount} translations into {lang}"
                + (overflowing == 0 ? "; every text fits its box"
                    : $"; {overflowing} text{(overflowing == 1 ? " is" : "s are")} too long for the box (see the list under the table)");
        }
        catch (TranslationFormatException ex)
        {
            _dialogs.ShowError(ex.Message, "Import translations");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The file could not be read:\n" + ex.Message, "Import translations");
        }
    }

    /// <summary>
    /// True from the first check until CloseOverflow, even when the check found nothing.
    /// </summary>
    public bool HasOverflowReport => OverflowLanguage is not null;

    /// <summary>Message above the overflow list: empty while the check has not
    /// been run, so the editor stays quiet until you ask.</summary>
    public string OverflowText => OverflowLanguage is not { } lang ? string.Empty
        : OverflowItems.Count == 0
            ? $"Every text fits its box in {lang} (desktop, tablet and mobile)."
            : $"{OverflowItems.Count} text{(OverflowItems.Count == 1 ? " is" : "s are")} too long for the box in {lang}. Double-click a line to go there.";

    /// <summary>
    /// Needs an open document and either a selected target or a pseudo-localized canvas.
    /// </summary>
    bool CanCheckOverflow() => _doc is not null
        && (SelectedLanguage is not null || PseudoLocalizer.IsPseudo(ViewLanguage));

    /// <summary>Same check the toolbar button runs; returns how many texts
    /// overflow (the caller decides how to report that).</summary>
    public int CheckOverflowNow()
    {
        if (_doc is null) return 0;
        // A pseudo-localized canvas takes precedence over the selected target, and with neither,
        // zero is returned without checking.
        var lang = PseudoLocalizer.IsPseudo(ViewLanguage) ? ViewLanguage : SelectedLanguage;
        return lang is null ? 0 : RunOverflowCheck(lang);
    }

    [RelayCommand(CanExecute = nameof(CanCheckOverflow))]
    void CheckOverflow() => CheckOverflowNow();

    /// <summary>
    /// Replaces the list with the new results. Boxes that overflow only in this language come
    /// before those that also overflow in the source (false sorts first), and within each group the
    /// largest excess comes first.
    /// </summary>
    int RunOverflowCheck(string lang)
    {
        OverflowItems.Clear();
        foreach (var item in TextOverflowReport.Check(_doc!.Project, lang)
            .OrderBy(i => i.AlsoInSource).ThenByDescending(i => i.Excess))
            OverflowItems.Add(item);
        OverflowLanguage = null;    // notify even when checking the same language twice
        OverflowLanguage = lang;
        return OverflowItems.Count;
    }

    [RelayCommand]
    void CloseOverflow()
    {
        // Hides the report, and OverflowText returns empty until the next check.
        OverflowItems.Clear();
        OverflowLanguage = null;
    }

    /// <summary>Double-click jumps to the slide holding the box, in
    /// the canvas language the box was measured in (pseudo-localized when
    /// checking with pseudo, otherwise that language's own translation).</summary>
    [RelayCommand]
    void GoToOverflow(TextOverflowItem item)
    {
        // The command parameter can be null, for example when the command runs without a bound
        // item; the selected list line is used instead.
        item ??= SelectedOverflow;
        if (item is null || _doc is null || OverflowLanguage is not { } lang) return;
        // Switches the canvas to the measured language so the overflowing text is visible, and
        // leaves it unchanged when the check was run on the source.
        if (!string.Equals(lang, SourceLanguage, StringComparison.OrdinalIgnoreCase))
            ViewLanguage = lang;
        // Builds a search hit keyed "overflow:" plus the object id, so the main view model's
        // search navigation can select the box on its slide.
        _main.NavigateToHit(new Core.Search.SearchHit("overflow:" + item.ObjectId,
            Core.Search.SearchField.AltText, item.SlideId, item.ObjectId, null,
            item.Summary, "", ""), null);
    }
}
