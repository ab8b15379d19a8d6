using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Player;

/// <summary>In courses published to the web folder and played in headless Chromium: a 3D model's clip played
/// "When clicked", and an object that goes back to its own state after a press or a hover.</summary>
public sealed class PressClipPlayerTests : IDisposable
{
    /// <summary>
    /// Each test instance works in its own temp folder, and Dispose removes it recursively.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("nortaro-pressclip-").FullName;

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    private const string Helpers = """
        var el = function (id) { return d().querySelector('[data-id="' + id + '"]'); };
        function read() { return new Promise(function (r) { var x = new XMLHttpRequest(); x.open('GET', 'index.html'); x.onloadend = r; x.send(); }); }
        function until(test, n) { n = n == null ? 3000 : n; return test() || n <= 0 ? Promise.resolve() : read().then(function () { return until(test, n - 1); }); }
        """;

    private string Play(Project project, string scenario, string? server = null) =>
        PlayerBrowser.Run(PlayerBrowser.Publish(project, _dir), Helpers + scenario, budgetMs: 20_000, server: server);

    [Fact]
    public void A_click_on_a_3d_model_plays_its_when_clicked_clip_from_the_start()
    {
        var project = Project.CreateNew("Clip on click");
        var store = new FileAssetStore(Path.Combine(_dir, "assets-Web"));
        var cube = store.Import(new MemoryStream(NortaRo.Core.Models3D.SampleModels.Create("animatedCube")), "cube.glb");
        project.Assets.Add(cube);
        // With OnRequest playback the Bounce clip stays idle until the model is clicked.
        var model = new Model3DObject { Name = "Model", AssetId = cube.Id, X = 20, Y = 20, Width = 400, Height = 300, AnimationClip = "Bounce", ClipPlayback = ModelClipPlayback.OnRequest };
        project.Scenes[0].Slides[0].BaseLayer.Objects.Add(model);

        using var server = new RenderPlayerTests.StaticServer(Path.Combine(_dir, "Web"));
        // Headless Chromium runs no animation frames here, so the scenario moves the clip's mixer on itself.
        var log = Play(project, $$"""
            var m = function () { return w().NortaRoPlayer.state.objects['{{model.Id}}']._model3d.action; };
            return until(function () { var o = w().NortaRoPlayer.state.objects['{{model.Id}}']; return o._model3d && o._model3d.action; }).then(function () {
              var canvas = el('{{model.Id}}').querySelector('canvas');
              log('before: ' + m().isRunning());
              canvas.click();
              m().getMixer().update(0.5);
              log('clicked: ' + m().isRunning() + ' ' + m().time);
              canvas.click();
              log('again: ' + m().isRunning() + ' ' + m().time);
            });
            """, server.Address);

        Assert.Contains("before: false", log);
        Assert.Contains("clicked: true 0.5", log);
        Assert.Contains("again: true 0", log);
    }

    [Fact]
    public void A_pressed_or_hovered_object_goes_back_to_the_state_it_was_in()
    {
        var project = Project.CreateNew("Press");
        var layer = project.Scenes[0].Slides[0].BaseLayer;
        // Card starts in Back. Hover does not replace Back, but Down does, and releasing returns
        // to Back rather than Hover.
        var card = new ShapeObject { Name = "Card", X = 100, Y = 100, Width = 120, Height = 80, InitialState = "Back" };
        var box = new ShapeObject { Name = "Box", X = 300, Y = 100, Width = 120, Height = 80 };
        foreach (var o in new[] { card, box })
        {
            foreach (var s in new[] { "Hover", "Down", "Back" }) o.States.Add(new ObjectState { Name = s });
            layer.Objects.Add(o);
        }
        // Picked starts in Selected, so hovering shows Selected Hover and leaving goes back to
        // Selected.
        var picked = new ShapeObject { Name = "Picked", X = 500, Y = 100, Width = 120, Height = 80, InitialState = "Selected" };
        // Toggle has a Selected state, so each click flips it between Selected and Normal. The
        // click trigger still counts both presses.
        var toggle = new ShapeObject { Name = "Toggle", X = 700, Y = 100, Width = 120, Height = 80 };
        foreach (var s in new[] { "Selected", "Selected Hover" }) picked.States.Add(new ObjectState { Name = s });
        foreach (var s in new[] { "Down", "Selected" }) toggle.States.Add(new ObjectState { Name = s });
        layer.Objects.Add(picked);
        layer.Objects.Add(toggle);
        project.Variables.Add(new Variable { Name = "presses", Type = VariableType.Number, DefaultValue = VarValue.FromNumber(0) });
        layer.Triggers.Add(Trigger.Create(new AdjustVariableAction { VariableName = "presses", Operation = VariableOperation.Add, Value = ValueOperand.Literal(VarValue.FromNumber(1)) }, new ClickEvent { ObjectId = toggle.Id }));

        var log = Play(project, $$"""
            var state = function (id) { return w().NortaRoPlayer.state.states[id]; };
            var go = function (id, type) { if (type === 'click') el(id).click(); else el(id).dispatchEvent(new (w().MouseEvent)(type)); return state(id); };
            var steps = function (id) { return [state(id), go(id, 'mouseenter'), go(id, 'mousedown'), go(id, 'mouseup'), go(id, 'mouseleave')].join(' '); };
            log('card: ' + steps('{{card.Id}}'));
            log('box: ' + steps('{{box.Id}}'));
            log('picked: ' + [go('{{picked.Id}}', 'mouseenter'), go('{{picked.Id}}', 'mouseleave')].join(' '));
            var press = function (id) { return ['mouseenter', 'mousedown', 'mouseup', 'click', 'mouseleave'].map(function (t) { return go(id, t); }).pop(); };
            log('toggle: ' + press('{{toggle.Id}}') + ' ' + press('{{toggle.Id}}') + ' ' + w().NortaRoPlayer.getVar('presses'));
            """);

        Assert.Contains("card: Back Back Down Back Back", log);
        Assert.Contains("box: Normal Hover Down Hover Normal", log);
        Assert.Contains("picked: Selected Hover Selected", log);
        Assert.Contains("toggle: Selected Normal 2", log);
    }
}
