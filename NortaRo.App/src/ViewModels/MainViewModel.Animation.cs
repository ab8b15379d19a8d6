/*
 * Keeps the animation pane's list, option fields and preview target in step with the selected
 * object, and turns pane actions into undoable document commands. Adding, removing and editing
 * effects all run through Document.Execute. Each one then calls RefreshAnimationList, which
 * rebuilds the items, reselects one by id, points the canvas target at the active path and raises
 * change notifications for every bound option. The same partial also builds the artistic-effect
 * thumbnail gallery for the first selected picture, caching on a key. It also imports
 * audio-description files, grouping each asset add and property change in one undo transaction.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Imaging;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel
{
    //  Animation list  ────────────────────────────────────────
    public void RefreshAnimationList(string? select = null)
    {
        // The flag is raised for the whole rebuild and cleared in finally, so it is reset even if
        // building an item throws.
        _refreshingAnimations = true;
        try
        {
            // The id to keep is captured before Clear. An explicit select wins; otherwise the
            // previously selected id is kept if it still exists after the rebuild.
            var keep = select ?? SelectedAnimation?.Id;
            ObjectAnimations.Clear();
            if (AnimationOwner is { } obj)
            {
                // Emphasis items come first, then paths. The start time uses the format 0.##, so a
                // start of 1.25 shows as "1.25s" and a start of 2 shows as "2s".
                foreach (var emphasis in obj.Timeline.Emphasis)
                    ObjectAnimations.Add(new AnimationItem(emphasis.Id, false,
                        $"{EmphasisEffects.Get(emphasis.Kind).DisplayName} @ {emphasis.Start:0.##}s"));
                foreach (var path in obj.Timeline.Paths)
                    ObjectAnimations.Add(new AnimationItem(path.Id, true, $"Path: {path.Name} @ {path.Start:0.##}s"));
            }
            // This writes the backing field directly. Listeners hear of the change only once, at
            // the notification below, after the flag has been cleared. If no item has the kept id,
            // the first item is chosen; an empty list gives null.
            _selectedAnimation = ObjectAnimations.FirstOrDefault(a => a.Id == keep) ?? ObjectAnimations.FirstOrDefault();
            // The canvas target gets an active path id only when the chosen item is a motion path;
            // an emphasis or no selection clears it.
            if (_animationTarget is not null)
                _animationTarget.ActivePathId = _selectedAnimation is { IsPath: true } ? _selectedAnimation.Id : null;
        }
        finally
        {
            _refreshingAnimations = false;
        }
        OnPropertyChanged(nameof(SelectedAnimation));
        RaiseAnimationOptions();
    }

    /// <summary>
    /// All of these getters read the current emphasis or path, so they must all be re-notified
    /// whenever the selection in the list changes.
    /// </summary>
    private void RaiseAnimationOptions()
    {
        foreach (var name in new[]
                 {
                     nameof(HasSelectedAnimation), nameof(IsEmphasisSelected), nameof(IsPathSelected),
                     nameof(AnimStart), nameof(AnimDuration), nameof(AnimRepeat), nameof(AnimEasing),
                     nameof(AnimIntensity), nameof(AnimLoop), nameof(AnimAutoPlay),
                     nameof(PathOrient), nameof(PathReverse), nameof(PathRelative),
                 })
            OnPropertyChanged(name);
    }

    //  Add animation  ────────────────────────────────────────
    [RelayCommand]
    private void AddEmphasis(string? kind)
    {
        // No document, an empty selection or a kind string that does not parse all end with the
        // same status message.
        if (Document is null || Document.Selection.IsEmpty || !Enum.TryParse(kind, out EmphasisKind parsed))
        {
            StatusText = "Select an object to add an emphasis effect";
            return;
        }
        var commands = new List<IModelCommand>();
        EmphasisSpec? primarySpec = null;
        // Each new emphasis starts half a second after its own object's timeline start, rounded to
        // two decimals. For example, a start of 1.234 gives 1.73.
        const double previewAt = 0.5;
        foreach (var obj in Document.Selection.Items)
        {
            var spec = new EmphasisSpec { Kind = parsed, Start = Math.Round(obj.Timeline.Start + previewAt, 2) };
            // primarySpec is set only when the animation owner is among the selected objects. It
            // decides which new item is reselected and previewed.
            if (ReferenceEquals(obj, AnimationOwner))
                primarySpec = spec;
            commands.Add(AnimationCommands.AddEmphasis(obj, spec));
        }
        // A single composite command makes adding the effect to every selected object one undo
        // step. SealMerge follows it here and in AddMotionPath and RemoveAnimation.
        Document.Execute(new CompositeCommand("Add " + EmphasisEffects.Get(parsed).DisplayName + " Emphasis", commands));
        Document.Undo.SealMerge();
        RefreshAnimationList(primarySpec?.Id);
        StatusText = "Emphasis: " + EmphasisEffects.Get(parsed).DisplayName;
        if (primarySpec is not null && AnimationOwner is not null)
            _animationTarget?.PreviewAnimation(AnimationOwner, primarySpec.Id);
    }

    [RelayCommand]
    private void AddMotionPath(string? kind)
    {
        // The Custom kind is refused here with the same message as an empty selection.
        if (Document is null || Document.Selection.IsEmpty || !Enum.TryParse(kind, out MotionPathKind pathKind)
            || pathKind == MotionPathKind.Custom)
        {
            StatusText = "Select an object to add a motion path";
            return;
        }
        var p = Document.Project;
        var commands = new List<IModelCommand>();
        MotionPathSpec? primarySpec = null;
        foreach (var obj in Document.Selection.Items)
        {
            // free is the space between the object's right edge and the slide's right edge.
            var free = p.SlideWidth - (obj.X + obj.Width);
            // The path runs right when the space holds DefaultPathLengthPx, or when the object
            // sits closer than that to the left edge; it then covers the free space, at least 80
            // and at most DefaultPathLengthPx. Otherwise it runs left by DefaultPathLengthPx. For
            // example, if free is 50 and X is small, dx is 80.
            var dx = free >= DefaultPathLengthPx || obj.X < DefaultPathLengthPx
                ? Math.Min(DefaultPathLengthPx, Math.Max(80, free)) : -DefaultPathLengthPx;
            // Start is overridden on the factory's spec with the same half-second offset used for
            // emphasis.
            var spec = MotionPathFactory.Create(pathKind, dx, 0, p.SlideWidth, p.SlideHeight)
                with { Start = Math.Round(obj.Timeline.Start + 0.5, 2) };
            if (ReferenceEquals(obj, AnimationOwner))
                primarySpec = spec;
            commands.Add(AnimationCommands.AddPath(obj, spec));
        }
        Document.Execute(new CompositeCommand("Add " + MotionPathFactory.Label(pathKind) + " Motion Path", commands));
        Document.Undo.SealMerge();
        RefreshAnimationList(primarySpec?.Id);
        StatusText = "Motion path: " + MotionPathFactory.Label(pathKind) + " (drag the points on the canvas)";
    }

    [RelayCommand]
    private void DrawMotionPath()
    {
        // Drawing mode needs a target and exactly one selected object.
        if (_animationTarget is null || Document?.Selection.Count != 1)
        {
            StatusText = "Select one object, then draw its path";
            return;
        }
        _animationTarget.PathDrawMode = true;
        StatusText = "Drag on the slide to draw the path; release to finish";
    }

    /// <summary>Plays the selected animation (or, with <paramref name="scope"/> = all,
    /// every animation of the object).</summary>
    [RelayCommand]
    private void PreviewAnimation(string? scope)
    {
        var obj = AnimationOwner;
        if (obj is null || _animationTarget is null) { StatusText = "Select an object with animations to preview"; return; }
        // "all" passes a null id. With nothing selected, the id is also null, so the call gets the
        // same argument as "all".
        var onlyId = scope == "all" ? null : SelectedAnimation?.Id;
        // A false return from the target is taken to mean that there was nothing to play.
        if (!_animationTarget.PreviewAnimation(obj, onlyId))
            StatusText = "This object has no emphasis effect or motion path yet";
    }

    [RelayCommand]
    private void RemoveAnimation()
    {
        // Removing needs both an owner and a selected list item; otherwise the call does nothing.
        if (Document is null || AnimationOwner is not { } obj || SelectedAnimation is not { } item) return;
        Document.Execute(item.IsPath ? AnimationCommands.RemovePath(obj, item.Id) : AnimationCommands.RemoveEmphasis(obj, item.Id));
        Document.Undo.SealMerge();
        // No id is passed, so the removed item's id is kept. It no longer exists, so the first
        // remaining item becomes selected.
        RefreshAnimationList();
    }

    //  Edit animation (Start / Duration)  ────────────────────
    private void EditEmphasis(Func<EmphasisSpec, EmphasisSpec> edit, string description)
    {
        // Property edits replace the whole spec through a with-copy and skip SealMerge. The
        // refresh passes the same id, so the edited item stays selected.
        if (Document is null || AnimationOwner is not { } obj || CurrentEmphasis is not { } spec) return;
        Document.Execute(AnimationCommands.ReplaceEmphasis(obj, edit(spec), description));
        RefreshAnimationList(spec.Id);
    }

    private void EditPath(Func<MotionPathSpec, MotionPathSpec> edit, string description)
    {
        if (Document is null || AnimationOwner is not { } obj || CurrentPath is not { } spec) return;
        Document.Execute(AnimationCommands.ReplacePath(obj, edit(spec), description));
        RefreshAnimationList(spec.Id);
    }

    private void EditAnimation(Func<EmphasisSpec, EmphasisSpec> emphasis, Func<MotionPathSpec, MotionPathSpec> path, string description)
    {
        // The current emphasis takes priority; otherwise the edit goes to the current path, and
        // EditPath does nothing if there is none.
        if (CurrentEmphasis is not null) { EditEmphasis(emphasis, description); return; }
        EditPath(path, description);
    }

    public double AnimStart
    {
        // The getters fall back to fixed defaults when nothing is selected.
        get => CurrentEmphasis?.Start ?? CurrentPath?.Start ?? 0;
        // A negative start is clamped to 0.
        set => EditAnimation(e => e with { Start = Math.Max(0, value) }, p => p with { Start = Math.Max(0, value) }, "Animation Start");
    }

    public double AnimDuration
    {
        get => CurrentEmphasis?.Duration ?? CurrentPath?.Duration ?? 0.8;
        // Emphasis and path durations share the same range, from 0.05 up to MaxEmphasisDuration.
        set => EditAnimation(
            e => e with { Duration = Math.Clamp(value, 0.05, MaxEmphasisDuration) },
            p => p with { Duration = Math.Clamp(value, 0.05, MaxEmphasisDuration) },
            "Animation Duration");
    }

    public double AnimRepeat
    {
        get => CurrentEmphasis?.Repeat ?? CurrentPath?.Repeat ?? 1;
        // The repeat value is rounded and then clamped to 1–99. For example, 2.6 gives 3, 0 gives
        // 1 and 150 gives 99; Math.Round rounds halves to even, so 2.5 gives 2.
        set => EditAnimation(
            e => e with { Repeat = (int)Math.Clamp(Math.Round(value), 1, 99) },
            p => p with { Repeat = (int)Math.Clamp(Math.Round(value), 1, 99) },
            "Animation Repeat");
    }

    public EasingKind AnimEasing
    {
        get => CurrentEmphasis?.Easing ?? CurrentPath?.Easing ?? EasingKind.EaseInOut;
        set => EditAnimation(e => e with { Easing = value }, p => p with { Easing = value }, "Animation Easing");
    }

    public double AnimIntensity
    {
        get => CurrentEmphasis?.Intensity ?? 1;
        // Intensity exists only on emphasis effects and is clamped to 0.25–3.
        set => EditEmphasis(e => e with { Intensity = Math.Clamp(value, 0.25, 3) }, "Emphasis Intensity");
    }

    public bool AnimLoop
    {
        get => CurrentEmphasis?.Loop ?? CurrentPath?.Loop ?? false;
        set => EditAnimation(e => e with { Loop = value }, p => p with { Loop = value }, value ? "Loop Animation" : "Stop Looping");
    }

    public bool AnimAutoPlay
    {
        get => CurrentEmphasis?.AutoPlay ?? CurrentPath?.AutoPlay ?? true;
        set => EditAnimation(e => e with { AutoPlay = value }, p => p with { AutoPlay = value }, "Animation Start Mode");
    }

    public bool PathOrient
    {
        get => CurrentPath?.OrientToPath ?? false;
        set => EditPath(p => p with { OrientToPath = value }, "Orient to Path");
    }

    public bool PathReverse
    {
        get => CurrentPath?.Reverse ?? false;
        set => EditPath(p => p with { Reverse = value }, "Reverse Path");
    }

    public bool PathRelative
    {
        // A path counts as relative by default when none is selected.
        get => CurrentPath?.Relative ?? true;
        set => EditPath(p => ToRelative(p, value), value ? "Relative Path" : "Absolute Path");
    }

    /// <summary>Shifts the points so the path keeps starting where the object sits.</summary>
    private MotionPathSpec ToRelative(MotionPathSpec p, bool relative)
    {
        // The nodes are left alone, and only the flag changes, when the mode is unchanged, there
        // is no owner or document, or the path has no nodes.
        if (p.Relative == relative || AnimationOwner is not { } obj || Document is null || p.Nodes.Count == 0) return p with { Relative = relative };
        var slideW = Document.Project.SlideWidth;
        var slideH = Document.Project.SlideHeight;
        // The path starts at its last node when it is reversed and open; in every other case it
        // starts at the first node.
        var shift = p.Reverse && !p.Closed ? p.Nodes[^1] : p.Nodes[0];
        // Nodes are in percent of the slide. Relative mode moves the start node to 0,0. Absolute
        // mode moves it to the object's position: on a 1000-wide slide with X = 250 and a start at
        // 0, dx is 25.
        var dx = relative ? -shift.X : obj.X * 100 / slideW - shift.X;
        var dy = relative ? -shift.Y : obj.Y * 100 / slideH - shift.Y;
        var nodes = p.Nodes.Select(n => n with { X = n.X + dx, Y = n.Y + dy }).ToList();
        return p with { Relative = relative, Nodes = nodes };
    }

    public bool EntranceByParagraph
    {
        // The getter reads only the primary object, but the setter writes to every selected
        // object.
        get => Document?.Selection.Primary?.Timeline.Entrance.ByParagraph == true;
        set
        {
            if (Document is null || Document.Selection.IsEmpty) return;
            // Entrance is replaced with a with-copy per object, so only ByParagraph changes.
            var commands = Document.Selection.Items.Select(o => SetPropertyCommand.Create(o.Timeline, nameof(TimelineInfo.Entrance),
                o.Timeline.Entrance with { ByParagraph = value }, "Entrance By Paragraph")).ToList();
            Document.Execute(new CompositeCommand("Entrance By Paragraph", commands));
            Document.Undo.SealMerge();
            OnPropertyChanged(nameof(EntranceByParagraph));
        }
    }

    /// <summary>
    /// This refreshes everything on the pane that depends on the selection; the pane itself is
    /// rebuilt only while it is open.
    /// </summary>
    private void RaiseAnimationContext()
    {
        OnPropertyChanged(nameof(EntranceByParagraph));
        RefreshAnimationList();
        OnPropertyChanged(nameof(CurrentAnimationGalleryItem));
        OnPropertyChanged(nameof(CurrentTransitionItem));
        if (IsAnimationPaneOpen)
            RefreshAnimationPane();
    }

    //  Artistic preview gallery  ────────────────────
    public void RefreshArtisticPreviews()
    {
        // The gallery uses the first selected picture, not necessarily the primary selection.
        var image = Document?.Selection.Items.OfType<ImageObject>().FirstOrDefault();
        var asset = image?.AssetId is { } id ? Document!.Project.FindAsset(id) : null;
        var path = asset is null ? null : Document!.AssetPath(asset);
        // The key combines the picture, its file path, the amount and the current effect. An
        // unchanged key with items already built skips decoding again.
        var key = $"{image?.Id}|{path}|{image?.ArtisticAmount}|{image?.Artistic}";
        if (key == _artisticPreviewKey && ArtisticPreviews.Count > 0) return;

        _artisticPreviewKey = key;
        ArtisticPreviews.Clear();
        // If the file is missing or cannot be decoded, the items are still added, but with null
        // thumbnails.
        var source = path is { } p && File.Exists(p) ? Decode(p) : null;
        // The "None" entry is rendered with amount 0.
        ArtisticPreviews.Add(new("None", "None", source is { } s ? Thumbnail(s, ArtisticEffect.None, 0) : null,
            image?.Artistic == ArtisticEffect.None, PictureArtisticCommand));
        foreach (var (effect, name) in ArtisticEffects.All)
            ArtisticPreviews.Add(new ArtisticPreviewItem(effect.ToString(), name,
                source is { } src ? Thumbnail(src, effect, image!.ArtisticAmount) : null,
                image?.Artistic == effect, PictureArtisticCommand));
    }

    /// <summary>
    /// The picture as the filters see it: BGRA8 whatever the source format, downscaled to the thumbnail width.
    /// </summary>
    private static (byte[] Pixels, int W, int H)? Decode(string path)
    {
        try
        {
            // OnLoad reads the whole image during EndInit. DecodePixelWidth scales the image while
            // decoding and keeps the aspect ratio.
            var decoded = new BitmapImage();
            decoded.BeginInit();
            decoded.CacheOption = BitmapCacheOption.OnLoad;
            decoded.DecodePixelWidth = ArtisticThumbnailWidth;
            decoded.UriSource = new Uri(path);
            decoded.EndInit();
            var bgra = new FormatConvertedBitmap(decoded, PixelFormats.Bgra32, null, 0);
            // The stride is width × 4 bytes. For example, 160×90 gives 57,600 bytes.
            var pixels = new byte[bgra.PixelWidth * bgra.PixelHeight * 4];
            bgra.CopyPixels(pixels, bgra.PixelWidth * 4, 0);
            return (pixels, bgra.PixelWidth, bgra.PixelHeight);
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or UriFormatException
            or ArgumentException or InvalidOperationException or COMException)
        {
            return null;
        }
    }

    private static ImageSource Thumbnail((byte[] Pixels, int W, int H) source, ArtisticEffect effect, double amount)
    {
        // Each effect works on its own copy, so every thumbnail starts from the same decoded
        // pixels.
        var pixels = (byte[])source.Pixels.Clone();
        ArtisticEffects.Apply(pixels, source.W, source.H, PixelOrder.Bgra, effect, amount);
        var image = BitmapSource.Create(source.W, source.H, 96, 96, PixelFormats.Bgra32, null, pixels, source.W * 4);
        // Freezing makes the bitmap immutable, which WPF needs before it can be used across
        // threads.
        image.Freeze();
        return image;
    }

    //  Audio description  ────────────────────
    [RelayCommand]
    private async Task SetAudioDescription(string? which)
    {
        // This works only when the primary selection is a video.
        if (Document is not { Selection: { Primary: VideoObject video } } doc) return;
        if (which == "remove")
        {
            if (!video.HasAudioDescription) return;
            // Both description properties are cleared inside one transaction, so a single undo
            // restores both.
            using (doc.Undo.BeginTransaction("Remove Audio Description"))
            {
                doc.Execute(SetPropertyCommand.Create(video, nameof(VideoObject.DescriptionAudioAssetId), null, "Remove Audio Description"));
                doc.Execute(SetPropertyCommand.Create(video, nameof(VideoObject.DescribedVideoAssetId), null, "Remove Audio Description"));
            }
            StatusText = "Audio description removed";
            return;
        }

        // Any value other than "remove" or "video" is treated as a described audio track.
        var isVideo = which == "video";
        var asset = await ImportDescriptionFileAsync(isVideo ? "video" : "audio", isVideo ? "Described Version" : "Described Audio Track");
        // The document may have changed while the file dialog and import were awaited. In that
        // case the asset is dropped rather than added to another document.
        if (asset is null || doc != Document) return;
        var property = isVideo ? nameof(VideoObject.DescribedVideoAssetId) : nameof(VideoObject.DescriptionAudioAssetId);
        using (doc.Undo.BeginTransaction("Audio Description"))
        {
            // The asset is added before the property points at its id.
            doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
            doc.Execute(SetPropertyCommand.Create(video, property, asset.Id, "Audio Description"));
        }
        StatusText = isVideo
            ? "Described version added: it plays while the learner has AD on"
            : "Described audio track added: it plays with the video while the learner has AD on";
    }

    [RelayCommand]
    private async Task InsertSlideAudioDescription()
    {
        if (Document?.CurrentSlide is not { } slide) return;
        // The document is captured before the await so the later check can detect a switch.
        var doc = Document;
        var asset = await ImportDescriptionFileAsync("audio", "Slide Audio Description");
        if (asset is null || doc != Document) return;
        // NextName gives the track a name that is unique among the slide's objects.
        var track = (AudioObject)ObjectKinds.Create("audio", ObjectKinds.NextName("Audio Description", slide.AllObjects()))!;
        track.AssetId = asset.Id;
        track.DescriptionOnly = true;
        track.ShowControls = false;
        track.AutoPlay = true;
        track.Accessibility.AltText = "Audio description";
        // The asset add and the insert form one undo step.
        using (doc.Undo.BeginTransaction("Insert " + track.Name))
        {
            doc.Execute(ModelCommands.AddAsset(doc.Project, asset));
            Insert(slide, track);
        }
        StatusText = "Slide audio description inserted: it plays when the learner turns AD on";
    }

    /// <summary>Asks for an audio description file and imports it; null when cancelled or the import fails.</summary>
    private async Task<Asset?> ImportDescriptionFileAsync(string kind, string title)
    {
        // The result is null when there is no document or no file filter for the kind.
        if (Document is not { } doc || MediaFileFilters.For(kind) is not { } filter) return null;
        if (_dialogs.ShowOpenFile(filter, title) is not { } path) return null;
        // prepared is disposed in finally on every path, including after a successful import.
        PreparedMedia? prepared = null;
        try
        {
            // PrepareAsync may return null, which is treated like a cancel.
            prepared = await MediaImportCoordinator.PrepareAsync(path, _dialogs);
            if (prepared is null) return null;
            // Import runs on the thread pool, and FillAsset completes the asset afterwards.
            var asset = await Task.Run(() => doc.Document.Assets.Import(prepared.Path));
            prepared.FillAsset(asset);
            return asset;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are reported to the user; other exceptions propagate.
            _dialogs.ShowError("Could not import the file:\n" + ex.Message);
            return null;
        }
        finally { prepared?.Dispose(); }
    }
}
