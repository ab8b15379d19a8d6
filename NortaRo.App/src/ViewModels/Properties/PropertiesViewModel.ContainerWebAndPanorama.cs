/*
 * Builds the property panel's sections for containers (layout and scrolling panel) and for web and
 * 360° objects, and moves an object in reading order. Each Build method takes the current
 * selection and adds editors to sections. The editors' getters read the selected objects each time
 * they are asked, and their setters wrap writes into commands passed to Run, RunAll, SetPlain or
 * Set. Rows that only make sense for one object, or for one shared source or display mode, are
 * added only when the selection allows them. Number editors end their gesture with
 * _doc.Undo.SealMerge. Importing a web folder groups its model changes in one undo transaction.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.App.Services;
using NortaRo.Core.Commands;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;
using NortaRo.Core.Responsive;
using NortaRo.Core.Theming;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// The selection's properties as layout-aware sections. It only reads the model and
/// builds commands; every edit goes through the undo manager, and a text edit that fires
/// per keystroke merges into one entry.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    /// <summary>
    /// Moves the object one step in the slide's reading order. The Order property is
    /// interpreted in order rank, so writing "object.Order − 1" would cross a gap —
    /// this commits the ranks that actually change.
    /// </summary>
    private void MoveInOrder(IReadOnlyList<SlideObject> objs, int delta)
    {
        // Only a single selected object with a parent can move; a multi-selection or an object
        // without a parent leaves everything unchanged.
        if (objs.Count != 1 || ParentOf(objs[0]) is not { } parent)
        {
            return;
        }
        // The current rank comes from the order as sorted for the active breakpoint Bp. For
        // example, the third object in that order has from = 2, and delta = −1 asks for rank 1.
        var from = ReadingOrder.Sorted(parent, Bp).ToList().IndexOf(objs[0]);
        // MoveTo returns only the children whose rank changes, each with its new index. An object
        // that is already first and moves earlier yields no writes.
        var writes = ReadingOrder.MoveTo(parent, objs[0], from + delta, Bp);
        // With no writes, no command runs, so no empty undo entry is created.
        if (writes.Count == 0)
        {
            return;
        }
        // Every changed rank is written as Order at Bp inside one batch, so the move affects only
        // the current breakpoint's layout and undoes as one step. The label names the direction
        // and the breakpoint.
        Run(new PropertyBatchCommand($"Move {(delta < 0 ? "earlier" : "later")} at {Bp}", writes.Select(w =>
            EditorCommands.Write(w.Child, "Order", w.Index, Bp))));
    }

    /// <summary>The container's own properties. Children keep their own sections.</summary>
    private void BuildContainer(IReadOnlyList<SlideObject> objs)
    {
        // The Direction choice passes null for text labels and gives icon keys instead. Gap offers
        // the current course theme's spacing tokens as presets beside the number field.
        var container = Section("Container layout", "container")
            .Add(EnumChoice<ContainerMode>(objs, "Mode", nameof(ContainerObject.Mode), m => m == ContainerMode.Flow ? "Flow (flexbox)" : "Static (absolute %)"))
            .Add(EnumChoice<LayoutDirection>(objs, "Direction", nameof(ContainerObject.Direction), null, d => d == LayoutDirection.Row ? "Icon.FlowRow" : "Icon.FlowColumn"))
            .Add(EnumChoice<WrapMode>(objs, "Wrap", nameof(ContainerObject.WrapMode), m => m switch
            {
                WrapMode.NoWrap => "No wrap (one line)",
                WrapMode.Wrap => "Wrap to next line",
                WrapMode.Squeeze => "Squeeze, then wrap",
                _ => "Balanced columns",
            }))
            .Add(WithPresets(Num(objs, "Gap", nameof(ContainerObject.Gap), "px"), TokenChips.Spacing(CurrentCourseTheme)))
            .Add(InsetsProp(objs, "Padding", nameof(ContainerObject.Padding)))
            .Add(EnumChoice<JustifyContent>(objs, "Justify", nameof(ContainerObject.Justify)))
            .Add(EnumChoice<AlignItems>(objs, "Align items", nameof(ContainerObject.AlignItems), null, null, true))
            .Add(new BoolEditor("Adaptive", () => objs.Select(o => ((ContainerObject)o).Adaptive).ToList(), v => SetPlain(objs, o => o, nameof(ContainerObject.Adaptive), v, "Adaptive Box"))
            {
                // Adaptive is written through SetPlain, so the same value holds at every
                // breakpoint.
                Text = "Respond to its own width (container queries)",
                Hint = "Descendants Tablet/Mobile overrides follow this box width, not the window. Use a Fill, Fixed or Percent width.",
            });
        // The preset buttons close over the same selection list as the rows above, so they act on
        // the objects this panel was built for.
        container.Add(new ActionEditor("Presets")
        {
            Buttons =
            [
                new ActionButton("Stack at Tablet", new RelayCommand(() => StackAt(objs, Breakpoint.Tablet))),
                new ActionButton("Stack at Mobile", new RelayCommand(() => StackAt(objs, Breakpoint.Mobile))),
                new ActionButton("Auto-fit columns", new RelayCommand(() => AutoFit(objs))),
            ],
        });
    }

    /// <summary>Override the direction below a width.</summary>
    private void StackAt(IReadOnlyList<SlideObject> objs, Breakpoint bp) =>
        Run(new PropertyBatchCommand($"Stack at {bp}", objs.OfType<ContainerObject>().Select(c =>
            EditorCommands.Write(c, nameof(ContainerObject.Direction), LayoutDirection.Column, bp))));

    /// <summary>Children keep their width and wrap at this container (no container query needed).</summary>
    private void AutoFit(IReadOnlyList<SlideObject> objs)
    {
        // One batch per container is collected here, so all of them can run as a single composite.
        var writes = new List<IModelCommand>();
        foreach (var container in objs.OfType<ContainerObject>())
        {
            // The widest MinWidth among the container's children becomes the shared column width.
            // Children at 180 and 300 both get 300. DefaultIfEmpty(0) lets a container without
            // children give 0 instead of throwing.
            var minWidth = container.Children.Select(k => k.MinWidth).DefaultIfEmpty(0).Max();
            // When no child has a positive MinWidth, the columns fall back to 240 px.
            if (minWidth <= 0)
            {
                minWidth = 240;
            }
            // Row direction and Wrap are written at the current breakpoint Bp. Each child's
            // MinWidth is written without a breakpoint argument, so the columns keep one width.
            writes.Add(new PropertyBatchCommand("Auto-fit columns",
                new[]
                {
                    EditorCommands.Write(container, nameof(ContainerObject.Direction), LayoutDirection.Row, Bp),
                    EditorCommands.Write(container, nameof(ContainerObject.WrapMode), WrapMode.Wrap, Bp),
                }.Concat(container.Children.Select(k => EditorCommands.Write(k, nameof(SlideObject.MinWidth), minWidth)))));
        }
        // All containers' batches run as one composite "Auto-fit columns" command. Selected
        // objects that are not containers are skipped by OfType.
        Run(new CompositeCommand("Auto-fit columns", writes));
    }
    /// <summary>
    /// Hook for the panorama editor: the shell points this at its dialog. Null while the
    /// app runs without a UI, where the action is disabled.
    /// </summary>
    public static Action<DocumentViewModel, IPanoramaView>? OpenPanoramaEditor { get; set; }

    /// <summary>Hook for the code editor: write a web object's HTML by hand.</summary>
    public static Action<WebObject>? OpenHtmlCode { get; set; }

    /// <summary>The scrolling panel of a container and its preview state.</summary>
    private void BuildScrollPanel(IReadOnlyList<SlideObject> objs)
    {
        // Cast requires every selected object to be a ContainerObject; any other type throws
        // InvalidCastException.
        var containers = objs.Cast<ContainerObject>().ToList();
        // The per-panel options below need exactly one container, so single is null for a
        // multi-selection.
        var single = containers.Count == 1 ? containers[0] : null;
        // The toggle commands only the containers whose state differs from the new value, so
        // panels that are already on keep their options. Turning on sets fresh default
        // ScrollOptions; turning off passes null.
        var section = Section("Scrolling panel", "scroll")
            .Add(new BoolEditor("Scrolling panel", () => containers.Select(c => c.IsScrollPanel).ToList(),
                v => RunAll(
                    containers.Where(c => c.IsScrollPanel != v)
                        .Select(c => ScrollCommands.SetScroll(c, v ? new ScrollOptions() : null)),
                    v ? "Scrolling Panel" : "Remove Scrolling"))
            {
                Text = "Content scrolls inside a fixed frame",
                Hint = "Give the panel a fixed height; whatever is taller scrolls (mouse wheel, touch, scroll bar and the keyboard).",
            });
        // Returns when several containers are selected or the single one has no scroll options.
        // The scroll bar, preview and hidden-content rows are then not shown.
        if (single?.Scroll is not { } options)
        {
            return;
        }
        // The getter reads single.Scroll again and falls back to false, because the panel may be
        // switched off after these editors were built.
        section.Add(new BoolEditor("Scroll bar", () => [single.Scroll?.ShowScrollbar ?? false],
            v => Run(ScrollCommands.Edit(single, o => o with { ShowScrollbar = v }, "Scroll Bar")))
        {
            Text = "Show the scroll bar",
            Hint = "Without it the panel still scrolls by wheel, touch and keyboard.",
        });
        // The setter clamps only at the bottom: a value of −30 is written as 0. The upper bound
        // comes from the editor's Maximum.
        section.Add(new NumberEditor("Preview scroll", () => [single.Scroll?.PreviewOffset ?? 0],
            v => Run(ScrollCommands.Edit(single, o => o with { PreviewOffset = Math.Max(0, v) }, "Preview Scroll")))
        {
            // When the drag or typing gesture ends, SealMerge closes the merged preview edits into
            // one undo entry.
            Unit = "px", Step = 20, Minimum = 0, Maximum = 10000, Decimals = 0,
            EndGesture = _doc.Undo.SealMerge,
            Hint = "Editor only: how far the content is scrolled on the canvas.",
        });
        section.Add(new BoolEditor("Hidden content", () => [single.Scroll?.RevealContent ?? false],
            v => Run(ScrollCommands.Edit(single, o => o with { RevealContent = v }, "Show Hidden Content")))
        {
            Text = "Show all content (to edit the hidden part)",
            Hint = "Editor only: shows and lets you select everything, also below the frame.",
        });
    }

    /// <summary>
    /// Lists a web object's source, the rows for that source, how it is shown, and a separate "Web
    /// security" section of sandbox permissions.
    /// </summary>
    private void BuildWeb(IReadOnlyList<SlideObject> objs)
    {
        // Like the container builders, this requires every selected object to be a WebObject.
        var webs = objs.Cast<WebObject>().ToList();
        var single = webs.Count == 1 ? webs[0] : null;
        var section = Section("Web object", "web").Add(new ChoiceEditor("Source",
            ChoiceEditor.EnumOptions<WebSourceKind>(k => k switch
            {
                WebSourceKind.Url => "Web address",
                WebSourceKind.Html => HtmlCodeLabel,
                _ => "Local HTML folder",
            }), () => webs.Select(w => (object)w.Source).ToList(),
            v => Set(objs, nameof(WebObject.Source), v)));
        // Source-specific rows appear only when all selected objects share a source. A mixed
        // multi-selection gets none of them, because single is null and neither All check holds.
        if (webs.All(w => w.Source == WebSourceKind.Html))
        {
            if (single is not null)
            {
                // The size is shown in whole KB with a minimum of 1, so a 300-byte page reads "1
                // KB". A missing asset id or asset shows "No code yet". The button is disabled
                // while no code-editor hook is set.
                section.Add(new ActionEditor(HtmlCodeLabel)
                {
                    ReadInfo = () => single.HtmlAssetId is { } id && Project.FindAsset(id) is { } asset ? $"HTML page ({Math.Max(1L, asset.Size / 1024L)} KB)" : "No code yet",
                    Icon = "Icon.HtmlCode",
                    Buttons = [new ActionButton("Edit HTML", new RelayCommand(
                            () => OpenHtmlCode?.Invoke(single),
                            () => OpenHtmlCode is not null), "Icon.HtmlCode", Primary: true)],
                Hint = "Opens the code editor: change the page (a whole document or a fragment). Also: double-click the object or use the button beside it.",
                });
            }
        }
        else if (webs.All(w => w.Source == WebSourceKind.Url))
        {
            // Input that NormalizeUrl accepts is stored in its normalized form. Otherwise blank
            // input clears the URL and any other text is stored trimmed as typed.
            section.Add(Text("Address", w => w.Url, nameof(WebObject.Url), placeholder: "https://…",
                convert: v => WebObjectModel.NormalizeUrl(v) is { } url ? url
                    : string.IsNullOrWhiteSpace(v) ? null : v.Trim()));
        }
        else if (single is not null)
        {
            // This branch is reached only for one object whose source is neither HTML nor a URL,
            // i.e. the local-folder source.
            section.Add(new ActionEditor("Package")
            {
                ReadInfo = () => WebPackageInfo(single),
                Buttons = [new ActionButton("Choose folder…", new RelayCommand(() => ChooseWebFolder(single)))],
                Hint = "The folder is stored in the project and copied next to the published course. Start page: index.html unless you name another.",
            });
            // An empty start page is stored as null; the placeholder shows the default entry.
            section.Add(Text("Start page", w => w.Entry, nameof(WebObject.Entry), placeholder: "index.html"));
        }
        // Display and Title rows apply to every selection, whatever the source.
        section.Add(new ChoiceEditor("Show", ChoiceEditor.EnumOptions<WebDisplay>(
                d => d == WebDisplay.InSlide ? "In the slide" : "In a new window"),
            () => webs.Select(w => (object)w.Display).ToList(),
            v => Set(objs, nameof(WebObject.Display), v)));
        section.Add(Text("Title", w => w.Title, nameof(WebObject.Title), placeholder: "Name for screen readers"));

        // Load-on-click is offered only when at least one object is shown in the slide.
        if (webs.Any(w => w.Display == WebDisplay.InSlide))
        {
            section.Add(new BoolEditor("Load", () => webs.Select(w => w.LoadOnClick).ToList(),
                    v => Set(objs, nameof(WebObject.LoadOnClick), v))
            {
                Text = "When the learner clicks",
                Hint = "The slide shows a load button; the page is requested only when the learner presses it. Off: the page loads with the slide.",
            });
        }
        // Both new-window objects and load-on-click objects show a button, so either one brings up
        // the label row. The placeholder reads "Load + title" only when every object is shown in
        // the slide.
        if (webs.Any(w => w.Display == WebDisplay.NewWindow || w.LoadOnClick))
        {
            section.Add(Text("Button text", w => w.OpenLabel, nameof(WebObject.OpenLabel),
                placeholder: webs.All(w => w.Display == WebDisplay.InSlide) ? "Load + title" : "Open + title"));
        }
        // Pop-up window size matters only for objects that open in a new window.
        if (webs.Any(w => w.Display == WebDisplay.NewWindow))
        {
            section.Add(WebSizeProp(webs, "Window width", w => w.WindowWidth, nameof(WebObject.WindowWidth)));
            section.Add(WebSizeProp(webs, "Window height", w => w.WindowHeight, nameof(WebObject.WindowHeight)));
        }

        // The section is created before the WebPermission calls, because that local function adds
        // its rows to it.
        var sandbox = Section("Web security", "websandbox");
        // Each permission computes every object's new flags from that object's own Sandbox value,
        // so other flags stay as they are. Clearing Forms from Scripts|Forms leaves Scripts.
        WebPermission("Run scripts", WebSandbox.Scripts, "Allow the page to run JavaScript.");
        WebPermission("Own origin", WebSandbox.SameOrigin, "Let the page keep cookies and storage of its own site. Needed by most web apps; with scripts it lets the page behave like its own site, so only enable it for pages you trust.");
        WebPermission("Forms", WebSandbox.Forms, "Allow forms to be submitted.");
        WebPermission("Pop-ups", WebSandbox.Popups, "Allow the page to open new windows.");
        WebPermission("Downloads", WebSandbox.Downloads, "Allow downloads.");
        WebPermission("Dialogs", WebSandbox.Modals, "Allow alert, confirm and print dialogs.");
        // Full screen is a separate bool property written through Set, not a sandbox flag.
        sandbox.Add(new BoolEditor("Full screen", () => webs.Select(w => w.AllowFullscreen).ToList(),
                v => Set(objs, nameof(WebObject.AllowFullscreen), v))
            {
                Text = "Allow full screen",
            });

        // One text row over the selected web objects; blank clears the value.
        TextEditor Text(string label, Func<WebObject, string?> get, string prop, string? placeholder = null, Func<string, string?>? convert = null) =>
            new(label, () => [.. webs.Select(get)],
                v => Set(objs, prop, convert is not null ? convert(v) : string.IsNullOrWhiteSpace(v) ? null : v.Trim()))
            { Placeholder = placeholder };

        // One sandbox flag, set or cleared on each selected object's own flags.
        void WebPermission(string label, WebSandbox flag, string hint) => sandbox.Add(new BoolEditor(label,
                () => [.. webs.Select(w => w.Sandbox.HasFlag(flag))],
                v => RunAll(webs.Select(w => SetPropertyCommand.Create(w, nameof(WebObject.Sandbox),
                    v ? w.Sandbox | flag : w.Sandbox & ~flag, "Web " + label)), "Web " + label))
            { Text = label, Hint = hint });
    }

    /// <summary>Writes one plain property on every selected object.</summary>
    private void Set(IReadOnlyList<SlideObject> objs, string prop, object? value) => SetPlain(objs, o => o, prop, value);

    /// <summary>The web package's file name and size, or that none is chosen.</summary>
    private string WebPackageInfo(WebObject web) =>
        web.PackageAssetId is { } id && Project.FindAsset(id) is { } asset
            ? $"{asset.OriginalName} ({asset.Size / 1024L} KB)"
            : "No folder chosen";

    /// <summary>A pop-up window's width or height in pixels; 0 opens a normal browser tab.</summary>
    private NumberEditor WebSizeProp(IReadOnlyList<WebObject> webs, string label, Func<WebObject, int> get, string prop) =>
        new(label, () => [.. webs.Select(w => (double)get(w))],
            v => SetPlain(webs, o => o, prop, (int)Math.Round(Math.Clamp(v, 0d, WebObject.MaxWindowSize)), "Web " + label))
        {
            // The setter rounds and clamps: 1234.6 becomes 1235, and a negative value becomes 0.
            Unit = "px", Step = 50, Minimum = 0, Maximum = WebObject.MaxWindowSize, Decimals = 0,
            EndGesture = _doc.Undo.SealMerge, Hint = "0 for width or height opens a normal browser tab.",
        };

    /// <summary>
    /// Imports a chosen folder as a project asset and points the web object at it, reporting
    /// skipped items or read errors in dialogs.
    /// </summary>
    private void ChooseWebFolder(WebObject web)
    {
        // A null result means the user cancelled, and nothing changes.
        var folder = _dialogs.ShowFolder(null, "Choose the folder with the HTML files");
        if (folder is null)
        {
            return;
        }
        try
        {
            // The import runs before the transaction opens, so if it throws, no asset is added and
            // the object keeps its old package.
            var (asset, listing) = WebPackageImport.Import(_doc.Document, folder);
            // Adding the asset, linking it and setting the start page undo together as one "Choose
            // Web Folder" entry.
            using (var tx = _doc.Undo.BeginTransaction("Choose Web Folder"))
            {
                _doc.Execute(ModelCommands.AddAsset(Project, asset));
                _doc.Execute(NortaRo.Core.Commands.SetPropertyCommand.Create(web, nameof(WebObject.PackageAssetId), asset.Id));
                // The start page is picked from the imported listing and replaces any entry typed
                // earlier.
                _doc.Execute(NortaRo.Core.Commands.SetPropertyCommand.Create(web, nameof(WebObject.Entry),
                    WebPackageImport.ChooseEntry(listing)));
            }
            // Sealing after the transaction keeps a following edit from merging into this entry.
            _doc.Undo.SealMerge();
            // Only the first five skipped names are listed. With 8 skipped, the message starts "8
            // item(s)" and names five.
            if (listing.Skipped.Count > 0)
            {
                _dialogs.ShowMessage(
                    $"{listing.Skipped.Count} item(s) were left out (hidden, linked or unsafe): "
                    + string.Join(", ", listing.Skipped.Take(5)),
                    "Web folder");
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            // Only IO, access and invalid-data errors are caught and shown here; any other
            // exception propagates.
            _dialogs.ShowError("Could not read the folder:\n" + ex.Message);
        }
    }

    /// <summary>
    /// Lists the panorama's picture, start view, motion and control options, and adds hotspot rows
    /// when one panorama is selected.
    /// </summary>
    private void BuildPanorama(IReadOnlyList<SlideObject> objs)
    {
        var panos = objs.Cast<PanoramaObject>().ToList();
        var single = panos.Count == 1 ? panos[0] : null;
        var section = Section("360° image", "panorama");

        // The 3D editor needs one object; its button is disabled while no panorama-editor hook is
        // set.
        if (single is not null)
        {
            section.Add(new ActionEditor(PanoramaEditorLabel)
            {
                ReadInfo = () => $"{single.Hotspots.Count} hotspot(s) · start view set here",
                Icon = "Icon.Preview3D",
                Buttons = [new ActionButton("Open 3D Editor", new RelayCommand(
                        () => OpenPanoramaEditor?.Invoke(_doc, single),
                        () => OpenPanoramaEditor is not null), "Icon.Preview3D", Primary: true)],
 Hint = "Opens the 360° editor: look around, set the start view, place hotspots and write their titles and descriptions.",
            });
        }

        // For one panorama, the row shows that picture's info and thumbnail. For several, it
        // counts distinct pictures: three panoramas sharing two pictures show "2 pictures" and no
        // thumbnail. Choosing a picture applies it to all selected objects.
        section.Add(new AssetEditor("Picture",
            () => single is not null ? AssetInfo(single.AssetId)
                : $"{panos.Select(p => p.AssetId).Distinct().Count()} pictures",
            () => single is not null ? AssetThumbnail(single.AssetId) : null,
            new AsyncRelayCommand(() => ChooseAssetAsync(objs, Services.Imaging.PictureImporter.DialogFilter(false, false), nameof(PanoramaObject.AssetId), true)))
        {
            Icon = "Icon.Picture",
            Hint = "An equirectangular (2:1) panorama picture.",
        });
        // The bounds go onto the number editor; AngleProp's setter writes the value as given
        // without clamping.
        section.Add(AngleProp(objs, "Start direction", nameof(PanoramaObject.InitialYaw),
            -180, 180, icon: "Icon.Compass"));
        section.Add(AngleProp(objs, "Start elevation", nameof(PanoramaObject.InitialPitch),
            -85, 85, icon: "Icon.Elevation"));
        // The field of view is limited to 30–110°.
        section.Add(AngleProp(objs, "Start view angle", nameof(PanoramaObject.InitialFov), 30, 110, icon: "Icon.FieldOfView"));
        section.Add(BoolProp(objs, "Auto-rotate", nameof(PanoramaObject.AutoRotate), "Auto-rotate",
            "Icon.AutoRotate", "Turn slowly until the learner takes over (never when the learner prefers reduced motion)."));
        // The rotation speed uses the °/s unit instead of the default degree sign.
        section.Add(AngleProp(objs, "Rotate speed", nameof(PanoramaObject.RotateSpeed), 1, 45, "°/s", "Icon.Speedometer"));
        section.Add(BoolProp(objs, "Zoom", nameof(PanoramaObject.AllowZoom), "Learner can zoom",
            "Icon.ZoomIn", "Zoom buttons, + and - keys, Ctrl + mouse wheel."));
        section.Add(BoolProp(objs, "Controls", nameof(PanoramaObject.ShowControls), "On-screen buttons",
            "Icon.Navigation", "Arrow, zoom and pause buttons over the picture. The keyboard always works."));

        // Hotspots belong to one panorama, so a multi-selection stops here.
        if (single is null)
        {
            return;
        }
        BuildPanoramaHotspots(single);
    }

    /// <summary>A panorama angle or speed in whole units.</summary>
    private NumberEditor AngleProp(IReadOnlyList<SlideObject> objs, string label, string prop, double min, double max, string unit = "°", string? icon = null) =>
        new(label, () => [.. objs.Select(o => Convert.ToDouble(o.GetType().GetProperty(prop)!.GetValue(o)))],
            v => SetPlain(objs, o => o, prop, v, "Change " + label))
        { Unit = unit, Minimum = min, Maximum = max, Decimals = 0, EndGesture = _doc.Undo.SealMerge, Icon = icon };

    /// <summary>A plain (not overridable) checkbox property with its icon and hint.</summary>
    private BoolEditor BoolProp(IReadOnlyList<SlideObject> objs, string label, string prop, string text, string icon, string hint) =>
        new(label, () => [.. objs.Select(o => (bool)o.GetType().GetProperty(prop)!.GetValue(o)!)],
            v => SetPlain(objs, o => o, prop, v, "Change " + label))
        { Text = text, Icon = icon, Hint = hint };

}
