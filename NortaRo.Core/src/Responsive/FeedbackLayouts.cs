using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Feedback layouts are ordinary <see cref="SlideLayout"/>s inside a
/// <see cref="MasterKind.Feedback"/> master.
///
/// A quiz slide's message is linked to the feedback look by a
/// <see cref="Layer.LayoutId"/> plus a placeholder index, never a copy, so
/// editing the feedback look carries through to every quiz slide's message
/// that has not overridden the property.
/// </summary>
public static class FeedbackLayouts
{
    /// <summary>
    /// The properties a feedback look carries onto a message box, and the only
    /// ones synced onto a layer that carries a responsive root.
    /// </summary>
    public static IReadOnlyList<string> LookProperties { get; } = new[]
    { "Opacity", "Fill", "Stroke", "StrokeWidth", "CornerRadius" };

    /// <summary>
    /// The first Role match across all feedback masters wins, so master order decides between
    /// duplicates; null when no feedback master holds that role.
    /// </summary>
    public static SlideLayout? Find(Project project, LayoutRole role) =>
        project.Masters.Where(m => m.Kind == MasterKind.Feedback)
            .SelectMany(m => m.Layouts).FirstOrDefault(l => l.Role == role);

    public static Placeholder? MessageOf(SlideLayout layout) =>
        layout.Placeholders.FirstOrDefault(p => p.Kind == PlaceholderKind.Message);

    /// <summary>
    /// Reconcile every slide layer linked to a layout against that layout's
    /// placeholders. Idempotent: already-equal values are left alone, so it can
    /// run on every open and on every feedback edit.
    /// </summary>
    public static void SyncLayers(Project project) => SyncLayers(project, null);

    /// <summary>
    /// As <see cref="SyncLayers(Project)"/>, for only the slides in
    /// <paramref name="only"/> — an add, where no other slide can have moved.
    /// </summary>
    public static void SyncLayers(Project project, IReadOnlySet<string>? only) =>
        LayoutApplier.Untracked(() =>
        {
            foreach (var slide in project.AllSlides())
            {
                // A null set means every slide; an empty set skips all of them.
                if (only != null && !only.Contains(slide.Id)) continue;
                foreach (var layer in slide.AllLayers().Where(l => l.LayoutId != null))
                {
                    var source = project.FindLayout(layer.LayoutId);
                    // A layer whose layout id no longer resolves keeps its current values rather
                    // than failing.
                    if (source == null) continue;
                    // A layer carrying a root only follows the look properties.
                    bool live = layer.ResponsiveRoot is not null;
                    foreach (var o in layer.AllObjects().Where(o => o.PlaceholderIdx != null))
                    {
                        var t = source.Placeholders
                            .FirstOrDefault(p => p.Idx == o.PlaceholderIdx)?.Template;
                        if (t is null) continue;
                        foreach (var p in OverridableProperties.All)
                        {
                            // For a layer with a responsive root, only Opacity, Fill, Stroke,
                            // StrokeWidth and CornerRadius follow the template; every other
                            // property stays as the root placed it.
                            if (live && !LookProperties.Contains(p.Name)) continue;
                            // Both sides must carry the property, so a text-only property never
                            // reaches a non-text object or is read from one.
                            if (!p.AppliesTo(o) || !p.AppliesTo(t)) continue;
                            // An overridden property is never written back, which is what keeps a
                            // local edit alive across repeated syncs.
                            if (o.OverriddenProps?.Contains(p.Name) == true) continue;
                            var inherited = p.GetBase(t);
                            // Writing only on a difference keeps the pass idempotent and avoids
                            // touching unchanged values.
                            if (!Equals(p.GetBase(o), inherited)) p.SetBase(o, inherited);
                        }
                    }
                }
            }
            // Layer inheritance runs after the placeholder pass, on the same slide filter, inside
            // the same untracked scope.
            LayerInheritance.Sync(project, only);
        });

    /// <summary>
    /// Applies a feedback look to one message box: its placeholder link, the
    /// look properties of the template, and the styled text.
    /// </summary>
    public static void ApplyLook(Model.Project project, Slide slide,
        SlideLayout layout, TextBoxObject box)
    {
        var template = MessageOf(layout)?.Template;
        if (template is null) return;
        // The index is stored, not the template, so later edits to the feedback look reach this
        // box through the sync.
        box.PlaceholderIdx = MessageOf(layout)!.Idx; // live link — the placeholder connection

        foreach (var p in OverridableProperties.All.Where(p =>
                     LookProperties.Contains(p.Name) && p.AppliesTo(box) && p.AppliesTo(template)))
            p.SetBase(box, p.GetBase(template));

        // Text is restyled only when both template and box have text; otherwise the box keeps its
        // current text.
        var styled = StyledText(project, slide, layout, box);
        if (styled != null) box.Text = styled;
    }

    /// <summary>
    /// One message with the look's text style applied — font, size, weight and
    /// colour from the theme's feedback style, left and top aligned, keeping the
    /// box's padding.
    /// </summary>
    public static RichText? StyledText(
        Project project, Slide slide, SlideLayout layout, TextBoxObject box)
    {
        var template = MessageOf(layout)?.Template;
        if (template?.Text == null || box.Text == null) return null;

        var theme = ProjectThemes.ThemeFor(project, slide);
        var style = theme.TextStyles.Resolve(
            template.TextStyleId ?? "feedback", theme.Fonts);
        var styled = RichText.FromPlain(box.Text.PlainText,
            fontSize: style.SizePx, bold: style.Weight >= 600,
            color: style.Color,
            align: TextAlign.Left, fontFamily: style.Font,
            verticalAlign: VerticalTextAlign.Top);
        // Rebuilding from plain text drops the old padding, so it is copied across.
        styled.Padding = box.Text.Padding;
        return styled;
    }
}
