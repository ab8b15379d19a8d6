/*
 * Backs the publish pane. The constructor copies saved choices from three stores into the backing
 * fields: app settings, the imaging settings and the media settings. After that, each change
 * handler writes its own choice back to the store it came from. Language ticks and the language
 * mode are turned into document commands, and RefreshLanguages pulls them back from the project
 * under a guard flag so they are not echoed. Run validates first, snapshots the project, builds
 * one PublishOptions and publishes through the busy service, either once or per language. It then
 * merges the results into ResultText and stores the entry file and size report path that enable
 * the two "open" commands.
 */
using System.Collections.ObjectModel;
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.App.ViewModels.Media;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Localization;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;
using NortaRo.Layout;
using NortaRo.Publish;
using NortaRo.Publish.Targets;

namespace NortaRo.App.ViewModels;

/// <summary>
/// Backing for the "Publish" pane: choose target(s) and output, run the publish, then show warnings
/// and "Open output folder".
/// </summary>
public sealed partial class PublishViewModel : ObservableObject
{
    /// <summary>
    /// Assigned only in the constructor. _vm supplies the open document, the media and imaging
    /// services, the busy runner and the status text.
    /// </summary>
    private MainViewModel _vm;
    private IPublisher _publisher;
    private IDialogService _dialogs;
    private SettingsService _settings;

    /// <summary>Starts from the saved choices; they are put in the fields, so the change handlers
    /// don't write them straight back.</summary>
    public PublishViewModel(MainViewModel vm, IPublisher publisher, IDialogService dialogs, SettingsService settings)
    {
        _vm = vm;
        _publisher = publisher;
        _dialogs = dialogs;
        _settings = settings;
        // Offers every ScormCompletion value in declaration order.
        Completions = Enum.GetValues<ScormCompletion>();
        // With no saved folder, defaults to a "NortaRo" folder under the user's Documents.
        _outputFolder = settings.Current.LastPublishFolder
            ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "NortaRo");
        // Matches the saved value against the static option list so the selected item is one of
        // the list's own instances. An unknown saved value falls back to the first option,
        // Original.
        _mediaQuality = QualityOptions.FirstOrDefault(IsCurrentMediaQuality) ?? QualityOptions[0];
        _imageQuality = ImageQualityOptions.FirstOrDefault(IsCurrentImageQuality) ?? ImageQualityOptions[0];
        _imageFormat = ImageFormatOptions.FirstOrDefault(IsCurrentImageFormat) ?? ImageFormatOptions[0];
        _imageCustomQuality = vm.Imaging.Settings.PublishCustomQuality;
        _imageResizeToDisplay = vm.Imaging.Settings.PublishResizeToDisplay;
        _imageStripMetadata = vm.Imaging.Settings.PublishStripMetadata;
        // The setting stores the inverse, so a missing or false PublishUnminified gives Minify
        // true.
        _minify = !settings.Current.PublishUnminified;
        _singleFile = settings.Current.PublishSingleFile;
        // A null saved URL becomes empty, so validation and normalisation always receive a string.
        _assetBaseUrl = settings.Current.PublishAssetBaseUrl ?? string.Empty;
        _hashFileNames = settings.Current.PublishHashFileNames;
        _noIndex = settings.Current.PublishNoIndex;
        _contentSecurityPolicy = settings.Current.PublishContentSecurityPolicy;
    }

    /// <summary>The per-publish media choice, offered on this pane too so a teacher can decide it here
    /// rather than only under File > Media; writes the same machine-wide setting.</summary>
    private static readonly System.Collections.Generic.IReadOnlyList<MediaOption<MediaQuality>> QualityOptions = new[]
    {
        new MediaOption<MediaQuality>(NortaRo.Core.Media.Ffmpeg.MediaQuality.Original, "Original (no compression)"),
        new MediaOption<MediaQuality>(NortaRo.Core.Media.Ffmpeg.MediaQuality.High, "High (up to 1080p)"),
        new MediaOption<MediaQuality>(NortaRo.Core.Media.Ffmpeg.MediaQuality.Medium, "Medium (up to 720p)"),
        new MediaOption<MediaQuality>(NortaRo.Core.Media.Ffmpeg.MediaQuality.Low, "Low (up to 480p, smallest)"),
    };

    /// <summary>
    /// Returns the same static list on every call, so the option chosen in the constructor is
    /// always one of its items.
    /// </summary>
    public System.Collections.Generic.IReadOnlyList<MediaOption<MediaQuality>> MediaQualities => QualityOptions;

    /// <summary>The explanation of the per-publish media choice, shown on this pane so the behaviour is
    /// clear without opening the Media menu.</summary>
    public string MediaQualityHint => MediaQuality.Value == NortaRo.Core.Media.Ffmpeg.MediaQuality.Original
        ? "Videos and audio are published exactly as you added them."
        : "Compressed copies are cached, so publishing again is fast; your project files are not changed. "
        + "Needs FFmpeg (File > Media); without it media is published as it is.";

    /// <summary>
    /// Web is the only entry that IsScorm treats as untracked.
    /// </summary>
    public IReadOnlyList<PublishTarget> Targets { get; } =
        [PublishTarget.Web, PublishTarget.Scorm12, PublishTarget.Scorm2004, PublishTarget.Xapi, PublishTarget.Cmi5, PublishTarget.Aicc];

    /// <summary>
    /// The first entry matches the default given to _scorm2004Edition below.
    /// </summary>
    public IReadOnlyList<Scorm2004Edition> Editions { get; } =
        [Scorm2004Edition.FourthEditionDualScorm, Scorm2004Edition.FourthEdition,
         Scorm2004Edition.ThirdEdition, Scorm2004Edition.SecondEdition];

    public IReadOnlyList<ScormCompletion> Completions { get; }

    /// <summary>The project's published languages, each with a ✓ (shown only when there is more than one).</summary>
    public ObservableCollection<PublishLanguageItem> LanguageItems { get; } = new();

    /// <summary>
    /// A single-language project hides the list, and Run then skips the "select at least one"
    /// check.
    /// </summary>
    public bool HasLanguages => LanguageItems.Count > 1;
    public bool IsScorm2004 => Target == PublishTarget.Scorm2004;

    /// <summary>
    /// Target, CreateZip, ColorScheme and IncludeHighContrast are not read from settings, so they
    /// start at their default values for each new instance.
    /// </summary>
    [ObservableProperty] private PublishTarget _target;
    [ObservableProperty] private string _outputFolder;
    [ObservableProperty] private bool _createZip;
    [ObservableProperty] private MediaOption<MediaQuality> _mediaQuality;
    [ObservableProperty] private ColorSchemeMode _colorScheme;
    [ObservableProperty] private bool _includeHighContrast;

    // SCORM-2004 specific options.
    [ObservableProperty] private NortaRo.Publish.Targets.Scorm2004Edition _scorm2004Edition = NortaRo.Publish.Targets.Scorm2004Edition.FourthEditionDualScorm;
    [ObservableProperty] private bool _oneScoPerScene;

    /// <summary>
    /// Passed into PublishOptions with UseProjectLms set to false.
    /// </summary>
    [ObservableProperty] private ScormCompletion _completion;
    [ObservableProperty] private LanguagePublishMode _languageMode;
    [ObservableProperty] private string _resultText = string.Empty;
    [ObservableProperty] private double _progress;
    [ObservableProperty] private bool _isPublishing;
    /// <summary>
    /// Changing the path re-evaluates whether OpenSizeReport can run; the file's existence is
    /// checked only at that moment.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(OpenSizeReportCommand))]
    private string? _sizeReportPath;
    /// <summary>
    /// Entry file of the first result of the last successful publish. It stays null until then,
    /// which keeps OpenOutput disabled.
    /// </summary>
    private string? _lastEntry;
    /// <summary>Set while <see cref="LanguageItems"/> is synchronised from the project, so the writes back
    /// to the project are suppressed.</summary>
    private bool _syncingLanguages;

    /// <summary>
    /// The image fields are loaded from the imaging settings, and every change handler below saves
    /// straight back to them.
    /// </summary>
    [ObservableProperty] private MediaOption<ImageQualityPreset> _imageQuality;
    [ObservableProperty] private int _imageCustomQuality;
    [ObservableProperty] private bool _imageResizeToDisplay;
    [ObservableProperty] private MediaOption<ImageOutputFormat> _imageFormat;
    [ObservableProperty] private bool _imageStripMetadata;
    /// <summary>
    /// Minify and SingleFile go to app settings, not to the imaging settings.
    /// </summary>
    [ObservableProperty] private bool _minify;
    [ObservableProperty] private bool _singleFile;

    // Web deployment options.
    [ObservableProperty] private string _assetBaseUrl;
    /// <summary>
    /// Like the other web deployment fields, this is restored from app settings and saved on every
    /// change.
    /// </summary>
    [ObservableProperty] private bool _hashFileNames;
    [ObservableProperty] private bool _noIndex;
    [ObservableProperty] private bool _contentSecurityPolicy;

    /// <summary>Surface course tracking settings (completion, criteria, reporting) on the publish screen:
    /// jump straight to the project dialog's tracking page for editing.</summary>
    [RelayCommand]
    private void OpenTracking()
    {
        // Opens the project dialog on its "Lms" page. Raising TrackingSummary afterwards makes the
        // pane re-read the one-line summary.
        _vm.ShowProjectDialogCommand.Execute("Lms");
        OnPropertyChanged(nameof(TrackingSummary));
    }

    /// <summary>The current tracking configuration in one line (what this publish will embed), for the pane.</summary>
    public string TrackingSummary => _vm.Document is { } doc ? ProjectDialogs.TrackingSummary(doc.Project) : string.Empty;
    /// <summary>
    /// True for every target except Web, including xAPI, cmi5 and AICC.
    /// </summary>
    public bool IsScorm => Target is PublishTarget.Scorm12 or PublishTarget.Scorm2004 or PublishTarget.Xapi
        or PublishTarget.Cmi5 or PublishTarget.Aicc;

    /// <summary>
    /// Raises the change for the three properties derived from Target so the bindings re-read them.
    /// </summary>
    partial void OnTargetChanged(PublishTarget value)
    {
        OnPropertyChanged(nameof(IsScorm));
        OnPropertyChanged(nameof(IsScorm2004));
        OnPropertyChanged(nameof(TrackingSummary));
    }

    /// <summary>Re-read the project's languages (and its history-synced mode/selection) for this pane.</summary>
    public void RefreshLanguages()
    {
        // With no open document there is nothing to list, so the language list ends up empty.
        var project = _vm.Document?.Project;
        var all = project is null ? Array.Empty<string>() : PublishLanguageFilter.All(project);
        // Raised before any tick or mode is written, so OnLanguageTicked and OnLanguageModeChanged
        // return early. The finally clears it even if a sync step throws.
        _syncingLanguages = true;
        try
        {
            // Rebuild the list when the set of languages changed, then sync ticks + mode.
            if (!LanguageItems.Select(i => i.Code).SequenceEqual(all))
            {
                // SequenceEqual is order-sensitive, so ["en","fr"] against ["fr","en"] also
                // rebuilds. This discards the old items and their Changed hooks.
                LanguageItems.Clear();
                // New items start ticked, but when a project exists the loop below overwrites each
                // tick with the project's own state.
                foreach (var code in all) LanguageItems.Add(new PublishLanguageItem(code, initiallyPublished: true)
                {
                    Changed = OnLanguageTicked,
                });
            }
            if (project is not null)
            {
                // Both the ticks and the mode are taken from the project, which is the source of
                // truth.
                foreach (var item in LanguageItems) item.IsSelected = PublishLanguageFilter.IsPublished(project, item.Code);
                LanguageMode = project.Localization.PublishMode;
            }
        }
        finally
        {
            _syncingLanguages = false;
        }
        // Raised after the guard is cleared, because Clear and Add may change the count across the
        // one-item threshold.
        OnPropertyChanged(nameof(HasLanguages));
    }

    private void OnLanguageTicked(PublishLanguageItem item, bool published)
    {
        // Ignores ticks made during a sync and ticks made with no open document.
        if (_syncingLanguages || _vm.Document is not { } doc) return;
        // A null result means no command is needed, and nothing is executed. Otherwise the change
        // goes through doc.Execute, like other document edits.
        if (PublishLanguageFilter.SetPublished(doc.Project, item.Code, published) is { } command)
        {
            doc.Execute(command);
        }
    }

    partial void OnLanguageModeChanged(LanguagePublishMode value)
    {
        // Same guard as for ticks, so loading the mode from the project in RefreshLanguages does
        // not write it back.
        if (_syncingLanguages || _vm.Document is not { } doc) return;
        if (PublishLanguageFilter.SetMode(doc.Project, value) is { } command)
        {
            doc.Execute(command);
        }
    }

    /// <summary>Choose the output folder.</summary>
    [RelayCommand]
    private void Browse()
    {
        // A null result, such as a cancelled dialog, leaves OutputFolder as it was.
        var folder = _dialogs.ShowFolder(OutputFolder, "Publish to folder");
        if (folder is not null) OutputFolder = folder;
    }

    /// <summary>
    /// Publish the open project: snapshot it on the UI thread (the editable tree is not thread-safe),
    /// then publish the snapshot off-thread with the chosen options, reporting progress back.
    /// </summary>
    [RelayCommand]
    private async Task Run()
    {
        // Also blocks a second run while one is in progress.
        if (_vm.Document is not { } document || IsPublishing) return;

        var title = document.Project.Title;
        // For example, "Unit 1: Fractions" becomes "Unit 1_ Fractions" where ':' is an invalid
        // file name character.
        var baseName = MakeSafe(title);
        // The default arm gives " - Web" for Web and for any value not listed.
        var suffix = Target switch
        {
            PublishTarget.Scorm12 => " - SCORM",
            PublishTarget.Scorm2004 => " - SCORM 2004",
            PublishTarget.Xapi => " - xAPI",
            PublishTarget.Cmi5 => " - cmi5",
            PublishTarget.Aicc => " - AICC",
            _ => " - Web",
        };
        // For example, folder "C:\Out", title "Maths" and Target Xapi give "C:\Out\Maths - xAPI".
        var outputDirectory = Path.Combine(OutputFolder, baseName + suffix);

        // Localization scope: one output per selected language. Sync the grid first in case the document
        // changed since the last pass (new language added, mode switched on the previous pane visit).
        RefreshLanguages();
        // The selected codes are read after the refresh, in list order.
        var languages = LanguageItems.Where(i => i.IsSelected).Select(i => i.Code).ToList();
        // Stops before anything is written; a project with only one language never reaches this
        // check.
        if (HasLanguages && languages.Count == 0)
        {
            ResultText = "Select at least one language to publish.";
            return;
        }

        // Checked up front because BuildWebOptions calls the same normaliser and would otherwise
        // throw inside the try. That would surface as a failure dialog instead of this plain
        // message.
        var urlError = AssetBaseUrlError;
        if (urlError is not null) { ResultText = urlError; return; }

        // The snapshot is taken before IsPublishing is set. The asset store on the next line is
        // passed along as it is.
        var snapshot = await ModelCloner.SnapshotAsync(document.Project);
        var assets = document.Document.Assets;

        // From here the finally below always clears IsPublishing, whichever way the run ends.
        IsPublishing = true;
        ResultText = "Publishing…";
        Progress = 0;
        try
        {
            // Built inside the try so that failures in the media, image or web helpers reach the
            // catches. WriteSizeReport is always true, so a size report path can be returned.
            var options = new PublishOptions
            {
                OutputDirectory = outputDirectory,
                Target = Target,
                CreateZip = CreateZip,
                ThemeCss = new ThemeCssOptions { Mode = ColorScheme, IncludeHighContrast = IncludeHighContrast },
                Scorm2004Edition = Scorm2004Edition,
                OneScoPerScene = OneScoPerScene,
                UseProjectLms = false,
                Completion = Completion,
                Media = await BuildMediaOptionsAsync(),
                Images = BuildImageOptions(),
                Minify = Minify,
                SingleFile = SingleFile,
                WriteSizeReport = true,
                Web = BuildWebOptions(),
            };

            // One language and it is the project language: the byte-for-byte original single output.
            var defaultLang = string.IsNullOrWhiteSpace(snapshot.Language) ? "en" : snapshot.Language;
            // For example, with project language "fr" and only "FR" selected, the case-insensitive
            // match gives a single plain publish; selecting "en" and "fr" gives multi. An empty
            // project language counts as "en".
            var multi = HasLanguages
                && !(languages.Count == 1 && string.Equals(languages[0], defaultLang, StringComparison.OrdinalIgnoreCase));
            // The mode is read here, before the work moves off this thread.
            var mode = LanguageMode;

            // The busy service supplies the progress sink and cancellation token and offers a
            // Cancel button. Its task yields the list of results.
            var builderRaw = _vm.Busy.RunAsync(
                $"Publishing {title}…",
                async (progress, ct) =>
                {
                    // Progress<T> captures the current synchronization context when it is
                    // constructed and posts each report there. It feeds the pane's bar and text as
                    // well as the busy overlay.
                    var inner = new Progress<PublishProgress>(p =>
                    {
                        // Fraction is scaled to a percentage; for example, 0.4 gives 40.
                        Progress = p.Fraction * 100d;
                        ResultText = p.Message;
                        progress.Report(Services.Busy.BusyProgress.From(p));
                    });
                    if (multi)
                    {
                        // The multi-language publisher wraps the same _publisher and runs on a
                        // pool thread. Each result is the second item of a tuple in Results.
                        var multiResult = await Task.Run(
                            () => new MultiLanguagePublisher(_publisher).PublishAsync(
                                snapshot, assets, options, languages, mode, inner, ct), ct);
                        return multiResult.Results.Select(x => x.Item2).ToList();
                    }
                    var single = await Task.Run(
                        () => _publisher.PublishAsync(snapshot, assets, options, inner, ct), ct);
                    // A single result is wrapped in a one-item list so both paths return the same
                    // type.
                    return (IReadOnlyList<PublishResult>)new[] { single };
                },
                new Services.Busy.BusyOptions { CanCancel = true });
            var results = await builderRaw;
            // The first result is the base locale (or the only output) — what the pane reports on.
            var result = results[0];
            // Only the first result, the base locale or the sole output, drives the open commands.
            _lastEntry = result.EntryFile;
            SizeReportPath = result.SizeReportPath;
            // Set to 100 at the end, whatever the last reported fraction was.
            Progress = 100;
            // Image summaries are listed once each and not repeated among the warnings; identical warnings
            // from the language variants are shown once, followed by the size summaries.
            var imageSummaries = results.Select(x => x.Images?.ToString())
                .OfType<string>().Distinct().ToList();
            // Warnings repeated across language variants appear once, and any warning equal to an
            // image summary is dropped because the summaries are printed separately.
            var warnings = results.SelectMany(x => x.Warnings).Distinct()
                .Where(w => !imageSummaries.Contains(w)).ToList();
            // Distinct image summaries each go on their own line after the "Published to" lines.
            var oneSummary = imageSummaries.Count > 0
                ? "\n" + string.Join("\n", imageSummaries)
                : string.Empty;
            // Size summaries are de-duplicated the same way and each gets its own line.
            var sizeSummary = string.Concat(results.Select(x => x.Sizes?.Summary)
                .OfType<string>().Distinct().Select(t => "\n" + t));
            // Gives one "Published to" line per output, plus the zip path when there is one. The
            // warning count includes all warnings, but only the first eight are listed.
            ResultText = string.Join("\n", results.Select(x => $"Published to {x.OutputDirectory}"
                    + (x.ZipPath is not null ? $" (zip: {x.ZipPath})" : string.Empty)))
                + oneSummary + sizeSummary
                + (warnings.Count > 0 ? $"\n{warnings.Count} warning(s):\n• " + string.Join("\n• ", warnings.Take(8)) : string.Empty);
            // The folder is remembered only after a successful publish.
            _settings.Current.LastPublishFolder = OutputFolder;
        _settings.SaveInBackground();
            _vm.StatusText = "Published";
            // _lastEntry has just been set, so Open output may now be enabled.
            OpenOutputCommand.NotifyCanExecuteChanged();
        }
        catch (OperationCanceledException)
        {
            // Covers cancellation from the busy overlay's token.
            ResultText = "Publishing cancelled.";
            _vm.StatusText = "Publish cancelled";
        }
        catch (NotImplementedException)
        {
            // No error dialog is shown for this case, only the pane text.
            ResultText = "Publishing is not available in this build.";
        }
        catch (Exception ex) when (ex is System.IO.IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException)
        {
            // Only these four exception types are reported here; any other type is not caught in
            // this method.
            ResultText = "Publish failed: " + ex.Message;
            _dialogs.ShowError("Publish failed:\n" + ex.Message, null);
        }
        finally
        {
            // Runs on success, on cancellation, on a handled failure and on an unhandled one.
            IsPublishing = false;
        }
    }

    /// <summary>Build the per-publish media options from the pane's choice and the bundled FFmpeg.</summary>
    private async Task<PublishMediaOptions> BuildMediaOptionsAsync()
    {
        // The media services supply the FFmpeg locator, probe, transcoder and settings.
        var media = _vm.Media;
        // Original quality, or no FFmpeg found by the locator, gives default options and media is
        // published unchanged. FFmpeg is looked up only when compression was asked for.
        if (MediaQuality.Value == NortaRo.Core.Media.Ffmpeg.MediaQuality.Original || await media.Locator.GetAsync() is null)
        {
            return new PublishMediaOptions();
        }
        // Compressed copies go to a cache under the app data directory, separate from the project.
        return new PublishMediaOptions
        {
            Quality = MediaQuality.Value,
            Probe = media.Probe,
            Transcoder = media.Transcoder,
            CacheDirectory = Path.Combine(App.DataDirectory, "cache", "publish-media"),
        };
    }

    /// <summary>
    /// Stays false until the first successful publish of this instance.
    /// </summary>
    private bool CanOpenOutput() => _lastEntry is not null;

    [RelayCommand(CanExecute = nameof(CanOpenOutput))]
    private void OpenOutput()
    {
        if (_lastEntry is null) return;
        try
        {
            // explorer.exe with /select opens the folder with the entry file highlighted. The
            // quotes keep a path containing spaces as one argument.
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{_lastEntry}\"")
            {
                UseShellExecute = true,
            });
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            // A failure to start the process is shown in a dialog rather than thrown.
            _dialogs.ShowError(ex.Message, null);
        }
    }

    /// <summary>A filesystem-safe variant of a project title for the output folder / zip name.</summary>
    private static string MakeSafe(string s)
    {
        // Replaces each invalid character one for one and then trims spaces at both ends.
        var invalid = Path.GetInvalidFileNameChars();
        var clean = new string(s.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim();
        // A title that is empty or all spaces falls back to "Course".
        return clean.Length == 0 ? "Course" : clean;
    }

    // Per-publish image options live in the machine-wide imaging settings shared with the Image tools,
    // so the choice is made once.
    private Services.Imaging.ImagingSettings ImageSettings => _vm.Imaging.Settings;

    /// <summary>
    /// Applies the change to the shared settings object and saves it at once, so the Image tools
    /// see the same choice.
    /// </summary>
    private void SaveImageSettings(Action<Services.Imaging.ImagingSettings> change)
    {
        change(ImageSettings);
        _vm.Imaging.Save();
    }

    /// <summary>
    /// The quality labels state the encoder quality each preset stands for.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyList<MediaOption<ImageQualityPreset>> ImageQualityOptions =
    [
        new MediaOption<ImageQualityPreset>(ImageQualityPreset.Original, "Original (no re-compression)"),
        new MediaOption<ImageQualityPreset>(ImageQualityPreset.High, "High (quality 85)"),
        new MediaOption<ImageQualityPreset>(ImageQualityPreset.Medium, "Medium (quality 75)"),
        new MediaOption<ImageQualityPreset>(ImageQualityPreset.Low, "Low (quality 60, smallest)"),
        new MediaOption<ImageQualityPreset>(ImageQualityPreset.Custom, "Custom"),
    ];

    /// <summary>
    /// The static list keeps the same instances, so the constructor's FirstOrDefault lookup returns
    /// an item that binding can select.
    /// </summary>
    private static readonly System.Collections.Generic.IReadOnlyList<MediaOption<ImageOutputFormat>> ImageFormatOptions =
    [
        new MediaOption<ImageOutputFormat>(ImageOutputFormat.Original, "Original format"),
        new MediaOption<ImageOutputFormat>(ImageOutputFormat.WebP, "WebP (all current browsers)"),
        new MediaOption<ImageOutputFormat>(ImageOutputFormat.Avif, "AVIF (smallest, with a fallback for older browsers)"),
    ];

    public System.Collections.Generic.IReadOnlyList<MediaOption<ImageQualityPreset>> ImageQualities => ImageQualityOptions;
    public System.Collections.Generic.IReadOnlyList<MediaOption<ImageOutputFormat>> ImageFormats => ImageFormatOptions;
    /// <summary>
    /// Shows the custom number box only when the Custom preset is selected.
    /// </summary>
    public bool IsCustomImageQuality => ImageQuality.Value == ImageQualityPreset.Custom;

    /// <summary>The explanation of the per-publish image choice, shown on this pane.</summary>
    public string ImageOptionsHint =>
        "Optimised copies are cached, so publishing again is fast; your project is not changed and the smaller of original and optimised is always published.";

    /// <summary>
    /// Raises IsCustomImageQuality before saving, so the custom box appears or hides with the
    /// selection.
    /// </summary>
    partial void OnImageQualityChanged(MediaOption<ImageQualityPreset> value)
    {
        OnPropertyChanged(nameof(IsCustomImageQuality));
        SaveImageSettings(s => s.PublishQuality = value.Value);
    }

    /// <summary>
    /// Only the saved value is clamped: 150 is stored as 100 and 0 as 1, while the bound property
    /// keeps what was typed.
    /// </summary>
    partial void OnImageCustomQualityChanged(int value) =>
        SaveImageSettings(s => s.PublishCustomQuality = Math.Clamp(value, 1, 100));

    /// <summary>
    /// Saved at once to the shared imaging settings, like the other image choices.
    /// </summary>
    partial void OnImageResizeToDisplayChanged(bool value) =>
        SaveImageSettings(s => s.PublishResizeToDisplay = value);

    /// <summary>
    /// Stores the enum value, not the option object.
    /// </summary>
    partial void OnImageFormatChanged(MediaOption<ImageOutputFormat> value) =>
        SaveImageSettings(s => s.PublishFormat = value.Value);

    /// <summary>
    /// Saved at once, like the other image choices.
    /// </summary>
    partial void OnImageStripMetadataChanged(bool value) =>
        SaveImageSettings(s => s.PublishStripMetadata = value);

    /// <summary>The per-publish image options built from the pane's choices.</summary>
    internal PublishImageOptions BuildImageOptions() => new()
    {
        Processor = _vm.Imaging.Processor,
        Quality = ImageQuality.Value,
        CustomQuality = Math.Clamp(ImageCustomQuality, 1, 100),
        ResizeToDisplaySize = ImageResizeToDisplay,
        Format = ImageFormat.Value,
        StripMetadata = ImageStripMetadata,
        CacheDirectory = Path.Combine(Services.Imaging.ImagingServices.CacheDirectory, "publish-images"),
    };

    /// <summary>
    /// Also requires the file to still exist on disk when this is evaluated.
    /// </summary>
    private bool CanOpenSizeReport() => SizeReportPath is not null && File.Exists(SizeReportPath);

    [RelayCommand(CanExecute = nameof(CanOpenSizeReport))]
    private void OpenSizeReport()
    {
        var path = SizeReportPath;
        if (path is null) return;
        try
        {
            // The shell opens the report with whatever application is registered for its file
            // type.
            Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }
        catch (System.ComponentModel.Win32Exception ex)
        {
            _dialogs.ShowError(ex.Message, null);
        }
    }

    /// <summary>The validation message for the asset base URL, or null when it is usable.</summary>
    public string? AssetBaseUrlError
    {
        // Validates by calling the same normaliser BuildWebOptions uses and turning its
        // ArgumentException into the message.
        get
        {
            try
            {
                WebDeployment.NormalizeBaseUrl(AssetBaseUrl);
                return null;
            }
            catch (ArgumentException ex)
            {
                // The exception text becomes the validation message shown on the pane.
                return ex.Message;
            }
        }
    }

    /// <summary>The web deployment options, or null when none of them is in effect.</summary>
    internal PublishWebOptions? BuildWebOptions()
    {
        // The URL is normalised here, which throws ArgumentException for an invalid URL; Run
        // validates first for that reason.
        var web = new PublishWebOptions
        {
            AssetBaseUrl = WebDeployment.NormalizeBaseUrl(AssetBaseUrl),
            HashFileNames = HashFileNames,
            NoIndex = NoIndex,
            ContentSecurityPolicy = ContentSecurityPolicy,
        };
        // When IsActive reports that nothing is in effect, null is passed into PublishOptions
        // instead of an empty object.
        return web.IsActive ? web : null;
    }

    /// <summary>
    /// The setting is stored inverted to match how the constructor reads it back.
    /// </summary>
    partial void OnMinifyChanged(bool value)
    {
        _settings.Current.PublishUnminified = !value;
        _settings.SaveInBackground();
    }

    /// <summary>
    /// Persisted immediately, like the other web and output settings.
    /// </summary>
    partial void OnSingleFileChanged(bool value)
    {
        _settings.Current.PublishSingleFile = value;
        _settings.SaveInBackground();
    }

    partial void OnAssetBaseUrlChanged(string value)
    {
        // Blank input is saved as null, and other input is saved trimmed, while the property keeps
        // the raw text.
        _settings.Current.PublishAssetBaseUrl = string.IsNullOrWhiteSpace(value) ? null : value.Trim();
        _settings.SaveInBackground();
        // Raised after every edit so the validation message tracks the current text.
        OnPropertyChanged(nameof(AssetBaseUrlError));
    }

    /// <summary>
    /// Saved immediately to app settings.
    /// </summary>
    partial void OnHashFileNamesChanged(bool value)
    {
        _settings.Current.PublishHashFileNames = value;
        _settings.SaveInBackground();
    }

    /// <summary>
    /// Saved immediately to app settings.
    /// </summary>
    partial void OnNoIndexChanged(bool value)
    {
        _settings.Current.PublishNoIndex = value;
        _settings.SaveInBackground();
    }

    /// <summary>
    /// Saved immediately to app settings.
    /// </summary>
    partial void OnContentSecurityPolicyChanged(bool value)
    {
        _settings.Current.PublishContentSecurityPolicy = value;
        _settings.SaveInBackground();
    }

    /// <summary>
    /// The constructor uses these three predicates to find the saved choice in each option list.
    /// </summary>
    private bool IsCurrentMediaQuality(MediaOption<NortaRo.Core.Media.Ffmpeg.MediaQuality> o) => o.Value == _vm.Media.Settings.PublishQuality;

    /// <summary>
    /// Compares with the imaging settings' saved preset.
    /// </summary>
    private bool IsCurrentImageQuality(MediaOption<ImageQualityPreset> o) => o.Value == _vm.Imaging.Settings.PublishQuality;

    /// <summary>
    /// Compares with the imaging settings' saved format.
    /// </summary>
    private bool IsCurrentImageFormat(MediaOption<ImageOutputFormat> o) => o.Value == _vm.Imaging.Settings.PublishFormat;

    /// <summary>
    /// Updates the hint text first, then writes the machine-wide media setting through the media
    /// store rather than through app settings.
    /// </summary>
    partial void OnMediaQualityChanged(MediaOption<NortaRo.Core.Media.Ffmpeg.MediaQuality> value)
    {
        OnPropertyChanged(nameof(MediaQualityHint));
        var media = _vm.Media;
        media.Settings.PublishQuality = value.Value;
        media.Store.Save();
    }
}
