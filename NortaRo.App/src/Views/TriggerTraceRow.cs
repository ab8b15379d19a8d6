/*
 * Turns a JSON trigger-trace payload into display rows, and derives each row's icon key, status
 * label and plain-English explanation from its result code and condition outcomes. Parse reads the
 * root object's "entries" array and its "last" count. Missing, malformed or wrongly shaped input
 * becomes empty strings, zeros or empty lists rather than an exception. The derived properties
 * read only values fixed at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.App.Views;

/// <summary>One row of the trigger trace.</summary>
public sealed record TriggerTraceRow(int Seq, int AtMs, string Slide, string TriggerId, string Result,
    int Depth, string Text, string When, string Action, string Else,
    IReadOnlyList<TriggerTraceCondition> Conditions) {
    /// <summary>The `elseIf` branch's text.</summary>
    public string ElseIf { get; init; } = string.Empty;

    /// <summary>The `wait` result's length in seconds.</summary>
    public double WaitSeconds { get; init; }

    /// <summary>
    /// Any unlisted result code, including "limit", falls through to the warning icon.
    /// </summary>
    public string IconKey => Result switch {
        "then" => "Icon.Check",
        "else" => "Icon.TraceElse",
        "elseIf" => "Icon.TraceElseIf",
        "wait" => "Icon.TriggerWait",
        "skip" => "Icon.TraceSkipped",
        "off" => "Icon.TraceOff",
        _ => "Icon.Warning",
    };

    /// <summary>
    /// WaitSeconds is shown with at most two decimals, so 1.5 reads "Waiting 1.5 s" and 2 reads
    /// "Waiting 2 s".
    /// </summary>
    public string Status => Result switch {
        "then" => "Ran",
        "else" => "Else ran",
        "elseIf" => "Else if ran",
        "wait" => $"Waiting {WaitSeconds:0.##} s",
        "skip" => "Not run",
        "off" => "Disabled",
        _ => "Stopped",
    };

    /// <summary>A plain-English account of why the trigger did (or didn't) run, built from the per-condition results.</summary>
    public string Why {
        get {
            // A disabled (own-setting or action-disabled) trigger has no conditions to speak of.
            if (Result == "off") {
                return "The trigger is disabled (its own setting or an Enable / disable trigger action).";
            }

            // A waiting trigger describes what comes next.
            if (Result == "wait") {
                return $"The rest of this trigger and the triggers after it on the same event run {WaitSeconds:0.##} s later (unless the slide is left).";
            }

            // The recursion guardrail refused a nested fire.
            if (Result == "limit") {
                return "Too many triggers ran inside one another (" + Action + " refused): check for a loop.";
            }

            // The conditions that failed.
            List<TriggerTraceCondition> failed = Conditions.Where(c => !c.Ok).ToList();
            // This runs after the off, wait and limit checks but before the result is examined, so
            // any other result with an empty condition list gives "No conditions."
            if (Conditions.Count == 0) {
                return "No conditions.";
            }

            if (Result == "then") {
                // A "then" row that still has failed conditions must have passed through an OR
                // grouping.
                return failed.Count == 0 ? "All conditions held." : "The conditions held (an OR branch was true).";
            }

            // For else, skip and other results, each failed condition is joined with "; ", plus
            // its current value in brackets when known. For example, a failed "x > 3" whose
            // current value is "2" reads "x > 3 is false (2)". If nothing failed, the result is an
            // empty string.
            return string.Join("; ", failed.Select(c => c.Text + " is false" + (c.Now.Length > 0 ? " (" + c.Now + ")" : "")));
        }
    }

    /// <summary>The message's payload → the total count and the rows.</summary>
    public static (int TotalCount, IReadOnlyList<TriggerTraceRow> Rows) Parse(string json) {
        if (string.IsNullOrWhiteSpace(json)) {
            return (0, Array.Empty<TriggerTraceRow>());
        }

        JsonNode? node;
        try {
            node = JsonNode.Parse(json);
        } catch (JsonException) {
            return (0, Array.Empty<TriggerTraceRow>());
        }

        if (node is not JsonObject root) {
            return (0, Array.Empty<TriggerTraceRow>());
        }

        List<TriggerTraceRow> rows = new();
        // A missing entries array counts as empty, and any element that is not a JSON object is
        // skipped.
        foreach (JsonObject e in (root["entries"] as JsonArray ?? new JsonArray()).OfType<JsonObject>()) {
            List<TriggerTraceCondition> conds = (e["conds"] as JsonArray ?? new JsonArray())
                .OfType<JsonObject>()
                .Select(c => new TriggerTraceCondition(
                    Str(c["text"]),
                    c["ok"]?.GetValueKind() == JsonValueKind.True,
                    Str(c["now"]),
                    Str(c["logic"]))).ToList();
            rows.Add(new TriggerTraceRow(Int(e["seq"]), Int(e["at"]), Str(e["slide"]), Str(e["id"]), Str(e["r"]), Int(e["d"]),
                Str(e["text"]), Str(e["when"]), Str(e["act"]), Str(e["els"]), conds) {
                ElseIf = Str(e["eli"]),
                WaitSeconds = e["s"] is JsonValue v && v.TryGetValue<double>(out double seconds) ? seconds : 0d,
            });
        }

        // The total comes from "last", not from the number of rows, so it can differ from the row
        // count.
        return (Int(root["last"]), rows);
    }

    /// <summary>
    /// A missing field becomes an empty string, so row text is never null.
    /// </summary>
    private static string Str(JsonNode? n) => n is JsonValue v && v.TryGetValue<string>(out string? s) ? s! : string.Empty;
    /// <summary>
    /// Numbers are read as double and cast to int, which truncates toward zero, so 3.9 becomes 3.
    /// </summary>
    private static int Int(JsonNode? n) => n is JsonValue v && v.TryGetValue<double>(out double d) ? (int)d : 0;
}
