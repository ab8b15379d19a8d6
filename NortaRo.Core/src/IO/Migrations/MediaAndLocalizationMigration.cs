using System.Linq;
using System.Text.Json.Nodes;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v5 -> v6: media editing, captions and product localization. Shapeless, so in effect the
/// version bump already accepted every field — but imported media archives are canonicalized
/// here: captions order by start time (ties kept in file order) so a file that still carried
/// authoring gaps comes out exactly as a fresh save would write it.
/// </summary>
public sealed class MediaAndLocalizationMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 5;

    /// <inheritdoc />
    public void Migrate(JsonObject project) => Normalize(project);

    private static void Normalize(JsonNode? node)
    {
        switch (node)
        {
            case JsonObject obj:
                if (obj["captionTracks"] is JsonArray tracks)
                {
                    NormalizeTracks(tracks);
                }
                // Takes a snapshot of the values before recursing, so the reordering below does
                // not affect the enumeration.
                foreach (JsonNode? child in obj.Select(kv => kv.Value).ToList())
                {
                    Normalize(child);
                }
                break;
            case JsonArray array:
                foreach (JsonNode? child in array.ToList())
                {
                    Normalize(child);
                }
                break;
        }
    }

    private static void NormalizeTracks(JsonArray tracks)
    {
        // Tracks without a cues array are skipped.
        foreach (JsonObject track in tracks.OfType<JsonObject>().ToList())
        {
            if (track["cues"] is not JsonArray cues)
            {
                continue;
            }
            // Sorts cues by start, with a missing start counting as 0; the original index breaks
            // ties, so equal starts keep their file order. Example: starts 5, 1, 5 become 1, 5, 5.
            var ordered = cues
                .OfType<JsonObject>()
                .Select((c, i) => (cue: c, i))
                .OrderBy(x => x.cue["start"]?.GetValue<double>() ?? 0)
                .ThenBy(x => x.i)
                .Select(x => x.cue)
                .ToList();
            // Cues must be removed before being re-added because a node can belong to only one
            // parent. Non-object entries are dropped by OfType.
            cues.Clear();
            foreach (JsonObject cue in ordered)
            {
                cues.Add(cue);
            }
        }
    }
}
