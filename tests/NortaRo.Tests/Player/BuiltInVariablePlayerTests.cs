using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>The frame's built-in variables (Core's BuiltInVariables) in a course published to the web folder and played
/// in headless Chromium: shown in a text box, set by a trigger, and followed when the learner changes the setting.</summary>
public sealed class BuiltInVariablePlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder to publish into, and Dispose deletes it
    /// with everything inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-builtins-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// Runs the lightbox test's helper script ahead of the scenario, with a 20 second budget.
    /// </summary>
    private string Play(Project project, string scenario) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), LightboxTextFitAndCaptionPlayerTests.Helpers + scenario, budgetMs: 20_000);

    [Fact]
    public void Frame_built_ins_show_in_text_follow_the_learner_and_a_trigger_sets_them()
    {
        var project = Project.CreateNew("Built-ins");
        // Both switches are needed, or the display panel and the volume control these steps drive
        // are not rendered.
        project.Player.ShowDisplayOptions = true;
        project.Player.ShowVolume = true;
        project.Variables.Add(new Variable { Name = "flips", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        var first = project.Scenes[0].Slides[0];
        // A second slide makes the first one half the scene: SlidesVisited is 1 and Progress is
        // 50.
        project.Scenes[0].Slides.Add(Slide.CreateFixed("Second"));
        var shows = new TextBoxObject
        {
            Name = "Shows", X = 40, Y = 40, Width = 900, Height = 40,
            Text = RichText.FromPlain("%Scene.SlidesVisited%|%Scene.Progress%|%Player.HighContrast%|%Player.TextSpacing%|%Player.Volume%|%Player.ZoomToFit%|%Learner.Status%|%DateTime.Weekday%", 16),
        };
        first.BaseLayer.Objects.Add(shows);
        var contrast = new ButtonObject { Name = "Contrast", X = 40, Y = 400, Width = 100, Height = 40 };
        first.BaseLayer.Objects.Add(contrast);
        first.BaseLayer.Triggers.Add(Trigger.Create(
            new AdjustVariableAction { VariableName = BuiltInVariables.PlayerHighContrast, Operation = VariableOperation.Assign, Value = ValueOperand.Literal(VarValue.FromBool(true)) },
            new ClickEvent { ObjectId = contrast.Id }));
        // Each change to either setting adds one to flips, whether a trigger or the learner caused
        // it.
        foreach (var name in new[] { BuiltInVariables.PlayerHighContrast, BuiltInVariables.PlayerTextSpacing })
            first.BaseLayer.Triggers.Add(Trigger.Create(
                new AdjustVariableAction { VariableName = "flips", Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) },
                new VariableChangeEvent { VariableName = name }));

        var log = Play(project, $$"""
            var state = function () { return el('{{shows.Id}}').textContent.trim() + ' flips ' + w().NortaRoPlayer.getVar('flips'); };
            log('start: ' + state() + ' today ' + (new Date().getDay() || 7));
            el('{{contrast.Id}}').click();
            log('contrast: ' + state() + ' ' + d().documentElement.getAttribute('data-cf-scheme') + ' ' + d().querySelector('.cf-display-scheme').value);
            var spacing = d().querySelector('.cf-panel-display input[data-cf-key="spacing"]');
            spacing.checked = true; spacing.dispatchEvent(new (w().Event)('change'));
            var vol = d().querySelector('.cf-volume');
            vol.value = '0.5'; vol.dispatchEvent(new (w().Event)('input'));
            log('learner: ' + state() + ' ' + (d().getElementById('cf-player') || d().querySelector('.cf-player')).classList.contains('cf-spacing'));
            w().localStorage.removeItem('cf-display');
            """);

        // Maps .NET's Sunday=0 week to Monday=1 through Sunday=7. Sunday gives (0+6)%7+1 = 7 and
        // Monday gives (1+6)%7+1 = 1, matching getDay() || 7 in the script.
        var today = ((int)DateTime.Now.DayOfWeek + 6) % 7 + 1;
        Assert.Contains($"start: 1|50|false|false|1|true|incomplete|{today} flips 0 today {today}", log);
        // The trigger's high contrast also moves the page's scheme attribute and the scheme picker
        // to hc.
        Assert.Contains("contrast: 1|50|true|false|1|true|incomplete|" + today + " flips 1 hc hc", log);
        // The learner's spacing checkbox counts as a second flip, and the slider's 0.5 shows as
        // Player.Volume.
        Assert.Contains("learner: 1|50|true|true|0.5|true|incomplete|" + today + " flips 2 true", log);
    }
    [Fact]
    public void Volume_and_mute_set_by_a_trigger_reach_the_slides_media()
    {
        var project = Project.CreateNew("Sound");
        var first = project.Scenes[0].Slides[0];
        var shows = new TextBoxObject { Name = "Shows", X = 40, Y = 40, Width = 300, Height = 40, Text = RichText.FromPlain("%Player.Muted%|%Player.Volume%", 16) };
        first.BaseLayer.Objects.Add(shows);
        first.BaseLayer.Objects.Add(new VideoObject { Name = "Video", X = 40, Y = 100, Width = 320, Height = 180, AutoPlay = false });
        var quiet = new ButtonObject { Name = "Quiet", X = 40, Y = 400, Width = 100, Height = 40 };
        var loud = new ButtonObject { Name = "Loud", X = 200, Y = 400, Width = 100, Height = 40 };
        first.BaseLayer.Objects.Add(quiet);
        first.BaseLayer.Objects.Add(loud);
        // Adds a trigger that assigns one built-in when the given button is clicked. Quiet gets
        // two triggers.
        var set = (string name, VarValue value, string id) => first.BaseLayer.Triggers.Add(Trigger.Create(
            new AdjustVariableAction { VariableName = name, Operation = VariableOperation.Assign, Value = ValueOperand.Literal(value) }, new ClickEvent { ObjectId = id }));
        set(BuiltInVariables.PlayerMuted, VarValue.FromBool(true), quiet.Id);
        set(BuiltInVariables.PlayerVolume, VarValue.FromNumber(0.3), quiet.Id);
        set(BuiltInVariables.PlayerMuted, VarValue.FromBool(false), loud.Id);

        var log = Play(project, $$"""
            var state = function () { var v = d().querySelector('video'); return el('{{shows.Id}}').textContent.trim() + ' ' + v.muted + ' ' + v.volume; };
            log('start: ' + state());
            el('{{quiet.Id}}').click();
            log('quiet: ' + state());
            el('{{loud.Id}}').click();
            log('loud: ' + state());
            """);

        Assert.Contains("start: false|1 false 1", log);
        Assert.Contains("quiet: true|0.3 true 0.3", log);
        // Unmuting leaves the volume at the 0.3 set earlier.
        Assert.Contains("loud: false|0.3 false 0.3", log);
    }
}
