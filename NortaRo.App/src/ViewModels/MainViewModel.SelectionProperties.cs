/*
 * Selection-facing part of the main view model: it reads and writes properties of the selected
 * slide objects and exposes them as bindable values and relay commands. Reads go through SelValue,
 * which takes the active state's override first and otherwise the cascade value at the edit
 * breakpoint. Writes become EditorCommands.Write entries wrapped in a batch or composite command,
 * run through Document.Execute and followed by Undo.SealMerge. RaiseSelectionFormat re-announces
 * every derived property after the selection or document changes. The file also covers search-hit
 * navigation, WordArt and picture-correction galleries, question slides and canvas selection
 * tools.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;
using NortaRo.Wpf.Editing;

namespace NortaRo.App.ViewModels;

public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    /// <summary>Switches the picture fill of the selected objects between tiled
    /// and stretched.</summary>
    [RelayCommand]
    void FillMode(string? mode)
    {
        // With no document or an empty selection the command does nothing.
        if (Document is null || Document.Selection.IsEmpty) return;
        PicturePaint paint = default;
        foreach (SlideObject obj in Document.Selection.Items.ToList())
        {
            // The fill is read from the object's active state override when it has one, falling
            // back to the base fill, so the mode change applies to what the user currently sees.
            string? stateId = Document.StateFor(obj);
            string? fill = stateId is null ? obj.Fill : obj.FindState(stateId)?.Props.Fill ?? obj.Fill;
            // Objects whose fill does not parse as a picture paint are skipped, so mixed
            // selections only touch picture-filled objects.
            if (!PicturePaint.TryParse(fill, out paint)) continue;
            // "tile" keeps an existing texture fill as it is and turns a stretched picture into a
            // tiled one; any other mode turns a tiled picture back to stretched.
            string? next = mode == "tile"
                ? paint.IsTexture ? fill : PicturePaint.WithTile(fill, true)
                : paint.IsTexture ? PicturePaint.Picture(paint.Source, false, 100.0) : PicturePaint.WithTile(fill, false);
            // Outside "tile" mode, texture fills are left untouched.
            if (paint.IsTexture && mode != "tile") continue;
            // Writing only on change avoids adding undo entries for objects already in the
            // requested mode.
            if (next != fill) SelWriteOne(obj, "Fill", next);
        }
    }

    /// <summary>
    /// Writes one property on one object as its own "Fill Mode" batch, targeting the current
    /// breakpoint and that object's active state, so each object in FillMode gets a separate
    /// command.
    /// </summary>
    void SelWriteOne(SlideObject o, string prop, object? value)
    {
        if (Document is null) return;
        Document.Execute(new PropertyBatchCommand("Fill Mode",
            [EditorCommands.Write(o, prop, value, Document.EditBreakpoint, Document.StateFor(o))]));
        Document.Undo.SealMerge();
    }

    /// <summary>
    /// The bool argument tells the view which panel to open: false for Find, true for Replace.
    /// </summary>
    public event EventHandler<bool>? FindRequested;
    /// <summary>
    /// Created on first access and reused, so the panel keeps its search state between openings.
    /// </summary>
    public FindReplaceViewModel Find => _find ??= new FindReplaceViewModel(this);

    /// <summary>Opens the Find & Replace panel.</summary>
    [RelayCommand]
    void ShowFind() => FindRequested?.Invoke(this, false);
    [RelayCommand]
    void ShowReplace() => FindRequested?.Invoke(this, true);

    /// <summary>Navigate to a search/replace match: the slide holding it gets
    /// shown, the enclosing layer made active, and the object selected with the
    /// match highlighted in its text. A JavaScript hit selects its trigger.</summary>
    public void NavigateToHit(NortaRo.Core.Search.SearchHit hit,
        System.Text.RegularExpressions.Regex? pattern = null, int occurrence = 0)
    {
        DocumentViewModel? doc = Document;
        if (doc is null) return;
        // Notes hits only report their location in the status bar.
        if (hit.Field == NortaRo.Core.Search.SearchField.Notes)
        {
            // A note has no slide to navigate to.
            StatusText = hit.Where;
            return;
        }
        // Bank slides are searched too, so a hit on a slide outside the scenes can still be shown.
        Slide? slide = hit.SlideId is null ? null
            : doc.Project.AllSlidesAndBankSlides().FirstOrDefault(s => s.Id == hit.SlideId);
        if (slide is null) return;
        IsStartPageVisible = false;
        // The slide is shown before the layer and selection are set, so those changes apply to the
        // slide that is now displayed.
        doc.ShowSlide(slide);
        if (hit.LayerId is not null)
        {
            Layer? layer = slide.FindLayer(hit.LayerId);
            if (layer is not null) doc.ActiveLayer = layer;
        }
        if (hit.ObjectId is not null)
        {
            SlideObject? obj = slide.AllObjects().FirstOrDefault(o => o.Id == hit.ObjectId);
            if (obj is not null)
            {
                // The layer that actually contains the object overrides the hit's layer, so
                // selecting an object nested in a layer always makes that layer active.
                Layer? owner = slide.AllLayers()
                    .FirstOrDefault(l => l.AllObjects().Contains(obj));
                if (owner is not null) doc.ActiveLayer = owner;
                doc.Selection.Select(obj);
                // Only text keys carry a text match to highlight; the occurrence index picks which
                // match of the pattern within that object's text.
                if (pattern is not null && hit.Key.StartsWith("text:", StringComparison.Ordinal))
                    TextTarget?.SelectTextMatch(obj, pattern, occurrence);
            }
        }
        if (hit.Field == NortaRo.Core.Search.SearchField.TriggerScript
            && hit.Key.StartsWith("js:", StringComparison.Ordinal))
        {
            // The "js:" prefix is three characters long, so the remainder is the trigger id.
            string id = hit.Key[3..]; // the trigger id — rebuild, then select it
            // Rows are rebuilt before the lookup so a trigger added since the last rebuild can be
            // found; when no row matches, Selected becomes null.
            doc.Triggers.Rebuild();
            doc.Triggers.Selected = doc.Triggers.Groups
                .SelectMany(g => g.Rows).FirstOrDefault(r => r.Trigger.Id == id);
        }
        StatusText = hit.Where;
    }

    /// <summary>True when something is selected.</summary>
    public bool HasSelection => Document?.Selection is { IsEmpty: false };

    /// <summary>The dynamic tool tab's title — the selection kind, followed by
    /// the editing context's caption when there is a selection.</summary>
    public string SelectionToolsTitle
    {
        get
        {
            string? container = Document?.EditContextCaption;
            // Without an editing context caption or a selection the title is the kind alone;
            // otherwise it reads like "Picture Tools · " followed by the caption.
            if (container is null || !HasSelection) return SelectionToolsKind;
            return SelectionToolsKind + " · " + container;
        }
    }

    /// <summary>The selection-kind part alone.</summary>
    string SelectionToolsKind => Document?.Selection.Primary switch
    {
        ImageObject => "Picture Tools",
        TableObject => "Table Tools",
        ButtonObject => "Button Tools",
        VideoObject => "Video Tools",
        AudioObject => "Audio Tools",
        ContainerObject => "Container Tools",
        TextBoxObject => "Text Tools",
        null => "Format",
        _ => "Drawing Tools",
    };

    /// <summary>Effective value of a named property on the primary selected object —
    /// at the current breakpoint/state.</summary>
    object? SelValue(string prop)
    {
        // Reads only the primary object; a multi-selection shows that object's values.
        SlideObject? obj = Document?.Selection.Primary;
        if (obj is null) return null;
        string? stateId = Document!.StateFor(obj);
        var op = OverridableProperties.Get(prop);
        if (stateId is not null)
        {
            // The state is assumed to exist for the id StateFor returned; a non-null override wins
            // over the breakpoint cascade.
            object? s = op.GetOverride(obj.FindState(stateId)!.Props);
            if (s is not null) return s;
        }
        return PropertyCascade.GetEffectiveValue(obj, Document.EditBreakpoint, prop);
    }

    void SelWrite(string prop, object? value)
    {
        if (Document is null || Document.Selection.IsEmpty) return;
        // Objects the property does not apply to are filtered out; if none remain, nothing is
        // executed.
        var writes = Document.Selection.Items.Where(o => OverridableProperties.Get(prop).AppliesTo(o))
            .Select(o => EditorCommands.Write(o, prop, value, Document.EditBreakpoint, Document.StateFor(o))).ToList();
        if (writes.Count == 0) return;
        // The undo description names the property and breakpoint, plus the primary object's state
        // when there is a primary.
        Document.Execute(
            new PropertyBatchCommand(EditorCommands.DescribeChange(prop, Document.EditBreakpoint,
                Document.Selection.Primary is { } primary ? Document.StateFor(primary) : null), writes));
        Document.Undo.SealMerge();
    }

    /// <summary>
    /// Positions are rounded to two decimals before writing; missing values read as 0.
    /// </summary>
    public double SelX { get => Convert.ToDouble(SelValue("X") ?? 0.0); set => SelWrite("X", Math.Round(value, 2)); }
    public double SelY { get => Convert.ToDouble(SelValue("Y") ?? 0.0); set => SelWrite("Y", Math.Round(value, 2)); }
    public double SelWidth { get => Convert.ToDouble(SelValue("Width") ?? 0.0); set => SetSize(value, width: true); }
    public double SelHeight { get => Convert.ToDouble(SelValue("Height") ?? 0.0); set => SetSize(value, width: false); }
    void SetSize(double value, bool width)
    {
        // Sizes are rounded to two decimals and never go below 1.
        value = Math.Max(1, Math.Round(value, 2));
        var primary = Document?.Selection.Primary;
        // Aspect locking is decided by the primary object alone, and its current size gives the
        // ratio used for every selected object.
        if (primary is not null && primary.LockAspectRatio && SelWidth > 0 && SelHeight > 0)
        {
            // Example: a 200 × 100 primary gives ratio 2; setting width 150 writes height 75,
            // setting height 50 writes width 100.
            double ratio = SelWidth / SelHeight;
            var writes = Document!.Selection.Items.SelectMany(o => new[]
            {
                EditorCommands.Write(o, "Width", width ? value : Math.Round(value * ratio, 2), Document.EditBreakpoint, Document.StateFor(o)),
                EditorCommands.Write(o, "Height", width ? Math.Round(value / ratio, 2) : value, Document.EditBreakpoint, Document.StateFor(o)),
            }).ToList();
            Document.Execute(new PropertyBatchCommand("Resize", writes));
            Document.Undo.SealMerge();
            return;
        }
        SelWrite(width ? "Width" : "Height", value);
    }
    /// <summary>
    /// The remainder keeps the sign, so 370 is stored as 10 and −30 stays −30.
    /// </summary>
    public double SelRotation { get => Convert.ToDouble(SelValue("Rotation") ?? 0.0); set => SelWrite("Rotation", value % 360.0); }
    public string? SelFill { get => (string?)SelValue("Fill"); set => SelWrite("Fill", value); }
    public string? SelStroke { get => (string?)SelValue("Stroke"); set => SelWrite("Stroke", value); }
    public double SelStrokeWidth { get => Convert.ToDouble(SelValue("StrokeWidth") ?? 0.0); set => SelWrite("StrokeWidth", Math.Max(0, value)); }
    /// <summary>
    /// Stored opacity is 0–1 but shown as a percentage: 0.75 reads as 75, and setting 150 is
    /// clamped to 1.0.
    /// </summary>
    public double SelOpacity { get => Convert.ToDouble(SelValue("Opacity") ?? 1.0) * 100.0; set => SelWrite("Opacity", Math.Clamp(value / 100.0, 0, 1)); }
    public Theme? CurrentTheme => Document?.Project.Theme;
    /// <summary>
    /// Example text: "Slide 3 of 10 (4 selected)", the suffix only when several slides are marked.
    /// </summary>
    public string SlidePositionText =>
        Document?.SelectedSlide is { } selected
            ? $"Slide {selected.Number} of {Document.Slides.Count}"
              + (Document.HasSeveralMarked ? $" ({Document.MarkedCount} selected)" : string.Empty)
            : string.Empty;
    /// <summary>
    /// Dimensions are formatted without decimals, e.g. "1280 × 720".
    /// </summary>
    public string SlideSizeText =>
        Document is null ? string.Empty
            : $"{Document.Project.SlideWidth:0} × {Document.Project.SlideHeight:0}";
    public string ThemeText => Document is null ? string.Empty
        : "Theme: " + ProjectThemes.ThemeFor(Document.Project, Document.CurrentSlide).Name;

    void RaiseSelectionFormat()
    {
        // Every property derived from the selection, slide or theme is announced so bindings
        // re-read after selection or document changes.
        foreach (var n in new[] { nameof(HasSelection), nameof(SelectionToolsTitle), nameof(SelX), nameof(SelY), nameof(SelWidth), nameof(SelHeight),
            nameof(SelRotation), nameof(SelFill), nameof(SelStroke), nameof(SelStrokeWidth), nameof(SelOpacity), nameof(CurrentTheme), nameof(SlidePositionText), nameof(SlideSizeText), nameof(ThemeText),
            nameof(ShadowPresetName), nameof(AnimationSeconds), nameof(SelDecorative) }) OnPropertyChanged(n);
        // Table-specific properties are refreshed separately by RaiseTable.
        RaiseTable();
    }

    [RelayCommand]
    void RotateBy(string? how)
    {
        if (Document is null || Document.Selection.IsEmpty) return;
        // The breakpoint is captured once so every object is read and written at the same
        // breakpoint.
        Breakpoint bp = Document.EditBreakpoint;
        var writes = Document.Selection.Items.Select(o =>
        {
            double cur = Convert.ToDouble(PropertyCascade.GetEffectiveValue(o, bp, "Rotation") ?? 0.0);
            // "reset" gives 0; otherwise the invariant-culture delta is added and the result
            // normalised into 0–360: 350 + 30 gives 20 and 10 − 30 gives 340. A null argument adds
            // 0, and non-numeric text makes double.Parse throw.
            double next = how == "reset" ? 0.0 : ((cur + double.Parse(how ?? "0", System.Globalization.CultureInfo.InvariantCulture)) % 360.0 + 360.0) % 360.0;
            return EditorCommands.Write(o, "Rotation", next, bp, Document.StateFor(o));
        }).ToList();
        Document.Execute(new PropertyBatchCommand("Rotate", writes));
        Document.Undo.SealMerge();
    }
    [RelayCommand] void ToggleGrid() => ShowGrid = !ShowGrid;

    // ====================================================================
    // Questions: a question slide of the chosen type, added to the selected
    // slide's scene and opened in its form.
    // ====================================================================
    [RelayCommand]
    void NewQuestionSlide(string? type)
    {
        if (Document is null) return;
        // An unrecognised or null type falls back to multiple choice.
        if (!Enum.TryParse(type, out QuestionType qt)) qt = QuestionType.MultipleChoice;
        // Into the selected slide's scene, after the current slide (-1 when
        // there is none).
        Scene scene = Document.SelectedSlide?.Scene ?? Document.Project.Scenes.First();
        // If the current slide lies in a different scene, IndexOf returns −1 and the insertion
        // index becomes 0.
        int afterIndex = Document.CurrentSlide is { } current ? scene.Slides.IndexOf(current) + 1 : -1;

        // The generator returns the new slide and the command that adds it.
        var (slide, _, followUp) =
            NortaRo.Core.Commands.QuestionSlideGenerator.CreateQuestionSlide(scene, qt, afterIndex, Document.Project);
        // The follow-up command is executed before selecting, so the new slide is part of the
        // document when Select runs.
        Document.Execute(followUp);
        Document.Select(slide);
        Document.IsFormView = true; // the type picker already chose — go straight to the form
        StatusText = "Question slide added - edit it in the form";
    }

    [RelayCommand]
    void NewResultsSlide() => CreateResultSlide(select: true);
    [RelayCommand]
    void ApplyWordArt(string? key)
    {
        var w = WordArtStyles.Find(key);
        // Unknown keys do nothing except "clear", which empties the colour, outline and glow and
        // turns the shadow off.
        if (w is null) { if (key == "clear") ApplyRun(new RunFormat { Color = "", OutlineColor = "", GlowColor = "", Shadow = false }, "Clear WordArt"); return; }
        // Missing outline or glow colours are written as empty strings.
        ApplyRun(new RunFormat { Color = w.Fill, OutlineColor = w.Outline ?? "", OutlineWidth = w.OutlineWidth,
            GlowColor = w.Glow ?? "", GlowSize = w.GlowSize, Shadow = w.Shadow }, "WordArt Style");
    }
    public IReadOnlyList<WordArtItem> WordArtItems
    {
        get
        {
            var theme = CurrentTheme;
            // The cache key joins the theme's resolved palette colours with "|", so previews
            // rebuild when theme colours change and stay cached otherwise; with no theme the key
            // is empty.
            string key = theme is null ? "" : string.Join("|", NortaRo.Core.Theming.ThemeRoles.PaletteSlots.Select(k => theme.ResolveColor("@" + k)));
            if (_wordArtItems is null || key != _wordArtKey)
            {
                _wordArtKey = key;
                // Each item is bound to ApplyWordArtCommand with its style key.
                _wordArtItems = WordArtStyles.All.Select(s => new WordArtItem(s.Key, s.Name, WordArtPreview(s, theme), ApplyWordArtCommand)).ToList();
            }
            return _wordArtItems;
        }
    }

    /// <summary>A one-letter, FROZEN DrawingImage for a WordArt style: the A
    /// drawn per the style's fill/outline/glow/shadow — the menu shows a tiny
    /// picture, not a crumpled word.</summary>
    public static System.Windows.Media.ImageSource WordArtPreview(WordArtStyle s, Theme? theme)
    {
        var tf = new Typeface(new System.Windows.Media.FontFamily("Segoe UI"),
            FontStyles.Normal, FontWeights.Bold, FontStretches.Normal);
        // The glyph is sized by MaxEmphasisDuration and offset to (8, 2) inside the 40 × 40 image.
        var glyph = new FormattedText("A", System.Globalization.CultureInfo.InvariantCulture,
            FlowDirection.LeftToRight, tf, MaxEmphasisDuration, Brushes.Black, 1.0)
            .BuildGeometry(new Point(8, 2));
        var dg = new System.Windows.Media.DrawingGroup();
        dg.Children.Add(new System.Windows.Media.GeometryDrawing(System.Windows.Media.Brushes.Transparent,
            null, new System.Windows.Media.RectangleGeometry(new Rect(0, 0, 40, 40))));     // hit area
        // A colour that does not resolve against the theme falls back to the given brush.
        Brush Res(string? c, SolidColorBrush fallback)
            => NortaRo.Wpf.Rendering.WpfColors.ToBrush(c, theme) ?? fallback;

        // Glow: rings painted under everything, fading outward.
        if (s.Glow is { } gl && Res(gl, Brushes.Gold) is SolidColorBrush brush)
        {
            // Later children draw on top, so the order is hit area, glow, shadow, outline, fill;
            // glow rings go from widest to narrowest: g = 3 gives alpha 23 and width 7.5, g = 1
            // alpha 70 and width 2.5. Glow is drawn only when the colour resolves to a solid
            // brush.
            for (int g = 3; g >= 1; g--)
                dg.Children.Add(new System.Windows.Media.GeometryDrawing(null,
                    new System.Windows.Media.Pen(new SolidColorBrush(Color.FromArgb((byte)(70 / g), brush.Color.R, brush.Color.G, brush.Color.B)),
                        2.5 * g) { LineJoin = PenLineJoin.Round }, glyph));
        }
        if (s.Shadow)
        {
            var shadowGeo = glyph.Clone();
            // The shadow is a translucent black copy shifted by 1.5 in each direction.
            shadowGeo.Transform = new System.Windows.Media.TranslateTransform(1.5, 1.5);
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(new SolidColorBrush(Color.FromArgb(110, 0, 0, 0)), null, shadowGeo));
        }
        // The pen width is twice the outline width with a floor of 0.75, so 0.5 gives 1.5.
        var outlinePen = s.Outline is { } ol
            ? new System.Windows.Media.Pen(Res(ol, Brushes.Black), 2.0 * Math.Max(0.75, s.OutlineWidth)) { LineJoin = PenLineJoin.Round }
            : null;
        if (outlinePen is not null)
            dg.Children.Add(new System.Windows.Media.GeometryDrawing(null, outlinePen, glyph));
        dg.Children.Add(new System.Windows.Media.GeometryDrawing(Res(s.Fill, Brushes.Black), null, glyph));
        var img = new System.Windows.Media.DrawingImage(dg);
        // Freezing makes the image immutable, so WPF can share it across threads without change
        // tracking.
        img.Freeze();
        return img;
    }

    /// <summary>The 5×5 Corrections gallery of picture Brightness/Contrast
    /// steps.</summary>
    public IReadOnlyList<PictureCorrectionStep> PictureCorrectionSteps => _correctionSteps ??= BuildCorrectionSteps();
    IReadOnlyList<PictureCorrectionStep> BuildCorrectionSteps()
    {
        Color Tone(double v, int b, int c)
        {
            // Applies contrast about mid-grey and adds 1.6 per brightness percent, clamped to
            // 0–255 and truncated to a byte: v = 128, b = 20, c = 0 gives 160; v = 64, b = 0, c =
            // 40 gives 38.
            byte o = (byte)Math.Clamp((v - 128.0) * (1.0 + c / 100.0) + 128.0 + b * 1.6, 0, 255);
            return Color.FromRgb(o, o, o);
        }
        var list = new List<PictureCorrectionStep>();
        int[] steps = { -40, -20, 0, 20, 40 };
        // Brightness is the outer loop, so the 25 items run row by row with contrast varying
        // across each row.
        foreach (int br in steps) foreach (int co in steps)
        {
            // The "+0;-0;0" format prints "+20", "-40" or "0".
            string name = br == 0 && co == 0 ? "Brightness: 0% (Normal) Contrast: 0% (Normal)" : $"Brightness: {br:+0;-0;0}% Contrast: {co:+0;-0;0}%";
            // The key "br,co" is built with invariant culture so PictureCorrection can parse it
            // back; the three swatches show dark, mid and light greys after the correction.
            list.Add(new PictureCorrectionStep(
                string.Create(System.Globalization.CultureInfo.InvariantCulture, $"{br},{co}"), name,
                Tone(64, br, co), Tone(128, br, co), Tone(200, br, co), PictureCorrectionCommand));
        }
        return list;
    }
    [RelayCommand]
    void PictureCorrection(string? value)
    {
        if (Document is null) return;
        var parts = value?.Split(',');
        // Anything other than exactly two comma-separated numbers is ignored.
        if (parts is not { Length: 2 }) return;
        if (!double.TryParse(parts[0], System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double brightness)
            || !double.TryParse(parts[1], System.Globalization.NumberStyles.Float,
                System.Globalization.CultureInfo.InvariantCulture, out double contrast)) return;
        // Only pictures are affected; brightness and contrast writes for all of them form one
        // composite undo step.
        var pictures = Document.Selection.Items.OfType<ImageObject>().ToList();
        var writes = StateLook.SetPicture(pictures, Document.StateFor, "Brightness", brightness);
        writes.AddRange(StateLook.SetPicture(pictures, Document.StateFor, "Contrast", contrast));
        if (writes.Count == 0) { StatusText = "Select a picture first"; return; }
        Document.Execute(new CompositeCommand("Brightness/Contrast", writes));
        Document.Undo.SealMerge();
    }

    /// <summary>Select All: select every object on the slide through the
    /// canvas.</summary>
    [RelayCommand]
    void SelectAllObjects()
    {
        if (TextTarget is not NortaRo.Wpf.Controls.SlideCanvas canvas) return;
        // A text edit in progress is committed before the selection is replaced.
        if (Editing) canvas.CommitTextEdit();
        canvas.SelectAll();
        canvas.Focus();
    }

    /// <summary>The Select tool: back to the cursor / click-to-select
    /// behaviour in place of any shape-draw arm.</summary>
    [RelayCommand]
    void SelectObjectsTool()
    {
        // Clearing the armed shape tool returns clicks on the canvas to normal selection.
        if (ShapeDrawCanvas is { ShapeDrawTool: { } } draw)
            draw.ShapeDrawTool = null;
        if (TextTarget is NortaRo.Wpf.Controls.SlideCanvas canvas)
        {
            // Commits any in-place text edit before focus goes back to the canvas.
            if (Editing) canvas.CommitTextEdit();
            canvas.Focus();
        }
        StatusText = "Click an object to select it; drag on the slide to select several";
    }

    // The Shapes gallery item set — the same keys/glyphs/filled flags as
    // ShapeGallery's items — built once since each item needs a stable ICommand.
    // A pick arms Draw Shape (drag to draw, click to place).
    public IReadOnlyList<ShapeCommandItem> InsertShapeItems => _insertShapeItems ??=
        ShapeGallery.SelectMany(g => g.Items.Select(i =>
            new ShapeCommandItem(i.Key, i.Name, i.Glyph, i.Filled, g.Name, DrawShapeCommand))).ToList();
}
