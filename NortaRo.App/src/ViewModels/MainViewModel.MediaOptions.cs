/*
 * Holds the main view model's media, shape-merge, missing-font and 3D-model commands and the
 * properties the option panels bind to. Most media getters read only the primary selected object,
 * while setters build property commands over the selection and send them to Document.Execute,
 * either as one command or inside a CompositeCommand. After a discrete choice, Undo.SealMerge ends
 * merging, so the next edit becomes its own undo step. RaiseMediaOptions re-notifies the media
 * properties in one pass. The 3D section keeps pan-zoom and hotspot modes on the current
 * SlideCanvas in step with the properties panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.ViewModels.Content;
using NortaRo.App.ViewModels.Properties;
using NortaRo.App.Services;
using NortaRo.App.Services.Media;
using System.IO;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;
using NortaRo.Core.Tools;
using NortaRo.Publish;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.ViewModels;

/// <summary>
/// アプリケーションの中核となるMainViewModelクラスです。
/// UIからのコマンド（メディアの設定、図形の合成、3Dモデルなど）を引き受けます。
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    #region MEDIA

    /// <summary>
    /// Returns a status message plus the replacement asset. The asset is null whenever the original
    /// should be kept: the file is missing or unreadable, the type can't be compressed, the saving
    /// is too small, or a listed I/O or ffmpeg exception occurs.
    /// </summary>
    private async Task<(string Message, Asset New)> CompressMediaFileAsync(DocumentViewModel doc, Asset asset)
    {
        string input = doc.Document.Assets.GetFilePath(asset);
        if (!File.Exists(input))
            return (asset.OriginalName + ": the file is missing.", null);

        // The "N" format gives 32 hex digits with no hyphens, so each call works in its own folder
        // and parallel compressions cannot overwrite each other's output.
        string dir = Path.Combine(Path.GetTempPath(), "NortaRo", "compress-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // The output takes its base name from the asset's original name and its extension from
            // the stored file, so the container type is kept.
            string output = Path.Combine(dir,
                Path.GetFileNameWithoutExtension(asset.OriginalName) + Path.GetExtension(input));

            // A null probe result means ffmpeg could not read the media, and that is reported
            // instead of attempting to transcode.
            var info = await Media.Probe.ProbeAsync(input);
            if (info == null)
                return (asset.OriginalName + ": could not be read.", null);

            // A false result means the transcoder has no path for this format at the Small
            // quality.
            bool done = await Media.Transcoder.CompressAsync(input, output, MediaQuality.Small, info);
            if (!done)
                return (asset.OriginalName + ": this file type cannot be compressed.", null);

            long after = new FileInfo(output).Length;
            long before = new FileInfo(input).Length;
            // The result is kept only if it saves more than 3%. For example, with before =
            // 1,000,000 bytes the limit is 970,000, so an output of 975,000 is rejected and
            // 960,000 is accepted.
            if (after >= before * 0.97)
                return (asset.OriginalName + ": already small (" + PictureCompressResult.FormatBytes(before) + "), kept.", null);

            // Width, height and duration are copied from the old asset rather than read from the
            // new file.
            Asset New = doc.Document.Assets.Import(output);
            New.OriginalName = asset.OriginalName;    // keep the name the Project shows
            New.PixelWidth = asset.PixelWidth;
            New.PixelHeight = asset.PixelHeight;
            New.DurationSeconds = asset.DurationSeconds;
            return ($"{asset.OriginalName}: {PictureCompressResult.FormatBytes(before)} to " +
                    $"{PictureCompressResult.FormatBytes(after)}", New);
        }
        catch (Exception ex) when (ex is FfmpegFailedException or FfmpegNotAvailableException
                                        or IOException or UnauthorizedAccessException)
        {
            // Only the listed exception types become a message; any other exception propagates to
            // the caller after the temp folder is cleaned up.
            return (asset.OriginalName + ": " + ex.Message, null);
        }
        finally
        {
            // Cleanup runs on every path, including early returns; a failed delete is ignored so
            // it cannot hide the real result.
            try { Directory.Delete(dir, recursive: true); } catch (IOException) { }
        }
    }
    #endregion

    #region MEDIA OPTIONS

    /// <summary>
    /// メディアオプションの対象となる、選択中の先頭の動画・音楽
    /// </summary>
    private Core.Model.MediaObject MediaOptionsTarget => Document?.Selection.Primary as Core.Model.MediaObject;
    public bool IsVideoSelection => Document?.Selection.Primary is VideoObject;
    public bool IsWebVideoSelection => MediaOptionsTarget is { } w && Core.Media.MediaOptionRules.IsWebVideo(w);
    public bool IsTextToSpeechAudioSelection => Document?.Selection.Primary is AudioObject { SpeechText: not null };

    /// <summary>
    /// Each capability flag is false when the primary selection is not a media object; otherwise
    /// the decision comes from MediaOptionRules.
    /// </summary>
    public bool MediaUsesBrowserPlayer => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.UsesBrowserPlayer(m);
    public bool CanEditMediaPlayback => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanEditPlayback(m);
    public bool CanEditMediaControlStyle => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanEditControlStyle(m);
    public bool CanEditMediaControlParts => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanEditControlParts(m);
    public bool CanEditMediaVolume => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanEditVolume(m);
    public bool CanEditMediaPlayOnClick => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanPlayOnClick(m);

    public bool MediaPlayOnClick
    {
        // Only a VideoObject primary can report true; for audio the getter is always false.
        get => MediaOptionsTarget is VideoObject v && v.PlayOnClick;
        set => SetEach<bool>(o => o as VideoObject, nameof(VideoObject.PlayOnClick), value, value ? "Click to Play" : "No Click to Play");
    }

    public bool CanEditMediaHideWhenNotPlaying => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanHideWhenNotPlaying(m);

    public bool MediaHideWhenNotPlaying
    {
        get => MediaOptionsTarget is VideoObject v && v.HideWhenNotPlaying;
        set => SetEach<bool>(o => o as VideoObject, nameof(VideoObject.HideWhenNotPlaying),
            value, value ? "Hide When Not Playing" : "Show When Not Playing");
    }

    public bool CanEditMediaShowInNewWindow => MediaOptionsTarget is { } m && Core.Media.MediaOptionRules.CanShowInNewWindow(m);

    public bool MediaShowInNewWindow
    {
        get => MediaOptionsTarget is VideoObject v && v.ShowInNewWindow;
        set => SetEach<bool>(o => o as VideoObject, nameof(VideoObject.ShowInNewWindow),
            value, value ? "Show in New Window" : "Show on Slide");
    }

    public bool MediaMuted
    {
        // With no media primary this reads as not muted.
        get => MediaOptionsTarget?.Muted ?? false;
        set => SetEach<bool>(o => o as MediaObject, nameof(MediaObject.Muted), value, value ? "Start Muted" : "Start With Sound");
    }

    public double MediaVolumePercent
    {
        // Shows the primary's 0–1 volume as a rounded percentage, and 100 when nothing is
        // selected. For example, 0.456 becomes 46.
        get => Math.Round((MediaOptionsTarget?.Volume ?? 1.0) * 100);
        set
        {
            // Each slider step issues its own command without sealing, so the steps can merge in
            // undo until EndMediaVolumeDrag calls SealMerge.
            if (Document == null || Document.Selection.IsEmpty) return;

            // The value is clamped before scaling. For example, 150 becomes 1.0 and -5 becomes
            // 0.0, and every selected media object gets the same volume.
            var batch = Document.Selection.Items.OfType<MediaObject>()
                .Select(m => Core.Commands.SetPropertyCommand.Create(m, nameof(MediaObject.Volume), Math.Clamp(value, 0.0, 100.0) / 100.0, "Volume"))
                .ToList();
            if (batch.Count > 0)
                Document.Execute(batch.Count == 1 ? batch[0] : new Core.Commands.CompositeCommand("Volume", batch));
        }
    }

    public bool MediaThemedControls
    {
        // Both style flags are false with no media primary, so neither radio option appears
        // checked.
        get => MediaOptionsTarget is { } m && m.ControlsStyle == MediaControlsStyle.Custom;
    }

    public bool MediaBrowserControls
    {
        get => MediaOptionsTarget is { } m && m.ControlsStyle == MediaControlsStyle.Browser;
    }

    /// <summary>コントロールの見た目の表示名。Web動画は既定以外に選べないので、その旨を表示する</summary>
    public string MediaControlStyleName => IsWebVideoSelection
        ? "Website Player"
        : (MediaBrowserControls ? "Browser Player" : "NortaRo Bar");

    public bool MediaShowSeekBar
    {
        // Comparing with false gives true only when a target exists and its hide flag is off; with
        // no target it gives false, not true.
        get => MediaOptionsTarget?.HideSeekBar == false;
        // The model stores the inverse ("hide"), so the checkbox value is negated before it is
        // written.
        set => SetEach<bool>(o => o as MediaObject, nameof(MediaObject.HideSeekBar),
            !value, value ? "Show Seek Bar" : "Hide Seek Bar");
    }

    public bool MediaShowVolume
    {
        get => MediaOptionsTarget?.HideVolume == false;
        set => SetEach<bool>(o => o as MediaObject, nameof(MediaObject.HideVolume),
            !value, value ? "Show Volume" : "Hide Volume");
    }

    public bool MediaShowSpeed
    {
        get => MediaOptionsTarget?.HideSpeed == false;
        set => SetEach<bool>(o => o as MediaObject, nameof(MediaObject.HideSpeed),
            !value, value ? "Show Speed" : "Hide Speed");
    }

    public bool MediaShowFullscreen
    {
        get => MediaOptionsTarget?.HideFullscreen == false;
        // The setter targets VideoObject only, so selected audio objects keep their HideFullscreen
        // value.
        set => SetEach<bool>(o => o as VideoObject, nameof(VideoObject.HideFullscreen),
            !value, value ? "Show Full Screen" : "Hide Full Screen");
    }

    /// <summary>
    /// 動画・音楽のコントロールを、ブラウザ既定(Browser) と NortaRo のバー(Themed) で切り替える。
    /// Web 動画は対象外
    /// </summary>
    [RelayCommand]
    private void SetMediaControlsStyle(string style)
    {
        // Any style other than "browser", matched case-insensitively and including null, selects
        // the Custom bar.
        if (Document == null) return;

        bool browser = string.Equals(style, "browser", StringComparison.OrdinalIgnoreCase);
        var next = browser ? MediaControlsStyle.Browser : MediaControlsStyle.Custom;

        var batch = new List<Core.Commands.IModelCommand>();
        // Web videos are skipped because their player cannot be changed.
        foreach (var m in Document.Selection.Items.OfType<MediaObject>()
                     .Where(m => Core.Media.WebVideo.Of(m) == null))
        {
            if (m.ControlsStyle != next)
                batch.Add(Core.Commands.SetPropertyCommand.Create(m, nameof(MediaObject.ControlsStyle), next, "Control Style"));
            if (browser && !m.ShowControls) // 「無し」では、選ぶだけで見える状態に戻す
                batch.Add(Core.Commands.SetPropertyCommand.Create(m, nameof(MediaObject.ShowControls), true, "Control Style"));
        }
        // When nothing changes, no undo entry is recorded.
        if (batch.Count == 0) return;

        string name = browser ? "Browser Player Controls" : "NortaRo Bar Controls";
        Document.Execute(batch.Count == 1 ? batch[0] : new Core.Commands.CompositeCommand(name, batch));
        // Sealing here keeps the style change from merging with a later edit into a single undo
        // step.
        Document.Undo.SealMerge();
    }

    /// <summary>スライダーのドラッグを、1つの取り消し単位にまとめる</summary>
    [RelayCommand]
    private void EndMediaVolumeDrag() => Document?.Undo.SealMerge();

    /// <summary>
    /// Raises PropertyChanged for each media-option property in the list. A new bindable media
    /// property must be added here too, or the panel keeps showing its old value when the selection
    /// changes.
    /// </summary>
    private void RaiseMediaOptions()
    {
        foreach (var name in new[]
        {
            nameof(IsVideoSelection), nameof(IsWebVideoSelection), nameof(IsTextToSpeechAudioSelection),
            nameof(MediaUsesBrowserPlayer), nameof(CanEditMediaPlayback), nameof(CanEditMediaControlStyle),
            nameof(CanEditMediaControlParts), nameof(CanEditMediaVolume), nameof(CanEditMediaPlayOnClick),
            nameof(MediaPlayOnClick), nameof(CanEditMediaHideWhenNotPlaying), nameof(MediaHideWhenNotPlaying),
            nameof(CanEditMediaShowInNewWindow), nameof(MediaShowInNewWindow),
            nameof(MediaMuted), nameof(MediaVolumePercent), nameof(MediaThemedControls),
            nameof(MediaBrowserControls), nameof(MediaControlStyleName), nameof(MediaShowSeekBar),
            nameof(MediaShowVolume), nameof(MediaShowSpeed), nameof(MediaShowFullscreen),
        }) OnPropertyChanged(name);
    }

    /// <summary>
    /// The preset string is parsed with the invariant culture, and null counts as "1". Zero or less
    /// mutes without touching the stored volume. For example, "0" sets only Muted = true, while
    /// "0.5" sets Volume when it differs by more than 1e-9 and clears Muted.
    /// </summary>
    [RelayCommand]
    private void SetMediaVolumePreset(string v)
    {
        if (Document == null) return;

        double volume = Math.Clamp(double.Parse(v ?? "1", System.Globalization.CultureInfo.InvariantCulture), 0, 1);
        var batch = new List<Core.Commands.IModelCommand>();
        foreach (var m in Document.Selection.Items.OfType<MediaObject>())
        {
            if (volume > 0 && Math.Abs(m.Volume - volume) > 1e-9)
                batch.Add(Core.Commands.SetPropertyCommand.Create(m, nameof(MediaObject.Volume), volume, "Volume"));
            if (m.Muted != (volume <= 0))
                batch.Add(Core.Commands.SetPropertyCommand.Create(m, nameof(MediaObject.Muted), volume <= 0, "Volume"));
        }
        if (batch.Count == 0) return;

        Document.Execute(batch.Count == 1 ? batch[0] : new Core.Commands.CompositeCommand(volume <= 0 ? "Mute" : "Volume", batch));
        Document.Undo.SealMerge();
    }
    #endregion

    #region SHAPE MERGE

    /// <summary>
    /// Recomputed on every read from the current selection; nothing is cached.
    /// </summary>
    public bool CanMergeShapes
    {
        get
        {
            var picked = MergeSources(out _, out _);
            return picked is { Count: >= 2 };
        }
    }

    /// <summary>
    /// 合成の素材を決める。形状を 2 つ以上選んでいて、それがすべての編集可能な形状で、
    /// 1 枚の固定レイアウトのスライドの、さらにどのグループにも入っていないなら合成できる
    /// </summary>
    private List<ShapeObject> MergeSources(out Slide slide, out Layer layer)
    {
        // The slide is set even on failure, but layer stays null unless every check passes.
        slide = Document?.CurrentSlide;
        layer = null;
        if (Document == null || slide?.Mode != SlideLayoutMode.Fixed) return null;

        var items = Document.Selection.Items;
        // Fewer than two items, or any item ShapeMerge.CanMerge rejects, stops the merge.
        if (items.Count < 2 || !items.All(NortaRo.Wpf.Rendering.ShapeMerge.CanMerge)) return null;

        var s = slide;
        var found = items.Select(o => ObjectLocation.Find(s, o)).ToList();
        if (found.Any(l => l == null || l.Parent != null)) return null;   // どこにあるか分からない / グループの中
        if (found.Select(l => l.Layer).Distinct().Count() != 1) return null;  // いくつものレイヤーにまたがる

        layer = found[0].Layer;
        // The list keeps selection order, and MergeShapes treats its first item as the template
        // for every result.
        return items.Cast<ShapeObject>().ToList();
    }

    /// <summary>選択している形状を 1 つの形状に合成する。元の形状は消える</summary>
    [RelayCommand]
    private void MergeShapes(string mode)
    {
        // An unknown mode name is ignored with no status message.
        if (!Enum.TryParse(mode, out NortaRo.Wpf.Rendering.ShapeMergeMode m)) return;

        var source = MergeSources(out Slide slide, out Layer layer);
        // When MergeSources returns null, source?.Count < 2 evaluates to false, but layer is then
        // null, so the check still stops.
        if (source?.Count < 2 || slide == null || layer == null || Document == null)
        {
            StatusText = "Select two or more shapes on a fixed slide to merge them";
            return;
        }

        // Each result carries an Outline path and a Box whose X and Y give its position.
        var merged = NortaRo.Wpf.Rendering.ShapeMerge.Merge(source, m);
        if (merged.Count == 0)
        {
            StatusText = m is NortaRo.Wpf.Rendering.ShapeMergeMode.Intersect
                ? "The shapes do not overlap: nothing to intersect"
                : "Nothing is left of the shapes";
            return;
        }

        // Results are inserted starting at the first source's index, so they take over its
        // stacking position.
        var first = source[0];
        int at = layer.Objects.IndexOf(first);

        var swap = new List<ShapeObject>();
        foreach (var (outline, k) in merged.Select((o, i) => (o, i)))
        {
            // Every result gets new ids of its own, so no two pieces share the first source's ids.
            var shape = ModelCloner.Clone(first, newIds: true);
            // A single result keeps the name; several are numbered. For example, "Star" becomes
            // "Star 1" and "Star 2".
            shape.Name = merged.Count == 1 ? first.Name : $"{first.Name} {k + 1}";
            shape.Shape = ShapeKind.Freeform;
            shape.Freeform = outline.Outline;
            // Adjustments, rotation and flips are cleared so the shape's look comes only from the
            // freeform outline and its box.
            shape.Adjust = null;
            shape.Rotation = 0;
            shape.FlipH = shape.FlipV = false;
            // The position is rounded to 3 decimals; the size is taken straight from the outline.
            shape.X = Math.Round(outline.Box.X, 3);
            shape.Y = Math.Round(outline.Box.Y, 3);
            shape.Width = outline.Outline.Width;
            shape.Height = outline.Outline.Height;
            shape.LockAspectRatio = false;
            shape.HeightMode = SizeMode.Fixed;
            swap.Add(shape);
        }

        // The removal, the inserts and the deletions run inside one transaction, so a single undo
        // brings back the original shapes.
        using (Document.Undo.BeginTransaction($"Merge Shapes: {m}"))
        {
            // The first source is removed before the inserts so that index "at" is free for the
            // first result.
            Document.Execute(new RemoveItemCommand<SlideObject>(layer.Objects, first, "Merge Shapes"));
            for (int i = 0; i < swap.Count; i++)
                Document.Execute(ModelCommands.AddObject(layer, swap[i], at + i));
            // The first source is already removed, so only the rest are deleted, with notify
            // turned off.
            DeleteObjects(slide, source.Skip(1).ToList(), "Merge Shapes", notify: false);
        }
        Document.Undo.SealMerge();
        // The new shapes become the selection, so the result can be edited right away.
        Document.Selection.Set(swap);
        StatusText = swap.Count == 1 ? $"Merged {source.Count} shapes ({m})" : $"{m}: {swap.Count} shapes";
    }
    #endregion
    #region MISSING FONTS

    public Func<string, bool> ConfirmMissingFonts { get; set; }
    /// <summary>
    /// Stores the missing fonts in MissingFontsFound and returns them. When there are any, it puts
    /// their family names in the status bar, for example "Missing fonts: A, B". If the
    /// ConfirmMissingFonts callback returns true, it requests the ReplaceFonts content window; a
    /// null callback counts as no.
    /// </summary>
    public IReadOnlyList<FontUsage> CheckMissingFonts()
    {
        MissingFontsFound = Document == null ? Array.Empty<FontUsage>() : MissingFonts.Find(Document.Project, InstalledFontFamilies());
        if (MissingFontsFound.Count == 0) return MissingFontsFound;

        StatusText = "Missing font" + (MissingFontsFound.Count == 1 ? "" : "s") + ": " + string.Join(", ", MissingFontsFound.Select(f => f.Family));
        if (ConfirmMissingFonts?.Invoke(MissingFonts.Message(MissingFontsFound)) ?? false)
            ContentWindowRequested?.Invoke(this, ContentWindow.ReplaceFonts);
        return MissingFontsFound;
    }
    #endregion

    #region 3D MODELS

    public IReadOnlyList<Core.Models3D.SampleModel> SampleModels3D => Core.Models3D.SampleModels.All;
    public bool IsModel3DSelection => Document?.Selection.Primary is Core.Model.Model3DObject;
    private IReadOnlyList<Core.Model.Model3DObject> SelectedModels() =>
        Document?.Selection.Items.OfType<Core.Model.Model3DObject>().ToList() ?? [];

    /// <summary>キャンバス上の3Dモデルをパン・ズームで操作するモード。オンにするとホットスポット編集モードは切れる</summary>
    public bool IsModel3DPanZoom
    {
        // Reads false when the text target is not a SlideCanvas.
        get => (TextTarget as SlideCanvas)?.Model3DPanZoom ?? false;
        set
        {
            if (TextTarget is SlideCanvas canvas && canvas.Model3DPanZoom != value)
            {
                // Turning pan-zoom on switches hotspot mode off; turning it off leaves hotspot
                // mode unchanged.
                if (value && canvas.Model3DHotspotMode) canvas.Model3DHotspotMode = false;
                canvas.Model3DPanZoom = value;
            }
            // The notification is raised even when no canvas took the value, so a bound toggle
            // falls back to the real state.
            OnPropertyChanged(nameof(IsModel3DPanZoom));
        }
    }

    /// <summary>
    /// Each read moves the hotspot-state subscription to the current canvas and unsubscribes the
    /// old one, so events come only from one canvas.
    /// </summary>
    private SlideCanvas Model3DCanvas
    {
        get
        {
            var canvas = TextTarget as SlideCanvas;
            if (canvas != _model3dCanvas)
            {
                if (_model3dCanvas != null) _model3dCanvas.Model3DHotspotStateChanged -= OnModel3DHotspotState;
                _model3dCanvas = canvas;
                if (canvas != null) canvas.Model3DHotspotStateChanged += OnModel3DHotspotState;
            }
            return canvas;
        }
    }

    /// <summary>
    /// Refreshes the hotspot caption and passes the hotspot picked on the canvas to the properties
    /// panel by id.
    /// </summary>
    private void OnModel3DHotspotState(object sender, EventArgs e)
    {
        OnPropertyChanged(nameof(Model3DHotspotInfo));
        // キャンバスで選んだホットスポットを、プロパティパネルにも伝える
        if (Model3DCanvas?.SelectedModel3DHotspot is { } hotspot && Document?.Properties is { } properties)
            properties.Model3DHotspotId = hotspot.Id;
    }

    public string Model3DHotspotInfo => Services.Model3DService.HotspotCaption(Document?.Selection.Primary);

    /// <summary>
    /// A static hook set by the UI layer; a false return means the model file could not be read.
    /// </summary>
    public static Func<DocumentViewModel, Core.Model.Model3DObject, bool> OpenModel3DHotspotEditor { get; set; }

    /// <summary>選択中の3Dモデルのホットスポット編集画面を開く</summary>
    [RelayCommand]
    private void EditModel3DHotspots()
    {
        // Does nothing when the primary is not a 3D model or no editor hook is set.
        var doc = Document;
        if (doc?.Selection.Primary is not Core.Model.Model3DObject model3d || OpenModel3DHotspotEditor is not { } open)
            return;
        if (!open(doc, model3d))
        {
            StatusText = "The 3D model file cannot be read";
            return;
        }
        // Once the editor has opened successfully, this refreshes the caption and the selected
        // hotspot id in the same way a canvas event would.
        OnModel3DHotspotState(this, EventArgs.Empty);
    }
    #endregion
}
