using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v1 -> v2: timelines become ordered segment spans.
/// Every `timeline` object carrying the legacy `start`/`duration` fields is rewritten to
/// `{ "spans": [ { "start", "duration", "untilEnd" } ] }`; `duration: null` (run until the next
/// slide) becomes `untilEnd: true`. Documents already in the v2 shape are left untouched.
/// </summary>
public sealed class TimelineSpansMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 1;

    /// <inheritdoc />
    public void Migrate(JsonObject project) => Walk(project);

    private static void Walk(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                // A timeline that already has spans is treated as converted, so running the
                // migration twice leaves it unchanged.
                if (obj["timeline"] is JsonObject timeline && timeline["spans"] == null)
                {
                    Convert(timeline);
                }
                // Iterates a snapshot because Convert may change objects while the walk is
                // underway.
                foreach (KeyValuePair<string, JsonNode?> property in obj.ToList())
                {
                    Walk(property.Value);
                }
                break;
            case JsonArray array:
                foreach (JsonNode? child in array.ToList())
                {
                    Walk(child);
                }
                break;
        }
    }

    private static void Convert(JsonObject timeline)
    {
        // A missing start becomes 0.
        double start = timeline["start"]?.GetValue<double>() ?? 0;
        // Only an actual value counts as a duration; a missing or null duration leaves it null,
        // which then means run until the end.
        double? duration = timeline["duration"] is JsonValue durationValue ? durationValue.GetValue<double>() : null;
        timeline.Remove("start");
        timeline.Remove("duration");
        // Example: start 2 with duration null becomes one span { start 2, duration 0, untilEnd
        // true }.
        timeline["spans"] = new JsonArray(new JsonObject
        {
            ["start"] = start,
            ["duration"] = duration ?? 0,
            ["untilEnd"] = duration is null,
        });
    }
}
