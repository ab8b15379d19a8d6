using System.Text.Json.Nodes;
using NortaRo.Core.Characters;
using NortaRo.Core.Diagrams;
using NortaRo.Core.Equations;
using NortaRo.Core.Model;
using NortaRo.Core.Shapes;

namespace NortaRo.Publish;

/// <summary>
/// Adds the render-ready <i>content</i> of specialized object kinds — the fields the player needs
/// to draw the object itself, as opposed to the behavior spec (interactions) or the DOM payload
/// (animations).
/// </summary>
internal static class ContentJson
{
    // Every object kind that needs packaged content owns a contributor here, so the object loop
    // never switches on the type.
    private static readonly IObjectJsonContributor[] s_all = [new EquationJson(), new DiagramJson(), new CharacterJson()];

    /// <summary>
    /// Lets the content family write its render-ready fields. Returns whether any contributor
    /// claims the object's kind.
    /// </summary>
    public static bool Contribute(JsonObject j, SlideObject o)
    {
        bool strict = false;
        foreach (var contributor in s_all)
        {
            // Every contributor is called for every object; each one returns early on a kind it
            // does not own. The result is true if any contributor claims the kind, and the order
            // of the array does not affect it.
            strict |= contributor.OwnsKind(o);
            contributor.Write(j, o);
        }
        return strict;
    }

    private sealed class CharacterJson : IObjectJsonContributor
    {
        public bool OwnsKind(SlideObject o) => o is CharacterObject;

        public void Write(JsonObject j, SlideObject o)
        {
            if (o is not CharacterObject chr) return;
            // Every pose is drawn at publish time: the live look goes inline, and each state node
            // naming a state with its own look gets that look's image.
            var peeps = OpenPeeps.Default;
            j["imageUrl"] = peeps.ToDataUrl(chr.Look);
            // State images are added only when an earlier step has already written a states array
            // into j. Without that array, only the live look is written.
            if (j["states"] is not JsonArray states) return;
            foreach (var node in states.OfType<JsonObject>())
            {
                var name = node["name"]?.GetValue<string>();
                // A state node with no name, an unknown name, or a state with no look of its own
                // keeps whatever imageUrl it already had.
                var shot = name == null ? null : chr.FindState(name)?.Character;
                if (shot != null) node["imageUrl"] = peeps.ToDataUrl(shot);
            }
        }
    }

    private sealed class EquationJson : IObjectJsonContributor
    {
        public bool OwnsKind(SlideObject o) => o is EquationObject;

        public void Write(JsonObject j, SlideObject o)
        {
            if (o is not EquationObject eq) return;
            // Re-parse the stored LaTeX and emit the raw LaTeX plus rendered MathML, so the
            // package carries the real math markup, not just a picture of it.
            var parsed = LatexParser.Parse(eq.Latex);
            // Speech and MathML are both taken from the same parsed tree, so the spoken text
            // matches the rendered markup.
            var spoken = MathSpeech.Speak(parsed.Root);
            j["latex"] = eq.Latex;
            j["mathml"] = MathMlWriter.Write(parsed.Root, eq.Display, ariaLabel: null);
            // Speakable human description of the same tree.
            j["spoken"] = spoken;
            j["fontSize"] = InteractionJson.R(eq.FontSize);
            // An empty or null color is left out, letting the player apply its default.
            if (eq.Color is { Length: > 0 } c) j["color"] = c;
            // Display math is the default case; only inline equations are flagged.
            if (!eq.Display) j["inline"] = true;
        }
    }

    /// <summary>
    /// The diagram object's packaging: the computed layout (shapes and lines in its own
    /// coordinate space), plus an optional compact layout, under the <c>diagram</c> key.
    /// </summary>
    private sealed class DiagramJson : IObjectJsonContributor
    {
        public bool OwnsKind(SlideObject o) => o is DiagramObject;

        public void Write(JsonObject j, SlideObject o)
        {
            if (o is not DiagramObject d) return;
            var layout = DiagramLayouts.Compute(d.Type, d.Outline, d.Width, d.FontSize,
                compact: false, rounded: d.Rounded);
            var diagram = new JsonObject
            {
                ["type"] = InteractionJson.Camel(d.Type),
                ["fontSize"] = InteractionJson.R(d.FontSize),
                ["wide"] = Layout(layout, d.Style),
            };
            // Optional compact layout, only where one is available.
            var compact = DiagramLayouts.ComputeCompact(d.Type, d.Outline, d.FontSize, d.Rounded);
            if (compact != null)
                diagram["compact"] = Layout(compact, d.Style);
            j["diagram"] = diagram;
        }

        private static JsonObject Layout(DiagramLayoutResult r, DiagramStyle style)
        {
            var shapes = new JsonArray();
            foreach (var s in r.Shapes)
            {
                var p = DiagramPaint.Of(s, style);
                var sj = new JsonObject
                {
                    ["x"] = InteractionJson.R(s.X), ["y"] = InteractionJson.R(s.Y),
                    ["w"] = InteractionJson.R(s.Width), ["h"] = InteractionJson.R(s.Height),
                    ["text"] = s.Text, ["tc"] = p.TextColor,
                };
                if (s.Detail.Length > 0) sj["detail"] = s.Detail;
                // Shapes without a kind are text-only and get no path, fill, stroke or opacity.
                if (s.Kind is { } kind)
                {
                    sj["d"] = ShapeLibrary.Get(kind).Build(s.Width, s.Height, s.Adjust).D;
                    if (p.Fill is not null) sj["fill"] = p.Fill;
                    // The stroke width is written only together with a stroke color.
                    if (p.Stroke is not null) { sj["stroke"] = p.Stroke; sj["sw"] = p.StrokeWidth; }
                    // Full opacity is the default and is left out.
                    if (s.Opacity < 1d) sj["opacity"] = s.Opacity;
                }
                // Center alignment is the default and is left out.
                if (s.Align != TextAlign.Center) sj["align"] = InteractionJson.Camel(s.Align);
                if (s.Bold) sj["bold"] = true;
                shapes.Add(sj);
            }
            var lines = new JsonArray();
            foreach (var l in r.Lines)
            {
                var lj = new JsonObject { ["d"] = DiagramGeometry.LinePath(l), ["color"] = DiagramPaint.Line(l) };
                // A line gets a head key only when an arrow-head path exists.
                if (DiagramGeometry.ArrowHeadPath(l) is { } head) lj["head"] = head;
                lines.Add(lj);
            }
            return new JsonObject { ["w"] = InteractionJson.R(r.Width), ["h"] = InteractionJson.R(r.Height), ["shapes"] = shapes, ["lines"] = lines };
        }
    }
}
