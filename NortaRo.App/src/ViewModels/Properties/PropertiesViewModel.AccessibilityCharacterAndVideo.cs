/*
 * Builds the Properties panel sections for drop-downs, Lottie animations, accessibility,
 * characters and video from the selected objects. Each Build method chains editors onto sections
 * made by Section(...). Each editor gets a reader lambda that returns one value per selected
 * object and a writer that goes through SetPlain or a command handed to Run. File replacement is a
 * pipeline: the open dialog, an import on a worker thread, an optional header read for pixel size,
 * then one transaction that registers the asset and points each object at it. Character edits pass
 * through SetCharacterLooks, which changes the look of whichever state StateFor reports for each
 * character.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Highlighting;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core;
using NortaRo.Core.Characters;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Wpf.Rendering;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// Builds the Properties panel from the current selection: groups of typed editors bound straight to the
/// model objects, one undo step per gesture.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    /// <summary>
    /// Items are shown as each drop-down's list joined with newlines and written back by stripping
    /// '\r' and splitting on '\n', so "a\r\nb" becomes the two items "a" and "b", and an empty box
    /// becomes one empty item.
    /// </summary>
    private void BuildDropdown(IReadOnlyList<SlideObject> objs)
    {
        // Cast assumes every selected object is a drop-down and throws if one is not.
        var dds = objs.Cast<DropdownObject>().ToList();
        // Holds the drop-down only when exactly one is selected; the item count, the Edit Items
        // button and the start-item choice all depend on it.
        var single = dds.Count == 1 ? dds[0] : null;
        // ReadInfo gives "1 item" or, say, "3 items", and null for a multi-selection; the button
        // can run only with a single drop-down and an OpenListItems handler set.
        PropertySection        items = Section("Drop-down", "dropdown").Add(new ActionEditor(ListItemsEditorLabel)
        {
            ReadInfo = () => single is null ? null : single.Items.Count == 1 ? "1 item" : $"{single.Items.Count} items",
            Icon = "Icon.ListItems",
            Buttons = new[] { new ActionButton("Edit Items…", new RelayCommand(() => { if (single is not null) OpenListItems?.Invoke(_doc, single); }, () => single is not null && OpenListItems is not null), "Icon.ListItems", Primary: true) },
            Hint = "Edit the items in a table: add, rename, delete, reorder, paste lines and pick the item chosen at the start (one undo step).",
        });
        // Items / Writes apply to every selected drop-down; the start item is relative to one item set, so it edits
        // the single selected drop-down only.
        PropertySection fromSet = items.Add(new TextEditor("Items", () => dds.Select(d => string.Join("\n", d.Items)).ToList(),
            v => SetPlain(objs, o => o, nameof(DropdownObject.Items), (v ?? string.Empty).Replace("\r", string.Empty).Split('\n').ToList(), "Change Drop-down Items")) { MultiLine = true, Placeholder = "One item per line" });
        // A blank or whitespace-only prompt is stored as null rather than as the typed spaces.
        PropertySection tf = fromSet.Add(new TextEditor("Prompt", () => dds.Select(d => d.Placeholder).ToList(),
            v => SetPlain(objs, o => o, nameof(DropdownObject.Placeholder), string.IsNullOrWhiteSpace(v) ? null : v, "Change Drop-down Prompt")) { Placeholder = "No prompt (first item chosen)" });
        // When single is set, objs holds just that one drop-down, so the SetPlain call below
        // writes to it alone.
        if (single is not null)
        {
            // Option -1 stands for the prompt and the others use the item's index; an index at or
            // past the item count reads as -1, so 5 with three items shows "(prompt)", and any
            // non-int choice writes -1.
            tf.Add(new ChoiceEditor("Chosen at start",
                [new ChoiceOption("(prompt)", -1), .. single.Items.Select((x, i) => new ChoiceOption(x, i))],
                () => [single.SelectedIndex < single.Items.Count ? single.SelectedIndex : -1],
                v => SetPlain(objs, o => o, nameof(DropdownObject.SelectedIndex), v is int i ? i : -1, "Drop-down Start Item")));
        }
        // Each editor is added to the section returned by the previous Add; Text size takes whole
        // numbers from 6 to 72, and EndGesture passes the end of a drag to the undo stack's
        // SealMerge.
        tf.Add(VariablePicker(objs, null, "Bind Drop-down Variable")).Add(new ChoiceEditor("Writes",
            [new ChoiceOption("Item text", DropdownWrites.Text), new ChoiceOption("Item position (1, 2, 3...)", DropdownWrites.Position)],
            () => dds.Select(d => (object)d.Writes).ToList(), v => SetPlain(objs, o => o, nameof(DropdownObject.Writes), (DropdownWrites)v, "Change Drop-down Writes")))
            .Add(new NumberEditor("Text size", () => dds.Select(d => d.FontSize).ToList(), v => SetPlain(objs, o => o, nameof(DropdownObject.FontSize), v, "Drop-down Text Size")) { Unit = "px", Minimum = 6, Maximum = 72, Decimals = 0, EndGesture = _doc.Undo.SealMerge });
    }

    /// <summary>
    /// Heading, then Start, Loop, Hover, Speed and Poster frame, all applied to every selected
    /// animation.
    /// </summary>
    private void BuildLottie(IReadOnlyList<SlideObject> objs)
    {
        // Cast assumes every selected object is a LottieObject.
        var anims = objs.Cast<LottieObject>().ToList();
        // A read-only summary of the selected asset beside the heading; a multi-selection shows the general hint.
        string? info = anims.Count == 1 && anims[0].AssetId is { } id && Project.FindAsset(id) is { } asset
            ? LottieVisuals.Load(_doc.Document.Assets.GetFilePath(asset), 0)?.Item1.Summary : null;
        // Falls back to the general text when the selection is not a single animation, its asset
        // is not found, or loading returns null.
        PropertySection group = Section("Animation", "lottie")
            .Add(new HeadingEditor("Playback", info ?? "Plays in Preview and the published course; the canvas shows the poster frame."))
            .Add(new BoolEditor("Start", () => anims.Select(a => a.AutoPlay).ToList(), v => SetPlain(objs, o => o, nameof(LottieObject.AutoPlay), v, "Animation Auto Play")) { Text = "Automatically (when it appears on the timeline)" });
        group = group.Add(new BoolEditor("Loop", () => anims.Select(a => a.Loop).ToList(), v => SetPlain(objs, o => o, nameof(LottieObject.Loop), v, "Animation Loop")) { Text = "Repeat until the slide ends (off: plays once, then \"media completes\")" });
        group = group.Add(new BoolEditor("Hover", () => anims.Select(a => a.PlayOnHover).ToList(), v => SetPlain(objs, o => o, nameof(LottieObject.PlayOnHover), v, "Animation Play on Hover")) { Text = "Play while the pointer is over it (or it has focus)" });
        // Speed is stored as a factor and shown as a percentage: 1.5 reads as 150 %, and entering
        // 75 writes 0.75; the editor allows 10 to 500 in steps of 25.
        group = group.Add(new NumberEditor("Speed", () => anims.Select(a => a.Speed * 100).ToList(), v => SetPlain(objs, o => o, nameof(LottieObject.Speed), v / 100, "Animation Speed")) { Unit = "%", Minimum = 10, Maximum = 500, Step = 25, Decimals = 0,
            EndGesture = _doc.Undo.SealMerge });
        // Poster frame is stored as a fraction of the animation and shown as a percentage, so 50 %
        // writes 0.5.
        group.Add(new NumberEditor("Poster frame", () => anims.Select(a => a.PosterFrame * 100).ToList(), v => SetPlain(objs, o => o, nameof(LottieObject.PosterFrame), v / 100, "Animation Poster Frame")) { Unit = "%", Minimum = 0, Maximum = 100, Step = 1, Decimals = 0, Slider = true,
            EndGesture = _doc.Undo.SealMerge, Hint = "The frame shown on the canvas and before the animation plays (0 % = first frame)." });
    }

    /// <summary>
    /// Order in the section: alt text, heading level, tab order, then the screen-reader switch.
    /// </summary>
    private void BuildAccessibility(IReadOnlyList<SlideObject> objs)
    {
        // Tab index is shown with invariant digits; "3" writes 3, while empty or unparsable text
        // writes null, and Validate rejects non-empty text that is not a whole number.
        var tab = new TextEditor("Tab order", () => objs.Select(o => o.Accessibility.TabIndex?.ToString(System.Globalization.CultureInfo.InvariantCulture)).ToList(),
            v => SetPlain<int?>(objs, o => o.Accessibility, "TabIndex", int.TryParse(v, out var i) ? i : null, "Change Tab Order"))
        { Placeholder = AutoCursor, Hint = "Lower numbers receive focus first; empty = automatic (reading order)", Validate = v => string.IsNullOrWhiteSpace(v) || int.TryParse(v, out _) ? null : "Enter a whole number, or leave empty for automatic order." };
        // HeadingEditor returns null when the selection does not qualify, so what Add does with
        // null decides whether that row appears.
        Section("Accessibility", "a11y").Add(AltTextEditor(objs)).Add(HeadingEditor(objs)).Add(tab)
         .Add(new BoolEditor("Screen readers", () => objs.Select(o => o.Accessibility.HiddenFromScreenReaders).ToList(),
            v => SetPlain(objs, o => o.Accessibility, "HiddenFromScreenReaders", v, "Hide from Screen Readers"))
        { Text = "Hidden from screen readers" });
    }

    /// <summary>Alt text editor: for a single object that shows a non-Normal state, it edits that state's alt text;
    /// otherwise the objects' own alt text.</summary>
    private TextEditor AltTextEditor(IReadOnlyList<SlideObject> objs)
    {
        // A state is used only for a single object whose StateFor name matches a state that
        // FindState can find; otherwise the object-level editor below is built.
        ObjectState? state = objs.Count == 1 && StateFor(objs[0]) is { } name ? objs[0].FindState(name) : null;
        // Whitespace-only alt text writes null; this path does not trim, while the per-state path
        // below does.
        if (state is null) return new TextEditor("Alt text", () => objs.Select(o => o.Accessibility.AltText).ToList(),
            v => SetPlain(objs, o => o.Accessibility, "AltText", string.IsNullOrWhiteSpace(v) ? null : v, "Change Alt Text"))
        { MultiLine = true, Placeholder = "Describe the object for screen readers" };
        // An empty box shows Normal's text as its placeholder; an empty value writes null.
        return new TextEditor("Alt text (" + state.Name + ")", () => new[] { state.AltText },
            v => Run(SetPropertyCommand.Create(state, nameof(ObjectState.AltText), string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "State Alt Text")))
        { MultiLine = true, Placeholder = string.IsNullOrWhiteSpace(objs[0].Accessibility.AltText) ? "Same as Normal" : "Same as Normal: " + objs[0].Accessibility.AltText,
            Hint = "Screen readers hear this while the object shows its " + state.Name + " state." };
    }

    /// <summary>The object's heading level for screen readers. Offered only when every selected object holds text,
    /// and never for buttons.</summary>
    private ChoiceEditor? HeadingEditor(IReadOnlyList<SlideObject> objs)
    {
        // One object without text, or any button in the selection, drops the whole editor.
        if (!objs.All(o => o.SupportsText) || objs.Any(o => o is ButtonObject)) return null;
        // Levels are boxed as object? so a null level reaches the editor as null; a non-int choice
        // writes null.
        return new ChoiceEditor("Heading", HeadingOptions.ToList(), () => objs.Select(o => (object?)o.Accessibility.HeadingLevel).ToList(),
            v => SetPlain<int?>(objs, o => o.Accessibility, "HeadingLevel", v is int i ? i : null, "Heading Level"))
        { Icon = "Icon.HeadingLevel", Hint = "Screen reader users jump between headings. Automatic makes a title placeholder a level 2 heading; levels should go down one at a time." };
    }

    // ---------- images, icons and vector drawings ----------

    private string AssetInfo(string? assetId)
    {
        // A null id or an id not found in the project gives "No file".
        Asset? a = assetId is null ? null : Project.FindAsset(assetId);
        if (a is null) return "No file";
        // Sizes of 1 MiB and up show one decimal in megabytes, so 2,621,440 bytes gives "2.5 MB";
        // smaller sizes use whole kilobytes with a floor of 1, so 500 bytes gives "1 KB" and
        // 1,048,575 gives "1023 KB".
        string size = a.Size >= 1048576 ? $"{a.Size / 1024.0 / 1024:0.0} MB" : $"{Math.Max(1, a.Size / 1024)} KB";
        // A pixel width of 0 means the size is unknown, so the dimensions part is left off.
        string dim = a.PixelWidth > 0 ? $" · {a.PixelWidth}×{a.PixelHeight}" : string.Empty;
        return $"{a.OriginalName} ({size}{dim})";
    }

    /// <summary>Imports a chosen file and points every object's <paramref name="prop"/> at it in one
    /// undo step; for a <paramref name="picture"/> the pixel size is read as well.</summary>
    private async Task ChooseAssetAsync(IReadOnlyList<SlideObject> objs, string filter, string prop, bool picture = false)
    {
        // A null path means the dialog was cancelled, and nothing changes.
        var path = _dialogs.ShowOpenFile(filter);
        if (path is null) return;
        Asset asset;
        try
        {
            // The store is read here on the calling thread, so the worker lambda touches only the
            // store.
            var store = _doc.Document.Assets;
            asset = await Task.Run(() => store.Import(path));
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only I/O and access errors are reported; other exceptions propagate to the awaiting
            // caller.
            _dialogs.ShowError("Could not import the file:\n" + ex.Message);
            return;
        }
        // The pixel size is read from the source path before the asset enters the document.
        if (picture) TryReadPixelSize(path, asset);
        // The transaction makes the asset registration and every property change a single "Replace
        // File" undo step.
        using (_doc.Undo.BeginTransaction("Replace File"))
        {
            // The asset is added before the property sets so that the id they write already exists
            // in the project.
            _doc.Execute(ModelCommands.AddAsset(Project, asset));
            foreach (var o in objs) _doc.Execute(SetPropertyCommand.Create(o, prop, asset.Id, "Replace File"));
        }
    }

    /// <summary>Reads a file's pixel size from its header, best-effort and without decoding pixels; files WPF
    /// can't read are left unchanged.</summary>
    private static void TryReadPixelSize(string file, Asset a)
    {
        // Any of the listed exceptions leaves the asset's width and height as they were.
        try
        {
            using FileStream stream = File.OpenRead(file);
            // DelayCreation with no caching reads the frame's header lazily, and the stream is
            // closed when the try block ends.
            BitmapFrame frame = BitmapFrame.Create(stream, BitmapCreateOptions.DelayCreation, BitmapCacheOption.None);
            a.PixelWidth = frame.PixelWidth;
            a.PixelHeight = frame.PixelHeight;
        }
        catch (Exception ex) when (ex is IOException or NotSupportedException or FileFormatException or InvalidOperationException or ArgumentException) { }
    }

    /// <summary>Opens the character editor for the selected character.</summary>
    public static Action<DocumentViewModel, CharacterObject>? OpenCharacterEditor { get; set; }

    /// <summary>
    /// Shows the editor button and the expression states only for a single character; the preset,
    /// figure, part and colour rows apply to every selected character.
    /// </summary>
    private void BuildCharacter(IReadOnlyList<SlideObject> objs)
    {
        var chars = objs.Cast<CharacterObject>().ToList();
        // One shared library supplies presets, parts, figures and expressions for every editor
        // built here.
        var lib = OpenPeeps.Default;
        if (chars.Count == 1) Section("Character Editor", CharacterEditorSection).Add(new ActionEditor("Editor")
        {
            Buttons = new[] { new ActionButton("Character Editor", new RelayCommand(() => OpenCharacterEditor?.Invoke(_doc, chars[0])), "Icon.CharacterEditor", Primary: true) },
            Hint = "Pick the character, figure, head, body, face, facial hair, accessory and colours from pictures, with a live preview",
        });
        // A state name is looked up only for a single character; a null name means the edits
        // target the normal look.
        string? state = chars.Count == 1 ? StateFor(chars[0]) : null;
        PropertySection group = Section("Character", "character");
        if (state is not null) group.Add(new HeadingEditor("State " + state, "Changes apply to this state's look; Normal keeps its own."));
        // The preset shown is the first character's, even in a multi-selection, while Pick writes
        // to all of them.
        group.Add(new ChoiceEditor("Character", [.. lib.Presets.Select(p => new ChoiceOption(p.Name, p.Id))], () => [chars[0].Preset], Pick)
            { Searchable = true, Hint = "Start from one of the library's people; then mix and match the parts below." });
        // Standing and Sitting have their own labels and every other figure reads as "Bust"; the
        // figure is read from each character's base Look, not its state look.
        group.Add(new ChoiceEditor("Figure", ChoiceEditor.EnumOptions<CharacterFigure>(f => f switch { CharacterFigure.Standing => "Full body, standing", CharacterFigure.Sitting => "Full body, sitting", _ => "Bust" }),
            () => objs.Cast<CharacterObject>().Select(c => (object)OpenPeeps.FigureOf(c.Look)).ToList(),
            v => SetCharacterLooks(objs, o => lib.WithFigure(o, (CharacterFigure)v), "Change Character Figure"))
            { Hint = "Bust, or the whole person standing or sitting; the head, face and colours are kept. Pick the pose under Body." });
        // Parts are read from each character's current-state look, so they follow the state named
        // in the heading.
        group.Add(Picker("Expression", CharacterSlot.Face, l => l.Face))
            .Add(Picker("Head", CharacterSlot.Head, l => l.Head))
            .Add(Picker("Body", CharacterSlot.Body, l => l.Body))
            .Add(Picker("Facial hair", CharacterSlot.FacialHair, l => l.FacialHair, optional: true))
            .Add(Picker("Accessory", CharacterSlot.Accessory, l => l.Accessory, optional: true))
            .Add(Swatch("Skin", l => l.Skin, (l, v) => l with { Skin = v }, "#FFFFFF", "Light areas of the head and face"))
            .Add(Swatch("Clothes", l => l.Clothes, (l, v) => l with { Clothes = v }, "#FFFFFF", "Light areas of the body or pose"))
            .Add(Swatch("Ink", l => l.Ink, (l, v) => l with { Ink = v }, "#000000", "Outlines and hair"));
        // ReadInfo counts states not named Normal and gives null when there are none.
        if (chars.Count == 1) group.Add(new ActionEditor("Expressions")
        {
            ReadInfo = () => chars[0].States.Count(s => s.Name is not StateNames.Normal) is 0 ? null : Count(chars[0].States.Count(s => s.Name is not StateNames.Normal), "state"),
            Buttons = new[] { new ActionButton("Add expression states", new RelayCommand(AddExpressionStates), "Icon.States", false) },
            Hint = "Adds Happy, Angry, Surprised, ... as states; a trigger's Change state of swaps the expression.",
        });

        // Puts the chosen preset's look on every selected character, in one undo step.
        void Pick(object v)
        {
            // An unknown id, or a value that is not a string, changes nothing.
            if (lib.FindPreset(v as string) is not { } preset) return;
            var cmds = new List<IModelCommand>();
            foreach (var c in chars)
            {
                // SetBaseLook can return null, in which case only the Preset property is set for
                // that character.
                if (CharacterCommands.SetBaseLook(c, preset.Look, lib) is { } look) cmds.Add(look);
                cmds.Add(SetPropertyCommand.Create(c, nameof(CharacterObject.Preset), preset.Id, "Change Character"));
            }
            // Every character's look and preset changes go into one composite command, so one undo
            // reverts all of them.
            Run(new CompositeCommand("Change Character", cmds));
        }

        // One part of the look, chosen from the library's parts of that slot.
        ChoiceEditor Picker(string label, CharacterSlot slot, Func<CharacterLook, string> get, bool optional = false) =>
            new(label, [.. optional ? [new ChoiceOption("None", string.Empty)] : Array.Empty<ChoiceOption>(),
                    .. lib.PartsOf(slot).Select(p => new ChoiceOption(p.Name, p.Id))],
                () => [.. chars.Select(c => (object?)(get(c.LookFor(StateFor(c))) ?? string.Empty))],
                v => SetCharacterLooks(objs, l => CharacterCommands.WithPart(l, slot, v is string { Length: > 0 } id ? id : null), "Change Character " + label))
            { Searchable = true };

        // One colour of the look; a theme colour is stored resolved.
        ColorEditor Swatch(string label, Func<CharacterLook, string> get, Func<CharacterLook, string, CharacterLook> with, string fallback, string hint) =>
            new(label, Project.Theme, () => [.. chars.Select(c => get(c.LookFor(StateFor(c))))],
                v => SetCharacterLooks(objs, l => with(l, OpenPeeps.SafeColor(v is null ? null : Resolve(v), fallback)), "Change Character " + label))
            { AllowNone = false, Hint = hint };

        // Adds the expression states to the first character only; the button exists only when one
        // character is selected.
        void AddExpressionStates() => Run(CharacterCommands.AddExpressionStates(chars[0], lib.Expressions));
    }

    /// <summary>Changes the look each selected character shows in its current state, in one undo step.</summary>
    private void SetCharacterLooks(IReadOnlyList<SlideObject> objs, Func<CharacterLook, CharacterLook> change, string description)
    {
        // StateFor runs per character, so each one changes the look of its own current state;
        // SetLook results that are null are dropped by OfType.
        var cmds = objs.Cast<CharacterObject>().Select(c => CharacterCommands.SetLook(c, StateFor(c), change, description))
            .OfType<IModelCommand>().ToList();
        // With no commands nothing runs; a single command runs as is, and two or more are wrapped
        // in one composite.
        if (cmds.Count > 0) Run(cmds.Count == 1 ? cmds[0] : new CompositeCommand(description, cmds));
    }

    /// <summary>Resolves a '@' theme colour reference; any other value passes through unchanged.</summary>
    private string? Resolve(string color) => color is { Length: > 0 } c && c[0] == '@' ? Project.Theme.ResolveColor(c) : color;

    /// <summary>
    /// The media rows come first; chroma key and sign language get only the VideoObjects in the
    /// selection, because OfType skips other types where Cast would throw.
    /// </summary>
    private void BuildVideo(IReadOnlyList<SlideObject> objs)
    {
        BuildMedia(objs);
        var videos = objs.OfType<VideoObject>().ToList();
        BuildChromaKey(videos);
        BuildSignLanguage(videos);
    }
}
