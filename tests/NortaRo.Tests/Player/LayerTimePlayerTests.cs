using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>A layer's own time in the web player: the seekbar over an open layer that seeks, and the base objects
/// hidden while a layer runs past the base layer's length, published to the web folder and played in headless Chromium.</summary>
public sealed class LayerTimePlayerTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-layertime-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    /// <summary>
    /// An object counts as hidden either through its computed visibility or through the cf-anim-off
    /// class.
    /// </summary>
    private const string Helpers = """
        var el = function (id) { return d().querySelector('[data-id="' + id + '"]'); };
        var hidden = function (id) { return w().getComputedStyle(el(id)).visibility === 'hidden' || el(id).classList.contains('cf-anim-off'); };
        """;

    private string Play(Project project, string scenario) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: 20_000);

    [Fact]
    public void The_seekbar_scrubs_an_open_layer_that_seeks_and_a_dialog_leaves_it_on_the_base()
    {
        var project = Project.CreateNew("Layer seekbar");
        project.Player.ShowSeekbar = true;
        project.Player.AllowSeeking = true;
        // This is off so the seekbar may jump to 16 s of the layer even though that time has not
        // been played.
        project.Player.SeekViewedOnly = false;
        var slide = project.Scenes[0].Slides[0];
        // The base runs 5 s and the layer 20 s, and Late starts at 15 s. It can only show after a
        // seek on the layer's own timeline.
        slide.BaseLayer.Duration = 5;
        var scrub = new Layer { Name = "Scrub", Duration = 20 };
        var late = new ShapeObject { Name = "Late", X = 100, Y = 100, Width = 100, Height = 100, Fill = "#3366cc" };
        late.Timeline.Start = 15;
        scrub.Objects.Add(late);
        var close = LightboxTextFitAndCaptionPlayerTests.Button(scrub, "Close", 300);
        scrub.Triggers.Add(Trigger.Create(new HideLayerAction(), new ClickEvent { ObjectId = close.Id }));
        // A dialog layer must leave the seekbar on the base layer, so the max falls back to 5 and
        // not to the dialog's 8.
        var dialog = new Layer { Name = "Dialog", Duration = 8, Presentation = LayerPresentation.Dialog };
        slide.Layers.Add(scrub);
        slide.Layers.Add(dialog);
        var open = LightboxTextFitAndCaptionPlayerTests.Button(slide.BaseLayer, "Open", 40);
        var ask = LightboxTextFitAndCaptionPlayerTests.Button(slide.BaseLayer, "Ask", 160);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = scrub.Id }, new ClickEvent { ObjectId = open.Id }));
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = dialog.Id }, new ClickEvent { ObjectId = ask.Id }));

        var log = Play(project, $$"""
            var seek = d().querySelector('.cf-seekbar');
            el('{{open.Id}}').click();
            return after(300, function () {
              log('layer: ' + seek.max + ' late hidden: ' + hidden('{{late.Id}}'));
              seek.value = '16'; seek.dispatchEvent(new Event('change'));
            }).then(function () { return after(300, function () {
              log('scrubbed: ' + Math.round(+seek.value) + ' late hidden: ' + hidden('{{late.Id}}') + ' layer open: ' + !d().querySelector('[data-layer-id="{{scrub.Id}}"]').hidden);
              el('{{close.Id}}').click();
              el('{{ask.Id}}').click();
            }); }).then(function () { return after(300, function () { log('dialog: ' + seek.max); }); });
            """);

        Assert.Contains("layer: 20 late hidden: true", log);
        // Seeking must not close the layer it scrubs.
        Assert.Contains("scrubbed: 16 late hidden: false layer open: true", log);
        Assert.Contains("dialog: 5", log);
    }

    [Fact]
    public void A_layer_past_the_base_layers_length_hides_the_base_objects_until_it_ends_or_is_hidden()
    {
        var project = Project.CreateNew("Extended time");
        var slide = project.Scenes[0].Slides[0];
        // With the base at 2 s and the layer at 5 s, the box should be hidden only from 2 s to 5 s
        // of the layer.
        slide.BaseLayer.Duration = 2;
        var box = new ShapeObject { Name = "Box", X = 100, Y = 100, Width = 100, Height = 100, Fill = "#3366cc" };
        slide.BaseLayer.Objects.Add(box);
        var open = LightboxTextFitAndCaptionPlayerTests.Button(slide.BaseLayer, "Open", 40);
        var longer = new Layer { Name = "Longer", Duration = 5, HideBaseDuringExtendedTime = true };
        var close = LightboxTextFitAndCaptionPlayerTests.Button(longer, "Close", 300);
        longer.Triggers.Add(Trigger.Create(new HideLayerAction(), new ClickEvent { ObjectId = close.Id }));
        slide.Layers.Add(longer);
        slide.BaseLayer.Triggers.Add(Trigger.Create(new ShowLayerAction { LayerId = longer.Id }, new ClickEvent { ObjectId = open.Id }));

        // Checks run at 1 s, 3 s and 5.5 s after opening, then 3 s into a second showing, then
        // right after Close, which must bring the box back before the layer ends.
        var log = Play(project, $$"""
            el('{{open.Id}}').click();
            return after(1000, function () { log('at 1s: ' + hidden('{{box.Id}}')); })
              .then(function () { return after(2000, function () { log('at 3s: ' + hidden('{{box.Id}}')); }); })
              .then(function () { return after(2500, function () { log('ended: ' + hidden('{{box.Id}}')); el('{{open.Id}}').click(); }); })
              .then(function () { return after(3000, function () { log('again at 3s: ' + hidden('{{box.Id}}')); el('{{close.Id}}').click(); }); })
              .then(function () { return after(100, function () { log('closed: ' + hidden('{{box.Id}}')); }); });
            """);

        Assert.Contains("at 1s: false", log);
        Assert.Contains("at 3s: true", log);
        Assert.Contains("ended: false", log);
        Assert.Contains("again at 3s: true", log);
        Assert.Contains("closed: false", log);
    }
}
