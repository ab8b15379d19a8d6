/*
 * Turns emphasis and motion-path specs into JSON nodes for the runtime player. Emphasis builds its
 * keyframes from EmphasisEffects, and for model-only kinds it adds a depth track built by Depth.
 * Path samples the spec through PathSampler into compact arrays. Both pass every number through R
 * and write optional keys only when set, or when they differ from the case that needs no key.
 */
using System.Text.Json.Nodes;
using NortaRo.Core.Animation;
using NortaRo.Core.Models3D;

namespace NortaRo.Publish;

/// <summary>Builds the runtime JSON for declarative animations. Values are kept at 3 decimals;
/// path samples of relative paths are position deltas from the first sample, plus the travel
/// angle for orient-to-path.</summary>
internal static class AnimationJson
{
    /// <summary>
    /// R rounds every emitted number to this many places, so 1.23456 is written as 1.235.
    /// </summary>
    private const int Decimals = 3;
    /// <summary>
    /// A responsive path is sampled in this fixed 1280x720 frame rather than at the stage size.
    /// </summary>
    private const double ResponsiveReferenceWidth = 1280d;
    private const double ResponsiveReferenceHeight = 720d;

    public static JsonObject Emphasis(EmphasisSpec e)
    {
        var frames = new JsonArray();
        foreach (var f in EmphasisEffects.FramesFor(e))
        {
            var frame = new JsonObject { ["offset"] = R(f.Offset) };
            Put(frame, "opacity", f.Opacity);
            Put(frame, "scale", f.Scale);
            Put(frame, "rotate", f.RotateDeg);
            Put(frame, "tx", f.TranslateXPct);
            Put(frame, "ty", f.TranslateYPct);
            Put(frame, "hue", f.HueDeg);
            Put(frame, "sat", f.Saturate);
            frames.Add(frame);
        }

        // Duration is floored at 0.01, so a zero or negative value still yields a positive
        // duration.
        var node = new JsonObject
        {
            ["id"] = e.Id,
            ["kind"] = e.Kind.ToString().ToLowerInvariant(),
            ["start"] = R(e.Start),
            ["duration"] = R(Math.Max(0.01, e.Duration)),
            ["easing"] = Easings.Get(e.Easing).Css,
            ["frames"] = frames,
        };
        // Loop takes precedence over repeat. Repeat is written only for counts above 1, and auto
        // only when it is false.
        if (e.Loop) node["loop"] = true;
        else if (e.Repeat > 1) node["repeat"] = e.Repeat;
        if (!e.AutoPlay) node["auto"] = false;

        // The 3D-model effects carry parameters beyond the keyframes: axis, intensity and a
        // depth track. Only emitted for those kinds.
        if (Model3DEffects.IsModelOnly(e.Kind))
        {
            // The enum's ToString gives its member name, and camel-casing lowers the leading
            // character to match the other keys.
            node["axis"] = JsonNamingPolicyCamel(e.Axis.ToString());
            node["intensity"] = R(e.Intensity);
            // The depth track comes from Model3DEffects for the same spec and is serialized
            // through Depth.
            node["depth"] = Depth(Model3DEffects.EmphasisFrames(e));
        }

        return node;
    }

    public static JsonArray Depth(IReadOnlyList<DepthFrame> frames)
    {
        var arr = new JsonArray();
        foreach (var d in frames)
        {
            var f = new JsonObject
            {
                ["offset"] = R(d.Offset),
                ["rx"] = R(d.Rx),
                ["ry"] = R(d.Ry),
                ["rz"] = R(d.Rz),
            };
            // Offset and the three rotations are always written, while translation, opacity and
            // scale appear only when set.
            Put(f, "tx", d.TranslateXPct);
            Put(f, "ty", d.TranslateYPct);
            Put(f, "opacity", d.Opacity);
            Put(f, "scale", d.Scale);
            arr.Add(f);
        }
        return arr;
    }

    private static string JsonNamingPolicyCamel(string s) =>
        System.Text.Json.JsonNamingPolicy.CamelCase.ConvertName(s);

    public static JsonObject Path(MotionPathSpec p, double stageWidth, double stageHeight, bool responsive)
    {
        double sampleWidth = responsive ? ResponsiveReferenceWidth : stageWidth;
        double sampleHeight = responsive ? ResponsiveReferenceHeight : stageHeight;
        var pts = PathSampler.Sample(p, PathSampler.SuggestedSampleCount(p), sampleWidth, sampleHeight);
        // For a relative path with samples (100,50) and (130,90), the output is [0,0,angle] then
        // [30,40,angle]. An empty sample list leaves nothing to subtract from.
        var origin = p.Relative && pts.Count > 0
            ? pts[0]
            : default(PathSample);
        var arr = new JsonArray();
        foreach (var s in pts)
            arr.Add(new JsonArray(R(s.X - origin.X), R(s.Y - origin.Y), Math.Round(s.AngleDeg, 1)));

        var node = new JsonObject
        {
            ["id"] = p.Id,
            ["start"] = R(p.Start),
            ["duration"] = R(Math.Max(0.01, p.Duration)),
            ["easing"] = Easings.Get(p.Easing).Css,
            ["samples"] = arr,
        };
        if (p.OrientToPath) node["orient"] = true;
        if (!p.Relative) node["absolute"] = true;
        if (p.Loop) node["loop"] = true;
        else if (p.Repeat > 1) node["repeat"] = p.Repeat;
        if (!p.AutoPlay) node["auto"] = false;
        return node;
    }

    /// <summary>
    /// A null value leaves the key out entirely instead of writing a JSON null.
    /// </summary>
    private static void Put(JsonObject j, string key, double? v)
    {
        if (v is not null) j[key] = R(v.Value);
    }

    /// <summary>
    /// Math.Round here uses its default midpoint rule, which rounds halves to the even digit.
    /// </summary>
    private static double R(double v) => Math.Round(v, Decimals);
}
