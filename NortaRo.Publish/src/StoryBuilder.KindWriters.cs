using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core;
using NortaRo.Core.Shapes.Icons;

namespace NortaRo.Publish;

/// <summary>
/// Packages what the designer already resolved into the JSON the player boots from.
/// </summary>
public sealed partial class StoryBuilder
{
    /// <summary>
    /// One entry per placeable kind the player renders, written out as a table rather than an
    /// if-chain.
    /// </summary>
    private static Dictionary<Type, KindWriter> CreateKindWriters()
    {
        var d = new Dictionary<Type, KindWriter>();

        // Geometry kinds hand over the geometry already serialised on the player's format.
        Register<Core.Model.ShapeObject>(d, static (_, j, s, _) =>
        {
            j["shape"] = E(s.Shape);
            // A null geometry leaves "geom" unwritten, while "shape" is always set.
            var g = ShapeJson.Geometry(s);
            if (g != null) j["geom"] = g;
        });

        // Only what changes against the default travels.
        Register<Core.Model.TextBoxObject>(d, static (_, j, t, _) =>
        {
            if (!t.WordWrap) j["wordWrap"] = false;
        });

        Register<Core.Model.ImageObject>(d, static (b, j, i, _) => b.WriteImage(j, i));

        Register<Core.Model.VideoObject>(d, static (b, j, v, _) =>
        {
            // AddMedia must run first, because the pop-out test below reads the "mediaUrl" it
            // writes. If the order were swapped, no video would ever pop out.
            b.AddMedia(j, v);
            WriteFocus(j, v);
            // A pop-out needs a playable source; without a known size it gets an empty object.
            bool popOut = v.ShowInNewWindow
                && Core.Media.MediaOptionRules.CanShowInNewWindow(v)
                && j["mediaUrl"] != null;
            // The chroma key and sign-language inset below both depend on popOut. A pop-out video
            // therefore never carries either, even when both are configured.
            if (popOut)
            {
                var size = Core.Media.MediaOptionRules.NewWindowSize(v,
                    v.AssetId is { } aid ? b._project.FindAsset(aid) : null);
                // A known size is written as {"w": width, "h": height} taken from the tuple. An
                // unknown size still writes "newWindow" as an empty object, so the player still
                // opens a window.
                j["newWindow"] = size is { } s
                    ? new JsonObject { ["w"] = s.Item1, ["h"] = s.Item2 } : new JsonObject();
            }
            // A green-screen clip is keyed only when it is neither a web video nor a pop-out.
            if (v.ChromaKeyColor is { } chroma && Core.Media.WebVideo.Of(v) == null && !popOut)
                j["chroma"] = new JsonObject
                {
                    ["color"] = chroma,
                    ["tolerance"] = R(v.ChromaTolerance),
                    ["softness"] = R(v.ChromaSoftness),
                };
            // The sign-language inset, resolved to a course path. Without one the field stays
            // unwritten.
            if (Core.Media.WebVideo.Of(v) == null && !popOut)
            {
                var sign = b.AssetUrl(v.SignLanguageAssetId,
                    $"video '{v.Name}' sign language");
                if (sign != null)
                    j["sign"] = new JsonObject
                    {
                        ["url"] = sign,
                        ["corner"] = E(v.SignLanguageCorner),
                        ["size"] = R(v.SignLanguageSize),
                    };
            }
            var poster = b.AssetUrl(v.PosterAssetId,
                $"video '{v.Name}' poster");
            if (poster != null)
                j["posterUrl"] = poster;
            b.AddVideo360(j, v);
            if (v.HasAudioDescription)
            {
                var ad = new JsonObject();
                var adAudio = b.AssetUrl(v.DescriptionAudioAssetId,
                    $"video '{v.Name}' audio description");
                // An asset that does not resolve is left out.
                if (adAudio != null) ad["audio"] = adAudio;
                var described = b.AssetUrl(v.DescribedVideoAssetId,
                    $"video '{v.Name}' described version");
                if (described != null) ad["video"] = described;
                // "ad" appears only if at least one of the two assets resolved.
                // HasAudioDescription with neither asset resolvable writes nothing.
                if (ad.Count > 0) j["ad"] = ad;
            }
        });

        // A description-only track plays without controls of its own.
        Register<Core.Model.AudioObject>(d, static (b, j, a, _) =>
        {
            b.AddMedia(j, a);
            if (a.DescriptionOnly)
            {
                j["adOnly"] = true;
                j["showControls"] = false;
                // These keys are written by AddMedia, so removing them only works after that call.
                // A description-only track keeps neither a controls style nor a hide setting.
                j.Remove("controlsStyle");
                j.Remove("controlsHide");
            }
        });

        // The polygon is dropped whenever it has too few points to describe one.
        Register<Core.Model.HotspotObject>(d, static (_, j, hs, _) =>
        {
            j["shape"] = E(hs.Shape);
            var poly = hs.Polygon;
            // Fewer than three points cannot enclose an area, so the hotspot falls back to its
            // plain shape. Coordinates are rounded to four decimals, so 0.123456 becomes 0.1235.
            if (poly != null && poly.Count >= 3)
                j["polygon"] = new JsonArray(poly.Select(pt => (JsonNode)new JsonArray { Math.Round(pt.X, 4), Math.Round(pt.Y, 4) }).ToArray());
        });

        Register<Core.Model.TableObject>(d, static (b, j, tb, _) => j["table"] = b.BuildTable(tb));
        Register<Core.Model.MarkerObject>(d, static (b, j, m, _) =>
        {
            j["icon"] = m.Icon;
            j["title"] = m.Title;
            if (m.Content is { } content)
                j["content"] = b.BuildText(content);
            // The marker is sized by the shorter side, so a 40×24 marker passes 24.
            j["marker"] = b.BuildMarker(m, Math.Min(m.Width, m.Height));
        });
        Register<Core.Model.CheckboxObject>(d, static (_, j, cb, responsive) =>
        {
            if (cb.IsChecked) j["checked"] = true;
            Set(j, "variableName", cb.VariableName);
            AddChoiceGlyph(j, cb, responsive);
        });
        Register<Core.Model.RadioButtonObject>(d, static (_, j, rb, responsive) =>
        {
            if (rb.IsChecked) j["checked"] = true;
            // An empty group name falls back to "group1".
            j["groupName"] = string.IsNullOrWhiteSpace(rb.GroupName) ? "group1" : rb.GroupName;
            Set(j, "variableName", rb.VariableName);
            AddChoiceGlyph(j, rb, responsive);
        });
        Register<Core.Model.TextEntryObject>(d, static (_, j, te, _) =>
        {
            j["placeholder"] = te.Placeholder;
            j["multiline"] = te.Multiline;
            Set(j, "variableName", te.VariableName);
        });
        Register<Core.Model.SliderObject>(d, static (_, j, sl, _) =>
        {
            j["minimum"] = R(sl.Minimum);
            j["maximum"] = R(sl.Maximum);
            j["step"] = R(sl.Step);
            j["value"] = R(sl.Value);
            Set(j, "variableName", sl.VariableName);
        });
        Register<Core.Model.QuizQuestionObject>(d, static (b, j, q, responsive) =>
        {
            AddQuiz(j, q);
            b.AddQuizExtras(j, q);
            // Responsive layouts never get "answerCols". A single column is the default and is
            // also left out.
            if (!responsive && q.AnswerColumns > 1) j["answerCols"] = q.AnswerColumns;
        });
        Register<Core.Model.ContainerObject>(d, static (b, j, ct, responsive) =>
        {
            j["mode"] = E(ct.Mode);
            if (ct.IsGroup) j["group"] = true;
            // Children are built with the same responsive flag as their container, so a whole
            // subtree is laid out one way.
            j["children"] = new JsonArray(b.BuildChildren(ct, responsive).ToArray());
            AddScroll(j, ct);
        });
        Register<Core.Model.PanoramaObject>(d, static (b, j, pano, _) => b.AddPanorama(j, pano));
        Register<Core.Model.Model3DObject>(d, static (b, j, model3d, _) => b.AddModel3D(j, model3d));
        Register<Core.Model.LottieObject>(d, static (b, j, lottie, _) => b.AddLottie(j, lottie));
        Register<Core.Model.WebObject>(d, static (b, j, web, _) => b.AddWeb(j, web));
        Register<Core.Model.ChartObject>(d, static (_, j, chart, _) => WriteChart(j, chart));
        Register<Core.Model.TimerObject>(d, static (_, j, timer, _) => WriteTimer(j, timer));
        Register<Core.Model.ProgressObject>(d, static (_, j, meter, _) => WriteProgress(j, meter));
        Register<Core.Model.DropdownObject>(d, static (_, j, dd, _) => WriteDropdown(j, dd));
        Register<Core.Model.ZoomRegionObject>(d, static (_, j, z, _) =>
        {
            // The rectangle to zoom into, in slide coordinates.
            j["region"] = new JsonObject
            {
                ["x"] = R(z.X), ["y"] = R(z.Y),
                ["w"] = R(z.Width), ["h"] = R(z.Height),
            };
            j["zoomSeconds"] = R(z.ZoomSeconds);
        });
        Register<Core.Model.ButtonObject>(d, static (_, j, btn, _) =>
        {
            // A button without an icon adds nothing beyond the common fields.
            if (btn.IconId == null) return;

            // Resolved here so the player does nothing but draw.
            var icon = new JsonObject { ["d"] = IconOutline.Native(IconOutline.Resolve(btn.IconId)).D, ["place"] = E(btn.IconPlacement) };
            if (btn.IconColor is { } tint)
                icon["color"] = tint;
            j["icon"] = icon;
        });
        return d;
    }

    // One entry: the kind's type keyed to a writer that casts back down to it.
    private static void Register<T>(Dictionary<Type, KindWriter> map, Action<StoryBuilder, JsonObject, T, bool> write)
        where T : Core.Model.SlideObject
        => map.Add(typeof(T), (b, j, o, responsive) => write(b, j, (T)o, responsive));

    private static void WriteFocus(JsonObject j, Core.Model.SlideObject o)
    {
        // Focus is written only when it is off-centre. A centred focal point leaves the field
        // absent so the player uses its default.
        if (!Core.Responsive.FocalPoint.IsCentre(o.FocusX, o.FocusY))
            j["focus"] = new JsonArray { R(o.FocusX), R(o.FocusY) };
    }

    // Rendering state the player honours: where to crop from and how to colour the picture.
    private void WriteImage(JsonObject j, Core.Model.ImageObject i)
    {
        var resolved = AssetUrl(i.AssetId, $"image '{i.Name}'");
        if (resolved != null)
            j["imageUrl"] = resolved;
        j["stretch"] = E(i.Stretch);
        WriteFocus(j, i);

        // Crop is written only when the four sides add up to more than zero. It is written in
        // left, top, right, bottom order.
        if (i.CropLeft + i.CropTop + i.CropRight + i.CropBottom > 0)
            j["crop"] = new JsonArray { R(i.CropLeft), R(i.CropTop), R(i.CropRight), R(i.CropBottom) };
        if (i.Brightness != 0) j["brightness"] = R(i.Brightness);
        if (i.Contrast != 0) j["contrast"] = R(i.Contrast);
        if (i.Recolor != Core.Model.ImageRecolor.None) j["recolor"] = E(i.Recolor);
        // A tint's colour goes with it, for the player to draw where the picture was not baked.
        if (i.Recolor == Core.Model.ImageRecolor.Tint) Set(j, "tintColor", i.RecolorColor);
        // Blur is written only when positive, so zero or negative values leave the field out.
        if (i.Blur > 0) j["blur"] = R(i.Blur);

        // The picture's outline mask, if it has one.
        var outline = Core.Media.Imaging.PictureMask.Outline(i, i.Width, i.Height);
        if (outline != null)
            j["mask"] = new JsonObject
            {
                ["d"] = outline.D,
                ["w"] = R(i.Width),
                ["h"] = R(i.Height),
            };
    }

    // Everything the player's Lottie path needs in one small object: the animation plus the three
    // behaviours the designer exposes, written only when they deviate from the defaults.
    private void AddLottie(JsonObject j, Core.Model.LottieObject l)
    {
        // autoPlay and loop are always written. Only hover, speed and poster are conditional.
        var opts = new JsonObject
        {
            ["autoPlay"] = l.AutoPlay,
            ["loop"] = l.Loop,
        };
        var resolved = AssetUrl(l.AssetId, $"animation '{l.Name}'");
        if (resolved != null)
            opts["src"] = resolved;
        if (l.PlayOnHover)
            opts["hover"] = true;
        // Speeds within 1e-9 of one count as normal speed, so 1.0000000001 writes nothing and 1.5
        // writes "speed".
        if (Math.Abs(l.Speed - 1) > 1e-9)
            opts["speed"] = R(l.Speed);
        // A poster frame of zero or below leaves "poster" out.
        if (l.PosterFrame > 0)
            opts["poster"] = R(l.PosterFrame);
        j["lottie"] = opts;
    }

    // Half the size, never below six.
    internal static double MarkerRadius(double size) => Math.Max(6, size / 2);
}
