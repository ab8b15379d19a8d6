using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>Keys the player audit found unread, published to the web folder and played in headless Chromium.</summary>
public sealed class AuditPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder to publish into, and Dispose deletes it
    /// with everything inside.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-audit-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public void A_layer_keeps_its_dim_setting_stays_on_top_and_takes_its_name_and_description_from_its_objects()
    {
        var project = Project.CreateNew("Audit test");
        var slide = project.Scenes[0].Slides[0];
        var popup = slide.CreateLayer("Popup");
        popup.Presentation = LayerPresentation.Dialog;
        // Dimming is turned off and the layer is put on top, so its backdrop is transparent and
        // its z-index is set.
        popup.DimBackground = false;
        popup.TopMost = true;
        var heading = new TextBoxObject { Name = "Heading", X = 100, Y = 100, Width = 400, Height = 40, Text = RichText.FromPlain("Safety first", 24) };
        var body = new TextBoxObject { Name = "Body", X = 100, Y = 160, Width = 400, Height = 80, Text = RichText.FromPlain("Wear gloves.", 18) };
        popup.Objects.Add(heading);
        popup.Objects.Add(body);
        // The dialog takes its accessible name from the heading and its description from the body,
        // by object id.
        popup.LabeledById = heading.Id;
        popup.DescribedById = body.Id;
        slide.Layers.Add(popup);
        // This second dialog keeps the default settings and shows the dim backdrop and stacking a
        // layer has without them.
        var plain = slide.CreateLayer("Dimmed");
        plain.Presentation = LayerPresentation.Dialog;
        slide.Layers.Add(plain);

        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), $$"""
              var le = d().querySelector('[data-layer-id="{{popup.Id}}"]'), other = d().querySelector('[data-layer-id="{{plain.Id}}"]');
              var text = function (attr) { var e = d().getElementById(le.getAttribute(attr)); return e ? e.textContent : 'none'; };
              log('popup: ' + w().getComputedStyle(le).backgroundColor + ' z ' + w().getComputedStyle(le).zIndex + ' ' + le.getAttribute('role'));
              log('named: ' + text('aria-labelledby') + ' / ' + text('aria-describedby'));
              log('dimmed: ' + w().getComputedStyle(other).backgroundColor + ' z ' + w().getComputedStyle(other).zIndex);
            """);

        Assert.Contains("popup: rgba(0, 0, 0, 0) z 1 dialog", log);
        Assert.Contains("named: Safety first / Wear gloves.", log);
        // The default dim is black at 0.4 alpha, and a layer that isn't TopMost leaves z-index at
        // auto.
        Assert.Contains("dimmed: rgba(0, 0, 0, 0.4) z auto", log);
    }

    [Fact]
    public void The_360_view_controls_and_a_media_control_bar_use_the_course_labels()
    {
        var project = Project.CreateNew("Audit test");
        var slide = project.Scenes[0].Slides[0];
        // Only some labels are overridden. The rest fall back to the built-in English words, as
        // the expected line shows.
        project.Player.Labels["lookLeft"] = "Nach links";
        project.Player.Labels["zoomIn"] = "Vergrößern";
        project.Player.Labels["play"] = "Abspielen";
        project.Player.Labels["playbackSpeed"] = "Tempo";
        slide.BaseLayer.Objects.Add(new PanoramaObject { Name = "Pano", X = 20, Y = 20, Width = 400, Height = 300 });
        // Custom controls make the player draw its own bar, where .cf-media-play and
        // .cf-media-speed live.
        slide.BaseLayer.Objects.Add(new VideoObject { Name = "Clip", X = 450, Y = 20, Width = 400, Height = 300, ControlsStyle = MediaControlsStyle.Custom, AutoPlay = false });

        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), """
              var labels = Array.prototype.map.call(d().querySelectorAll('.cf-view360-controls button'), function (b) { return b.getAttribute('aria-label'); });
              log('view: ' + labels.join(', '));
              log('media: ' + d().querySelector('.cf-media-play').textContent + ' / ' + d().querySelector('.cf-media-speed').getAttribute('aria-label'));
            """);

        Assert.Contains("view: Nach links, Look right, Look up, Look down, Vergrößern, Zoom out", log);
        Assert.Contains("media: Abspielen / Tempo", log);
    }
    [Fact]
    public void A_condition_on_an_object_state_matches_the_state_name_whatever_its_case()
    {
        var project = Project.CreateNew("Audit test");
        var slide = project.Scenes[0].Slides[0];
        project.Variables.Add(new Variable { Name = "seen", Type = VariableType.Text, DefaultValue = VarValue.FromText("") });
        // The state is named "Selected" here but "selected" in the condition, so the match only
        // works if case is ignored.
        var box = new ShapeObject { Name = "Box", X = 100, Y = 100, Width = 120, Height = 100, Fill = "#3366CC", InitialState = "Selected" };
        slide.BaseLayer.Objects.Add(box);
        slide.BaseLayer.Triggers.Add(Trigger.Create(
            new AdjustVariableAction { VariableName = "seen", Operation = VariableOperation.Assign, Value = ValueOperand.Literal(VarValue.FromText("selected")) },
            new TimelineStartsEvent(), new ObjectStateCondition { ObjectId = box.Id, StateName = "selected" }));

        // The wait gives the timeline-start trigger time to run before the variable is read.
        var log = PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), """
              return after(300, function () { log('seen: ' + w().NortaRoPlayer.getVar('seen')); });
            """);

        Assert.Contains("seen: selected", log);
    }
}
