using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using NortaRo.Core.Commands;
using NortaRo.Core.Media;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// The Properties panel: the selected objects' settings as editor rows. Every change is one
/// undoable command.
/// </summary>
public sealed partial class PropertiesViewModel : ObservableObject
{
    private void BuildMedia(IReadOnlyList<SlideObject> objs)
    {
        // The first object decides video or audio for the whole section, including the file filter
        // of the asset picker.
        var isVideo = objs[0] is VideoObject;
        var media = Section(isVideo ? "Video" : "Audio", "media")
            .Add(new AssetEditor("Source",
                () => objs[0] is MediaObject first
                    && !string.IsNullOrEmpty(first.Url)
                    ? first.Url
                    : AssetInfo(((MediaObject)objs[0]).AssetId),
                () => objs[0] is VideoObject video ? VideoThumbnail(video) : null,
                new AsyncRelayCommand(() => ChooseAssetAsync(objs,
                    isVideo ? "Video|*.mp4;*.webm" : "Audio|*.mp3;*.wav;*.ogg;*.m4a",
                    "AssetId"))))
            .Add(MediaLock<NumberEditor>(objs, PlainSlider(
                objs, "Volume", "Volume", 0, 100, 1, "Volume", 100),
                MediaOptionRules.VolumeLockedReason))
            .Add(new TextEditor("URL",
                    () => objs.Select(o => ((MediaObject)o).Url).ToList(),
                    v => SetPlain(objs, o => o, "Url",
                        string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Change URL"))
                { Placeholder = "https://… (instead of a file)" });
        var behaviour = media
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Autoplay", "AutoPlay"),
                MediaOptionRules.PlaybackLockedReason))
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Loop", "Loop"),
                MediaOptionRules.PlaybackLockedReason))
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Controls", "ShowControls"),
                MediaOptionRules.PlaybackLockedReason))
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Muted", "Muted"),
                MediaOptionRules.VolumeLockedReason))
            // What the controls bar looks like, and which parts it offers.
            .Add(MediaLock<ChoiceEditor>(objs,
                new ChoiceEditor("Controls style",
                    ChoiceEditor.EnumOptions<MediaControlsStyle>(c => c == MediaControlsStyle.Custom
                        ? "NortaRo bar (themed)"
                        : "Browser"),
                    () => objs.Select(o => (object?)((MediaObject)o).ControlsStyle).ToList(),
                    v => SetMediaControlsStyle(objs, (MediaControlsStyle)v!)),
                MediaOptionRules.ControlStyleLockedReason))
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Hide seek bar", "HideSeekBar"),
                MediaOptionRules.ControlPartsLockedReason))
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Hide volume", "HideVolume"),
                MediaOptionRules.ControlPartsLockedReason))
            .Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Hide speed", "HideSpeed"),
                MediaOptionRules.ControlPartsLockedReason));
        // The focal pair is added only when every selected object is a video, not just the first.
        if (isVideo && objs.All(o => o is VideoObject))
            behaviour.Add(FocalPair(objs));
        if (isVideo)
            behaviour.Add(MediaLock<BoolEditor>(objs,
                MediaBool(objs, "Hide full screen", "HideFullscreen"),
                MediaOptionRules.ControlPartsLockedReason));
        // The description summary names one video's own tracks, so it is shown only for a single
        // video.
        if (isVideo && objs.Count == 1 && objs[0] is VideoObject single)
        {
            // Audio description is set up in Options; here the picked video says which of
            // those treatments it already has.
            var has = new[]
            {
                single.DescriptionAudioAssetId is null ? null : "a described audio track",
                single.DescribedVideoAssetId is null ? null : "a described version",
            }.OfType<string>().ToArray();
            behaviour.Add(new HeadingEditor("Audio description", !single.HasAudioDescription
                ? "None. Add a described audio track or a described version from Options > Accessibility > Audio Description."
                : "Has " + string.Join(" and ", has) + "; learners turn it on with the AD button."));
        }
        // A soundtrack that plays only while the learner has audio description turned on.
        if (objs.All(o => o is AudioObject))
            behaviour.Add(new BoolEditor("Description",
                () => objs.Select(o => ((AudioObject)o).DescriptionOnly).ToList(),
                v => SetPlain(objs, o => o, "DescriptionOnly", v, "Audio Description Only"))
            {
                Text = "Audio description only (plays when the learner turns AD on)",
            });
    }

    /// <summary>
    /// The labelled group for choices bound to an answer: the answer's own label (its choice
    /// text), whether it is the correct one, and its state action. False if the selection is
    /// not one.
    /// </summary>
    private bool BuildAnswerChoice(IReadOnlyList<SlideObject> objs)
    {
        if (Slide is null) return false;
        var placements = objs.Select(o => NortaRo.Core.Interactions.ChoiceObjects.ChoiceOf(Slide, o)).ToList();
        // If any selected object is not placed as a choice, the whole selection falls back to its
        // own kind's block; a partial answer block is never shown.
        if (placements.Count == 0 || placements.Any(l => l is null)) return false;
        var pairs = placements.Select(l => l!.Value).ToList();
        var question = pairs[0].Question;
        var section = Section("Answer choice", "answer");
        section.Add(new HeadingEditor(
            pairs.Count == 1
                ? "Choice " + ChoiceLetters.For(question.Choices.IndexOf(pairs[0].Choice))
                : pairs.Count + " choices",
            "An answer of the question \"" + (question.Prompt.Length > 60
                ? question.Prompt[..60] + "…" : question.Prompt) + "\". "
            + "Its label is the choice text; add, remove and reorder choices in the Form View."));
        // The Correct checkbox is left out for surveys, and when the selected choices belong to
        // different questions, since the command is built against the first choice's question.
        if (!question.IsEffectiveSurvey && pairs.All(p => p.Question == question))
            section.Add(new BoolEditor("Correct",
                () => pairs.Select(p => p.Choice.IsCorrect).ToList(),
                v => Run(new CompositeCommand("Correct answer", pairs.Select(p =>
                    QuestionCommands.SetCorrect(question, p.Choice, v)).ToList())))
            {
                Text = "Correct answer",
                Hint = NortaRo.Core.Interactions.ChoiceObjects.IsMulti(question.QuestionType)
                    ? "Every checked answer must be picked." : "The one answer to pick; the others become incorrect.",
            });
        section.Add(ChoiceStatesAction(objs));
        return true;
    }

    private void BuildCheckbox(IReadOnlyList<SlideObject> objs)
    {
        // A checkbox bound to a question's answer gets the answer choice block instead.
        if (BuildAnswerChoice(objs)) return;
        Section("Checkbox", "checkbox")
            .Add(new BoolEditor("Checked",
                () => objs.Select(o => ((CheckboxObject)o).IsChecked).ToList(),
                v => SetPlain(objs, o => o, nameof(CheckboxObject.IsChecked), v))
            { Text = "Initially checked" })
            .Add(VariablePicker(objs, VariableType.True_False, "Bind Variable"))
            .Add(ChoiceStatesAction(objs));
    }

    private void BuildRadioButton(IReadOnlyList<SlideObject> objs)
    {
        // A radio bound to a question's answer gets the answer choice block instead; the
        // group stays for radios outside a question.
        if (BuildAnswerChoice(objs)) return;
        var radios = objs.Cast<RadioButtonObject>().ToList();
        // Without a slide there are no groups to offer, and the new group's name falls back to
        // "group1".
        var existing = Slide is null ? [] : ChoiceCommands.Groups(Slide);
        var nextName = Slide is not null ? ChoiceCommands.NewGroupName(Slide) : "group1";
        var section = Section("Radio button", "radio")
            .Add(new BoolEditor("Checked",
                () => radios.Select(o => o.IsChecked).ToList(),
                v => Run(ChoiceCommands.SetInitiallySelected(Slide, radios, v)))
            { Text = "Initially selected" });
        var choices = new List<ChoiceOption>();
        choices.AddRange(existing.Select(g => new ChoiceOption(g, g)));
        // The last option always offers a fresh group under the next free name, after all groups
        // already on the slide.
        choices.Add(new ChoiceOption("New group (" + nextName + ")", nextName));
        section.Add(new ChoiceEditor("Group", choices,
                () => radios.Select(o => (object?)o.GroupName).ToList(),
                v => Run(ChoiceCommands.SetGroup(Slide, radios, v as string ?? "group1"))))
            .Add(new TextEditor("Group name",
                () => radios.Select(o => o.GroupName).ToList(),
                v => Run(ChoiceCommands.SetGroup(Slide, radios, v))))
            .Add(new TextEditor("Value",
                    () => radios.Select(o => o.Value).ToList(),
                    v => SetPlain(objs, o => o, nameof(RadioButtonObject.Value),
                        string.IsNullOrWhiteSpace(v) ? null : v.Trim(), "Change Radio Value"))
                { Placeholder = "Same value = same choice (e.g. desktop and mobile copies)" });
        section.Add(VariablePicker(objs, VariableType.True_False, "Bind Variable"))
            .Add(ChoiceStatesAction(objs));
    }

    private void BuildTextEntry(IReadOnlyList<SlideObject> objs) => Section("Text entry", "entry")
        .Add(new TextEditor("Placeholder",
            () => objs.Select(o => ((TextEntryObject)o).Placeholder).ToList(),
            v => SetPlain(objs, o => o, nameof(TextEntryObject.Placeholder), v)))
        .Add(VariablePicker(objs, VariableType.Text, "Bind Variable"))
        .Add(new BoolEditor("Multi-line",
            () => objs.Select(o => ((TextEntryObject)o).Multiline).ToList(),
            v => SetPlain(objs, o => o, nameof(TextEntryObject.Multiline), v))
        { Icon = "Icon.Wrap", Hint = "A text area where the learner can type several lines; off: a single-line box." });

    private void BuildSlider(IReadOnlyList<SlideObject> objs) => Section("Slider", "slider")
        .Add(new PairEditor("Range",
            "Min", SliderNum(objs, "Min", nameof(SliderObject.Minimum)),
            "Max", SliderNum(objs, "Max", nameof(SliderObject.Maximum))))
        .Add(new PairEditor("Value",
            "Start", SliderNum(objs, "Start", nameof(SliderObject.Value)),
            "Step", SliderNum(objs, "Step", nameof(SliderObject.Step))))
        .Add(VariablePicker(objs, VariableType.Number, "Bind Variable"));

    /// <summary>
    /// A plain double property as a scrubbable slider, honouring a per-state override: on an
    /// image selection of one state's objects, dragging edits that state's own value (its hint
    /// names the state), otherwise it is the shared base.
    /// Non-image kinds keep the plain editor. <paramref name="scale"/> maps the property to the
    /// shown value (100 for a value stored 0-1 but shown 0-100%).
    /// </summary>
    private NumberEditor PlainSlider(IReadOnlyList<SlideObject> objs, string label, string prop,
        double min, double max, double step, string description, double scale = 1)
    {
        // The property is looked up on the first object's type and read from every object, so all
        // selected objects must share that property.
        var info = objs[0].GetType().GetProperty(prop);
        // Only properties that PictureLook owns, on an all-image selection, go through the
        // per-state path; any other mix of kinds writes the plain property on every object.
        if (!PictureLook.Owns(prop) || !objs.All(o => o is ImageObject))
            return new NumberEditor(label,
                () => objs.Select(o => (double)info!.GetValue(o)! * scale).ToList(),
                v =>
                {
                    // The shown value is divided back by scale before storing: with scale 100, a
                    // drag to 40 stores 0.4.
                    SetPlain(objs, o => o, prop, v / scale, description);
                })
            {
                // The shared value of a per-state object is the property's fallback.
                Hint = objs.Count == 1 && StateFor(objs[0]) is not null ? "Shared by all states" : null,
                Unit = scale == 100 ? "%" : null,
                Minimum = min,
                Maximum = max,
                Step = step,
                Decimals = 0,
                Slider = true,
                EndGesture = () => _doc.Undo.SealMerge(),
            };
        var imgs = objs.Cast<ImageObject>().ToList();
        return new NumberEditor(label,
            () => imgs.Select(o => (double)info!.GetValue(o)! * scale).ToList(),
            v => Run(new CompositeCommand(description, StateLook.SetPicture(imgs, o => StateFor(o) ?? StateNames.Normal, prop, v / scale, description))))
        {
            // A single state's edit writes that state's own value, so say which one is being
            // edited.
            Hint = imgs.Count == 1 && StateFor(imgs[0]) is string state ? state + " state's own value" : null,
            Unit = scale == 100 ? "%" : null,
            Minimum = min,
            Maximum = max,
            Step = step,
            Decimals = 0,
            Slider = true,
            EndGesture = () => _doc.Undo.SealMerge(),
        };
    }

    /// <summary>The picked video's own poster, then a frame of its video asset. Null when
    /// there is neither.</summary>
    private ImageSource? VideoThumbnail(VideoObject video)
    {
        // A poster that can't be loaded falls through to a frame of the video asset rather than
        // returning null.
        if (video.PosterAssetId is { } posterId && AssetThumbnail(posterId) is { } poster)
            return poster;
        // Only an asset of kind Video gives a frame; a missing or different asset gives no
        // thumbnail.
        if (video.AssetId is null || Project.FindAsset(video.AssetId) is not { Kind: AssetKind.Video } asset)
            return null;
        // Refresh is passed so the panel can be redrawn when a thumbnail that isn't ready yet
        // arrives.
        return Services.Media.MediaThumbnails.Shared.TryGet(_doc.Document.Assets.GetFilePath(asset),
            Refresh);
    }

    private ImageSource? AssetThumbnail(string? assetId)
    {
        // Only image assets get a thumbnail; other kinds and unknown ids give null.
        if (assetId is not null && Project.FindAsset(assetId) is { Kind: AssetKind.Image } asset)
        {
            try
            {
                return ThumbnailCache.Get(_doc.Document.Assets.GetFilePath(asset));
            }
            catch (Exception ex) when (ex is IOException or ArgumentException)
            {
                return null;
            }
        }
        return null;
    }

    /// <summary>
    /// Disables the editor while any selected media object gives a reason it can't be edited;
    /// the first such reason is shown.
    /// </summary>
    private static T MediaLock<T>(IReadOnlyList<SlideObject> objs, T editor,
        Func<MediaObject, string?> reason) where T : PropertyEditor
    {
        // Only media objects are asked, and the first non-null reason wins; a selection with no
        // reason leaves the editor enabled.
        editor.DisabledProbe = () => objs.OfType<MediaObject>().Select(reason).FirstOrDefault(r => r is not null);
        return editor;
    }

    /// <summary>One command for the whole selection: every media object whose style may be
    /// edited (the lock's own rule) takes the choice, and switching to the browser's controls
    /// turns them on.</summary>
    private void SetMediaControlsStyle(IReadOnlyList<SlideObject> objs, MediaControlsStyle value)
    {
        // Collects every change first and runs them as one command, so a single undo reverts the
        // style and any controls it turned on, for every object at once. Nothing runs when no
        // object changes.
        var commands = new List<IModelCommand>();
        // Objects the lock rule refuses are skipped, so a mixed selection changes only the
        // editable ones, matching the editor's disabled probe.
        foreach (var media in objs.OfType<MediaObject>().Where(MediaOptionRules.CanEditControlStyle))
        {
            if (media.ControlsStyle != value)
                commands.Add(SetPropertyCommand.Create(media, nameof(MediaObject.ControlsStyle), value, "Controls Style"));
            // Browser controls are only seen when ShowControls is on, so choosing that style also
            // sets it; choosing the themed bar never turns ShowControls off.
            if (value == MediaControlsStyle.Browser && !media.ShowControls)
                commands.Add(SetPropertyCommand.Create(media, nameof(MediaObject.ShowControls), true, "Controls Style"));
        }
        if (commands.Count > 0)
            Run(commands.Count == 1 ? commands[0] : new CompositeCommand("Controls Style", commands));
    }
}
