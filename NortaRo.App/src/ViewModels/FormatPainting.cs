using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// Format Painter — copies formatting from a source object to targets as ONE undo
/// step.
///
/// It copies the source's first run attributes + paragraph formatting onto each
/// target's text, plus the source's fill / stroke / stroke width / corner radius /
/// opacity / effects / per-state look (stroke dash) and, between images, the image
/// adjustments. The formatting-state picker steers which state the paste lands in.
/// It never copies text content or geometry, and skips properties whose view doesn't
/// match (that target simply keeps its own features).
/// </summary>
public static class FormatPainting
{
    /// <summary>
    /// The Paste command for a picked set of targets — null when nothing in the
    /// selection would change.
    ///
    /// The whole paste lands as ONE undo step:
    ///   — the presentation props of every target go in ONE <see cref="PropertyBatchCommand"/>;
    ///   — effects, stroke dash, image adjustments and text formatting join the same
    ///     composite;
    ///   — the state-repair half (<see cref="StatePainting.Paint"/>) joins the same
    ///     composite instead of stacking its own commands.
    /// </summary>
    public static IModelCommand? Apply(
        SlideObject source,
        IReadOnlyList<SlideObject> targets,
        Breakpoint breakpoint,
        Func<SlideObject, string?> stateFor)
    {
        // The plain presentation writes are collected apart from the other commands so they can
        // become one PropertyBatchCommand.
        var writes = new List<PropertyWrite>();
        var extra = new List<IModelCommand>();

        // Text styling comes only from the first run and first paragraph of the source; when the
        // source has no text or no run, the whole text half is skipped.
        var srcText = RichTextEditing.TextOf(source, stateFor(source));
        var run = RichTextEditing.FirstRun(srcText);
        var para = srcText?.Paragraphs.FirstOrDefault();

        foreach (var target in targets)
        {
            var state = stateFor(target);
            // View-matched props only: Fill/Stroke are written unless the target is an
            // image or media object that the source doesn't match.
            if (target is not (ImageObject or MediaObject) || source is ImageObject or MediaObject)
            {
                writes.Add(EditorCommands.Write(target, "Fill", source.Fill, breakpoint, state));
                writes.Add(EditorCommands.Write(target, "Stroke", source.Stroke, breakpoint, state));
                writes.Add(EditorCommands.Write(target, "StrokeWidth", source.StrokeWidth, breakpoint, state));
                writes.Add(EditorCommands.Write(target, "CornerRadius", source.CornerRadius, breakpoint, state));
            }
            writes.Add(EditorCommands.Write(target, "Opacity", source.Opacity, breakpoint, state));

            // Per-state look follows the presentation properties: the stroke dash and
            // the effects are written in the target's state — pasting IS "make them
            // look exactly like X".
            var dash = StateLook.StrokeDashFor(source, stateFor(source));
            // Dash and effects are read from the source in its own picked state but written into
            // the target's state, so a paste from a hover look lands as the target's look in
            // whatever state the picker shows.
            if (StateLook.StrokeDashFor(target, state) != dash)
                extra.Add(StateLook.SetStrokeDash(target, state, dash));

            var srcEffects = StateLook.EffectsFor(source, stateFor(source));
            var effectSteps = new List<IModelCommand>();
            IModelCommand? toggle;
            // EffectsToEdit may hand back a toggle command alongside the effects object; the
            // toggle is only queued when at least one effect property actually differs, so an
            // identical paste adds nothing.
            var effects = StateLook.EffectsToEdit(target, state, out toggle);
            // Every writable ObjectEffects property is compared by value, so a property added to
            // that type later is painted without touching this loop.
            foreach (var p in typeof(ObjectEffects).GetProperties().Where(p => p.CanWrite))
            {
                var value = p.GetValue(srcEffects);
                if (!Equals(value, p.GetValue(effects)))
                    effectSteps.Add(SetPropertyCommand.Create(effects, p.Name, value));
            }
            // The effects toggle must precede the sub-toggles in the same composite so
            // one Undo removes all.
            if (effectSteps.Count > 0 && toggle != null) extra.Add(toggle);
            extra.AddRange(effectSteps);

            // Image to image: the adjustments, recolour, transparency, artistic effect,
            // mask and background removal travel with the paste.
            if (source is ImageObject imgS && target is ImageObject imgT)
                foreach (var cut in new[]
                {
                    "Brightness", "Contrast", "Recolor", "Saturation", "ColorTemperature",
                    "RecolorColor", "Blur", "Sharpen", "TransparentColor", "TransparentTolerance",
                    "TransparentFeather", "TransparentContiguous", "TransparentSeedX", "TransparentSeedY",
                    "Artistic", "ArtisticAmount", "MaskShape", "MaskAdjust", "MaskOutline",
                    "BackgroundRemoval",
                })
                {
                    // The null-forgiving lookup means a name in this list that ImageObject lacks
                    // throws here; the list and the type must stay in step.
                    var p = typeof(ImageObject).GetProperty(cut)!;
                    if (!Equals(p.GetValue(imgS), p.GetValue(imgT)))
                        extra.Add(SetPropertyCommand.Create(imgT, cut, p.GetValue(imgS)));
                }
        }

        // Text formatting is built once for all targets rather than per target, so
        // RichTextEditing.Format gets the whole set and returns null when no target's text
        // changes.
        if (run != null && para != null)
        {
            var textCommand = RichTextEditing.Format(targets, stateFor,
                text =>
                {
                    var mapped = RichTextEditing.MapParagraphs(RichTextEditing.MapRuns(text,
                        r => r with
                        {
                            FontFamily = run.FontFamily,
                            FontSize = run.FontSize,
                            Bold = run.Bold,
                            Italic = run.Italic,
                            Underline = run.Underline,
                            Color = run.Color,
                            Strikethrough = run.Strikethrough,
                            Baseline = run.Baseline,
                            Highlight = run.Highlight,
                            Shadow = run.Shadow,
                            OutlineColor = run.OutlineColor,
                            OutlineWidth = run.OutlineWidth,
                            GlowColor = run.GlowColor,
                            GlowSize = run.GlowSize,
                            CharacterSpacing = run.CharacterSpacing,
                            AllCaps = run.AllCaps
                        }), p =>
                    {
                        p.Align = para.Align;
                        p.LineHeight = para.LineHeight;
                        p.LineSpacingExact = para.LineSpacingExact;
                        p.ListNumberFormat = para.ListNumberFormat;
                        p.SpaceBefore = para.SpaceBefore;
                        p.SpaceAfter = para.SpaceAfter;
                        p.IndentLeft = para.IndentLeft;
                        p.FirstLineIndent = para.FirstLineIndent;
                        p.List = para.List;
                        p.ListLevel = para.ListLevel;
                        // The tab stops are copied into a fresh list so later edits to one
                        // object's stops don't show up in the other's.
                        p.TabStops = para.TabStops?.ToList();
                        return p;
                    });
                    // Frame-level attributes travel with the formatting (they are
                    // formatting, not content): a pasted title keeps the source's
                    // vertical placement.
                    mapped.VerticalAlign = srcText!.VerticalAlign;
                    // The column split + hyphenation travel too.
                    mapped.Columns = srcText.Columns;
                    mapped.ColumnSpacing = srcText.ColumnSpacing;
                    mapped.Hyphenate = srcText.Hyphenate;
                    // Shrink-on-overflow paints with the style → it travels too.
                    mapped.ShrinkOnOverflow = srcText.ShrinkOnOverflow;
                    return mapped;
                }, "Format Painter");
            if (textCommand != null) extra.Add(textCommand);
        }

        // The state half of the paste, joined into the SAME composite, so it doesn't
        // stack a second command after this one. Only when source and target are both
        // in the base state.
        if (stateFor(source) == null)
            foreach (var target in targets)
            {
                if (stateFor(target) != null) continue;
                IModelCommand? repair = StatePainting.Paint(source, target);
                if (repair != null) extra.Add(repair);
            }

        if (writes.Count > 0)
            extra.Insert(0, new PropertyBatchCommand("Format Painter", writes));
        // Returning null when nothing was queued keeps an empty paste off the undo stack.
        return extra.Count == 0 ? null : new CompositeCommand("Format Painter", extra);
    }
}
