/*
 * Builds the property-panel sections for scrolling containers, web objects, panoramas and panorama
 * hotspots, appending each finished section to the list the caller passes in. Each editor pairs a
 * getter that returns one value per selected object with a setter that turns the entered value
 * into commands sent through Run, RunAll or SetPlain. Local helper functions capture the filtered
 * selection so that similar editors share their clamping and reading rules. The hotspot section
 * depends on the _hotspotId field: choosing a hotspot writes that field and calls QueueRebuild,
 * and the next build uses it to decide which detail editors exist.
 */
using System.Linq;
using NortaRo.App.Services.Imaging;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

public sealed partial class PropertiesViewModel
{
    /// <summary>
    /// Shows the value multiplied by scale and divides by the same factor before writing, so the
    /// stored value stays in its own unit. With scale 100, a stored 0.25 shows as 25 and an entry
    /// of 40 stores 0.4. A missing effective value shows as 0.
    /// </summary>
    private NumberEditor OverridableNumber(IReadOnlyList<SlideObject> objs, string label, string prop, double scale)
        => new(label,
            () => objs.Select(o => Convert.ToDouble(Effective(o, prop) ?? 0d) * scale).ToList(),
            v => WriteOverridable(objs, prop, v / scale, label));

    private void AddScrollSection(List<PropertySection> sections, IReadOnlyList<SlideObject> objs)
    {
        var containers = objs.OfType<ContainerObject>().ToList();
        // single is set only when the selection holds exactly one container, even if other kinds
        // of object are selected alongside it.
        var single = containers.Count == 1 ? containers[0] : null;

        // The toggle issues commands only for containers whose state differs from the new value.
        // Turning scrolling on gives each one a fresh ScrollOptions, and turning it off passes
        // null, so two containers with one already scrolling produce a single command.
        var section = new PropertySection("Scrolling",
            new BoolEditor("Scrolling panel",
                () => containers.Select(c => c.IsScrollPanel).ToList(),
                v => RunAll(containers.Where(c => c.IsScrollPanel != v)
                        .Select(c => ScrollCommands.SetScroll(c, v ? new ScrollOptions() : null)),
                    v ? "Scrolling Panel" : "Remove Scrolling")));

        // The detail editors need exactly one scrolling container, because each edit rewrites that
        // container's own options record.
        if (single?.Scroll is { } options)
        {
            // Each getter re-reads single.Scroll instead of using the captured options, because
            // every edit replaces the record with a copy made by with.
            section.Add(new BoolEditor("Show scroll bar",
                () => [single.Scroll?.ShowScrollbar ?? false],
                v => Run(ScrollCommands.Edit(single, o => o with { ShowScrollbar = v }, "Scroll Bar"))));
            // Negative entries are stored as 0, so typing -30 keeps the preview at the top.
            section.Add(new NumberEditor("Preview scroll",
                () => [single.Scroll?.PreviewOffset ?? 0d],
                v => Run(ScrollCommands.Edit(single, o => o with { PreviewOffset = Math.Max(0d, v) }, "Preview Scroll"))));
            section.Add(new BoolEditor("Show hidden content",
                () => [single.Scroll?.RevealContent ?? false],
                v => Run(ScrollCommands.Edit(single, o => o with { RevealContent = v }, "Show Hidden Content"))));
        }

        sections.Add(section);
    }

    private void AddWebSection(List<PropertySection> sections, IReadOnlyList<SlideObject> objs)
    {
        var webs = objs.OfType<WebObject>().ToList();
        var single = webs.Count == 1 ? webs[0] : null;
        // The Sandbox section is created first so AddSandboxFlag can add to it, but it is only
        // appended after Web Content.
        var sandbox = new PropertySection("Sandbox");

        // Without a map, input is trimmed and blank input becomes null, so "  a.html " stores
        // "a.html" and "   " clears the property. The write goes to the whole selection through
        // SetPlain.
        TextEditor Text(string label, Func<WebObject, string> get, string prop, string? placeholder = null, Func<string, object?>? map = null)
            => new(label,
                () => webs.Select(get).ToList(),
                v => SetPlain(objs, o => o, prop,
                    map is not null ? map(v) : !string.IsNullOrWhiteSpace(v) ? v.Trim() : null,
                    "Change " + label))
            { Placeholder = placeholder };

        // Entries are clamped to 0..10000 and then rounded, so 123.6 stores 124, 20000 stores
        // 10000 and -5 stores 0.
        NumberEditor Pixels(string label, Func<WebObject, int> get, string prop)
            => new(label,
                () => webs.Select(w => (double)get(w)).ToList(),
                v => SetPlain(objs, o => o, prop, (int)Math.Round(Math.Clamp(v, 0d, 10000d)), "Web " + label))
            {
                Unit = "px", Step = 50, Minimum = 0, Maximum = 10000,
                Decimals = 0, EndGesture = _doc.Undo.SealMerge,
                Hint = "0 for width or height opens a normal browser tab.",
            };

        // Each object's own Sandbox value gets one bit set or cleared, so its other flags are
        // kept. Turning Forms off on Scripts|Forms leaves Scripts.
        void AddSandboxFlag(string label, WebSandbox flag, string hint)
            => sandbox.Add(new BoolEditor(label,
                () => webs.Select(w => w.Sandbox.HasFlag(flag)).ToList(),
                v => RunAll(webs.Select(w => SetPropertyCommand.Create(w, "Sandbox",
                        v ? w.Sandbox | flag : w.Sandbox & ~flag, "Web " + label)),
                    "Web " + label))
            { Text = label, Hint = hint });

        // The Source choices come from every WebSourceKind value, each labelled with its enum
        // name.
        var section = new PropertySection("Web Content",
            new ChoiceEditor("Source",
                () => webs.Select(w => (object)w.Source).ToList(),
                v => SetPlain(objs, o => o, "Source", (WebSourceKind)v, "Web Source"),
                Enum.GetValues<WebSourceKind>().Select(k => new ChoiceOption(k.ToString(), k)).ToList()),
            Text("Address", w => w.Url, "Url", "https://"));

        if (single is not null)
        {
            // Integer division rounds the size down, and the result is raised to at least 1 KB, so
            // 300 bytes shows 1 KB and 5000 bytes shows 4 KB. Nothing happens on click if
            // OpenHtmlCode has no handler.
            section.Add(new ActionEditor("HTML code",
                () => single.HtmlAssetId is { } id && Project.FindAsset(id) is { } asset
                    ? $"HTML page ({Math.Max(1L, asset.Size / 1024L)} KB)"
                    : "No code yet",
                "Edit code...", () => OpenHtmlCode?.Invoke(single)));
            // This size is not raised to a minimum, so a folder asset under 1024 bytes shows as 0
            // KB.
            section.Add(new ActionEditor("Folder",
                () => single.PackageAssetId is { } id && Project.FindAsset(id) is { } asset
                    ? $"{asset.OriginalName} ({asset.Size / 1024L} KB)"
                    : "No folder chosen",
                "Choose folder...", () => ChooseWebFolder(single)));
        }

        section.Add(new ChoiceEditor("Display",
            () => webs.Select(w => (object)w.Display).ToList(),
            v => SetPlain(objs, o => o, "Display", (WebDisplay)v, "Web Display"),
            Enum.GetValues<WebDisplay>().Select(d => new ChoiceOption(d.ToString(), d)).ToList()));
        section.Add(Pixels("Window width", w => w.PopupWidth, "PopupWidth"));
        section.Add(Pixels("Window height", w => w.PopupHeight, "PopupHeight"));
        section.Add(new BoolEditor("Load on click",
            () => webs.Select(w => w.LoadOnClick).ToList(),
            v => SetPlain(objs, o => o, "LoadOnClick", v, "Web Load on Click")));
        section.Add(new BoolEditor("Allow full screen",
            () => webs.Select(w => w.AllowFullscreen).ToList(),
            v => SetPlain(objs, o => o, "AllowFullscreen", v, "Web Full Screen")));
        // Web Content is added before the sandbox flags are attached, so the Sandbox section
        // always comes after it.
        sections.Add(section);

        // Every flag editor carries the same string as both label and Text, and prefixes "Web " to
        // its undo label.
        AddSandboxFlag("Run scripts", WebSandbox.Scripts, "Lets the page run scripts");
        AddSandboxFlag("Submit forms", WebSandbox.Forms, "Lets the page send forms");
        AddSandboxFlag("Open pop-ups", WebSandbox.Popups, "Lets the page open new windows");
        sections.Add(sandbox);
    }

    private void AddPanoramaSection(List<PropertySection> sections, IReadOnlyList<SlideObject> objs)
    {
        var panos = objs.OfType<PanoramaObject>().ToList();

        // The property is read by reflection from its name, so prop must name a public property of
        // PanoramaObject that converts to double. Otherwise GetProperty yields null and the read
        // throws.
        NumberEditor Degrees(string label, string prop, double min, double max, string unit, string icon, double step = 1)
            => new(label,
                () => panos.Select(p => Convert.ToDouble(typeof(PanoramaObject).GetProperty(prop)!.GetValue(p))).ToList(),
                v => SetPlain(objs, o => o, prop, v, "Change " + label))
            {
                Unit = unit, Step = step, Minimum = min, Maximum = max,
                Decimals = 0, EndGesture = _doc.Undo.SealMerge,
                Icon = icon,
            };

        // As with Degrees, prop is looked up by name, and its value is cast to bool, so it must be
        // a bool property.
        BoolEditor Flag(string label, string prop, string text, string icon, string hint)
            => new(label,
                () => panos.Select(p => (bool)typeof(PanoramaObject).GetProperty(prop)!.GetValue(p)!).ToList(),
                v => SetPlain(objs, o => o, prop, v, "Change " + label))
            { Text = text, Icon = icon, Hint = hint };

        // Per-object actions, such as using the current view and editing hotspots, appear only
        // when exactly one panorama is selected.
        var single = panos.Count == 1 ? panos[0] : null;

        // The picture getters read panos[0], so they need at least one panorama and show only the
        // first one's picture. Choosing a picture writes AssetId across the whole selection.
        sections.Add(new PropertySection("Panorama",
            new AssetEditor("Picture",
                () => AssetInfo(panos[0].AssetId),
                () => AssetThumbnail(panos[0].AssetId),
                () => ChooseAssetAsync(objs, PictureImporter.DialogFilter(false, false), "AssetId", false))));

        // Yaw runs from -180 to 180 in steps of 5, pitch from -90 to 90, and field of view from 10
        // to 120.
        var startView = new PropertySection("Start View",
            Degrees("Point the view to the right", nameof(PanoramaObject.InitialYaw), -180, 180, "°", "Icon.Undo", 5),
            Degrees("Tilt it up or down", nameof(PanoramaObject.InitialPitch), -90, 90, "°", "Icon.Refresh"),
            Degrees("Zoom in or out", nameof(PanoramaObject.InitialFov), 10, 120, "°", "Icon.Zoom"));
        if (single is not null)
        {
            // The summary rounds to whole degrees, so a yaw of 12.6 reads "13° right". The button
            // passes the document and the panorama to OpenPanoramaEditor if one is set.
            startView.Add(new ActionEditor("Where the user is looking now",
                () => $"Start: {single.InitialYaw:0}° right, {single.InitialPitch:0}° up, {single.InitialFov:0}° wide",
                "Use this view", () => OpenPanoramaEditor?.Invoke(_doc, single))
            {
                Hint = "Sets the start view to the direction the panorama is facing right now",
            });
        }
        sections.Add(startView);

        // Each limit is clamped only by its own editor's range: yaw 0 to 360, pitch 0 to 90, and
        // both zoom limits 10 to 120.
        sections.Add(new PropertySection("View Limits",
            Flag("Let the user look", nameof(PanoramaObject.AllowLooking), "Turning and zooming", "Icon.Eye",
                "When off, the panorama stays locked at its start view"),
            Degrees("Limit left and right", nameof(PanoramaObject.YawLimit), 0, 360, "°", "Icon.Horizontal"),
            Degrees("Limit how high and low", nameof(PanoramaObject.PitchLimit), 0, 90, "°", "Icon.Vertical"),
            Degrees("Limit the zoom in", nameof(PanoramaObject.MinimumFov), 10, 120, "°", "Icon.Minus"),
            Degrees("Limit the zoom out", nameof(PanoramaObject.MaximumFov), 10, 120, "°", "Icon.Plus")));

        sections.Add(new PropertySection("Look",
            Flag("Let the user switch look", nameof(PanoramaObject.AllowColorToggle), "A button that switches colours", "Icon.Contrast",
                "Shows a button that offers the \"Details: Dark-on-light\", \"Details: Light-on-dark\" colour filters"),
            Flag("Let the user zoom in and out", nameof(PanoramaObject.AllowZoom), "Zoom buttons", "Icon.Zoom",
                "When off, the \"Details: Zoom In\" and \"Details: Zoom Out\" buttons are hidden")));

        if (single is not null)
        {
            AddHotspotSection(sections, single);
        }
    }

    /// <summary>
    /// The hotspot list is read live from single, so the count text and the add predicate show the
    /// current state.
    /// </summary>
    private void AddHotspotSection(List<PropertySection> sections, IPanoramaView single)
    {
        // _hotspotId can point to a hotspot that no longer exists. In that case selected is null
        // and only the list controls are built.
        var selected = single.Hotspots.FirstOrDefault(x => x.Id == _hotspotId);

        // Adding is offered only while there are fewer than 40 hotspots. The remove action
        // dereferences selected with !, paired with a predicate that is true only when a hotspot
        // is selected.
        var section = new PropertySection("Hotspots",
            new HotspotEditor(
                () => $"{single.Hotspots.Count} of 40. Make it do something with a trigger: When the user clicks a hotspot.",
                () => AddHotspot(single),
                () => single.Hotspots.Count < 40,
                () => RemoveHotspot(single, selected!),
                () => selected is not null));
        // The section is appended before its detail editors are added, so an early return still
        // leaves the list controls in place.
        sections.Add(section);

        if (selected is not { } h)
        {
            return;
        }

        // A value of 0 or less stores null, and null shows as 0. Entering 0 clears the time, while
        // 2.5 stores 2.5. The range is 0 to 36000 seconds, at one decimal place.
        NumberEditor Seconds(string label, string prop, Func<double?> get, string hint)
            => new(label,
                () => [get().GetValueOrDefault()],
                v => Run(SetPropertyCommand.Create(h, prop, v <= 0 ? default(double?) : v, "Hotspot " + label)))
            {
                Unit = "s", Minimum = 0, Maximum = 36000, Decimals = 1, Step = 0.5,
                EndGesture = _doc.Undo.SealMerge, Icon = "Icon.Timeline", Hint = hint,
            };

        // Hotspots without a usable label appear as "(no title)", and each option's value is the
        // hotspot Id.
        section.Add(new ChoiceEditor("Hotspot",
            () => [selected.Id],
            v =>
            {
                // Changing the selection changes which editors exist, so the whole panel is
                // rebuilt instead of being refreshed in place.
                _hotspotId = (string)v;
                QueueRebuild();
            },
            single.Hotspots.Select(x => new ChoiceOption(string.IsNullOrWhiteSpace(x.Label) ? "(no title)" : x.Label, x.Id)).ToList()));
        // The title is trimmed but never nulled, so blank input stores an empty string.
        section.Add(new TextEditor("Title",
            () => [h.Label],
            v => Run(SetPropertyCommand.Create(h, "Label", v.Trim(), "Hotspot Title"))));
        section.Add(Seconds("Appears at", nameof(PanoramaHotspot.ShowFrom), () => h.ShowFrom,
            "On the tour timeline, when this point appears. Only needs setting once."));
        section.Add(Seconds("Vanishes at", nameof(PanoramaHotspot.ShowUntil), () => h.ShowUntil,
            "On the tour timeline, when this point is hidden again. Leave it on a value to count time from when this frozen point appeared."));
        // The "Left" option maps to null, so a hotspot with no OpenOn set shows as Left. After the
        // command runs, ForceRead is called.
        section.Add(new ChoiceEditor("Callout Side",
            () => [h.OpenOn],
            v => { Run(SetPropertyCommand.Create(h, nameof(PanoramaHotspot.OpenOn), (CalloutSide?)v, "Hotspot Callout Side")); ForceRead(); },
            [new ChoiceOption("Left", null), new ChoiceOption("Right", CalloutSide.Right), new ChoiceOption("Below", CalloutSide.Below), new ChoiceOption("Above", CalloutSide.Above)]));
    }
}
