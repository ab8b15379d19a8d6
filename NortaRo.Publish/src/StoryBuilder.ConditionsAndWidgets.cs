/*
 * Turns authoring-model trigger conditions, value operands and widget objects into
 * System.Text.Json node trees for the published story, and attaches readable trace text to
 * triggers. BuildCondition switches on the concrete condition type, writing a "type" discriminator
 * and "logic" for each known case, then adds group open/close counts; comparison operands pass
 * through Operand. The widget writers put a nested settings object on the caller's node and place
 * any bound variable name at the node's top level. Many optional fields are written only when set,
 * so a reader has to treat a missing key as the default.
 */
using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Publish;

/// <summary>
/// Builds the prepared story model from an authoring project.
/// </summary>
public sealed partial class StoryBuilder
{
    /// <summary>
    /// Returns a new object for one condition; a condition subtype not listed here throws
    /// NotSupportedException instead of being skipped.
    /// </summary>
    public static JsonObject BuildCondition(TriggerCondition c)
    {
        var j = new JsonObject();

        switch (c)
        {
            case VariableCondition v:
                j["type"] = "variable";
                j["logic"] = E(v.Logic);
                j["variableName"] = v.VariableName;
                j["operator"] = E(v.Operator);
                // Comparison operands may reference variables, so operands are
                // written as value-or-variable objects.
                j["value"] = Operand(v.Value);
                // Second operand for `In range`.
                if (v.Value2 is { } value2)
                {
                    j["value2"] = Operand(value2);
                }
                // Only a set case-sensitive flag is written.
                if (v.MatchCase)
                {
                    j["matchCase"] = true;
                }
                // List part / index are optional fields, written only when set.
                if (v.Part != ListPart.Whole)
                {
                    j["part"] = E(v.Part);
                }
                if (v.Index is { } index)
                {
                    j["index"] = Operand(index);
                }
                break;

            case ObjectStateCondition o:
                j["type"] = "objectState";
                j["logic"] = E(o.Logic);
                j["objectId"] = o.ObjectId;
                j["stateName"] = o.StateName;
                j["negate"] = o.Negate;
                break;

            case SlideVisitedCondition s:
                j["type"] = "slideVisited";
                j["logic"] = E(s.Logic);
                j["slideId"] = s.SlideId;
                j["negate"] = s.Negate;
                break;

            case SceneVisitedCondition sc:
                j["type"] = "sceneVisited";
                j["logic"] = E(sc.Logic);
                j["sceneId"] = sc.SceneId;
                j["negate"] = sc.Negate;
                break;

            case AttemptsCondition at:
                j["type"] = "attempts";
                j["logic"] = E(at.Logic);
                // `objectId` is optional; absent for a whole-slide Attempts count.
                Set(j, "objectId", at.ObjectId);
                j["operator"] = E(at.Operator);
                j["count"] = R(at.Count);
                break;

            case BreakpointCondition bp:
                j["type"] = "breakpoint";
                j["logic"] = E(bp.Logic);
                j["breakpoint"] = E(bp.Breakpoint);
                j["negate"] = bp.Negate;
                break;

            case TimeOnSlideCondition tm:
                j["type"] = "timeOnSlide";
                j["logic"] = E(tm.Logic);
                j["operator"] = E(tm.Operator);
                // Negative durations are clamped, so a Seconds of -3 is written as 0.
                j["seconds"] = R(Math.Max(0, tm.Seconds));
                break;

            default:
                throw new NotSupportedException($"Trigger condition '{c.GetType().Name}' is not supported by the publisher.");
        }

        // Group counts are written only when positive, so zero or negative counts leave no "open"
        // or "close" key.
        if (c.OpenGroups > 0)
        {
            j["open"] = c.OpenGroups;
        }

        if (c.CloseGroups > 0)
        {
            j["close"] = c.CloseGroups;
        }

        return j;
    }


    // A non-blank string is returned as-is; a null or whitespace-only value
    // becomes null.
    static string? Blank(string? s) => string.IsNullOrWhiteSpace(s) ? null : s;


    /// <summary>
    /// Operand kinds are checked in a fixed order: random, then expression, then variable name,
    /// then literal. An operand with IsRandom set and an Expression present writes only randomMin
    /// and randomMax, and its expression is dropped.
    /// </summary>
    static JsonObject Operand(ValueOperand o) => o.IsRandom
        ? new JsonObject { ["randomMin"] = R(o.RandomMin), ["randomMax"] = R(o.RandomMax) }
        : o.Expression is not null
            ? new JsonObject { ["expr"] = o.Expression }
            : o.VariableName is not null
                ? new JsonObject { ["var"] = o.VariableName }
                : new JsonObject { ["value"] = VarJson(o.LiteralValue) };


    /// <summary>
    /// Wraps each id as a JSON string value in a new array and keeps the input order.
    /// </summary>
    static JsonArray Ids(IEnumerable<string> ids) => new([.. ids.Select(i => (JsonNode)JsonValue.Create(i)!)]);


    /// <summary>
    /// Changes the trigger object passed in and returns that same instance, so the result can be
    /// chained. The "trace" key is replaced if it already exists.
    /// </summary>
    public static JsonObject WithTraceText(JsonObject trigger, Trigger t, Project project)
    {
        var trace = new JsonObject
        {
            ["text"] = TriggerDescriber.Describe(t, project),
            ["when"] = TriggerDescriber.DescribeEvent(t.Event, project),
            ["act"] = TriggerDescriber.DescribeAction(t.Action, project),
            ["conds"] = new JsonArray(t.Conditions.Select(c => (JsonNode?)JsonValue.Create(TriggerDescriber.DescribeCondition(c, project))).ToArray())
        };

        // Else text is written only when the trigger has at least one condition. A trigger that
        // has else actions but no conditions gets no "els" key. Two else actions described as "A"
        // and "B" become "A, then B".
        if (t.Conditions.Count > 0 && t.ElseActions.Count > 0)
        {
            trace["els"] = string.Join(", then ", t.ElseActions.Select(a => TriggerDescriber.DescribeAction(a, project)));
        }

        // Else-if descriptions follow the same rule and are only written when conditions exist.
        if (t.Conditions.Count > 0 && t.ElseIfs.Count > 0)
        {
            trace["elifs"] = new JsonArray(t.ElseIfs.Select(b => (JsonNode?)JsonValue.Create(TriggerDescriber.DescribeElseIf(b, project))).ToArray());
        }

        trigger["trace"] = trace;
        return trigger;
    }


    static void WriteTimer(JsonObject j, TimerObject t)
    {
        j["timer"] = new JsonObject
        {
            ["mode"] = E(t.Mode),
            ["display"] = E(t.Display),
            ["format"] = E(t.Format),
            ["duration"] = R(t.Duration),
            ["autoStart"] = t.AutoStart,
            ["trackColor"] = t.TrackColor,
            ["valueColor"] = t.ValueColor,
        };

        // An empty string counts as unset here, the same as null. The bound variable goes on the
        // outer node, not inside "timer".
        if (t.VariableName is { Length: > 0 } vName)
        {
            j["variableName"] = vName;
        }

        // Unlike variableName, the run variable is stored inside the nested "timer" object created
        // above.
        if (t.RunVariableName is { Length: > 0 } rName)
        {
            j["timer"]!["runVariable"] = rName;
        }
    }

    static void WriteProgress(JsonObject j, ProgressObject p)
    {
        j["meter"] = new JsonObject
        {
            ["shape"] = E(p.Shape),
            ["label"] = E(p.Label),
            ["minimum"] = R(p.Minimum),
            ["maximum"] = R(p.Maximum),
            ["value"] = R(p.Value),
            ["thickness"] = R(p.Thickness),
            ["trackColor"] = p.TrackColor,
            ["valueColor"] = p.ValueColor
        };

        // An empty or null name leaves the meter unbound, and no variableName key is written.
        if (p.VariableName is { Length: > 0 } variableName)
        {
            j["variableName"] = variableName;
        }
    }

    static void WriteDropdown(JsonObject j, DropdownObject d)
    {
        var node = new JsonObject
        {
            ["items"] = new JsonArray([.. d.Items.Select(x => (JsonNode?)JsonValue.Create(x))]),
            ["selected"] = d.StartIndex,
            ["writes"] = E(d.Writes),
            ["fontSize"] = R(d.FontSize)
        };

        // The placeholder is written whenever it is non-null, even if it is empty. The variable
        // name below also has to be non-empty.
        if (d.Placeholder is { } placeholder)
        {
            node["placeholder"] = placeholder;
        }

        j["dropdown"] = node;

        if (d.VariableName is { Length: > 0 } variableName)
        {
            j["variableName"] = variableName;
        }
    }

    /// <summary>
    /// Looks up the key role + ":" + id. For example, role "title" with id "s1" looks up
    /// "title:s1". A missing key returns null.
    /// </summary>
    static string? lc(string role, string id, IReadOnlyDictionary<string, string> parts)
    {
        return parts.TryGetValue(role + ":" + id, out var value) ? value : null;
    }

    static string? ld(string role, string id, IReadOnlyDictionary<string, string> parts)
    {
        return parts.TryGetValue(role + ":" + id, out var value) ? value : null;
    }

    /// <summary>
    /// Returns true if any slide's resolved player features meet the predicate. A slide without its
    /// own options falls back to SlidePlayerOptions.Default, resolved against the project player. A
    /// project with no slides gives false.
    /// </summary>
    private bool Any(Func<EffectivePlayerFeatures, bool> f) => _project.AllSlides().Any(s => f((s.PlayerOptions ?? SlidePlayerOptions.Default).Resolve(_project.Player)));

    /// <summary>
    /// Maps a layer target to a key. A null target means the owning layer, and a target equal to
    /// the slide's own id means its base layer. Any other value is returned unchanged.
    /// </summary>
    static string? LayerKey(string? target, Layer owner, Slide slide)
    {
        if (target is null)
        {
            return owner.Id;
        }
        if (target == slide.Id)
        {
            return slide.BaseLayer.Id;
        }
        return target;
    }
}
