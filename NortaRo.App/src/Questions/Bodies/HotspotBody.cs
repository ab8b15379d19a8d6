/*
 * Builds the WPF editing form for a hotspot question and turns mouse drags on the picture into
 * hotspot areas. Build reads the question's spec and lays out a shape picker, a canvas that draws
 * each stored region over the picture, and a grid that renames areas and marks the correct ones.
 * For hotspots tied to slide objects it also lists the objects through FromObjectRow.
 * AttachDrawing keeps a drag's start point, ghost shape and trace in closures shared by three
 * mouse handlers. Every change goes through ctx.Run as a command, and region positions and sizes
 * are stored as fractions of the canvas size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.App.Views;

namespace NortaRo.App.Questions.Bodies;

/// <summary>The hotspot body: draw clickable areas on the picture and mark the correct ones.</summary>
public sealed class HotspotBody : IQuestionFormBody
{
    /// <summary>
    /// One shared instance is enough because the class has only constants and static members; each
    /// form's state lives in the closures made by Build and AttachDrawing.
    /// </summary>
    public static HotspotBody Instance { get; } = new();
    public string Heading(QuizQuestionObject question) => "Add hotspot areas";

    /// <summary>
    /// The correct column is requested for every question, whatever its kind.
    /// </summary>
    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) =>
        new() { HasCorrectColumn = true };

    /// <summary>A mouse drag smaller than this is a click, not a region to create.</summary>
    private const double MinDragPixels = 6d;
    /// <summary>The size, as a fraction of the picture, of an area added from the list.</summary>
    private const double NewAreaSize = 0.2;

    /// <summary>The tool value that draws a freeform area.</summary>
    private static readonly object Freeform = "Freeform";

    /// <summary>
    /// Builds the form: the picture with its drawing tools and the list of areas, or, for a
    /// hotspot on slide objects, the rows that tie each area to its object.
    /// </summary>
    public FrameworkElement Build(QuestionFormContext ctx)
    {
        // Without a spec there are no regions to show, so a note is returned instead of the form.
        QuestionSpec? spec = ctx.Question.Spec;
        if (spec is null)
            return MissingSpec.Note();

        // Each item pairs a label with a value. The freeform entry holds the Freeform object
        // itself, because the drawing code compares the selected value with it by reference. The
        // change handler does nothing, since the tool is read afresh at each drag.
        ComboBox tool = FormControls.Combo(new[]
        {
            ("Rectangle", (object)HotspotShape.Rectangle),
            ("Oval", HotspotShape.Ellipse),
            ("Freeform", Freeform)
        }, HotspotShape.Rectangle, _ => { }, 120, "Hotspot shape");
        // Existing regions are drawn once, in list order, when the form is built.
        Canvas canvas = PictureParts.Surface(ctx, spec, "Hotspot picture. Drag to draw an area; use the list below with the keyboard.");
        foreach (HotspotRegion r in spec.Regions)
            canvas.Children.Add(RegionShape(r, canvas));
        // The delegate casts the selected item back to the (label, value) tuple used above and
        // returns the value. Because it is read inside the mouse handlers, a new choice applies to
        // the next drag.
        AttachDrawing(ctx, spec, canvas, () => ((System.ValueTuple<string, object>)tool.SelectedItem).Item2);

        // A row added from the list starts at 0.4 with size NewAreaSize, so it is centred: 0.4 +
        // 0.2 / 2 = 0.5. Renaming and correct-marking are built as SetPropertyCommand edits on the
        // region.
        EntryGridView regions = BodyParts.Grid(ctx, new ListGridSource<HotspotRegion>(spec.Regions,
            (r, _) => r.Label,
            (_, r, _, t) => SetPropertyCommand.Create(r, nameof(HotspotRegion.Label), t, "Rename hotspot"), (_, t) =>
            new HotspotRegion { Label = t, X = 0.4, Y = 0.4, Width = NewAreaSize, Height = NewAreaSize })
        { CorrectOf = r => r.IsCorrect,
            SetCorrectOf = (r, on) => SetPropertyCommand.Create(r, nameof(HotspotRegion.IsCorrect), on, "Correct hotspot") },
            new EntryGridOptions(new[] { "Hotspot name" }, CorrectMarker.Check,
                false, "Click to add a hotspot"));

        // For a native question the form shows only the picture chooser and the list, without the
        // shape picker and the canvas.
        if (AnswerObjects.IsNative(ctx.Question))
            return BodyParts.Stack(
                PictureParts.Chooser(ctx, spec, "Hotspot picture"),
                BodyParts.SubHeading("Edit the hotspots"), regions);
        // This is null unless there is a slide and the question is an over-slide or object
        // hotspot.
        UIElement? objectRow = FromObjectRow(ctx, spec);
        // For an object hotspot the object rows replace the picture, the picker and the canvas.
        if (objectRow is not null && FreeformQuestion.IsObjectHotspot(ctx.Question))
            return BodyParts.Stack(
                objectRow,
                BodyParts.SubHeading("Edit the hotspots"), regions);
        // An over-slide hotspot shows its object row where the picture chooser would go; both
        // layouts then get the shape picker and the canvas.
        return BodyParts.Stack(
            objectRow ?? PictureParts.Chooser(ctx, spec, "Hotspot picture"),
            FormControls.Row(new TextBlock { Text = "Add hotspot: ", VerticalAlignment = VerticalAlignment.Center },
                             tool,
                             new TextBlock { Text = "  then drag on the picture", VerticalAlignment = VerticalAlignment.Center }),
            canvas,
            BodyParts.SubHeading("Edit the hotspots"), regions);
    }

    /// <summary>
    /// The slide-object rows for a hotspot over the slide or on slide objects: reassign each
    /// area's object and add areas from objects not yet used. Null when neither applies.
    /// </summary>
    private static UIElement? FromObjectRow(QuestionFormContext ctx, QuestionSpec s)
    {
        QuizQuestionObject question = ctx.Question;
        Slide? slide = ctx.Slide;
        if (slide is null || !(FreeformQuestion.IsOverSlideHotspot(question) || FreeformQuestion.IsObjectHotspot(question)))
            return null;
        IReadOnlyList<SlideObject> all = FreeformParts.Candidates(slide, question);
        List<DragDropObjectRows.ObjectOption> objectOptions =
            DragDropObjectRows.Options(ctx, all);
        // These are the candidates no area uses yet. For example, with candidates A, B and C and
        // one area on A, this list holds B and C.
        List<SlideObject> objects =
            all.Where(o => !s.Regions.Any(r => r.ObjectId == o.Id)).ToList();
        var panel = BodyParts.Stack();
        if (FreeformQuestion.IsObjectHotspot(question))
        {
            // Each area is a slide object, which can be reassigned here.
            panel.Children.Add(BodyParts.SubHeading("Slide object of each area"));
            // The letter comes from the index i, so areas without an object are skipped but still
            // use up their letter, and letters match list positions.
            for (int i = 0; i < s.Regions.Count; i++)
            {
                HotspotRegion r = s.Regions[i];
                if (r.ObjectId is null)
                    continue;
                string letter = ChoiceLetters.For(i);
                // An area may keep its own object or take any unused one, so no two areas can be
                // assigned the same object.
                List<SlideObject> free = all.Where(o => o.Id == r.ObjectId
                        || !s.Regions.Any(x => x.ObjectId == o.Id))
                    .ToList();
                panel.Children.Add(FormControls.Wrap(
                    new TextBlock { Text = letter, FontWeight = FontWeights.SemiBold, Width = 24, VerticalAlignment = VerticalAlignment.Center },
                    new TextBlock { Text = r.Label, MinWidth = 120, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(0, 0, 6, 0) },
                    DragDropObjectRows.ObjectCombo(
                        [.. objectOptions.Where(o => free.Any(f => f.Id == o.Value))],
                    r.ObjectId, v =>
                    {
                        // The chosen id is looked up among all candidates. If SetRegionObject
                        // returns nothing, no command runs.
                        if (all.FirstOrDefault(o => o.Id == v as string) is { } slideObject
                            && FreeformParts.SetRegionObject(slide, s, r, slideObject) is { } move)
                            ctx.Run(ctx.Synced(move));
                    }, 170, "Slide object of area " + letter),
                    Beside(DragDropObjectRows.PickButton(ctx, "Pick area " + letter + " on the slide",
                        "Click the object that is hotspot area " + letter,
                        o => FreeformParts.SetRegionObject(slide, s, r, o) is { } m ? ctx.Synced(m) : null,
                        free))));
            }
        }
        // Only unused objects are offered for new areas, and the first of them is preselected, or
        // none if there are none.
        var addable = objectOptions
            .Where(o => objects.Any(x => x.Id == o.Value)).ToList();
        ComboBox pick = DragDropObjectRows.ObjectCombo(addable, objects.FirstOrDefault()?.Id, _ => { }, 200, "Object for a new hotspot area");
        Button add = FormControls.SmallButton("Add area", () =>
        {
            // The handler adds an area only when a selected value is still among the unused
            // objects and AddAreaFromObject returns an edit.
            if (pick.SelectedItem is DragDropObjectRows.ObjectOption o && o.Value is not null
                && objects.FirstOrDefault(x => x.Id == o.Value) is { } anchor
                && FreeformParts.AddAreaFromObject(slide, question, anchor) is { } edit)
                ctx.Run(ctx.Synced(edit));
        }, "Add a hotspot area from the chosen slide object");
        // Both add buttons are disabled when every candidate already has an area. These lists are
        // worked out when the form is built.
        add.IsEnabled = objects.Count > 0;
        Button fromSlide = Beside(DragDropObjectRows.PickButton(ctx, "Pick a new hotspot area on the slide",
            "Click the object to add as a hotspot area",
            o => FreeformParts.AddAreaFromObject(slide, question, o) is { } m ? ctx.Synced(m) : null,
            objects));
        fromSlide.IsEnabled = objects.Count > 0;
        panel.Children.Add(FormControls.Wrap(
            new TextBlock { Text = "Add area from object: ", VerticalAlignment = VerticalAlignment.Center },
            pick,
            new Border { Width = 6 }, add, fromSlide));
        panel.Children.Add(FormControls.Caption(
            FreeformQuestion.IsObjectHotspot(question)
                ? "Each area is a slide object: the learner clicks the object at any screen width."
                : "The area covers the object; move and size it on the slide (select the question, then drag the area).", true));
        return panel;
    }

    /// <summary>
    /// Sets the spacing and returns the same button, so it can be used inline.
    /// </summary>
    private static Button Beside(Button b)
    {
        b.Margin = new Thickness(6, 0, 6, 0);
        b.VerticalAlignment = VerticalAlignment.Center;
        return b;
    }

    /// <summary>Geometry (real or derived) or a box, correct regions outlined green, over the picture.</summary>
    private static Shape RegionShape(HotspotRegion r, Canvas canvas)
    {
        // The fractions are scaled by the canvas: a Width of 0.2 on a 500-pixel canvas gives 100
        // pixels.
        double w = r.Width * canvas.Width;
        double h = r.Height * canvas.Height;
        // The outline is asked for in a box at the origin; the shape is placed with Canvas.SetLeft
        // and SetTop below.
        Geometry? outline = NortaRo.Wpf.Rendering.HotspotVisual.OutlineOf(r, new Rect(0, 0, w, h));
        Shape shape = outline is not null
            ? new System.Windows.Shapes.Path { Data = outline }
            : (r.Shape == HotspotShape.Ellipse ? new Ellipse() : new System.Windows.Shapes.Rectangle());
        shape.Width = w;
        shape.Height = h;
        // Correct areas get green, others red, each filled with the same colour at alpha 70 out of
        // 255 so the picture shows through.
        shape.Stroke = r.IsCorrect ? System.Windows.Media.Brushes.ForestGreen : System.Windows.Media.Brushes.Firebrick;
        shape.StrokeThickness = 2;
        shape.Fill = new SolidColorBrush(r.IsCorrect ? System.Windows.Media.Color.FromArgb(70, 34, 139, 34) : System.Windows.Media.Color.FromArgb(70, 178, 34, 34));
        // The shape ignores the mouse, so clicks over an existing area still reach the canvas and
        // start a new drag.
        shape.IsHitTestVisible = false;
        System.Windows.Controls.Canvas.SetLeft(shape, r.X * canvas.Width);
        System.Windows.Controls.Canvas.SetTop(shape, r.Y * canvas.Height);
        return shape;
    }

    /// <summary>
    /// The drag gesture. Rectangles and ovals drag a live ghost and commit one region on
    /// release; freeform draws a temporary trace of points and hands it to the freeform edit.
    /// </summary>
    private static void AttachDrawing(QuestionFormContext ctx, QuestionSpec s, Canvas canvas, Func<object?> tool)
    {
        // These three locals are shared by the handlers below and hold the state of a single drag.
        System.Windows.Point? start = null;
        Shape? ghost = null;
        System.Windows.Shapes.Polyline? trace = null;
        // Capturing the mouse keeps move and release events coming even when the pointer leaves
        // the canvas.
        canvas.MouseLeftButtonDown += (_, e) => { start = e.GetPosition(canvas); canvas.CaptureMouse(); };
        canvas.MouseMove += (_, e) =>
        {
            // A move counts only after a press on the canvas and while the left button is held.
            if (start is not { } a || e.LeftButton != System.Windows.Input.MouseButtonState.Pressed)
                return;
            System.Windows.Point p = e.GetPosition(canvas);
            // This is a reference comparison, so it works because the combo item holds the same
            // Freeform object.
            if (tool() == Freeform)
            {
                trace ??= new System.Windows.Shapes.Polyline
                {
                    Stroke = System.Windows.Media.Brushes.DodgerBlue,
                    StrokeDashArray = new System.Windows.Media.DoubleCollection(new[] { 3.0, 2.0 }),
                    IsHitTestVisible = false
                };
                // On the first move the start point is added first, and the trace joins the canvas
                // only once.
                if (trace.Points.Count == 0)
                {
                    trace.Points.Add(a);
                    canvas.Children.Add(trace);
                }
                trace.Points.Add(p);
                return;
            }
            // The ghost's shape is fixed by the tool chosen at the first move of the drag.
            if (ghost is null)
            {
                ghost = tool() is HotspotShape.Ellipse ? new Ellipse() : new System.Windows.Shapes.Rectangle();
                ghost.Stroke = System.Windows.Media.Brushes.DodgerBlue;
                ghost.StrokeDashArray = new System.Windows.Media.DoubleCollection(new[] { 3.0, 2.0 });
                ghost.IsHitTestVisible = false;
                canvas.Children.Add(ghost);
            }
            // The ghost is measured from the smaller corner so a drag in any direction works. From
            // (100,50) to (40,80) it gets left 40, top 50, width 60 and height 30.
            ghost.Width = Math.Abs(p.X - a.X);
            ghost.Height = Math.Abs(p.Y - a.Y);
            System.Windows.Controls.Canvas.SetLeft(ghost, Math.Min(a.X, p.X));
            System.Windows.Controls.Canvas.SetTop(ghost, Math.Min(a.Y, p.Y));
        };
        canvas.MouseLeftButtonUp += (_, e) =>
        {
            // Capture is released on every release, even when no drag had started.
            canvas.ReleaseMouseCapture();
            if (start is not { } a)
                return;
            System.Windows.Point p = e.GetPosition(canvas);
            start = null;
            if (ghost is not null)
            {
                canvas.Children.Remove(ghost);
                ghost = null;
            }

            // Trace points become fractions of the canvas. The pixel size and MinDragPixels, also
            // as fractions, go to AddFreeform, and nothing runs when it returns no edit.
            if (trace is not null)
            {
                System.Collections.Generic.List<(double X, double Y)> points = trace.Points
                    .Select(v => (v.X / canvas.Width, v.Y / canvas.Height)).ToList();
                canvas.Children.Remove(trace);
                trace = null;
                if (HotspotAreaEdit.AddFreeform(s, points, canvas.Width, canvas.Height,
                    MinDragPixels / canvas.Width, MinDragPixels / canvas.Height) is { } add)
                    ctx.Run(add);
                return;
            }

            // A drag under 6 pixels in either direction is dropped, so a 100 by 4 drag adds
            // nothing.
            if (Math.Abs(p.X - a.X) < MinDragPixels || Math.Abs(p.Y - a.Y) < MinDragPixels)
                return;
            // The label numbers the new area after the current count, and it is marked correct
            // only when no area is correct yet.
            var region = new HotspotRegion
            {
                Label = "Hotspot " + (s.Regions.Count + 1),
                Shape = tool() is HotspotShape h ? h : HotspotShape.Rectangle,
                IsCorrect = !s.Regions.Any(r => r.IsCorrect),
                X = Math.Min(a.X, p.X) / canvas.Width,
                Y = Math.Min(a.Y, p.Y) / canvas.Height,
                Width = Math.Abs(p.X - a.X) / canvas.Width,
                Height = Math.Abs(p.Y - a.Y) / canvas.Height
            };
            // The region is added through a command run by ctx.Run, like every other edit in this
            // form.
            ctx.Run(new InsertItemCommand<HotspotRegion>(s.Regions, region, -1, "Add hotspot"));
        };
    }
}
