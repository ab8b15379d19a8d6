using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Review;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Jobs;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Publish;
using NortaRo.Publish.Review;
using NortaRo.Wpf.Rendering;
using Microsoft.Extensions.Logging;
using Icons = NortaRo.Core.Shapes.Icons;

namespace NortaRo.App.ViewModels;

/// <summary>The shell's view model behind the ribbon.</summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    [RelayCommand]
    private void CopyOverrides(string? spec)
    {
        if (Document?.CurrentSlide is not { Mode: SlideLayoutMode.Responsive } slide
            || Document.Selection.IsEmpty || spec is null)
        {
            return;
        }

        // The spec takes the form "From>To" with Breakpoint names, for example "Tablet>Mobile".
        // Anything that does not split into exactly two valid names is ignored without a message.
        var parts = spec.Split('>');
        if (parts.Length != 2
            || !Enum.TryParse(parts[0], out Breakpoint from)
            || !Enum.TryParse(parts[1], out Breakpoint to))
        {
            return;
        }

        var steps = new List<IModelCommand>();
        foreach (var o in Document.Selection.Items)
        {
            // Copying from Desktop reads the base value, because Desktop keeps no override set.
            // Other breakpoints read only their own override, and properties with no value there
            // are skipped rather than written as null.
            var values = OverridableProperties.All
                .Where(p => p.AppliesTo(o))
                .Select(p => (Property: p, Value: from == Breakpoint.Desktop ? p.GetBase(o) : p.GetOverride(o.Overrides.For(from))))
                .Where(t => t.Value is not null)
                .Select(t => EditorCommands.Write(o, t.Property.Name, t.Value!, to))
                .ToList();
            if (values.Count > 0)
            {
                // Each object gets its own batch, and objects with nothing to copy add no step.
                // The whole copy then runs as one composite command.
                steps.Add(new PropertyBatchCommand($"Copy {from} to {to}", values));
            }
        }

        if (steps.Count == 0)
        {
            StatusText = $"Nothing to copy from {from}";
            return;
        }

        Document.Execute(new CompositeCommand($"Copy {from} to {to} overrides", steps));
        // SealMerge closes the undo entry, so a following edit cannot merge into this copy and
        // each copy undoes on its own.
        Document.Undo.SealMerge();
        StatusText = $"Copied {from} values to {to}";
    }

    /// <summary>Preview width in pixels, from a device preset or a numeric string/double.</summary>
    [RelayCommand]
    private void SetPreviewWidth(object? width)
    {
        if (Document is null)
        {
            return;
        }

        // A string is parsed with the invariant culture, so "375.5" works the same on every system
        // locale. An unknown type or an unparsable text becomes NaN and leaves the width
        // unchanged.
        double w = width switch
        {
            DevicePreset device => device.Width,
            double d => d,
            string text when double.TryParse(text, System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out var parsed) => parsed,
            _ => double.NaN
        };
        if (double.IsNaN(w))
        {
            return;
        }

        Document.PreviewWidth = w;
        // The status reads Breakpoint after the width is set, so it reports the breakpoint the new
        // width falls into.
        StatusText = $"Preview width {w:0}px ({Document.Breakpoint})";
    }

    /// <summary>Hides or shows the selection on the current preview breakpoint.</summary>
    [RelayCommand]
    private void ToggleHideOnBreakpoint()
    {
        if (Document?.CurrentSlide is not { Mode: SlideLayoutMode.Responsive } slide || Document.Selection.IsEmpty)
        {
            return;
        }

        var bp = Document.Breakpoint;
        // Objects serving as a layer's ResponsiveRoot are left out, so hiding never applies to a
        // layer's root itself.
        var targets = Document.Selection.Items
            .Where(o => !slide.AllLayers().Any(l => ReferenceEquals(l.ResponsiveRoot, o))).ToList();
        if (targets.Count == 0)
        {
            return;
        }

        // If every target is already hidden on this breakpoint, the toggle shows them all. A mixed
        // selection is hidden as a whole.
        var hide = !targets.All(o => PropertyCascade.GetEffectiveValue<bool>(o, bp, nameof(SlideObject.Hidden)));
        Document.Execute(EditorCommands.SetMany(targets, nameof(SlideObject.Hidden), hide, bp));
        Document.Undo.SealMerge();
        StatusText = hide ? $"Hidden on {bp} — select it in the Timeline to show it again" : $"Shown on {bp}";
        if (hide)
        {
            // The selection is cleared because hidden objects can no longer be picked on the
            // canvas. The status text points to the Timeline instead.
            Document.Selection.Clear();
        }
    }

    /// <summary>Drops per-breakpoint overrides on the selection for the current responsive breakpoint.</summary>
    [RelayCommand]
    private void ResetOverrides()
    {
        if (Document?.CurrentSlide is not { Mode: SlideLayoutMode.Responsive } slide
            || Document.Breakpoint == Breakpoint.Desktop || Document.Selection.IsEmpty)
        {
            StatusText = "Select objects and a Tablet or Mobile breakpoint to reset overrides";
            return;
        }

        var bp = Document.Breakpoint;
        var steps = Document.Selection.Items.Select(o => CascadeCommands.ResetAll(o, bp)).ToList();
        Document.Execute(new CompositeCommand($"Reset {bp} overrides", steps));
        Document.Undo.SealMerge();
        StatusText = $"Reset {bp} overrides";
    }

    // ---- Review -------------------------------------------------------------------------------
    //
    // The ribbon's Review tab is bound to this view model rather than to the comments panel's own: the
    // same data and export code run whether the panel is open or closed, so the buttons work from any tab.

    /// <summary>The comments panel's view model.</summary>
    public CommentsViewModel? Comments { get; set; }

    /// <summary>Raised when the comments panel should be shown.</summary>
    public event EventHandler? CommentsRequested;

    /// <summary>Exports review packages and reads reviewers' comments; created on first use.</summary>
    public IReviewExchange ReviewExchange
    {
        // The exchange is created lazily, so a test can assign its own before first use.
        get => _reviewExchange ??= new NortaRo.Publish.Review.ReviewExchange(_publisher);
        set => _reviewExchange = value;
    }

    /// <summary>The name put on comments: the saved author name, or the Windows user name.</summary>
    public string ReviewAuthor
    {
        get => !string.IsNullOrWhiteSpace(_settings.Current.AuthorName)
            ? _settings.Current.AuthorName
            : Environment.UserName;
        set
        {
            // A blank name is saved as null, so the getter falls back to the Windows user name
            // rather than showing an empty author.
            _settings.Current.AuthorName = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
            _settings.SaveInBackground();
            OnPropertyChanged(nameof(ReviewAuthor));
        }
    }

    /// <summary>Opens the comments panel.</summary>
    [RelayCommand]
    private void ShowComments() => CommentsRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>Review's Add Comment: opens the comments panel from anywhere in the window.</summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private void AddComment() => CommentsRequested?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Packages the open course for reviewers (Review > Export Review Package).
    /// </summary>
    /// <remarks>
    /// Reviewers open the package, click Comments, and send back a small JSON file. It is a snapshot
    /// of <b>now</b> – export again after fixing the review comments.
    /// </remarks>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ExportReviewPackageAsync()
    {
        var doc = Document?.Document;
        if (doc is null)
        {
            return;
        }

        var folder = _dialogs.ShowFolder(_settings.Current.LastPublishFolder,
            "Choose a folder for the review package");
        if (folder is null)
        {
            return;
        }

        var target = Path.Combine(folder, SafeFolderName(doc.Project.Title) + "-review");
        // Agreeing to replace lets the export write into the existing folder. Declining leaves it
        // untouched.
        if (Directory.Exists(target) &&
            !_dialogs.AskYesNo(target + "\nalready exists. Replace its contents?", "Export Review Package"))
        {
            return;
        }

        // The export gets a snapshot of the project rather than the live tree, so an edit made while
        // it runs does not ride along.
        var snapshot = await ModelCloner.SnapshotAsync(doc.Project);
        try
        {
            // The export runs as a background job behind the busy indicator.
            var export = await Busy.RunAsync("Exporting the review package…",
                (_, _) => HistoryJobs!.RunAsync("Exporting review package",
                    ctx => ReviewExchange.ExportAsync(snapshot, doc.Assets,
                        new ReviewExportOptions(target), ctx, ctx.Token)));

            // ZipPath can be null, and the folder is reported in that case.
            StatusText = "Review package ready: " + (export.ZipPath ?? export.Directory);
            _dialogs.ShowMessage(
                "The review package is ready:\n" + export.Directory +
                "\n\nSend the zip (or the folder) to your reviewers. They open index.html, click " +
                "Comments, and send you the JSON file they download. Import it with File > Info > Import " +
                "Review Comments.",
                "Export Review Package");
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.LogError(ex, "Review export failed");
            _dialogs.ShowError("Could not export the review package:\n" + ex.Message, "Export Review Package");
        }
    }

    /// <summary>
    /// Reads a reviewer's JSON back in (File > Info > Import Review Comments).
    /// </summary>
    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task ImportReviewCommentsAsync()
    {
        var doc = Document;
        if (doc is null)
        {
            return;
        }

        var path = _dialogs.ShowOpenFile(ReviewFileFilter, "Import Review Comments");
        if (path is null)
        {
            return;
        }

        try
        {
            var exchange = ReviewExchange;
            var json = await File.ReadAllTextAsync(path);
            var parsed = exchange.Parse(json);
            var plan = ReviewExchange.PlanImport(doc.Project, parsed);

            // A file meant for another course is imported only after the user confirms.
            if (plan.WrongProject
                && !_dialogs.AskYesNo("These comments were written for a different course. Import them anyway?",
                    "Import Review Comments"))
            {
                return;
            }

            // Command is null when nothing needs to change, for example when every comment is a
            // duplicate. In that case the project is not touched and no undo entry is made.
            if (plan.Command is { } command)
            {
                doc.Execute(command);
            }

            var result = plan.Added == 0
                ? $"Nothing new: all {plan.Duplicates} comment(s) from {parsed.Reviewer} are already in the project."
                : $"Imported {plan.Added} comment(s) from {parsed.Reviewer}."
                  + (plan.Duplicates > 0 ? $" {plan.Duplicates} were already there." : "")
                  + (plan.UnknownSlide > 0 ? $" {plan.UnknownSlide} belong to slides that no longer exist." : "");

            StatusText = result;
            _dialogs.ShowMessage(result, "Import Review Comments");
            // The panel opens only when something new arrived.
            if (plan.Added > 0)
            {
                CommentsRequested?.Invoke(this, EventArgs.Empty);
            }
        }
        catch (Exception ex) when (ex is ProjectFormatException or IOException or UnauthorizedAccessException)
        {
            _log.LogWarning(ex, "Review import failed");
            _dialogs.ShowError(ex.Message, "Import Review Comments");
        }
    }

    private static string SafeFolderName(string name)
    {
        // Invalid file-name characters become '_'. A title made only of spaces, or an empty title,
        // falls back to "course".
        string safe = string.Concat(name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c)).Trim();
        return safe.Length == 0 ? "course" : safe;
    }

    // ---- Focus order and button icons -----------------------------------------------------------

    /// <summary>Lets the user pick which elements take focus, in which order, and which stay hidden
    /// from assistive technology.
    /// Returns the confirmed order, or <see langword="null"/> when cancelled. Wired by the window.</summary>
    public Func<IReadOnlyList<FocusOrderRow>, string, IReadOnlyList<FocusOrderRow>?>? PickFocusOrder { get; set; }

    /// <summary>The current layer's focus-order rows.</summary>
    public IReadOnlyList<FocusOrderRow> FocusOrderRows()
    {
        var slide = Document?.CurrentSlide;
        if (slide is null)
        {
            return Array.Empty<FocusOrderRow>();
        }

        // When no layer is active, the slide's base layer is used, matching ShowFocusOrder.
        var layer = Document!.ActiveLayer ?? slide.BaseLayer;
        return FocusOrder.Current(slide, layer)
            .Select(o => new FocusOrderRow(o, o.Accessibility.HiddenFromScreenReaders, o.Accessibility.AltText))
            .ToList();
    }

    /// <summary>Shows the order in which keyboard focus moves through this layer and lets the user
    /// change it.</summary>
    [RelayCommand]
    private void ShowFocusOrder()
    {
        var slide = Document?.CurrentSlide;
        if (slide is null || PickFocusOrder is null)
        {
            return;
        }

        var layer = Document!.ActiveLayer ?? slide.BaseLayer;
        var rows = FocusOrderRows();
        if (rows.Count == 0)
        {
            _dialogs.ShowMessage(
                "Nothing on this layer takes keyboard focus yet. Buttons, input controls, markers and " +
                "objects with a click or hover trigger are listed here.", "Focus Order");
            return;
        }

        var title = layer.IsBase ? slide.Name : slide.Name + " - " + layer.Name;
        var chosen = PickFocusOrder(rows, title);
        if (chosen is null)
        {
            return;
        }

        ApplyFocusOrder(chosen);
    }

    /// <summary>Rewrites the tab orders and the hidden flags in one undoable step; returns false when
    /// nothing would change.</summary>
    public bool ApplyFocusOrder(IReadOnlyList<FocusOrderRow> rows)
    {
        // Apply returns no command when the rows would change nothing. In that case nothing runs
        // and false is returned.
        if (Document is not { } doc || FocusOrder.Apply(rows) is not { } command)
        {
            return false;
        }

        doc.Execute(command);
        doc.Undo.SealMerge();
        // Only rows left visible count as focus stops in the message.
        StatusText = $"Focus order set for {rows.Count(r => !r.Hidden)} objects";
        return true;
    }

    /// <summary>The icons the button's Icon gallery can show: the suggested ones first, then every
    /// icon in the library, each once.</summary>
    public IReadOnlyList<ButtonIconItem> ButtonIconItems
    {
        get
        {
            // Suggested ids come first, and Distinct drops their later repeats without regard to
            // letter case. An id the library cannot find is dropped by OfType. The list is built
            // once and then cached.
            _buttonIconItems ??= Icons.ButtonIcons.Suggested
                .Concat(Icons.IconLibrary.Default.Icons.Select(i => i.Id))
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(id => Icons.IconLibrary.Default.Find(id))
                .OfType<Icons.IconDefinition>()
                .Select(i => new ButtonIconItem(i.Id, i.Name, ShapeVisuals.ToGeometry(Icons.IconOutline.Native(i)), SetButtonIconCommand))
                .ToList();
            return _buttonIconItems;
        }
    }

    private List<ButtonObject> SelectedButtons =>
        Document?.Selection.Items.OfType<ButtonObject>().ToList() ?? [];

    /// <summary>Picks the icon drawn on the selected buttons; an empty id removes it.</summary>
    [RelayCommand]
    private void SetButtonIcon(string? iconId)
    {
        // A blank id is stored as null, which removes the icon. Other ids are trimmed before being
        // stored.
        var value = string.IsNullOrWhiteSpace(iconId) ? null : iconId.Trim();
        SetEach<string?>(o => o as ButtonObject, nameof(ButtonObject.IconId), value,
            value is null ? "Remove Button Icon" : "Button Icon");
        StatusText = value is null
            ? "Button icon removed"
            : "Button icon: " + (Icons.IconLibrary.Default.Find(value)?.Name ?? value);
    }

    /// <summary>Puts the selected buttons' icon on the left, right, above or below the text.</summary>
    [RelayCommand]
    private void SetButtonIconPlacement(string? placement)
    {
        if (!Enum.TryParse(placement, true, out ButtonIconPlacement value))
        {
            return;
        }

        var buttons = SelectedButtons;
        if (buttons.Count == 0)
        {
            return;
        }

        // A placement means nothing without an icon, so the command stops when no selected button
        // has one.
        if (buttons.All(b => b.IconId is null))
        {
            StatusText = "Choose an icon first (Button Icon)";
            return;
        }

        SetEach<ButtonIconPlacement>(o => o as ButtonObject, nameof(ButtonObject.IconPlacement), value,
            "Button Icon Position");
    }

    /// <summary>Colours the selected buttons' icon; an empty value clears the colour.</summary>
    [RelayCommand]
    private void SetButtonIconColor(string? color) =>
        SetEach<string?>(o => o as ButtonObject, nameof(ButtonObject.IconColor),
            string.IsNullOrWhiteSpace(color) ? null : color, "Button Icon Color");

    // ---- Help: diagnostics and credits ---------------------------------------------------------

    /// <summary>Opens the diagnostics window; wired by the window.</summary>
    public Action? ShowDiagnosticsWindow { get; set; }

    [RelayCommand]
    private void ShowDiagnostics() => ShowDiagnosticsWindow?.Invoke();

    /// <summary>Opens the ribbon customisation window.</summary>
    [RelayCommand]
    private void CustomizeRibbon() => ViewRequested?.Invoke(this, CustomizeRibbonView);

    /// <summary>Opens the graphics settings page.</summary>
    [RelayCommand]
    private void ShowGraphicsSettings() => ViewRequested?.Invoke(this, "GraphicsSettings");

    /// <summary>Opens the media settings page (FFmpeg, import conversion, narration format).</summary>
    [RelayCommand]
    private void ShowMediaSettings() => ViewRequested?.Invoke(this, "MediaSettings");

    /// <summary>The notices file shipped next to the executable; <see langword="null"/> when missing.</summary>
    public static string? ThirdPartyNoticesPath()
    {
        var path = Path.Combine(AppContext.BaseDirectory, "THIRD_PARTY_NOTICES.md");
        return File.Exists(path) ? path : null;
    }

    /// <summary>Shows the third-party notices shipped with the program.</summary>
    [RelayCommand]
    private void ShowThirdPartyNotices()
    {
        var path = ThirdPartyNoticesPath();
        if (path is null)
        {
            _dialogs.ShowMessage("The notices file (THIRD_PARTY_NOTICES.md) is not next to NortaRo.exe.",
                "Third-Party Notices");
            return;
        }

        string text;
        try
        {
            text = File.ReadAllText(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(ex.Message);
            return;
        }

        ShowTextWindow?.Invoke("Third-Party Notices", text);
    }

    /// <summary>Shows a title and a text in a window; wired by the window.</summary>
    public Action<string, string>? ShowTextWindow { get; set; }

    // ---- Media file actions ----------------------------------------------------------------------

    private MediaObject? SelectedMediaFile => Document?.Selection.Primary as MediaObject;

    /// <summary>Audio/Video: "Change…" — imports a new file into the project and points the selected clip
    /// at it (undoable). A clip that played from a web address is switched over to the imported file.</summary>
    [RelayCommand]
    private async Task ChangeMedia()
    {
        if (SelectedMediaFile is not { } media)
        {
            return;
        }

        bool wantVideo = media is VideoObject;
        var path = _dialogs.ShowOpenFile(
            wantVideo
                ? "Video files|*.mp4;*.m4v;*.webm;*.mov;*.mkv;*.avi;*.wmv;*.ogv|All files|*.*"
                : "Audio files|*.mp3;*.wav;*.m4a;*.aac;*.ogg;*.opus;*.flac;*.wma|All files|*.*",
            wantVideo ? "Change Video" : "Change Audio");
        if (path is null)
        {
            return;
        }

        try
        {
            await Busy.RunAsync("Adding " + Path.GetFileName(path) + "…", (_, _) => ChangeMediaAsync(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not import the file:\n" + ex.Message);
        }
    }

    public async Task ChangeMediaAsync(string path)
    {
        if (Document is not { } doc || SelectedMediaFile is not { } media)
        {
            return;
        }

        // The clip is switched over in one undoable step.
        PreparedMedia? pick = null;
        try
        {
        pick = await MediaImportCoordinator.PrepareAsync(path, new BusyDialogs(_dialogs, Busy));
        if (pick is null)
        {
            return;
        }

        // The import copies the file into the project bundle off the UI thread. pick.Path may
        // differ from the chosen path, because PrepareAsync can hand back a prepared copy that is
        // disposed in the finally block.
        var asset = await Task.Run(() => doc.Document.Assets.Import(pick.Path));
        pick.FillAsset(asset);
        // The asset add, the new AssetId and the cleared Url and trim points share one
        // transaction, so a single undo puts the clip back on its old file. Trim values are reset
        // because they were set against the old clip's length.
        using (doc.Undo.BeginTransaction(media is VideoObject ? "Change Video" : "Change Audio"))
        {
            doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
            doc.Execute(SetPropertyCommand.Create(media, nameof(MediaObject.AssetId), asset.Id));
            if (media.Url is not null)
            {
                doc.Execute(SetPropertyCommand.Create(media, nameof(MediaObject.Url), null));
            }

            if (media.TrimStart != 0)
            {
                doc.Execute(SetPropertyCommand.Create(media, nameof(MediaObject.TrimStart), 0d));
            }

            if (media.TrimEnd is not null)
            {
                doc.Execute(SetPropertyCommand.Create(media, nameof(MediaObject.TrimEnd), null));
            }
        }

        StatusText = media.Name + " now plays " + Path.GetFileName(path);
        }
        finally
        {
            // The prepared file is disposed on every path out, including a cancelled prepare, a
            // failed import and a successful switch.
            pick?.Dispose();
        }
    }

    /// <summary>Audio/Video: "Save As…" — copies the clip's file somewhere else on disk.</summary>
    [RelayCommand]
    private void SaveMediaAs()
    {
        if (Document is not { } doc || SelectedMediaFile is not { AssetId: { } assetId }
            || doc.Project.FindAsset(assetId) is not { } asset)
        {
            return;
        }

        // The suggested name keeps the stored file's extension even when the original name
        // differs, because the saved bytes are in that format.
        var extension = Path.GetExtension(asset.FileName);
        var suggested = Path.GetFileNameWithoutExtension(string.IsNullOrWhiteSpace(asset.OriginalName)
            ? asset.FileName
            : asset.OriginalName) + extension;
        var target = _dialogs.ShowSaveFile(
            extension.TrimStart('.').ToUpperInvariant() + " file|*" + extension + "|All files|*.*",
            suggested, "Save Media As");
        if (target is null)
        {
            return;
        }

        SaveMediaTo(target);
    }

    /// <summary>Copies the selected media from the project bundle to <paramref name="target"/>; testable
    /// counterpart of the Save As dialog.</summary>
    public bool SaveMediaTo(string target)
    {
        // This check covers a clip with no asset, an asset missing from the project and a file
        // missing on disk. Each of these shows the same error.
        if (Document is not { } doc || SelectedMediaFile is not { AssetId: { } assetId }
            || doc.Project.FindAsset(assetId) is not { } asset
            || doc.AssetPath(asset) is not { } source || !File.Exists(source))
        {
            _dialogs.ShowError("This clip has no file in the project (a website video or a missing file).");
            return false;
        }

        try
        {
            // Overwrite is allowed because the save dialog already asked before replacing an
            // existing file.
            File.Copy(source, target, overwrite: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError(ex.Message);
            return false;
        }

        StatusText = "Saved " + Path.GetFileName(target);
        return true;
    }
}
