/*
 * Turns parts of a Project into JSON nodes for the published story: object states, accessibility,
 * timelines and their animations, fills, web and 360 objects, hotspots and text links. These
 * methods share the builder's state. _project must already be set, since it is read with the
 * null-forgiving operator. _warnings collects every problem so the build can go on instead of
 * throwing. _used and _packages record, by id, each asset and web package that the output refers
 * to. The helpers E, R, Set and SetN keep the JSON compact: enums become camelCase names, numbers
 * are rounded to three decimals, and null values are left out rather than written as null.
 */
using System.Text.Json.Nodes;
using NortaRo.Core.Animation;
using NortaRo.Core.Commands;
using NortaRo.Core.Models3D;
using NortaRo.Core.Interactions;
using NortaRo.Core.IO;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;
using NortaRo.Core.Text;

namespace NortaRo.Publish;

/// <summary>
/// Translates a <see cref="Project"/> into the JSON model of a published story, plus the assets its slides use.
/// </summary>
public sealed partial class StoryBuilder
{
    /// <summary>
    /// A state always carries its name. Every other key appears only when it has a value, so a
    /// state that changes nothing is just a name.
    /// </summary>
    private JsonObject BuildState(ObjectState s)
    {
        var state = new JsonObject { ["name"] = s.Name };
        if (s.AltText is not null) state["alt"] = s.AltText;
        var props = new JsonObject();
        var p = s.Props;
        SetN(props, "x", p.X); SetN(props, "y", p.Y); SetN(props, "width", p.Width); SetN(props, "height", p.Height);
        SetN(props, "rotation", p.Rotation); SetN(props, "opacity", p.Opacity);
        // FillJson returns null for a picture fill it cannot resolve, and Set then leaves "fill"
        // out.
        Set(props, "fill", FillJson(p.Fill, "state '" + s.Name + "' fill"));
        Set(props, "stroke", p.Stroke); SetN(props, "strokeWidth", p.StrokeWidth); SetN(props, "cornerRadius", p.CornerRadius); SetN(props, "fontScale", p.FontScale);
        if (p.Hidden is { } hi) props["hidden"] = hi;
        if (s.StrokeDash is { } sk) props["strokeDash"] = E(sk);
        if (s.Effects is { } fx) props["effects"] = BuildEffects(fx);
        if (s.Picture is { } pic)
        {
            var picture = new JsonObject();
            // Only a non-neutral adjustment travels.
            if (pic.Brightness != 0) picture["brightness"] = R(pic.Brightness);
            if (pic.Contrast != 0) picture["contrast"] = R(pic.Contrast);
            if (pic.Recolor != ImageRecolor.None) picture["recolor"] = E(pic.Recolor);
            if (pic.Blur > 0) picture["blur"] = R(pic.Blur);
            // Saturation is neutral at 100, not 0, and is compared with a small tolerance so that
            // a value stored as 100.0000000001 still counts as neutral.
            if (Math.Abs(pic.Saturation - 100.0) > 1e-9) picture["saturation"] = R(pic.Saturation);
            props["picture"] = picture;
        }
        // The crop is written as a four-number array in the order left, top, right, bottom.
        if (s.Crop is { } cp) props["crop"] = new JsonArray { R(cp.Left), R(cp.Top), R(cp.Right), R(cp.Bottom) };
        // An empty props object is left out altogether.
        if (props.Count > 0) state["props"] = props;
        if (s.Text is { } rt) state["text"] = BuildText(rt);
        if (AssetUrl(s.ImageAssetId, "state '" + s.Name + "' image") is { } stateImg) state["imageUrl"] = stateImg;
        if (s.Cursor is { } cur) state["cursor"] = ObjectCursors.Css(cur);
        // A Cut transition writes nothing. Any other kind is written with milliseconds: a clamped
        // value of 0.25 seconds becomes 250.
        if (s.Transition is { Kind: not NortaRo.Core.Model.StateTransitionKind.Cut } transition)
            state["transition"] = new JsonObject
        {
            ["type"] = NortaRo.Core.Model.StateTransition.JsonName(transition.Kind),
            ["ms"] = (int)Math.Round(NortaRo.Core.Model.StateTransition.ClampSeconds(transition.Seconds) * 1000.0),
        };
        return state;
    }

    /// <summary>
    /// Whitespace-only alt text is dropped, and false flags are not written, so the result may be
    /// an empty object.
    /// </summary>
    private static JsonObject BuildAccessibility(AccessibilityInfo a)
    {
        var o = new JsonObject();
        if (!string.IsNullOrWhiteSpace(a.AltText)) o["alt"] = a.AltText;
        if (a.TabIndex is { } ti) o["tabIndex"] = ti;
        if (a.HiddenFromScreenReaders) o["hidden"] = true;
        return o;
    }

    private JsonObject BuildTimeline(TimelineInfo t, bool responsive)
    {
        var o = new JsonObject();
        var spans = t.Spans;
        // A single span that starts at 0 and runs until the end is the default and is left out.
        // Any other list is written in full, each span with either untilEnd or a duration.
        if (!(spans.Count == 1 && spans[0].UntilEnd && spans[0].Start == 0))
            o["spans"] = new JsonArray(spans.Select(s => s.UntilEnd
                ? (JsonNode)new JsonObject { ["start"] = R(s.Start), ["untilEnd"] = true }
                : new JsonObject { ["start"] = R(s.Start), ["duration"] = R(s.Duration) }).ToArray());
        // Entrance and exit are fitted into the shortest visible span.
        double span = spans.Min(s => Math.Max(0, s.GetEnd(_layerDuration) - s.Start));
        // The shortest span length comes from GetEnd against _layerDuration, with negative lengths
        // treated as 0. Spans must hold at least one entry, because Min over none throws.
        var (entrance, exit) = TimelineMath.FitAnimations(t.Entrance, t.Exit, span);
        // "with" makes a copy carrying the fitted duration, so the model's own spec keeps its
        // stored duration.
        if (t.Entrance.Effect != AnimationEffect.None) o["entrance"] = Anim(t.Entrance with { Duration = entrance });
        if (t.Exit.Effect != AnimationEffect.None) o["exit"] = Anim(t.Exit with { Duration = exit });
        if (t.Emphasis.Count > 0) o["emphasis"] = new JsonArray(t.Emphasis.Select(e => (JsonNode)AnimationJson.Emphasis(e)).ToArray());
        // Paths are given the slide size and the responsive flag so that AnimationJson.Path can
        // place them.
        if (t.Paths.Count > 0) o["paths"] = new JsonArray(t.Paths.Select(p => (JsonNode)AnimationJson.Path(p, _project!.SlideWidth, _project.SlideHeight, responsive)).ToArray());
        return o;
    }

    /// <summary>
    /// Writes effect, direction and duration for every animation. Effects that apply only to 3D
    /// models also get intensity, axis and precomputed depth frames.
    /// </summary>
    private static JsonObject Anim(AnimationSpec a)
    {
        var o = new JsonObject { ["effect"] = E(a.Effect), ["direction"] = E(a.Direction), ["duration"] = R(a.Duration) };
        if (a.ByParagraph) o["byParagraph"] = true;
        if (Model3DEffects.IsModelOnly(a.Effect)) { o["intensity"] = R(a.Intensity); o["axis"] = E(a.Axis); o["frames"] = AnimationJson.Depth(Model3DEffects.EntranceFrames(a)); }
        return o;
    }

    /// <summary>
    /// Handles three cases. A pattern becomes an inline PNG tile. A picture or texture fill becomes
    /// a picture(...) function string. Anything else, such as a plain colour, is returned
    /// unchanged. Null means a pattern tile, texture or asset could not be produced.
    /// </summary>
    private string? FillJson(string? fill, string context)
    {
        // Writes at most two decimals with invariant culture, so 0.456 gives "0.46" and 3 gives
        // "3".
        static string F(double n) => n.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture);
        // A pattern is drawn to a PNG tile in the project's theme colours and carried inline, so it needs no asset.
        if (NortaRo.Core.Model.PatternPaint.TryParse(fill, out var pattern))
        {
            var tile = pattern.Png((hex) => _project!.Theme.ResolveColor(hex));
            // A pattern tile is always tiled at scale 100 with no offset, and its natural size is
            // given as 8 by 8.
            return tile is null ? null : Fn("data:image/png;base64," + Convert.ToBase64String(tile), true, 100, 0, 0, PatternTileSize(), PatternTileSize());
        }
        if (!NortaRo.Core.Model.PicturePaint.TryParse(fill, out var pic)) return fill;
        double natW = 0, natH = 0;
        string? url;
        if (pic.IsTexture)
        {
            var bytes = NortaRo.Core.Model.TextureLibrary.Png(pic.Source);
            if (bytes is null) return null;
            url = "data:image/png;base64," + Convert.ToBase64String(bytes);
            // Built-in textures are given a natural size of 128 pixels square.
            natW = natH = 128;
        }
        else
        {
            url = AssetUrl(pic.Source, context);
            if (url is null) return null;
            // The picture's own pixel size lets the renderer repeat it at its natural scale.
            var referenced = _project!.FindAsset(pic.Source);
            // When the asset cannot be found, its natural width and height stay at 0.
            if (referenced is not null) { natW = referenced.PixelWidth; natH = referenced.PixelHeight; }
        }
        return Fn(url, pic.Tile, pic.Scale, pic.OffsetX, pic.OffsetY, F(natW), F(natH));
        static string PatternTileSize() => 8.ToString(System.Globalization.CultureInfo.InvariantCulture);
        // The URL is percent-escaped so that commas and parentheses inside a data URL or file name
        // are not read as argument separators.
        static string Fn(string u, bool tile, double scale, double ox, double oy, string w, string h)
            => $"picture({Uri.EscapeDataString(u)}, {(tile ? "tile" : "stretch")}, {F(scale)}, {F(ox)}, {F(oy)}, {w}, {h})";
    }

    /// <summary>
    /// An empty id returns null without a warning, while an unknown id adds a warning. A found
    /// asset is recorded in _used by its id, with repeats overwriting one entry, and its path is
    /// escaped: "my pic.png" becomes "assets/my%20pic.png".
    /// </summary>
    private string? AssetUrl(string? assetId, string context)
    {
        if (string.IsNullOrEmpty(assetId)) return null;
        var asset = _project!.FindAsset(assetId);
        if (asset is null)
        {
            _warnings.Add($"Missing asset '{assetId}' referenced by {context}.");
            return null;
        }
        _used[asset.Id] = asset;
        return "assets/" + Uri.EscapeDataString(asset.FileName);
    }

    /// <summary>
    /// Number, true/false and list variables keep their JSON types. Text and any other type become
    /// a string, with null text written as "".
    /// </summary>
    private static JsonNode VarJson(VarValue v) => v.Type switch
    {
        VariableType.Number => v.NumberValue,
        VariableType.TrueFalse => v.BoolValue,
        VariableType.List => new JsonArray(v.ListValue.Select(i => (JsonNode)JsonValue.Create(i)!).ToArray()),
        _ => JsonValue.Create(v.TextValue ?? string.Empty)!,
    };

    /// <summary>
    /// The enum's name is camelCased, so FadeIn becomes "fadeIn".
    /// </summary>
    private static string E<T>(T value) where T : struct, Enum
        => System.Text.Json.JsonNamingPolicy.CamelCase.ConvertName(value.ToString());

    /// <summary>
    /// Rounds to three decimals, so 1.23456 becomes 1.235.
    /// </summary>
    private static double R(double v) => Math.Round(v, 3);

    /// <summary>
    /// Null values are skipped, so the key is absent instead of being set to null.
    /// </summary>
    private static void Set(JsonObject o, string key, string? value) { if (value is not null) o[key] = value; }
    private static void SetN(JsonObject o, string key, double? value) { if (value is { } v) o[key] = R(v); }

    /// <summary>The value of the only slider bound to <paramref name="v"/> when <paramref name="v"/> is that
    /// slider's own variable; otherwise null.</summary>
    private static double? OwnSliderStart(Project p, Variable v)
    {
        // Scans every object on every slide, and an answer comes back only when exactly one slider
        // uses the variable's name.
        var owners = p.AllSlides().SelectMany(s => s.AllObjects()).OfType<SliderObject>().Where(o => o.VariableName == v.Name).ToList();
        return owners.Count == 1 && VariableCommands.IsOwnVariableName(owners[0], v.Name) ? owners[0].Value : null;
    }

    private static void AddScroll(JsonObject j, ContainerObject c)
    {
        // Without scroll settings no "scroll" key is added. With them, only the scrollbar flag is
        // written.
        if (c.Scroll is not { } so) return;
        var scroll = new JsonObject { ["scrollbar"] = so.ShowScrollbar };
        j["scroll"] = scroll;
    }

    private void AddWeb(JsonObject j, WebObject w)
    {
        var o = new JsonObject
        {
            ["display"] = E(w.Display),
            ["sandbox"] = WebObjectModel.SandboxAttribute(w.Sandbox),
        };
        if (w.AllowFullscreen) o["fullscreen"] = true;
        // loadOnClick means something only for in-slide display, and a window size only for
        // new-window display, so each is written only in that mode.
        if (w.LoadOnClick && w.Display == WebDisplay.InSlide) o["loadOnClick"] = true;
        if (w.HasWindowSize && w.Display == WebDisplay.NewWindow) o["window"] = new JsonObject { ["w"] = w.WindowWidth, ["h"] = w.WindowHeight };
        Set(o, "title", string.IsNullOrWhiteSpace(w.Title) ? null : w.Title.Trim());
        Set(o, "openLabel", string.IsNullOrWhiteSpace(w.OpenLabel) ? null : w.OpenLabel.Trim());

        // When no usable source is found, src stays null and is left out, but the web object is
        // still written with its other settings and a warning.
        string? src = null;
        if (w.Source == WebSourceKind.Url)
        {
            if (WebObjectModel.IsEmbeddableUrl(w.Url)) src = w.Url.Trim();
            else _warnings.Add($"Web object '{w.Name}' has no usable http or https address and was left empty.");
        }
        else if (w.Source == WebSourceKind.Html)
        {
            if (w.HtmlAssetId is null) _warnings.Add($"Web object '{w.Name}' has no HTML code and was left empty.");
            else src = AssetUrl(w.HtmlAssetId, $"web object '{w.Name}' HTML code");
        }
        else
        {
            // A package travels with the exported course under web/<package id>/.
            var entry = WebPackage.SafeEntryPath(w.Entry);
            // A package asset is looked up directly rather than through AssetUrl, so it is
            // recorded in _packages instead of _used.
            var pkg = w.PackageAssetId is null ? null : _project!.FindAsset(w.PackageAssetId);
            if (pkg is null) _warnings.Add($"Web object '{w.Name}' has no package and was left empty.");
            else if (entry is null) _warnings.Add($"Web object '{w.Name}': the page '{w.Entry}' is not a safe path.");
            else
            {
                _packages[pkg.Id] = pkg;
                // Each segment of the entry path is escaped on its own so the slashes survive:
                // with package id p1, "docs/my page.html" gives "web/p1/docs/my%20page.html".
                src = "web/" + pkg.Id + "/" + string.Join('/', entry.Split('/').Select(Uri.EscapeDataString));
            }
        }
        Set(o, "src", src);
        j["web"] = o;
    }

    /// <summary>
    /// The zoom limits are fixed at 30 to 110. The flags are written only when they are turned off,
    /// and a 360 image's hotspots are untimed.
    /// </summary>
    private void AddPanorama(JsonObject j, PanoramaObject p)
    {
        var pano = new JsonObject
        {
            ["yaw"] = R(p.InitialYaw),
            ["pitch"] = R(p.InitialPitch),
            ["fov"] = R(p.InitialFov),
            ["minFov"] = 30,
            ["maxFov"] = 110,
        };
        if (AssetUrl(p.AssetId, $"360 image '{p.Name}'") is { } img) pano["imageUrl"] = img;
        if (p.AutoRotate) { pano["autoRotate"] = true; pano["rotateSpeed"] = R(p.RotateSpeed); }
        if (!p.AllowZoom) pano["allowZoom"] = false;
        if (!p.ShowControls) pano["controls"] = false;
        if (BuildHotspots(p, timed: false) is { } hotspots) pano["hotspots"] = hotspots;
        j["panorama"] = pano;
    }

    private void AddVideo360(JsonObject j, VideoObject v)
    {
        // Only a 360 video gets a viewer.
        if (!Video360.IsSphere(v)) return;
        var pano = new JsonObject
        {
            ["yaw"] = R(v.InitialYaw),
            ["pitch"] = R(v.InitialPitch),
            ["fov"] = R(v.InitialFov),
            ["minFov"] = 30,
            ["maxFov"] = 110,
        };
        // Top-bottom stereo is written as "tb", and any other non-mono layout as "sbs".
        if (v.Stereo != VideoStereoLayout.Mono) pano["stereo"] = v.Stereo == VideoStereoLayout.TopBottom ? "tb" : "sbs";
        if (!v.AllowZoom) pano["allowZoom"] = false;
        if (!v.ShowViewControls) pano["controls"] = false;
        if (!v.Gyroscope) pano["gyro"] = false;
        // Video hotspots are timed, so each can carry the window in which it shows.
        if (BuildHotspots(v, timed: true) is { } hotspots) pano["hotspots"] = hotspots;
        j["video360"] = pano;
    }

    /// <summary>Serializes a 360 object's hotspots with their icons, markers and, when timed, their appearance
    /// window; null when there are none.</summary>
    private JsonArray? BuildHotspots(NortaRo.Core.Model.IPanoramaView view, bool timed)
    {
        var hotspots = new JsonArray();
        // Only the first 40 hotspots are written, and the rest are dropped without a warning.
        foreach (var h in view.Hotspots.Take(40))
        {
            var obj = new JsonObject
            {
                ["id"] = h.Id,
                ["yaw"] = R(h.Yaw),
                ["pitch"] = R(h.Pitch),
                ["label"] = h.Label,
                ["icon"] = E(h.Icon),
                ["marker"] = BuildMarker(h, PanoramaHotspotSize),
            };
            if (timed)
            {
                // "from" is written only when it is above 0, while "until" is written whenever it
                // is set.
                if (h.ShowFrom is { } from && from > 0) obj["from"] = R(from);
                if (h.ShowUntil is { } until) obj["until"] = R(until);
            }
            hotspots.Add(obj);
        }
        // Null lets callers leave the hotspots key out when there is nothing to show.
        return hotspots.Count > 0 ? hotspots : null;
    }

    private void AddLink(JsonObject rj, TextRun r)
    {
        if (r.Link is null) return;
        var target = HyperlinkTarget.Parse(r.Link);
        // A page link must name an existing slide and a resource link must resolve; any other link is published
        // only when it is a safe http, https, mailto, tel or relative link.
        string? href = null; string? slide = null;
        if (target is { Kind: LinkKind.Slide or LinkKind.Resource })
        {
            switch (target.Kind)
            {
                // The guarded case must come first, so that the plain Slide case below it catches
                // only slides that cannot be found.
                case LinkKind.Slide when _project!.FindSlide(target.Value) is not null:
                    slide = target.Value;
                    break;
                case LinkKind.Slide:
                    _warnings.Add($"A link points to a slide that no longer exists ('{r.Text}').");
                    break;
                case LinkKind.Resource:
                {
                    var resource = _project!.Resources.FirstOrDefault(i => i.Id == target.Value);
                    // An embedded resource travels as an asset; a web resource by its address, once that is checked.
                    if (resource is not null)
                        href = resource.Kind == ResourceKind.File ? AssetUrl(resource.AssetId, "link '" + r.Text + "'") : resource.Url;
                    // href can be non-null only when the resource was found, which is why
                    // resource! holds here. Only Link-kind addresses pass the extra web check.
                    if (href is null || (resource!.Kind == ResourceKind.Link && !HyperlinkTarget.IsSafeWeb(href)))
                    { href = null; _warnings.Add($"A link to a resource is unusable ('{r.Text}')."); }
                    break;
                }
            }
        }
        else if (HyperlinkTarget.IsSafe(r.Link))
        {
            // A safe raw link is written trimmed.
            href = r.Link.Trim();
        }
        else _warnings.Add($"The link '{r.Link}' is not an http, https, mailto, tel or relative link and was left out.");
        // At most one of "link" and "linkSlide" is set. Both are absent when the link was
        // rejected.
        Set(rj, "link", href);
        Set(rj, "linkSlide", slide);
        Set(rj, "linkTip", string.IsNullOrWhiteSpace(r.LinkTooltip) ? null : r.LinkTooltip);
        if (r.LinkSameWindow) rj["linkSame"] = true;
    }
}
