using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.App.Services.Imaging;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Design;

/// <summary>
/// The Format Background pane. A background belongs to a TARGET: the current
/// slide, its layout, its master, or the active layer. A layer's background is
/// a color or gradient only; pictures go on the slide, layout or master.
/// </summary>
public sealed partial class FormatBackgroundViewModel : ObservableObject
{
    private readonly Func<DocumentViewModel?> _doc;
    private readonly IDialogService _dialogs;
    private readonly Action<string> _status;
    private bool _loading;

    [ObservableProperty]
    private BackgroundTarget _target;

    [ObservableProperty]
    private BackgroundKind _kind;

    [ObservableProperty]
    private string? _pictureName;

    [ObservableProperty]
    private bool _hideGraphics;

    private Layer? _lastLayer;

    [ObservableProperty]
    private string? _solid = "@background";

    [ObservableProperty]
    private string _from = "@background";

    [ObservableProperty]
    private string _to = "@surface";

    [ObservableProperty]
    private double _angle = 180d;

    public FormatBackgroundViewModel(
        Func<DocumentViewModel?> doc, IDialogService dialogs,
        Action<string>? status = null)
    {
        _doc = doc;
        _dialogs = dialogs;
        _status = status ?? (_ => { });
    }

    private DocumentViewModel? Doc => _doc();

    /// <summary>The effective theme the buttons draw their swatches from.</summary>
    public Theme? PickerTheme
    {
        // The null-forgiving slide is passed through even when no slide is current.
        get { var d = Doc; return d is null ? null : ThemeView.ForSlide(d.Project, d.CurrentSlide!); }
    }

    /// <summary>The layer the background picker edits: the active layer, when
    /// it is not the base layer and belongs to the current slide outside
    /// master view.</summary>
    public Layer? EditingLayer
    {
        get
        {
            var d = Doc;
            if (d is null || d.IsMasterView) return null;
            var layer = d.ActiveLayer;
            if (layer is null || layer.IsBase) return null;
            var slide = d.CurrentSlide;
            return slide is not null && slide.Layers.Contains(layer) ? layer : null;
        }
    }

    public bool HasLayer => EditingLayer is not null;

    /// <summary>Which layer the Layer target edits (header text).</summary>
    public string LayerCaption =>
        EditingLayer is { } layer
            ? "Layer: " + layer.Name
            : "Layer";

    /// <summary>A layer background is a color or gradient only, so the
    /// picture command is offered for every other target.</summary>
    public bool CanUsePicture =>
        Target != BackgroundTarget.Layer;

    /// <summary>What "no background of its own" means for the current target,
    /// spelled out in prose.</summary>
    public string InheritText => Target switch
    {
        BackgroundTarget.Layer => "None (see-through: the base layer shows)",
        _ => "Follow the layout, master and theme",
    };

    /// <summary>Whether the current slide has a layout to resolve a layout or
    /// master target from.</summary>
    public bool HasLayout =>
        Doc?.CurrentSlide is { } slide && Doc.Project.FindLayout(slide.LayoutId) is not null;

    public bool IsPicture => Kind == BackgroundKind.Picture;
    public bool IsGradient => Kind == BackgroundKind.Gradient;
    public bool IsSolid => Kind == BackgroundKind.Solid;

    /// <summary>What the target currently is: its stored color and picture.
    /// A target that does not exist falls back to the slide's own values.</summary>
    private (string? Color, string? Asset) Read()
    {
        var d = Doc;
        if (d?.CurrentSlide is not { } s) return (null, null);
        var layout = d.Project.FindLayout(s.LayoutId);
        var master = layout is null ? null : d.Project.FindMasterOf(layout);
        switch (Target)
        {
            // Each case falls back to the slide when its object is missing, matching SetOn so
            // reads and writes hit the same object.
            case BackgroundTarget.Layer when EditingLayer is { } l:
                return (l.Background, null);
            case BackgroundTarget.Layout when layout is not null:
                return (layout.Background, layout.BackgroundAssetId);
            case BackgroundTarget.Master when master is not null:
                return (master.Background, master.BackgroundAssetId);
            default:
                return (s.Background, s.BackgroundAssetId);
        }
    }

    /// <summary>Re-read the current target. Called on selection, layer and
    /// master-view changes, because the open document can be replaced
    /// underneath the view.</summary>
    public void Refresh()
    {
        // Setting properties below fires their change hooks; while this flag is set those hooks
        // skip Commit, so reading a background never writes one back as a new undo step.
        _loading = true;
        try
        {
            var layer = EditingLayer;
            // Only a change of layer moves the target to Layer; without this check every refresh
            // would pull the user back from a slide, layout or master target they chose.
            if (!ReferenceEquals(layer, _lastLayer))
            {
                _lastLayer = layer;
                // A newly active layer puts the picker on that layer's background.
                if (layer is not null) Target = BackgroundTarget.Layer;
            }
            // A Layer target with no editable layer would fall through to the slide in Read and
            // SetOn, so it is made explicit here.
            if (layer is null && Target == BackgroundTarget.Layer) Target = BackgroundTarget.Slide;

            // No layout means there is no layout or master to edit.
            if (!HasLayout && Target is BackgroundTarget.Layout or BackgroundTarget.Master)
                Target = BackgroundTarget.Slide;

            var (color, asset) = Read();
            // The picture wins over the color: a target holding both reads as Picture.
            if (asset is not null)
            {
                Kind = BackgroundKind.Picture;
                PictureName = Doc?.Project.FindAsset(asset)?.OriginalName;
            }
            else if (color is null)
                Kind = BackgroundKind.Inherit;
            else if (GradientPaint.TryParse(color, out var g) && g.Stops.Count >= 2)
            {
                Kind = BackgroundKind.Gradient;
                From = g.Stops[0].Color;
                // The last stop, not the second, so a three-stop gradient keeps its end color;
                // middle stops are lost on the next commit.
                To = g.Stops[^1].Color;
                Angle = g.Angle;
            }
            else
            {
                Kind = BackgroundKind.Solid;
                Solid = color;
            }
            HideGraphics = Doc?.CurrentSlide?.HideMasterGraphics == true;
        }
        finally { _loading = false; }
        // Raised after the flag is cleared and once per refresh, because these are computed
        // properties that the generated setters do not notify.
        foreach (var p in new[] { nameof(HasLayout), nameof(HasLayer), nameof(LayerCaption),
            nameof(CanUsePicture), nameof(InheritText), nameof(IsPicture), nameof(IsGradient),
            nameof(IsSolid), nameof(PickerTheme) })
            OnPropertyChanged(p);
    }

    // --- edits (one undoable step each) ------------------------------------

    /// <summary>The paint the chosen kind would write, or null when it would
    /// write nothing (a picture is chosen through the other command).</summary>
    public string? CurrentFill => Kind switch
    {
        BackgroundKind.Solid when !string.IsNullOrWhiteSpace(Solid) => Solid,
        BackgroundKind.Gradient => GradientPaint.Linear(Angle, From ?? "@background", To ?? "@surface"),
        _ => null,
    };

    /// <summary>Sets the chosen target's color and picture, each a routine
    /// SetPropertyCommand so the editor's generic undo redoes them.</summary>
    private IModelCommand SetOn(BackgroundTarget target, Slide slide, string? color, string? asset)
    {
        // Callers return early without a current slide, so Doc is not null here.
        var project = Doc!.Project;
        var layout = project.FindLayout(slide.LayoutId);
        var master = layout is null ? null : project.FindMasterOf(layout);
        var steps = new List<IModelCommand>();
        switch (target)
        {
            case BackgroundTarget.Layer when EditingLayer is { } layer:
                steps.Add(LayerInheritance.Set(project, layer, nameof(Layer.Background), color,
                    "Layer Background"));
                break;
            case BackgroundTarget.Layout when layout is not null:
                Add(layout, () => layout.Background, v => layout.Background = v,
                    () => layout.BackgroundAssetId, v => layout.BackgroundAssetId = v);
                break;
            case BackgroundTarget.Master when master is not null:
                Add(master, () => master.Background, v => master.Background = v,
                    () => master.BackgroundAssetId, v => master.BackgroundAssetId = v);
                break;
            default:
                Add(slide, () => slide.Background, v => slide.Background = v,
                    () => slide.BackgroundAssetId, v => slide.BackgroundAssetId = v);
                break;
        }
        // Layer, layout or master, the steps are one composite, so a single undo restores both
        // color and picture.
        return new ThemeStep(new CompositeCommand("Format Background", steps));

        void Add<T>(T obj, Func<string?> gc, Action<string?> sc, Func<string?> ga, Action<string?> sa)
        {
            // A Layer name is used for every type; this presumes Layout, Master and Slide name the
            // property Background too.
            steps.Add(SetPropertyCommand.Create(obj, nameof(Layer.Background), gc, sc, color, "Background"));
            steps.Add(SetPropertyCommand.Create(obj, nameof(Slide.BackgroundAssetId), ga, sa, asset, "Background"));
        }
    }

    private void Commit()
    {
        if (Doc?.CurrentSlide is not { } slide) return;
        // The picture is always cleared here, so switching to Solid or Gradient removes a picture
        // from the target.
        Doc.ExecuteTheme(SetOn(Target, slide, CurrentFill, null));
        _status("Background changed");
    }

    partial void OnTargetChanged(BackgroundTarget value)
    {
        Refresh();
    }

    partial void OnKindChanged(BackgroundKind value)
    {
        foreach (var p in new[] { nameof(IsPicture), nameof(IsGradient), nameof(IsSolid) }) OnPropertyChanged(p);
        // A picture arrives through its own command, which already committed.
        if (!_loading && value != BackgroundKind.Picture) Commit();
    }
    /// <summary>
    /// A blank Solid gives a null CurrentFill, so clearing the text box clears the color rather
    /// than writing an empty one.
    /// </summary>
    partial void OnSolidChanged(string? value) { if (!_loading && Kind == BackgroundKind.Solid) { Commit(); } }
    partial void OnFromChanged(string value) { if (!_loading && Kind == BackgroundKind.Gradient) Commit(); }
    partial void OnToChanged(string value) { if (!_loading && Kind == BackgroundKind.Gradient) Commit(); }
    partial void OnAngleChanged(double value) { if (!_loading && Kind == BackgroundKind.Gradient) Commit(); }

    partial void OnHideGraphicsChanged(bool value)
    {
        if (_loading || Doc is not { } d || d.CurrentSlide is not { } slide) return;
        // False is written as null, so an unchecked box removes the setting rather than storing an
        // explicit false.
        d.ExecuteTheme(ThemeCommands.SetHideMasterGraphics(slide, value ? true : null));
    }

    [RelayCommand]
    private void ChoosePicture()
    {
        if (Doc is not { } d || d.CurrentSlide is not { } slide) return;
        if (Target == BackgroundTarget.Layer)
        {
            _status("A layer background is a color or gradient: put a picture on the layer instead");
            return;
        }
        var source = _dialogs.ShowOpenFile(PictureImporter.DialogFilter(includeSvg: true, withAllFiles: true), "Background Picture");
        if (source is null) return;
        try
        {
            var asset = AssetImport.Import(d.Document, source);
            // Adding the asset and pointing the target at it form one step; undoing it leaves no
            // orphan asset in the project.
            d.ExecuteTheme(new CompositeCommand("Background Picture", new IModelCommand[]
            {
                ModelCommands.AddAsset(d.Project, asset),
                SetOn(Target, slide, null, asset.Id),
            }));
            // Refresh is called directly because Kind was not changed by a setter here, and its
            // hook skips pictures anyway.
            Refresh();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _dialogs.ShowError("The picture could not be imported: " + ex.Message);
        }
    }

    /// <summary>Every standard master adopts the current paint, and every
    /// layout and slide override is cleared so that paint shows everywhere.
    /// Other masters keep their own fill.</summary>
    [RelayCommand]
    private void ApplyToAll()
    {
        if (Doc is not { } d) return;
        // A picture's paint cannot be rebuilt from the fields, so it is re-read from the current
        // target; any other kind writes its fill and clears the picture. An Inherit kind yields
        // two nulls, so masters drop their own fill too.
        var (color, asset) = Kind == BackgroundKind.Picture ? ((string?)null, Read().Asset) : (CurrentFill, null);
        var steps = new List<IModelCommand>();
        foreach (var m in d.Project.Masters.Where(m => m.Kind == MasterKind.Content))
        {
            steps.Add(SetPropertyCommand.Create(m, nameof(SlideMaster.Background), () => m.Background,
                v => m.Background = v, color, "Background"));
            steps.Add(SetPropertyCommand.Create(m, nameof(SlideMaster.BackgroundAssetId), () => m.BackgroundAssetId,
                v => m.BackgroundAssetId = v, asset, "Background"));
            // Only layouts and slides with an override get steps, keeping the undo step small;
            // those already inheriting are left as they are.
            foreach (var l in m.Layouts.Where(l => l.Background is not null || l.BackgroundAssetId is not null))
            {
                steps.Add(SetPropertyCommand.Create(l, nameof(SlideLayout.Background), () => l.Background,
                    v => l.Background = v, null, "Background"));
                steps.Add(SetPropertyCommand.Create(l, nameof(SlideLayout.BackgroundAssetId), () => l.BackgroundAssetId,
                    v => l.BackgroundAssetId = v, null, "Background"));
            }
        }
        // All slides are cleared, including those under non-standard masters, which then show
        // their own master's fill.
        foreach (var s in d.Project.AllSlides().Where(s => s.Background is not null || s.BackgroundAssetId is not null))
        {
            steps.Add(SetPropertyCommand.Create(s, nameof(Slide.Background), () => s.Background,
                v => s.Background = v, null, "Background"));
            steps.Add(SetPropertyCommand.Create(s, nameof(Slide.BackgroundAssetId), () => s.BackgroundAssetId,
                v => s.BackgroundAssetId = v, null, "Background"));
        }
        d.ExecuteTheme(new ThemeStep(new CompositeCommand("Apply Background to All", steps)));
        _status("Background applied to all slides");
        Refresh();
    }

    [RelayCommand]
    private void Reset()
    {
        if (Doc?.CurrentSlide is not { } slide) return;
        Doc.ExecuteTheme(SetOn(Target, slide, null, null));
        Refresh();
        _status("Background reset");
    }
}
