using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using ICSharpCode.AvalonEdit.Document;
using NortaRo.App.Services;
using NortaRo.Core;
using NortaRo.Core.Model;
using NortaRo.Core.Commands;
using NortaRo.Core.Text;
using NortaRo.App.Services.Busy;
using NortaRo.App.Services.Media;
using NortaRo.Core.Media;
using NortaRo.Core.Validation;
using NortaRo.Core.Integrity;
using NortaRo.Core.Accessibility;
using NortaRo.Core.Media.Recording;
using NortaRo.Core.Media.Speech;
using NortaRo.Core.Editing;
using NortaRo.Core.Templates;
using NortaRo.App.Views;
using NortaRo.Layout;
using NortaRo.Wpf;
using NortaRo.Wpf.Controls;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Inserts <paramref name="text"/> at the caret when the editor is active. Otherwise it creates
    /// a text box on the current slide, sized to the text, and lets <paramref name="style"/> adjust it.
    /// </summary>
    private TextBoxObject? InsertTextOrBox(string text, string what, Action<TextBoxObject>? style, bool allowCaret = true)
    {
        // The caret path reports success through InsertText; when it returns false the text still
        // goes in as a new box below. A null return here therefore means "inserted at the caret",
        // not "failed".
        if (allowCaret && Editing && TextTarget!.InsertText(text))
        {
            StatusText = "Inserted " + what;
            return null;
        }
        var slide = Document?.CurrentSlide;
        if (slide is null)
        {
            return null;
        }
        var box = (TextBoxObject)ObjectKinds.Create("text", ObjectKinds.NextName(ObjectKinds.Get("text").DisplayName, slide.AllObjects()));
        ApplyObjectDefaults(Document!.Project, box);
        // A box with no text yet starts from empty rich text, so WithPlainText always has
        // something to work on.
        box.Text = (box.Text ?? RichText.FromPlain(string.Empty)).WithPlainText(text);
        // Width is about 14 units a character plus 40, kept between 120 and the default box width:
        // 5 characters give max(120, min(default, 110)) = 120; 30 characters give 460 unless the
        // default is narrower.
        box.Width = Math.Max(120, Math.Min(box.Width, 40 + (text.Length * 14)));
        style?.Invoke(box);
        Insert(slide, box);
        StatusText = "Inserted " + what;
        return box;
    }
    public double ExitDuration
    {
        // With nothing selected the getter shows 0.5, while the setter does nothing in that case.
        get => Document?.Selection.Primary?.Timeline.Exit.Duration ?? 0.5;
        set
        {
            if (Document is null || Document.Selection.IsEmpty)
            {
                return;
            }
            // Durations are clamped to at least 0.05, so zero or negative input still gives a
            // visible exit.
            var duration = Math.Max(0.05, value);
            // Objects that already have this duration (within 1e-9) are left out, so setting the
            // same value adds no undo step.
            var commands = Document.Selection.Items
                .Where(o => Math.Abs(o.Timeline.Exit.Duration - duration) > 1e-9)
                .Select(o => SetPropertyCommand.Create(o.Timeline, nameof(o.Timeline.Exit), o.Timeline.Exit with { Duration = duration }, "Exit Duration")).ToList();
            if (commands.Count == 0)
            {
                return;
            }
            Document.Execute(new CompositeCommand("Exit Duration", commands));
            OnPropertyChanged();
        }
    }

    /// <summary>Asks for the header and footer settings and whether they apply to all slides.</summary>
    public Func<HeaderFooterSettings, HeaderFooterChoice?>? PickHeaderFooter { get; set; }

    /// <summary>Picks the variable a reference is inserted for.</summary>
    public Func<IReadOnlyList<VariableReferenceChoice>, string?>? PickVariableReference { get; set; }

    /// <summary>
    /// Names a project can insert by reference: its own variables by name, then the built-in
    /// variables and the question bank variables.
    /// </summary>
    public static IReadOnlyList<VariableReferenceChoice> VariableReferenceChoices(Project project) =>
        project.Variables.OrderBy(v => v.Name, StringComparer.OrdinalIgnoreCase)
            .Select(v => new VariableReferenceChoice(v.Name, v.Type))
        .Concat(from b in BuiltInVariables.All select new VariableReferenceChoice(b.Name, b.Type, true))
        .Concat(BuiltInVariables.BankVariables(project).Select(n => new VariableReferenceChoice(n, VariableType.Number, true)))
        .ToList();


    [RelayCommand]
    private void HeaderFooter()
    {
        var slide = Document?.CurrentSlide;
        var pick = PickHeaderFooter;
        if (slide is null || pick is null)
        {
            return;
        }
        var project = Document!.Project;
        var choice = pick(NortaRo.Core.Templates.HeaderFooter.Read(project, slide));
        if (choice is null)
        {
            return;
        }
        // The targets list is built before Apply runs, so the count shown in the status is the
        // number of slides the command covered.
        var targets = choice.ToAll ? project.AllSlides().ToList() : new List<Slide> { slide };
        Document.Execute(NortaRo.Core.Templates.HeaderFooter.Apply(project, targets, choice.Settings));
        StatusText = choice.ToAll ? $"Header and footer applied to {targets.Count} slides" : "Header and footer applied to this slide";
    }

    [RelayCommand]
    private void InsertVariableReference()
    {
        if (Document is null || PickVariableReference is not { } pick)
        {
            return;
        }
        var name = pick(VariableReferenceChoices(Document.Project));
        if (name is { Length: > 0 })
        {
            InsertVariableReferenceNamed(name);
        }
    }

    /// <summary>Inserts a reference to the named variable.</summary>
    public void InsertVariableReferenceNamed(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return;
        }
        // The reference is written as the trimmed name wrapped in percent signs, for example "
        // Score " becomes "%Score%".
        InsertTextOrBox("%" + name.Trim() + "%", "reference to " + name.Trim(), null);
    }

    /// <summary>Chooses which slides of another course project are inserted.</summary>
    public Func<Project, SlidePick?>? PickSlidesFromProject { get; set; }

    [RelayCommand(CanExecute = nameof(HasDocument))]
    private async Task InsertSlidesFromProject()
    {
        var path = _dialogs.ShowOpenFile("NortaRo project (*.cfproj)|*.cfproj", "Insert Slides from Project");
        if (path is not null)
        {
            await InsertSlidesFromProjectAsync(path);
        }
    }

    /// <summary>
    /// Inserts the picked slides of another project file right behind the current slide, keeping
    /// their own design or taking this project's. The source is closed again when done. Returns
    /// how many slides were inserted.
    /// </summary>
    public async Task<int> InsertSlidesFromProjectAsync(string path)
    {
        if (Document is null || CurrentScene is not { } scene)
        {
            return 0;
        }
        ProjectDocument source;
        try
        {
            source = await ProjectDocument.OpenAsync(path);
        }
        catch (Exception ex) when (ex is IOException or InvalidDataException or System.Text.Json.JsonException or UnauthorizedAccessException or InvalidOperationException)
        {
            _dialogs.ShowError("The project could not be opened: " + ex.Message, null);
            return 0;
        }
        // The source is only read while this block runs, so it is disposed however the method
        // returns, including the early returns for an empty pick or no command.
        using (source)
        {
            // With no picker attached, every slide of the source project is taken, which keeps
            // this method usable without a dialog.
            var pick = PickSlidesFromProject is not null
                ? PickSlidesFromProject(source.Project)
                : new SlidePick(source.Project.AllSlides().Select(slide => slide.Id).ToList());
            if (pick is null || pick.SlideIds.Count == 0)
            {
                return 0;
            }
            var current = Document.CurrentSlide;
            // When there is no current slide, or it is not in the current scene, insert stays -1
            // and the importer chooses the place; otherwise the slides go right after the current
            // one.
            var currentIndex = current is null ? -1 : scene.Slides.IndexOf(current);
            var insert = currentIndex < 0 ? -1 : currentIndex + 1;
            var result = ProjectSlideImporter.Insert(Document.Project, Document.Document.Assets, source.Project, source.Assets, pick.SlideIds,
                pick.KeepSourceDesign ? InsertDesignMode.KeepSourceDesign : InsertDesignMode.KeepCurrentDesign,
                scene, insert);
            if (result.Command is null)
            {
                return 0;
            }
            // ExecuteTheme is used rather than Execute, since keeping or replacing the source
            // design can change theme data as well as slides.
            Document.ExecuteTheme(result.Command);
            // result.Slides[0] is only reached once a command exists, which is taken to mean at
            // least one slide was made.
            Document.Select(result.Slides[0]);
            StatusText = $"Inserted {result.Slides.Count} slide(s) from {Path.GetFileNameWithoutExtension(path)}"
                + (result.Warnings.Count > 0 ? ". " + string.Join(" ", result.Warnings) : "");
            return result.Slides.Count;
        }
    }

    /// <summary>
    /// Asks for a YouTube or Vimeo address and inserts the video on the current slide. The
    /// provider's thumbnail is fetched first when the project has no copy of it yet.
    /// </summary>
    [RelayCommand]
    private async Task InsertWebVideoAsync()
    {
        if (Document?.CurrentSlide is null)
        {
            return;
        }
        var typed = _dialogs.Prompt(
            "Address of a YouTube or Vimeo video (for example https://www.youtube.com/watch?v=...)",
            "https://",
            "Insert Video from Website");
        if (typed is null)
        {
            return;
        }
        var link = WebVideo.Parse(typed);
        if (link is null)
        {
            _dialogs.ShowError("This is not a YouTube or Vimeo video address. To show another web page, use Insert > Embed > Web Page.", null);
            return;
        }
        StatusText = "Fetching the " + link.ProviderName + " thumbnail...";
        // The download is skipped when the project already holds this provider's thumbnail;
        // InsertWebVideoFromUrl looks it up again and reuses it.
        byte[]? poster = WebVideoThumbnail.FindExisting(Document!.Project, link) is null
            ? await DownloadWebVideoPosterAsync(link)
            : null;
        InsertWebVideoFromUrl(typed, poster);
    }

    /// <summary>Fetches the provider's thumbnail, giving up after eight seconds.</summary>
    private static async Task<byte[]?> DownloadWebVideoPosterAsync(WebVideoLink link)
    {
        // Disposing the token source after the await is fine, because the download has already
        // finished or been cancelled by then.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(8));
        return await WebVideoThumbnail.DownloadAsync(link, WebVideoHttp.Value, cts.Token);
    }

    /// <summary>
    /// Inserts the video for a YouTube or Vimeo page address on the current slide. Its poster is the
    /// project's copy of the provider thumbnail, or else <paramref name="posterBytes"/> imported.
    /// Returns null when there is no slide or the address is not one of the supported sites.
    /// </summary>
    public VideoObject? InsertWebVideoFromUrl(string url, byte[]? posterBytes = null)
    {
        if (Document?.CurrentSlide is not { } slide || WebVideo.Parse(url) is not { } link)
        {
            return null;
        }
        var doc = Document;
        var video = WebVideo.CreateObject(link, slide, doc.Project.SlideWidth,
            ObjectKinds.NextName(link.ProviderName + " Video", slide.AllObjects()));
        var existing = WebVideoThumbnail.FindExisting(doc.Project, link);
        // Asset import happens before the undo transaction opens, so a failed import leaves no
        // half step behind; only AddAsset and the insert are recorded.
        var imported = existing is null && posterBytes is not null ? ImportWebVideoPoster(link, posterBytes) : null;
        video.PosterAssetId = (existing ?? imported)?.Id;
        using (doc.Undo.BeginTransaction("Insert " + link.ProviderName + " video"))
        {
            // A newly imported thumbnail joins the project in the same undo step.
            if (imported is not null)
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, imported));
            }
            Insert(slide, video);
        }
        StatusText = link.ProviderName + " video inserted: it plays in the published course (internet connection needed)";
        return video;
    }

    /// <summary>
    /// Imports fetched thumbnail bytes as an asset by way of a temporary file. Null when the file
    /// cannot be written or read; the video still works without a poster.
    /// </summary>
    private Asset? ImportWebVideoPoster(WebVideoLink link, byte[] bytes)
    {
        var doc = Document;
        if (doc is null)
        {
            return null;
        }
        // A fresh folder per import keeps two imports that share the same thumbnail file name from
        // colliding.
        var dir = Path.Combine(Path.GetTempPath(), "NortaRo", "webposter-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        var path = Path.Combine(dir, WebVideoThumbnail.FileName(link));
        try
        {
            File.WriteAllBytes(path, bytes);
            var asset = AssetImport.ImportRaw(doc.Document, path);
            // The original name is set to the thumbnail file name, so the temporary folder path
            // never appears as the asset's name.
            asset.OriginalName = WebVideoThumbnail.FileName(link);
            return asset;
        }
        catch (IOException)
        {
            return null;
        }
        finally
        {
            try
            {
                // Cleanup failures are swallowed so that they cannot hide the asset already
                // returned or the null result.
                Directory.Delete(dir, true);
            }
            catch (IOException) { }
        }
    }

    /// <summary>
    /// Gives the selected web video the provider's thumbnail as its poster, downloading it when the
    /// project has no copy yet.
    /// </summary>
    [RelayCommand]
    private async Task UseWebVideoThumbnailAsync()
    {
        if (SelectedMedia is not VideoObject video || WebVideo.Of(video) is not { } link || Document is not { } doc)
        {
            return;
        }
        byte[]? bytes = null;
        if (WebVideoThumbnail.FindExisting(doc.Project, link) is null)
        {
            StatusText = "Fetching the " + link.ProviderName + " thumbnail...";
            // Bytes stay null when a project copy exists; SetWebVideoPoster then falls back to
            // that copy.
            bytes = await DownloadWebVideoPosterAsync(link);
            if (bytes is null)
            {
                _dialogs.ShowError("Could not download the " + link.ProviderName + " thumbnail. Check the internet connection, or pick a frame in the Video Editor.", null);
                return;
            }
        }
        SetWebVideoPoster(video, bytes);
    }

    /// <summary>
    /// Sets a web video's poster to the project's copy of the provider thumbnail, or else to
    /// <paramref name="bytes"/> imported as a new asset. Undoable. False when there is no document,
    /// the video is not from a supported provider, or there is no image at all.
    /// </summary>
    public bool SetWebVideoPoster(VideoObject video, byte[]? bytes)
    {
        ArgumentNullException.ThrowIfNull(video);
        if (WebVideo.Of(video) is not { } link || Document is not { } doc)
        {
            return false;
        }
        var existing = WebVideoThumbnail.FindExisting(doc.Project, link);
        var imported = existing is null && bytes is not null ? ImportWebVideoPoster(link, bytes) : null;
        var asset = existing ?? imported;
        if (asset is null)
        {
            return false;
        }
        using (doc.Undo.BeginTransaction("Use Website Thumbnail"))
        {
            if (imported is not null)
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, imported));
            }
            doc.Execute(SetPropertyCommand.Create(video, nameof(VideoObject.PosterAssetId), asset.Id));
        }
        StatusText = "Poster set to the " + link.ProviderName + " thumbnail";
        return true;
    }

    /// <summary>
    /// Opens the text to speech window with the current slide's notes and inserts the spoken
    /// result as a narration on the slide.
    /// </summary>
    [RelayCommand]
    private async Task TextToSpeechAsync()
    {
        if (Document?.CurrentSlide is not { } slide || Application.Current?.MainWindow is not { } owner)
        {
            return;
        }
        var result = TextToSpeechWindow.Show(owner, slide.Notes);
        if (result is null)
        {
            return;
        }
        try
        {
            await InsertSpeechNarrationAsync(result);
        }
        catch (IOException ex)
        {
            _dialogs.ShowError("Could not import the narration: " + ex.Message, null);
        }
    }

    /// <summary>
    /// Adds a spoken script to the current slide as a narration audio object. The audio file
    /// becomes an asset of the project, and the script is kept as the narration's transcript
    /// together with the speech settings. Undoable as one step.
    /// </summary>
    public async Task<AudioObject?> InsertSpeechNarrationAsync(SpeechResult speech)
    {
        ArgumentNullException.ThrowIfNull(speech);
        if (Document?.CurrentSlide is not { } slide)
        {
            return null;
        }
        var doc = Document;
        // The narration file is prepared before the asset import and before the undo step, so one
        // undo removes the asset and the audio object together.
        var voicePath = await MediaImportCoordinator.NarrationFileAsync(speech.Path, Media);
        var asset = doc.Document.Assets.Import(voicePath);
        var audio = MediaImportCoordinator.CreateNarrationAudio(asset);
        audio.Name = ObjectKinds.NextName("Text to Speech", slide.AllObjects());
        audio.Transcript = speech.Text;
        audio.Accessibility.AltText = "Narration";
        audio.SpeechText = speech.Text;
        audio.SpeechEngine = speech.Engine;
        audio.SpeechVoice = speech.Voice;
        audio.SpeechRate = speech.Rate;
        audio.SpeechFollowsNotes = speech.FollowNotes;
        using (doc.Undo.BeginTransaction("Insert text to speech"))
        {
            doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
            Insert(slide, audio);
        }
        StatusText = "Text to speech inserted" + (speech.Voice is null ? string.Empty : " (" + speech.Voice + ")");
        return audio;
    }

    /// <summary>
    /// Asks for a video, 360° video or audio file and inserts it into the current slide as one
    /// undoable step.
    /// </summary>
    [RelayCommand]
    private async Task InsertMediaFromFileAsync(string kind)
    {
        if (Document?.CurrentSlide is not { } slide || MediaFileFilters.For(kind) is not { } filter)
        {
            return;
        }
        // "video360" also counts as video, so the 360 path goes through the same video creation
        // before being made spherical.
        var sphere = kind == "video360";
        var video = sphere || kind == "video";
        var path = _dialogs.ShowOpenFile(filter, sphere ? "Insert 360° Video" : video ? "Insert Video" : "Insert Audio");
        if (path is null)
        {
            return;
        }
        var doc = Document;
        try
        {
            // Only I/O and access errors are shown as a message; any other exception passes on to
            // the caller.
            await Busy.RunAsync("Adding " + System.IO.Path.GetFileName(path) + "…", (_, _) => InsertMediaFileCoreAsync(path, video, slide, doc, sphere));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("Could not import the file:\n" + ex.Message, null);
        }
    }

    /// <summary>What importing a video should do about 360 degrees, judged from what the file said about itself.</summary>
    public static bool Decide360(Video360Hint hint, Func<string, bool?> ask)
    {
        ArgumentNullException.ThrowIfNull(ask);
        if (!hint.Is360)
        {
            return false;
        }
        var reason = hint.FromMetadata
            ? "carries 360° (spherical) metadata"
            : "is twice as wide as it is high, the shape of a 360° (equirectangular) video";
        // Cancel (null) counts as No, so the video goes in flat.
        return ask("This video " + reason + ".\n\nInsert it as a 360° video the learner can look around in?\n\nYes = 360° video\nNo = ordinary flat video") ?? false;
    }

    private async Task InsertMediaFileCoreAsync(string path, bool video, Slide slide, DocumentViewModel doc, bool sphere = false)
    {
        PreparedMedia? prepared = null;
        try
        {
            prepared = await MediaImportCoordinator.PrepareAsync(path, new BusyDialogs(_dialogs, Busy));
            if (prepared is null)
            {
                return;
            }
            // The notice is shown only when no conversion took place.
            if (prepared.Notice is { } note && !prepared.Converted)
            {
                StatusText = note;
            }
            // The copy into the asset store runs off the UI thread, since media files can be
            // large.
            var asset = await Task.Run(() => doc.Document.Assets.Import(prepared.Path));
            prepared.FillAsset(asset);
            var name = System.IO.Path.GetFileNameWithoutExtension(path);
            if (string.IsNullOrWhiteSpace(name))
            {
                // A file name made only of an extension, such as ".mp4", gives an empty name, so a
                // kind-based default is used instead.
                name = sphere ? "360 Video" : video ? "Screen Recording" : DefaultAudioName;
            }
            SlideObject obj;
            if (video)
            {
                var videoObject = RecordedVideo.Create(asset, slide, doc.Project.SlideWidth, name, doc.Project.SlideHeight);
                var hint = Video360.Detect(prepared.Info);
                // A forced 360 insert never asks; otherwise the question comes only when the file
                // looks like 360.
                if (sphere || Decide360(hint, question => _dialogs.AskYesNoCancel(question, "360° Video")))
                {
                    Video360.MakeSphere(videoObject, slide, doc.Project.SlideWidth, doc.Project.SlideHeight, hint.Stereo);
                    if (!sphere)
                    {
                        // After an automatic 360 choice the status guides the next step; after a
                        // forced one it warns when a video with a known width is not 2:1.
                        StatusText = "Inserted as a 360° video: use Open 3D Editor to set the start view and add hotspots";
                    }
                    else if (!hint.Is360 && asset.PixelWidth > 0)
                    {
                        StatusText = "This video is not twice as wide as it is high; a 360° video is usually 2:1 (equirectangular).";
                    }
                }
                obj = videoObject;
            }
            else
            {
                var audio = (AudioObject)ObjectKinds.Create("audio", ObjectKinds.NextName(name, slide.AllObjects()));
                audio.AssetId = asset.Id;
                audio.ShowControls = true;
                audio.Width = 320;
                audio.Height = 48;
                audio.Accessibility.AltText = name;
                obj = audio;
            }
            using (doc.Undo.BeginTransaction("Insert " + obj.Name))
            {
                doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
                Insert(slide, obj);
                // The layer length is fitted inside the same transaction, so undoing the insert
                // also puts back the layer's previous length.
                if (obj is MediaObject recorded && ObjectLocation.Find(slide, obj)?.Layer is { } recordedLayer
                    && MediaTimeline.FitLayer(recordedLayer, recorded, asset) is { } length)
                {
                    doc.Execute(length);
                }
            }
        }
        finally
        {
            // The prepared media is disposed even when the import throws or stops early.
            prepared?.Dispose();
        }
    }

    public string IssuesHeader
    {
        get
        {
            // Notices do not count toward the number shown in the header.
            var count = Issues.Count(i => i.Severity != IssueSeverity.Info);
            return count > 0 ? $"Warnings ({count})" : "Warnings";
        }
    }

    private void ScheduleIssues()
    {
        if (_issuesTimer is null)
        {
            // The timer is created lazily on the first change and then reused, so one tick handler
            // is ever attached.
            _issuesTimer = new DispatcherTimer(DispatcherPriority.Background) { Interval = TimeSpan.FromMilliseconds(1200) };
            _issuesTimer.Tick += (_, _) =>
            {
                // The timer is stopped inside its own tick so it fires once per schedule instead
                // of repeating every 1200 ms.
                _issuesTimer.Stop();
                BeginIssuesPass();
            };
        }
        // Stopping and restarting makes the timer a debounce: a burst of edits gives one check
        // 1200 ms after the last edit, not one per edit.
        _issuesTimer.Stop();
        _issuesTimer.Start();
    }

    /// <summary>Splits checking across pauses: slides whose copy did not change since the last pass are kept.</summary>
    private void BeginIssuesPass()
    {
        // Each pass takes a new number, so work scheduled for an older pass can tell that it has
        // been overtaken; a project closed meanwhile still gets its issue list refreshed.
        var pass = ++_issuesPass;
        var project = Document?.Project;
        if (project is null)
        {
            UpdateIssues();
            return;
        }
        var waiting = _lintCache.Stale(project);
        // Nothing stale is enough to skip straight to the update.
        if (waiting.Count == 0)
        {
            UpdateIssues();
            return;
        }
        // The collection is queued at Background priority rather than run inline, so typing and
        // redrawing stay ahead of the checks; the pass number and the stale list are captured now.
        _issuesTimer!.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => CollectIssuesForPass(pass, project, waiting)));
    }

    /// <summary>How long one slice of an issues pass may lint before it yields to the user.</summary>
    private const double IssuesSliceMs = 40;

    /// <summary>One slice of a pass: lints some stale slides, queues the rest behind whatever the
    /// user does meanwhile, and refreshes the list once none is left. A newer pass ends this one.</summary>
    private void CollectIssuesForPass(int pass, Project project, List<Slide> waiting)
    {
        if (pass != _issuesPass || !ReferenceEquals(Document?.Project, project)) return;
        var left = _lintCache.LintSome(project, waiting, IssuesSliceMs);
        if (left.Count > 0)
            _issuesTimer!.Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)(() => CollectIssuesForPass(pass, project, left)));
        else
            UpdateIssues();
    }

    /// <summary>Marks the slides a change of the current document touched as stale and schedules the next check.</summary>
    private void OnModelChangedForIssues(object? sender, EventArgs e)
    {
        // Changes raised by a document that is no longer the current one are ignored, so they
        // cannot mark slides of the open course as stale.
        if (sender is not DocumentViewModel doc || doc != Document)
        {
            return;
        }
        _lintCache.Touched(doc.ChangedSlides);
        _validationCache.Touched(doc.ChangedSlides);
        _referenceCache.Touched(doc.ChangedSlides);
        ScheduleIssues();
    }

    /// <summary>Forgets which slides were checked and checks the whole course again.</summary>
    [RelayCommand]
    public void RefreshIssues()
    {
        // A null slide list marks every slide stale in the lint cache, while the validation and
        // reference caches are simply emptied; the update then runs at once instead of waiting for
        // the timer.
        _lintCache.Touched(null);
        _validationCache.Clear();
        _referenceCache.Clear();
        UpdateIssues();
    }
}
