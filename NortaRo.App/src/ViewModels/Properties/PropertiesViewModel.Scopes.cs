/*
 * Nested helper scopes of the properties view model that give each inspector editor a getter and a
 * setter for one value. Getters read the current model values and return them as a list: style and
 * text scopes return one entry per selected object, in selection order. Setters do not write to
 * the model directly. They build a command and hand it to the owner's Run, RunTheme or FormatText,
 * or to the layer scope's Set. Each scope's fields (owner, slide, layout, selected objects) are
 * filled in by whoever creates it, and the delegate fields are created on first use and then
 * reused.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>What the properties inspector is holding, as observable state.</summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    private sealed partial class LayerSectionScope
    {
        /// <summary>
        /// After a change, every editor in every section of the owner rereads its value, not just
        /// the editors for this layer, so values that depend on each other stay in step.
        /// </summary>
        internal void RefreshEditors()
        {
            // The query is lazy: the sections and their editors are walked only once, when the
            // foreach runs.
            var editors = from s in owner.Sections
                          from e in s.Editors
                          select e;
            foreach (var editor in editors)
            {
                editor.Refresh();
            }
        }

        /// <summary>
        /// Unlike the other getters here, the name is read straight from this scope's layer and not
        /// through Values.
        /// </summary>
        internal IReadOnlyList<string> GetName()
        {
            return new ae<string>(layer.Name);
        }

        /// <summary>
        /// Blank or whitespace-only input is ignored and no command is made. Otherwise the name is
        /// trimmed, so "  Quiz  " is stored as "Quiz".
        /// </summary>
        internal void SetName(string v)
        {
            if (!string.IsNullOrWhiteSpace(v))
            {
                // Set records the change as one undoable command with this description.
                Set("Name", v.Trim(), "Rename Layer");
            }
        }

        internal IReadOnlyList<string> GetBackground()
        {
            return Values(x => x.Background);
        }

        /// <summary>
        /// The value is passed through untouched, with no trimming or blank check, unlike the name.
        /// </summary>
        internal void SetBackground(string v)
        {
            Set("Background", v, "Layer Background");
        }

        internal IReadOnlyList<bool> GetHideOtherLayers()
        {
            return Values(x => x.HideOtherLayers);
        }

        internal void SetHideOtherLayers(bool v)
        {
            Set("HideOtherLayers", v, "Hide Other Layers");
        }

        internal IReadOnlyList<bool> GetHideBaseObjects()
        {
            return Values(x => x.HideBaseObjects);
        }

        internal void SetHideBaseObjects(bool v)
        {
            Set("HideBaseObjects", v, "Hide Base Objects");
        }

        internal IReadOnlyList<bool> GetPreventBaseClicks()
        {
            return Values(x => x.PreventBaseClicks);
        }

        internal void SetPreventBaseClicks(bool v)
        {
            Set("PreventBaseClicks", v, "Prevent Base Clicks");
        }

        internal IReadOnlyList<bool> GetPauseBaseTimeline()
        {
            return Values(x => x.PauseBaseTimeline);
        }

        internal void SetPauseBaseTimeline(bool v)
        {
            Set("PauseBaseTimeline", v, "Pause Base Timeline");
        }
    }

    /// <summary>
    /// Carries one pending change (property name, value and undo description) so that the same
    /// change can be turned into a command for any number of layers.
    /// </summary>
    private sealed class LayerSetScope
    {
        public string prop;

        public object v;

        /// <summary>
        /// Description text passed with the command, used as its undo label.
        /// </summary>
        public string d;

        /// <summary>
        /// Gives access to the owner's Project, which the inheritance-aware setter needs.
        /// </summary>
        public LayerSectionScope parent;

        public LayerSetScope()
        {
        }

        /// <summary>
        /// Only builds the command for layer x through LayerInheritance.Set and returns it, so the
        /// caller decides how and when to run it.
        /// </summary>
        internal IModelCommand SetOn(Layer x)
        {
            return LayerInheritance.Set(parent.owner.Project, x, prop, v, d);
        }
    }

    /// <summary>
    /// Edits the layer defaults held on a slide layout, not on any one layer, through
    /// LayerInheritance.SetDefault.
    /// </summary>
    private sealed class LayoutDefaultsScope
    {
        public PropertiesViewModel owner;

        public SlideLayout layout;

        /// <summary>
        /// Fallback defaults that the getters show while the layout has no LayerDefaults of its
        /// own.
        /// </summary>
        public LayerDefaults d;

        /// <summary>
        /// Filled in on the first Summary call and reused after that.
        /// </summary>
        public System.Func<Layer, bool> followsLayout;

        public LayoutDefaultsScope()
        {
        }

        /// <summary>
        /// Unlike the per-layer setter, no undo description is passed here.
        /// </summary>
        internal void SetDefault(string prop, object v)
        {
            owner.Run(LayerInheritance.SetDefault(owner.Project, layout, prop, v));
        }

        /// <summary>
        /// The layout's own defaults win. The getters therefore show the values of d until the
        /// layout gets defaults of its own.
        /// </summary>
        internal LayerDefaults Defaults()
        {
            return layout.LayerDefaults ?? d;
        }

        /// <summary>
        /// Counts layers across every slide of the project whose LayoutId equals this layout's Id.
        /// Example: three slides with 2, 1 and 4 layers, five of which match, give "5 feedback
        /// layers follow these options…".
        /// </summary>
        internal string Summary()
        {
            if (layout.LayerDefaults != null)
            {
                // The ??= pattern stores the FollowsLayout delegate in followsLayout on the first
                // call, so later calls reuse it.
                return $"{owner.Project.AllSlides().SelectMany(s => s.Layers).Count(followsLayout ?? (followsLayout = FollowsLayout))} feedback layers follow these options unless changed on the layer";
            }
            // Returned while the layout has no defaults; the first change made through SetDefault
            // is what gives it some.
            return "Feedback layers keep their own options. Change one below to give it to every layer that follows this layout";
        }

        internal bool FollowsLayout(Layer l)
        {
            return l.LayoutId == layout.Id;
        }

        internal IReadOnlyList<object> GetPresentation()
        {
            return new ae<object>(Defaults().Presentation);
        }

        internal void SetPresentation(object v)
        {
            SetDefault("Presentation", v);
        }

        internal IReadOnlyList<string> GetBackground()
        {
            return new ae<string>(Defaults().Background);
        }

        internal void SetBackground(string v)
        {
            SetDefault("Background", v);
        }

        internal IReadOnlyList<bool> GetHideOtherLayers()
        {
            return new ae<bool>(Defaults().HideOtherLayers);
        }

        internal void SetHideOtherLayers(bool v)
        {
            SetDefault("HideOtherLayers", v);
        }

        internal IReadOnlyList<bool> GetHideBaseObjects()
        {
            return new ae<bool>(Defaults().HideBaseObjects);
        }

        internal void SetHideBaseObjects(bool v)
        {
            SetDefault("HideBaseObjects", v);
        }

        internal IReadOnlyList<bool> GetPreventBaseClicks()
        {
            return new ae<bool>(Defaults().PreventBaseClicks);
        }

        internal void SetPreventBaseClicks(bool v)
        {
            SetDefault("PreventBaseClicks", v);
        }

        internal IReadOnlyList<bool> GetPauseBaseTimeline()
        {
            return new ae<bool>(Defaults().PauseBaseTimeline);
        }

        internal void SetPauseBaseTimeline(bool v)
        {
            SetDefault("PauseBaseTimeline", v);
        }

        internal IReadOnlyList<bool> GetHideAtEnd()
        {
            return new ae<bool>(Defaults().HideAtEnd);
        }

        internal void SetHideAtEnd(bool v)
        {
            SetDefault("HideAtEnd", v);
        }

        internal IReadOnlyList<bool> GetDimBackground()
        {
            return new ae<bool>(Defaults().DimBackground);
        }

        internal void SetDimBackground(bool v)
        {
            SetDefault("DimBackground", v);
        }
    }

    /// <summary>
    /// Covers the selected slide, its base layer and project-wide settings. Every setter builds a
    /// SetPropertyCommand from a target, a property name, a value and an undo label, then passes it
    /// to owner.Run.
    /// </summary>
    private sealed class SlideScope
    {
        public Slide slide;

        public PropertiesViewModel owner;

        public SlideScope()
        {
        }

        internal IReadOnlyList<string> GetName()
        {
            return new ae<string>(slide.Name);
        }

        internal void SetName(string v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "Name", v, "Rename Slide"));
        }

        internal IReadOnlyList<string> GetBackground()
        {
            return new ae<string>(slide.Background);
        }

        internal void SetBackground(string v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "Background", v, "Change Background"));
        }

        internal IReadOnlyList<object> GetAdvance()
        {
            return new ae<object>(slide.Advance);
        }

        internal void SetAdvance(object v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "Advance", v, "Change Advance"));
        }

        internal IReadOnlyList<bool> GetShowInMenu()
        {
            return new ae<bool>(slide.ShowInMenu);
        }

        internal void SetShowInMenu(bool v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "ShowInMenu", v, "Show in Menu"));
        }

        internal IReadOnlyList<string> GetMenuTitle()
        {
            return new ae<string>(slide.MenuTitle);
        }

        internal void SetMenuTitle(string v)
        {
            // A blank title is stored as null and anything else is trimmed. For example, "  Intro
            // " becomes "Intro", and "" becomes null.
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "MenuTitle", string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Change Menu Title"));
        }

        /// <summary>
        /// Slide duration is stored on the slide's base layer, not on the slide itself.
        /// </summary>
        internal IReadOnlyList<double> GetDuration()
        {
            return new ae<double>(slide.BaseLayer.Duration);
        }

        internal void SetDuration(double v)
        {
            // Floored at 0.1: an input of 0 or -5 stores 0.1, while 3 stores 3.
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide.BaseLayer, "Duration", System.Math.Max(0.1, v), "Change Slide Duration"));
        }

        internal IReadOnlyList<object> GetHeightMode()
        {
            return new ae<object>(slide.HeightMode);
        }

        internal void SetHeightMode(object v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "HeightMode", v, "Change Slide Height"));
        }

        /// <summary>
        /// Reads the project's Responsive settings, so changing this value affects the whole
        /// project, not just this slide.
        /// </summary>
        internal IReadOnlyList<bool> GetShortLandscapeAsMobile()
        {
            return new ae<bool>(owner.Project.Responsive.ShortLandscapeAsMobile);
        }

        internal void SetShortLandscapeAsMobile(bool v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(owner.Project.Responsive, "ShortLandscapeAsMobile", v, "Short Landscape As Mobile"));
        }

        internal IReadOnlyList<double> GetMinFontSize()
        {
            return new ae<double>(owner.Project.Responsive.MinFontSize);
        }

        internal void SetMinFontSize(double v)
        {
            // Floored at 6, so an input of 4 stores 6.
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(owner.Project.Responsive, "MinFontSize", System.Math.Max(6.0, v), "Minimum Font Size"));
        }

        internal IReadOnlyList<object> GetTransitionKind()
        {
            return new ae<object>(slide.Transition.Kind);
        }

        /// <summary>
        /// Transition is replaced as a whole record through with, so the command targets the
        /// "Transition" property and keeps the current Duration. v must be a boxed TransitionKind,
        /// or the cast throws.
        /// </summary>
        internal void SetTransitionKind(object v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "Transition", slide.Transition with
            {
                Kind = (TransitionKind)v
            }, "Change Transition"));
        }

        internal IReadOnlyList<double> GetTransitionDuration()
        {
            return new ae<double>(slide.Transition.Duration);
        }

        /// <summary>
        /// Negative durations become 0. The Kind is kept, and the undo label is the same as for a
        /// kind change.
        /// </summary>
        internal void SetTransitionDuration(double v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "Transition", slide.Transition with
            {
                Duration = System.Math.Max(0.0, v)
            }, "Change Transition"));
        }

        internal IReadOnlyList<string> GetNotes()
        {
            return new ae<string>(slide.Notes);
        }

        internal void SetNotes(string v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(slide, "Notes", v, "Edit Notes"));
        }

        internal IReadOnlyList<string> GetProjectTitle()
        {
            return new ae<string>(owner.Project.Title);
        }

        internal void SetProjectTitle(string v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(owner.Project, "Title", v, "Rename Project"));
        }

        internal IReadOnlyList<string> GetAuthor()
        {
            return new ae<string>(owner.Project.Author);
        }

        internal void SetAuthor(string v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(owner.Project, "Author", v, "Change Author"));
        }

        internal IReadOnlyList<double> GetSlideWidth()
        {
            return new ae<double>(owner.Project.SlideWidth);
        }

        internal void SetSlideWidth(double v)
        {
            // Floored at 100, so 50 stores 100. Width and height share the "Slide Size" undo
            // label.
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(owner.Project, "SlideWidth", System.Math.Max(100.0, v), "Slide Size"));
        }

        internal IReadOnlyList<double> GetSlideHeight()
        {
            return new ae<double>(owner.Project.SlideHeight);
        }

        internal void SetSlideHeight(double v)
        {
            owner.Run(NortaRo.Core.Commands.SetPropertyCommand.Create(owner.Project, "SlideHeight", System.Math.Max(100.0, v), "Slide Size"));
        }
    }

    /// <summary>
    /// Style access for a multi-object selection. The getters return one id per object so an editor
    /// can tell when the values are mixed, and the setters go through owner.RunTheme.
    /// </summary>
    private sealed class StyleScope
    {
        public IReadOnlyList<SlideObject> objs;

        public PropertiesViewModel owner;

        public Slide slide;

        public CourseTheme theme;

        public StyleScope()
        {
        }

        internal IReadOnlyList<object> GetShapeStyles()
        {
            return objs.Select(o => o.ShapeStyleId).ToList();
        }

        /// <summary>
        /// v is cast to string, so a null value stays null and any non-string value throws.
        /// </summary>
        internal void SetShapeStyle(object v)
        {
            owner.RunTheme(StyleCommands.SetShapeStyle(owner.Project, slide, objs, (string)v));
        }

        internal IReadOnlyList<object> GetTextStyles()
        {
            return objs.Select(o => o.TextStyleId).ToList();
        }

        /// <summary>
        /// Text styles take the theme, while shape-style commands take the project and the slide.
        /// </summary>
        internal void SetTextStyle(object v)
        {
            owner.RunTheme(StyleCommands.SetTextStyle(theme, objs, (string)v));
        }

        internal void ResetToShapeStyle()
        {
            owner.RunTheme(StyleCommands.ResetToShapeStyle(owner.Project, slide, objs));
        }

        internal void UnlinkShapeStyle()
        {
            owner.RunTheme(StyleCommands.UnlinkShapeStyle(owner.Project, slide, objs));
        }

        /// <summary>
        /// Works only on objects that have a text style and sets all of them to the first such
        /// object's style id. Example: A("h1"), B(null), C("body") gives A and C both "h1". If no
        /// object has a text style, First throws, so at least one must have one.
        /// </summary>
        internal void ResetTextToStyle()
        {
            owner.RunTheme(StyleCommands.SetTextStyle(theme, objs.Where(o => o.TextStyleId != null).ToList(), objs.First(o => o.TextStyleId != null).TextStyleId, "Reset Text to Style"));
        }

        /// <summary>
        /// Passes only the objects that currently have a text style, and no style id.
        /// </summary>
        internal void ClearTextStyle()
        {
            owner.RunTheme(StyleCommands.SetTextStyle(theme, objs.Where(o => o.TextStyleId != null).ToList()));
        }

        internal void ResetPlaceholders()
        {
            owner.RunTheme(StyleCommands.ResetPlaceholders(owner.Project, slide, objs));
        }
    }

    /// <summary>
    /// Builds the placeholder note shown for a selection, using the selected objects from the style
    /// scope.
    /// </summary>
    private sealed class PlaceholderScope
    {
        public string layoutName;

        public StyleScope styles;

        public PlaceholderScope()
        {
        }

        /// <summary>
        /// Returns null when no selected object is a placeholder. Otherwise it sums LayoutOverrides
        /// over the placeholders only: placeholders with 2 and 1 overrides next to one ordinary
        /// object give "3 local override(s)". A null layout name is shown as "?".
        /// </summary>
        internal string Summary()
        {
            if (!styles.objs.Any(o => o.PlaceholderOf != null))
            {
                return null;
            }
            return $"Placeholder of layout '{layoutName ?? "?"}': {styles.objs.Where(o => o.PlaceholderOf != null).Sum(o => o.LayoutOverrides.Count())} local override(s)";
        }
    }

    /// <summary>
    /// Text formatting for the selected objects. Getters read each object's first run via
    /// owner.FirstRuns, which may be null, and setters pass a RichText transform and an undo label
    /// to owner.FormatText.
    /// </summary>
    private sealed class TextScope
    {
        public PropertiesViewModel owner;

        public IReadOnlyList<SlideObject> objs;

        /// <summary>
        /// Delegate fields created on first use by the matching getter and then reused.
        /// </summary>
        public System.Func<SlideObject, object> verticalAlignOf;

        public System.Func<SlideObject, (int Row, int Col)> anchorOf;

        public System.Func<SlideObject, Insets> paddingOf;

        public TextScope()
        {
        }

        internal void SetText(string v)
        {
            // Replaces each object's plain text through the same formatting path as the style
            // changes.
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => t.WithPlainText(v), "Edit Text");
        }

        internal IReadOnlyList<object> GetFontFamilies()
        {
            return owner.FirstRuns(objs).Select(r => r?.FontFamily).ToList();
        }

        internal void SetFontFamily(object v)
        {
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.MapRuns(t, (NortaRo.Core.Model.TextRun r) => r with
            {
                FontFamily = (string)v
            }), "Change Font");
        }

        internal IReadOnlyList<double> GetFontSizes()
        {
            // Shows 18 for an object whose run is missing.
            return owner.FirstRuns(objs).Select(r => r?.FontSize ?? 18.0).ToList();
        }

        internal void SetFontSize(double v)
        {
            // Clamped to the range 4–400: 2 becomes 4 and 500 becomes 400. Every run of each text
            // gets the new size.
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.MapRuns(t, (NortaRo.Core.Model.TextRun r) => r with
            {
                FontSize = System.Math.Clamp(v, 4.0, 400.0)
            }), "Change Font Size");
        }

        internal bool? GetBold()
        {
            // Tri receives one flag per object, and a missing run counts as not bold.
            return Tri(owner.FirstRuns(objs).Select(r => r?.Bold ?? false));
        }

        internal void SetBold(bool v)
        {
            // The undo label follows the new value, either "Bold" or "Not Bold".
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.MapRuns(t, (NortaRo.Core.Model.TextRun r) => r with
            {
                Bold = v
            }), v ? "Bold" : "Not Bold");
        }

        internal bool? GetItalic()
        {
            return Tri(owner.FirstRuns(objs).Select((NortaRo.Core.Model.TextRun r) => r?.Italic ?? false));
        }

        internal void SetItalic(bool v)
        {
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.MapRuns(t, (NortaRo.Core.Model.TextRun r) => r with
            {
                Italic = v
            }), v ? "Italic" : "Not Italic");
        }

        internal bool? GetUnderline()
        {
            return Tri(owner.FirstRuns(objs).Select(r => r?.Underline ?? false));
        }

        internal void SetUnderline(bool v)
        {
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.MapRuns(t, (NortaRo.Core.Model.TextRun r) => r with
            {
                Underline = v
            }), v ? "Underline" : "No Underline");
        }

        internal IReadOnlyList<string> GetColors()
        {
            return owner.FirstRuns(objs).Select(r => r?.Color).ToList();
        }

        internal void SetColor(string v)
        {
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.MapRuns(t, (NortaRo.Core.Model.TextRun r) => r with
            {
                Color = v
            }), "Change Text Color");
        }

        internal IReadOnlyList<object> GetVerticalAligns()
        {
            return objs.Select(verticalAlignOf ?? (verticalAlignOf = VerticalAlignOf)).ToList();
        }

        /// <summary>
        /// Reads the text in the object's current state from owner.StateFor. An object with no text
        /// reports Top.
        /// </summary>
        internal object VerticalAlignOf(SlideObject o)
        {
            return RichTextEditing.TextOf(o, owner.StateFor(o))?.VerticalAlign ?? NortaRo.Core.Model.VerticalTextAlign.Top;
        }

        internal void SetVerticalAlign(object v)
        {
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.WithVerticalAlign(t, (NortaRo.Core.Model.VerticalTextAlign)v), "Vertical Align");
        }

        internal IReadOnlyList<(int Row, int Col)> GetAnchors()
        {
            return objs.Select(anchorOf ?? (anchorOf = AnchorOf)).ToList();
        }

        /// <summary>
        /// Maps text alignment onto a 3×3 grid. The column comes from the first paragraph's
        /// horizontal alignment only (Center 1, Right 2, any other value 0), and the row from the
        /// vertical alignment (Middle 1, Bottom 2, otherwise 0). Example: Center with Bottom gives
        /// (2, 1).
        /// </summary>
        internal (int Row, int Col) AnchorOf(SlideObject o)
        {
            NortaRo.Core.Model.RichText text = RichTextEditing.TextOf(o, owner.StateFor(o));
            int col = (text?.Paragraphs.FirstOrDefault()?.Align ?? NortaRo.Core.Model.TextAlign.Left) switch
            {
                NortaRo.Core.Model.TextAlign.Center => 1,
                NortaRo.Core.Model.TextAlign.Right => 2,
                _ => 0
            };
            int row = (text?.VerticalAlign ?? NortaRo.Core.Model.VerticalTextAlign.Top) switch
            {
                NortaRo.Core.Model.VerticalTextAlign.Middle => 1,
                NortaRo.Core.Model.VerticalTextAlign.Bottom => 2,
                _ => 0
            };
            return (row, col);
        }

        /// <summary>
        /// The inverse of AnchorOf. Both alignments are set inside one transform under "Text
        /// Anchor", and any row or column outside 1–2 falls back to Top or Left.
        /// </summary>
        internal void SetAnchor(int row, int col)
        {
            owner.FormatText(objs, t =>
            {
                NortaRo.Core.Model.RichText q = RichTextEditing.WithAlign(t, col switch { 1 => NortaRo.Core.Model.TextAlign.Center, 2 => NortaRo.Core.Model.TextAlign.Right, _ => NortaRo.Core.Model.TextAlign.Left });
                return RichTextEditing.WithVerticalAlign(q, row switch { 1 => NortaRo.Core.Model.VerticalTextAlign.Middle, 2 => NortaRo.Core.Model.VerticalTextAlign.Bottom, _ => NortaRo.Core.Model.VerticalTextAlign.Top });
            }, "Text Anchor");
        }

        internal IReadOnlyList<Insets> GetPaddings()
        {
            return objs.Select(paddingOf ?? (paddingOf = PaddingOf)).ToList();
        }

        internal Insets PaddingOf(SlideObject o)
        {
            // An object with no text reports a uniform padding of 8.
            return RichTextEditing.TextOf(o, owner.StateFor(o))?.Padding ?? Insets.Uniform(8.0);
        }

        internal void SetPadding(Insets v)
        {
            owner.FormatText(objs, (NortaRo.Core.Model.RichText t) => RichTextEditing.WithPadding(t, v), "Text Padding");
        }
    }

    /// <summary>
    /// Reads the plain text of a single object, using the text scope's owner for its current state.
    /// It yields null when the object has no text.
    /// </summary>
    private sealed class TextObjectScope
    {
        public SlideObject o;

        public TextScope text;

        public TextObjectScope()
        {
        }

        internal IReadOnlyList<string> GetPlainText()
        {
            return new ae<string>(RichTextEditing.TextOf(o, text.owner.StateFor(o))?.PlainText);
        }
    }

    /// <summary>
    /// Holds a captured vertical alignment for use as a RichText transform. v must be a boxed
    /// VerticalTextAlign, or Apply throws on the cast.
    /// </summary>
    private sealed class VerticalAlignScope
    {
        public object v;

        public VerticalAlignScope()
        {
        }

        internal RichText Apply(RichText t)
        {
            return RichTextEditing.WithVerticalAlign(t, (NortaRo.Core.Model.VerticalTextAlign)v);
        }
    }

    private sealed partial class CellScope
    {
        public int col;

        public int row;

        public CellScope()
        {
        }
    }
}
