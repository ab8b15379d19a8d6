using System.Text.Json.Nodes;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Player;

namespace NortaRo.Publish;

/// <summary>
/// One seam per object kind for the publish-side <c>project.json</c>: each contributor writes the section
/// its object kind owns.
/// </summary>
internal static class InteractionJson
{
    private static readonly IObjectJsonContributor[] s_all = new IObjectJsonContributor[] { new DialJson(), new TooltipJson() };

    /// <returns>True when a contributor owns this kind.</returns>
    public static bool Contribute(JsonObject j, SlideObject o)
    {
        var owned = false;
        foreach (var c in s_all)
        {
            // Every contributor writes for every object, whether or not it owns the kind, so the
            // tooltip section is added to objects of any kind.
            owned |= c.OwnsKind(o);
            c.Write(j, o);
        }

        return owned;
    }

    /// <summary>
    /// Rounds to three decimals to keep the JSON short; for example 12.34567 becomes 12.346.
    /// </summary>
    internal static double R(double v) => Math.Round(v, 3);

    internal static string Camel<T>(T value) where T : struct, Enum =>
        System.Text.Json.JsonNamingPolicy.CamelCase.ConvertName(value.ToString());

    private sealed class DialJson : IObjectJsonContributor
    {
        public bool OwnsKind(SlideObject o) => o is DialObject;

        public void Write(JsonObject j, SlideObject o)
        {
            if (o is not DialObject dial)
            {
                return;
            }

            // Each number is rounded, so the player sees the rounded range and step, not the exact
            // values held in the model.
            j["minimum"] = R(dial.Minimum);
            j["maximum"] = R(dial.Maximum);
            j["step"] = R(dial.Step);
            j["value"] = R(dial.Value);
            j["startAngle"] = R(dial.StartAngle);
            j["sweepAngle"] = R(dial.SweepAngle);
            j["trackColor"] = dial.TrackColor;
            j["valueColor"] = dial.ValueColor;

            // Written only where it differs from the default.
            if (!dial.ShowValue)
            {
                j["showValue"] = false;
            }

            // The key is left out entirely when no variable is bound.
            if (dial.VariableName is { } bindCode)
            {
                j["variableName"] = bindCode;
            }
        }
    }

    private sealed class TooltipJson : IObjectJsonContributor
    {
        /// <summary>
        /// Tooltips belong to every kind, so this contributor claims none and never makes
        /// Contribute return true.
        /// </summary>
        public bool OwnsKind(SlideObject o) => false;

        // Written as an object with text, placement and delay; objects without tooltip text emit nothing.
        public void Write(JsonObject j, SlideObject o)
        {
            if (o.Tooltip is not { HasText: true } tip)
            {
                return;
            }

            j["tooltip"] = new JsonObject
            {
                ["text"] = tip.Text,
                ["placement"] = InteractionJson.Camel(tip.Placement),
                ["delay"] = tip.EffectiveDelayMs
            };
        }
    }
}
