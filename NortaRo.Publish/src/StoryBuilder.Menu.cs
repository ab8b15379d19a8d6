using NortaRo.Core.Model;
using NortaRo.Core.Shapes;
using NortaRo.Layout;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Publish;
public sealed partial class StoryBuilder
{
    /// <summary>
    /// Write the course's custom navigation (<c>docs/course-menu.md</c>), if it has one:
    /// <c>story.menu</c>, e.g. <c>[{ "heading": "Module 1", "slideIds": ["…"] }]</c>, and the
    /// slides the menu doesn't name get <c>showInMenu: false</c>. Returns the JSON it built,
    /// or null when the course has no custom menu.
    /// </summary>
    internal JsonArray? AddCustomMenu(JsonObject story, JsonArray slidesJson)
    {
        // With no custom menu, the slides keep whatever showInMenu they were given earlier.
        if (_project.Player.CustomMenu is null) return null;
        // The slide objects already made, so the menu can mirror their showInMenu flags — read
        // straight off the finished objects, so no re-resolution can drift from them.
        var bySlide = new Dictionary<string, JsonObject>(StringComparer.Ordinal);
        // Slides without a string id can't be named by the menu, so they are left untouched by the
        // flags below.
        foreach (var s in slidesJson)
            if (s is JsonObject o && o["id"]?.GetValue<string>() is { } id)
                bySlide[id] = o;
        // Only headings and the slides that are in this output.
        var entries = CourseMenus.Resolve(_project).Where(e => e.IsHeading || bySlide.ContainsKey(e.SlideId!)).ToList();
        var menu = new JsonArray();
        foreach (var group in CourseMenus.Groups(entries))
        {
            var node = new JsonObject();
            if (group.Heading is not null) node["heading"] = group.Heading;
            if (group.SceneId is not null) node["sceneId"] = group.SceneId;
            // A group can hold a heading with no slides; it is still written, with an empty
            // slideIds list.
            node["slideIds"] = new JsonArray(group.Slides.Select(e => (JsonNode?)e.SlideId).ToArray());
            menu.Add(node);
        }
        // Each slide's words in the menu, where they differ from its name.
        var overrides = entries.Where(e => e.SlideId is not null).ToDictionary(e => e.SlideId!, e => e.Title, StringComparer.Ordinal);
        foreach (var (id, o) in bySlide)
        {
            // Every output slide is set here, true or false, so an earlier showInMenu value never
            // survives.
            var inMenu = overrides.TryGetValue(id, out var title);
            o["showInMenu"] = inMenu;
            if (inMenu)
            {
                // A stale menuTitle from an earlier pass is removed when the menu words now match
                // the slide's name.
                if (title != o["name"]?.GetValue<string>()) o["menuTitle"] = title;
                else o.Remove("menuTitle");
            }
        }
        // An empty array is still written when the menu resolves to nothing, which differs from
        // having no menu.
        story["menu"] = menu;
        return menu;
    }

    /// <summary>One slide model: an interactive 3D model on the stage, its camera, lighting
    /// and learner controls, with its pins (<c>docs/model-3d.md</c>).</summary>
    private void AddModel3D(JsonObject j, Model3DObject m)
    {
        var model = new JsonObject
        {
            ["rx"] = R(m.RotationX),
            ["ry"] = R(m.RotationY),
            ["rz"] = R(m.RotationZ),
            ["zoom"] = R(m.Zoom),
            ["panX"] = R(m.PanX),
            ["panY"] = R(m.PanY),
            ["fov"] = R(m.FieldOfView),
            ["lighting"] = E(m.Lighting),
        };
        // With no usable asset URL, "src" is left out rather than written empty.
        if (AssetUrl(m.AssetId, $"3D model '{m.Name}'") is { } url) model["src"] = url;
        if (m.AnimationClip is { } clip)
        {
            model["clip"] = clip;
            model["clipPlayback"] = E(m.ClipPlayback);
        }
        if (m.LearnerRotate) model["interactive"] = true;
        if (m.LearnerPanZoom) model["panZoom"] = true;
        var hotspots = new JsonArray();
        // Only the first 40 pins are published; any beyond that are dropped without a warning.
        foreach (var h in m.Hotspots.Take(40))
            hotspots.Add(new JsonObject
            {
                ["id"] = h.Id,
                ["p"] = new JsonArray(P6(h.X), P6(h.Y), P6(h.Z)),
                ["n"] = new JsonArray(P6(h.NX), P6(h.NY), P6(h.NZ)),
                ["label"] = h.Label,
                ["marker"] = BuildMarker(h, PanoramaHotspotSize)
            });
        if (hotspots.Count > 0) model["hotspots"] = hotspots;
        j["model3d"] = model;
    }

    // Rounded to six places so float noise can't make a re-publish look like a course change.
    private static double P6(double v) => Math.Round(v, 6);

    /// <summary>A rotateModel action: the target rotation, duration and optional view.</summary>
    private static JsonObject RotateModel(RotateModelAction x)
    {
        var (rx, ry, rz) = x.Target();
        var json = new JsonObject
        {
            ["type"] = "rotateModel",
            ["objectId"] = x.ObjectId,
            ["rx"] = R(rx),
            ["ry"] = R(ry),
            ["rz"] = R(rz),
            ["duration"] = R(Math.Max(0, x.Duration)),
        };
        // The view is written only when set.
        Set(json, "view", x.View);
        return json;
    }

}
