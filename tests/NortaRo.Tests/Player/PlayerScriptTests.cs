using NortaRo.Player;
using Xunit;

namespace NortaRo.Tests.Player;

public class PlayerScriptTests
{
    [Fact]
    public void The_player_is_assembled_from_its_parts_with_every_feature_part()
    {
        var parts = PlayerResources.ListScriptParts();
        var script = PlayerResources.BuildPlayerScript();

        Assert.Equal(["player.css", "player.js"], PlayerResources.ListFiles());
        // Every part that a feature names must be among the listed script parts.
        Assert.All(PlayerFeatures.All.SelectMany(f => f.Parts), p => Assert.Contains(p, parts));
        Assert.All(parts, p => Assert.Contains("/* ---- " + p + " ---- */", script));
        Assert.Contains("global.NortaRoPlayer = {", script);
        Assert.Contains("boot: boot", script);
        Assert.Contains(".cf-player", PlayerResources.ReadText(PlayerResources.PlayerCss));
    }

    [Fact]
    public void Each_feature_splits_into_a_module_that_imports_only_core_names()
    {
        foreach (var feature in PlayerFeatures.All)
        {
            var module = PlayerFeatures.BuildModuleScript(feature.Id);
            Assert.StartsWith("/* NortaRo web player - feature module '" + feature.Id + "'", module.Script);
            Assert.Contains("NortaRoPlayer._feature('" + feature.Id + "', function (cf) {", module.Script);
            // Each module has to import at least one register name. Every import must also be a
            // core name, so a module depends only on core.
            Assert.Contains(module.Imports, n => n.StartsWith("register", StringComparison.Ordinal));
            Assert.All(module.Imports, n => Assert.Contains(n, PlayerFeatures.CoreNames));
        }
    }

    [Fact]
    public void The_core_script_maps_feature_modules_and_refuses_exports_it_does_not_declare()
    {
        var files = new Dictionary<string, string> { ["chart"] = "modules/chart.js" };
        var imports = PlayerFeatures.BuildModuleScript("chart").Imports;

        // This builds a core with no inlined features, one mapped module file and the chart
        // module's imports. Chart is then loaded from its file rather than inlined; passing
        // ["chart"] inlines it instead.
        var core = PlayerFeatures.BuildCoreScript([], files, imports);

        Assert.Contains("FEATURE_FILES['chart'] = 'modules/chart.js';", core);
        Assert.Contains("CORE_EXPORTS = function () { return { ", core);
        Assert.DoesNotContain("/* ---- js/31-chart.js ---- */", core);
        Assert.Contains("/* ---- js/31-chart.js ---- */", PlayerFeatures.BuildCoreScript(["chart"]));
        // An import the core does not export throws InvalidOperationException. An unknown feature
        // id throws ArgumentException.
        Assert.Throws<InvalidOperationException>(() => PlayerFeatures.BuildCoreScript([], files, ["notDeclared"]));
        Assert.Throws<ArgumentException>(() => PlayerFeatures.BuildCoreScript(["nope"]));
    }
}
