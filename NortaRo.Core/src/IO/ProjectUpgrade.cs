using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>
/// Upgrading a project to the current format.
/// </summary>
/// <remarks>
/// <para>
/// Opening only reads and upgrades the data in memory; the file is not changed. Each
/// upgrade step that runs is recorded, so the upgrade can be reported: which steps ran
/// and what changed.
/// </para>
/// </remarks>
public static class ProjectUpgrade
{
    /// <summary>A short description of what one format update changed.</summary>
    public static string Describe(int fromVersion) => fromVersion switch
    {
        0 => "No format version was recorded; the file is read as version 1.",
        1 => "Object timelines: a single start and duration becomes a list of visible spans.",
        2 => "Responsive upgrade: the container wrap switch becomes a wrap mode, and a picture's stretch becomes the media fit.",
        3 => "Theming: the theme becomes the course theme of the theme library, and a content master and a feedback master are added.",
        4 => "Templates: layouts get a layout type key and a matching name, inferred from their names.",
        5 => "Media, animation, shape and language data may now be present (captions, transcripts, trim, cue points, emphasis, motion paths, connectors, translations); caption cues are put in time order.",
        6 => "3D models may now be present (3D objects, model files, 3D effects, the rotate-model action); 3D option values that are not valid are dropped.",
        7 => "Icons: the outline weight is stored at the reference size, so it scales with the icon.",
        8 => "Autofit: text boxes and shapes on fixed slides that were set to hug their text keep their stored height (Do not Autofit); Resize shape to fit text now really resizes.",
        9 => "Slide masters and layouts can now have triggers that run on every slide using them (none in older projects).",
        10 => "Results slides can now each score their own questions (older projects: every results slide scores all questions).",
        11 => "Project package format 2 (one part per slide); the project data itself does not change.",
        12 => "Choice questions on fixed slides: each answer becomes a radio button or checkbox object on the slide that you can move, size and style.",
        13 => "Other question types on fixed slides: answer fields, hotspot areas, rating buttons, drop-downs and drag items become objects on the slide that you can move, size and style.",
        14 => "Shape effects keep shadow, reflection, glow and soft edges: effect presets, bevel, 3-D rotation and text transform (curved text) are removed.",
        _ => $"Format update from version {fromVersion}.",
    };

    /// <summary>A serializer that records each upgrade step it runs in <paramref name="report"/>.</summary>
    public static ProjectSerializer CreateSerializer(UpgradeReport report)
    {
        // The wrapper for format 0 comes first, so a project with no version starts from it and
        // then passes through every default step in order.
        var migrations = new List<IProjectMigration>();
        // A project saved before migrations were recorded (format 0) is read as format 1.
        migrations.Add(new Recording(new AssumeVersionOne(), report));
        foreach (IProjectMigration m in ProjectSerializer.DefaultMigrations)
        {
            migrations.Add(new Recording(m, report));
        }
        // 15 is the current format version, one past the last step, which upgrades from 14.
        return new ProjectSerializer(migrations, 15);
    }

    /// <summary>Reads a project from its JSON text, upgrading it in memory.</summary>
    public static (NortaRo.Core.Model.Project Project, UpgradeReport Report) Deserialize(string json)
    {
        // The version is read separately, before the serializer runs, so the report knows it even
        // when no step runs.
        var report = new UpgradeReport { OriginalVersion = ReadVersion(json) };
        return (CreateSerializer(report).Deserialize(json), report);
    }

    /// <summary>Opens a project file, upgrading it in memory (the file is not changed).</summary>
    public static (NortaRo.Core.Model.Project Project, FileAssetStore Assets, UpgradeReport Report)
        Load(string path)
    {
        // OriginalVersion starts below zero here, so the first step that runs fills it in.
        var report = new UpgradeReport();
        var (project, assets) = ProjectFile.Load(path, CreateSerializer(report));
        // Still unknown after loading means no step ran, so the file was already in the current
        // format.
        if (report.OriginalVersion < 0)
        {
            report.OriginalVersion = 15;
        }
        return (project, assets, report);
    }

    private static int ReadVersion(string json)
    {
        try
        {
            // A missing or non-integer schemaVersion counts as 0, matching the step that reads
            // such a project as version 1.
            return JsonNode.Parse(json) is JsonObject o && o["schemaVersion"] is JsonValue v &&
                   v.TryGetValue<int>(out int version) ? version : 0;
        }
        catch (System.Text.Json.JsonException)
        {
            // The serializer reports a project that does not read; this call reports a
            // version it could not find.
            return -1;
        }
    }

    /// <summary>
    /// Treats a project with no format version as version 1, the format in which all the
    /// data it can hold was first valid. The serializer then brings it to the current
    /// version.
    /// </summary>
    private sealed class AssumeVersionOne : IProjectMigration
    {
        public int FromVersion => 0;
        public void Migrate(JsonObject project) { }
    }

    /// <summary>A migration that records what it changed, so the upgrade can be reported.</summary>
    private sealed class Recording : IProjectMigration
    {
        private readonly IProjectMigration _inner;
        private readonly UpgradeReport _report;

        public Recording(IProjectMigration inner, UpgradeReport report)
        {
            _inner = inner;
            _report = report;
        }

        public int FromVersion => _inner.FromVersion;

        public void Migrate(JsonObject project)
        {
            // The first step that runs tells the version the project was saved in, when
            // that was not already known.
            if (_report.Steps.Count == 0 && _report.OriginalVersion < 0)
            {
                // Only the first recorded step sets this; later steps see a non-empty list and
                // leave it alone.
                _report.OriginalVersion = FromVersion;
            }

            // The copy is taken before the step runs, because the step edits the project in place.
            JsonNode before = project.DeepClone();
            try
            {
                _inner.Migrate(project);
            }
            catch (Exception ex) when (ex is not ProjectFormatException)
            {
                // Wrapping names the step and its description in the message; a
                // ProjectFormatException from the step passes through unchanged so it is not
                // wrapped twice.
                throw new ProjectFormatException(
                    $"Upgrading the project from format version {FromVersion} " +
                    $"to {FromVersion + 1} failed ({ProjectUpgrade.Describe(FromVersion)}): {ex.Message}", ex);
            }

            var diff = new ProjectUpgrade.JsonDiff();
            // The empty path marks the root, which is where schemaVersion is skipped.
            diff.Compare(before, project, "");
            _report.Steps.Add(new UpgradeStep(FromVersion, ProjectUpgrade.Describe(FromVersion),
                diff.Added, diff.Removed, diff.Changed, diff.Examples));
        }
    }

    /// <summary>Counts what an upgrade step changed, by comparing the data before and after.</summary>
    internal sealed class JsonDiff
    {
        /// <summary>
        /// Counts are leaves, not keys: an added object with three values adds 3.
        /// </summary>
        public int Added;
        public int Removed;
        public int Changed;
        /// <summary>
        /// Only the first four distinct path shapes are kept, so a large step still gives a short
        /// report.
        /// </summary>
        private const int MaxExamples = 4;
        public List<string> Examples { get; } = new();

        /// <summary>Compares two pieces of the data; map keys and list indexes label each note.</summary>
        public void Compare(JsonNode? a, JsonNode? b, string path)
        {
            if (a is JsonObject oa && b is JsonObject ob)
            {
                foreach (var kv in oa)
                {
                    string key = kv.Key;
                    JsonNode? value = kv.Value;
                    // The format version changes with every step; it is not an edit made by
                    // the upgrade itself.
                    if (path.Length == 0 && key == "schemaVersion")
                    {
                        continue;
                    }
                    if (!ob.ContainsKey(key))
                    {
                        Removed += Leaves(value);
                        Note(Join(path, key));
                    }
                    else
                    {
                        Compare(value, ob[key], Join(path, key));
                    }
                }
                // Keys only in the new object are additions; keys in both were already compared
                // above.
                foreach (var kv in ob)
                {
                    string key = kv.Key;
                    JsonNode? value = kv.Value;
                    if (oa.ContainsKey(key))
                    {
                        continue;
                    }
                    if (path.Length == 0 && key == "schemaVersion")
                    {
                        continue;
                    }
                    Added += Leaves(value);
                    Note(Join(path, key));
                }
            }
            else if (a is JsonArray xs && b is JsonArray ys)
            {
                // Items are matched by index, so an item inserted at the front shows as changes to
                // every later item plus one addition at the end.
                int n = Math.Min(xs.Count, ys.Count);
                for (int i = 0; i < n; i++)
                {
                    Compare(xs[i], ys[i], $"{path}[{i}]");
                }
                for (int i = n; i < xs.Count; i++)
                {
                    Removed += Leaves(xs[i]);
                    Note($"{path}[{i}]");
                }
                for (int i = n; i < ys.Count; i++)
                {
                    Added += Leaves(ys[i]);
                    Note($"{path}[{i}]");
                }
            }
            else if (!JsonNode.DeepEquals(a, b))
            {
                // This also covers a value whose kind changed, such as an object replaced by a
                // string; that counts as one change, not as removals plus additions.
                Changed++;
                Note(path);
            }
        }

        private void Note(string path)
        {
            // List indexes are details; group them by shape.
            string shape = System.Text.RegularExpressions.Regex.Replace(path, @"\[\d+\]", "[]");
            if (Examples.Count < MaxExamples && !Examples.Contains(shape))
            {
                Examples.Add(shape);
            }
        }

        private static string Join(string path, string key) =>
            path.Length == 0 ? key : path + "." + key;

        private static int Leaves(JsonNode? n) => n switch
        {
            JsonObject o => Math.Max(1, o.Sum(kv => Leaves(kv.Value))),
            JsonArray a => Math.Max(1, a.Sum(Leaves)),
            _ => 1,
        };
    }
}
