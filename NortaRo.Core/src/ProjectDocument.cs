using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Parts;
using NortaRo.Core.Model;
using NortaRo.Core.Linking;
using NortaRo.Core.Versioning;

namespace NortaRo.Core;

public sealed class ProjectDocument : ObservableObject, IDisposable
{
    private string? _filePath;
    private long _editCount;
    private PackageSaveState _packageState = new();
    private readonly SlideJsonCache _slideJson = new();
    public ProjectLoadReport LoadReport { get; private set; } = new ProjectLoadReport();
    public IncrementalSaveOptions SaveOptions { get; set; } = IncrementalSaveOptions.Default;

    private ProjectDocument(Project project, IAssetStore assets, string? filePath)
    {
        Project = project;
        Assets = assets;
        _filePath = filePath;
        Undo = new UndoManager(500);
        // Forwards the undo manager's dirty flag so bindings on IsDirty are updated.
        Undo.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(UndoManager.IsDirty))
            {
                OnPropertyChanged(nameof(IsDirty));
            }
        };
        Undo.Changed += (_, e) =>
        {
            // Incremented atomically because EditCount is read from background builds.
            Interlocked.Increment(ref _editCount);
            TrackSlideJson(e);
        };
    }

    public SlideJsonCache SlideJson => _slideJson;

    /// Любая внешняя инвалидация контента проходит здесь, а не через голый
    /// SlideJson.Invalidate: вместе со срезом JSON сбрасывается и кэш
    /// символьной синхронизации проекта.
    public void InvalidateSlideJson(IReadOnlySet<string>? slideIds = null)
    {
        _slideJson.Invalidate(slideIds);
        SymbolSync.Forget(Project);
    }

    /// Вызывающий может уточнить минимальную область инвалидации (например,
    /// удалились слайды — в Project их уже нет, выводить неоткуда). Без
    /// подсказки — см. TrackSlideJson.
    public Func<UndoChangedEventArgs, IReadOnlySet<string>?>? SlideJsonScope { get; set; }

    /// Устаревание кэша по-командно: для выполнения, отмены и повтора команды
    /// область выводится через ChangeScope.SlidesWritten; вызывающий может
    /// уточнить её через SlideJsonScope; иначе — пересборка всего. Прочие
    /// изменения очищают кэш целиком.
    private void TrackSlideJson(UndoChangedEventArgs e)
    {
        // This runs before the early returns, so the symbol cache is dropped even when the slide
        // cache is empty.
        if(e.Kind is UndoChangeKind.Undone or UndoChangeKind.Redone or UndoChangeKind.Reloaded)
        {
            SymbolSync.Forget(Project);  // undo/redo может откатить символьный проект — устаревший кэш не должен остаться навсегда
        }
        // Saving changes no content, and an empty cache has nothing to go stale.
        if(e.Kind == UndoChangeKind.Saved || _slideJson.Count == 0)
        {
            return;
        }
        // Anything other than execute, undo or redo (a reload, for example) clears the whole
        // cache.
        if(e.Kind is not (UndoChangeKind.Executed or UndoChangeKind.Undone or UndoChangeKind.Redone))
        {
            _slideJson.Clear();
            return;
        }
        // The step is passed separately only when it differs from the command itself, so the same
        // object is never scoped twice.
        var alternative = e.Step is not null && !ReferenceEquals(e.Step, e.Command) ? e.Step : null;
        // When ChangeScope cannot derive the written slides, the caller's SlideJsonScope hint is
        // used; if that is also null, Invalidate receives null.
        _slideJson.Invalidate(ChangeScope.SlidesWritten(Project, e.Command, alternative)
            ?? SlideJsonScope?.Invoke(e));
    }

    /// Та же сериализация, что и при сохранении.
    public byte[] SerializeForSave()
    {
        // Inside a transaction the cached slide JSON may already be out of date, so the cache is
        // cleared and everything is serialized from the model.
        if (Undo.InTransaction || !SaveOptions.ReuseSlideJson)
        {
            _slideJson.Clear(); // транзакция мутирует уже собранные слайды; либо повторное использование отключено
            return ProjectSerializer.Default.SerializeUtf8(Project);
        }
        return ProjectSerializer.Default.SerializeUtf8(Project, _slideJson);
    }

    /// Растёт на любом изменении, включая undo/redo и возврат к сохранённому
    /// состоянию; фоновая сборка сверяется с ним, чтобы не выпустить диагностику
    /// устаревшего снимка.
    public long EditCount => Interlocked.Read(ref _editCount);

    public Project Project { get; }

    public IAssetStore Assets { get; }

    public UndoManager Undo { get; }

    public string? FilePath
    {
        get => _filePath;
        private set
        {
            // DisplayName depends on FilePath, so it is raised only when the path actually
            // changes.
            if (SetProperty(ref _filePath, value))
            {
                OnPropertyChanged(nameof(DisplayName));
            }
        }
    }

    public string DisplayName => FilePath is not null
        ? Path.GetFileNameWithoutExtension(FilePath)
        : Project.Title;

    public bool IsDirty => Undo.IsDirty;

    public void Execute(IModelCommand command)
    {
        Undo.Execute(command);
    }

    public static ProjectDocument CreateNew(string title = "Untitled Course")
        => FromProject(Project.CreateNew(title));

    public static ProjectDocument FromProject(Project project, IAssetStore? assets = null)
        => new(project, assets ?? new FileAssetStore(), null);

    public static Task<ProjectDocument> OpenAsync(string path, CancellationToken ct = default)
        => OpenAsync(path, null, ct);

    // Чтение пакета (ProjectFile.OpenLazy) — на фоновом потоке.
    public static async Task<ProjectDocument> OpenAsync(string path, ProjectLoadOptions? options, CancellationToken ct = default)
    {
        var state = new PackageSaveState();
        // The cancellation token only stops the task before it starts; an OpenLazy call already
        // running is not cancelled.
        var opened = await Task.Run(() => ProjectFile.OpenLazy(path, state, options: options), ct).ConfigureAwait(false);
        var document = new ProjectDocument(opened.Project, opened.Assets, Path.GetFullPath(path))
        {
            _packageState = state,
            LoadReport = opened.Report
        };

        // A package that needed repairs on load differs from the file on disk, so it starts out
        // dirty.
        if (opened.Report.HasRepairs)
        {
            document.Undo.MarkUnsaved();
        }
        return document;
    }

    // Восстановленный из .autosave проект привязывается к исходному пути и считается несохранённым.
    public static async Task<ProjectDocument> OpenRecoveredAsync(string autosavePath, string? originalPath, CancellationToken ct = default)
    {
        var opened = await Task.Run(() => ProjectFile.OpenExtracted(autosavePath), ct).ConfigureAwait(false);
        // A null original path leaves the document without a file, so it has to be saved with Save
        // As.
        var document = new ProjectDocument(opened.Project, opened.Assets, originalPath is null ? null : Path.GetFullPath(originalPath))
        {
            LoadReport = opened.Report
        };
        document.Undo.MarkUnsaved();
        return document;
    }

    /// LastSave публикуется до события Saved; событие получает снимок версии
    /// ровно того содержимого, что было записано.
    public async System.Threading.Tasks.Task SaveAsync(string? path = null, CancellationToken ct = default)
    {
        var target = path ?? FilePath
                     ?? throw new InvalidOperationException("No file path; use Save As.");
        // Sealing first keeps edits made after the save from merging into the entry that MarkSaved
        // marks as clean.
        Undo.SealMerge(); // последний дребезг редактирования — отдельная запись
        var json = SerializeForSave();
        // The snapshot is built from the same bytes that are written, so the Saved event describes
        // exactly the stored content.
        var snapshot = VersionSnapshot.FromUtf8(json, Project);
        _packageState.Options = SaveOptions;
        // LastSave is set before FilePath, MarkSaved and the Saved event, so subscribers see the
        // result of this save.
        LastSave = await ProjectFile.SaveJsonAsync(json, snapshot.Assets, Assets, target, _packageState, ct);
        FilePath = Path.GetFullPath(target);
        // A lazily loaded store is pointed at the newly written package, using only assets that
        // have a file name.
        if (Assets is PackageAssetStore lazy)
        {
            lazy.Rebase(FilePath, snapshot.Assets.Where(a => !string.IsNullOrEmpty(a.FileName)).Select(a => FileAssetStore.SafeName(a.FileName)));
        }
        Undo.MarkSaved();
        Saved?.Invoke(this, new DocumentSavedEventArgs(FilePath, snapshot));
    }

    public async System.Threading.Tasks.Task<ProjectRepairResult> RepairAsync(
        ProjectCheckReport before, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(before);
        var target = FilePath
            ?? throw new InvalidOperationException("The project has no file yet; save it first.");
        var restored = new List<string>();
        var lost = new List<string>();
        if (Assets is PackageAssetStore lazy)
        {
            // Only problems added after this count belong to this repair; earlier entries in
            // Problems are skipped below.
            var known = lazy.Problems.Count;
            await Task.Run(() =>
            {
                // Each damaged file is rechecked and verified again off the UI thread; any
                // outcomes are added to Problems.
                foreach (var file in before.DamagedAssetFiles) { lazy.Recheck(file); lazy.EnsureVerified(file); }
            }, ct).ConfigureAwait(true);
            foreach (var problem in lazy.Problems.Skip(known))
                (problem.Recovered ? restored : lost).Add(problem.FileName);
        }
        // Files the store did not report on are classified by whether the project still has a
        // matching asset that the store can provide.
        foreach (var file in before.DamagedAssetFiles.Where(f =>
            !restored.Contains(f, StringComparer.OrdinalIgnoreCase)
            && !lost.Contains(f, StringComparer.OrdinalIgnoreCase)))
        {
            var asset = Project.Assets.FirstOrDefault(a => string.Equals(
                Path.GetFileName(a.FileName), file, StringComparison.OrdinalIgnoreCase));
            // Only an asset the store can still provide counts as restored.
            (asset is not null && Assets.Exists(asset) ? restored : lost).Add(file);
        }

        // Force one complete rewrite of this package. The normal incremental save
        // may reuse the very media entry that failed the checker, leaving its damaged copy behind.
        var options = SaveOptions;
        // Dropping the saved package state makes the next save rewrite every entry instead of
        // reusing unchanged ones, so a media entry that failed the checker is not carried over.
        _packageState.Reset();
        SaveOptions = options with { KeepBackup = false };
        try
        {
            await SaveAsync(target, ct).ConfigureAwait(true);
        }
        finally
        {
            // The caller's options come back even if the save throws, so KeepBackup = false
            // applies only to this repair save.
            SaveOptions = options;
        }
        var after = await Task.Run(() => ProjectChecker.Check(target, ct), ct).ConfigureAwait(true);
        return new ProjectRepairResult(before, after, restored, lost);
    }

    public PackageSaveResult? LastSave { get; private set; }

    /// Подписчики узнают об успешном сохранении один раз, после того как
    /// LastSave и FilePath обновлены.
    public event EventHandler<DocumentSavedEventArgs>? Saved;

    public static ProjectDocument FromLoaded(Project project, IAssetStore assets, string? filePath, bool unsaved)
    {
        var document = new ProjectDocument(project, assets, filePath is null ? null : Path.GetFullPath(filePath));
        if (unsaved)
        {
            document.Undo.MarkUnsaved();
        }
        return document;
    }

    public void Dispose()
    {
        // The document owns the asset store and disposes it with itself.
        Assets.Dispose();
    }
}
