using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Samples;
using NortaRo.Core.Templates;

namespace NortaRo.Core.Content;

/// <summary>
/// Writes the shipped templates and samples. Identifiers are derived rather than generated and every archive
/// entry gets a fixed time, so regenerating unchanged content writes the same bytes.
/// </summary>
public static class ContentGenerator
{
    /// <summary>The fixed time given to every archive entry, so a run's bytes do not depend on the clock.</summary>
    public static readonly DateTimeOffset EntryTime = new(2026, 1, 1, 0, 0, 0, TimeSpan.Zero);

    public static string TemplateFileName(BuiltInTemplateInfo info) => ContentFolders.SafeFileName(info.Name, ".cftemplate");

    public static string SampleFileName(SampleCourse sample) => ContentFolders.SafeFileName(sample.Name, ".cfproj");

    /// <summary>The bytes of one built-in template, stripped of everything a run generates: its identifiers are derived
    /// from the template id rather than generated, so every run writes the same bytes.</summary>
    public static byte[] TemplateBytes(string id)
    {
        var info = BuiltInTemplates.Infos.FirstOrDefault(i => i.Id == id)
            ?? throw new ArgumentException($"Unknown built-in template {id}", nameof(id));
        // The template is written out and read back so the reader can replace every generated id
        // with a derived one.
        using var stream = new MemoryStream(TemplateWriter.ToBytes(BuiltInTemplates.Create(id)));
        var result = TemplateReader.Read(stream, new TemplateReadOptions { KeepScripts = true, NewId = ContentFolders.DeterministicIds(id) }).Package;
        // Null rather than false is stored when not featured, presumably so the property is left
        // out of the written manifest.
        result.Manifest.Featured = info.Featured ? true : null;
        return TemplateWriter.ToBytes(result);
    }

    /// <summary>A sample's project with its identifiers derived rather than generated, so its member names, and every
    /// reference to them, come out the same on every run — a fresh install and an update must not differ.</summary>
    public static Model.Project StableSample(SampleCourse sample) => StableSample(sample, sample.Create());

    private static Model.Project StableSample(SampleCourse sample, Model.Project built)
    {
        var node = JsonNode.Parse(ProjectSerializer.Default.Serialize(built))!;
        TemplateSanitizer.RegenerateIds(node, ContentFolders.DeterministicIds(sample.Id));
        // The ":short" suffix gives short ids their own sequence, separate from the full ids
        // derived from the same seed.
        StabilizeShortIds(node, ContentFolders.DeterministicIds(sample.Id + ":short"));
        // Short identifiers are generated too and are derived the same way, together with every string that names them.
        return ProjectSerializer.Default.Deserialize(node.ToJsonString());
    }

    /// <summary>Gives every short identifier a derived value and replaces every string equal to it, so a reference
    /// keeps naming the identifier it named.</summary>
    private static void StabilizeShortIds(JsonNode root, Func<string> newId)
    {
        var map = new Dictionary<string, string>(StringComparer.Ordinal);
        // Eight lowercase hex characters. A value like this that is not an id, but equals one, is
        // still rewritten.
        static bool IsShortId(string s) => s.Length == 8 && s.All(c => c is >= 'a' and <= 'f' or >= '0' and <= '9');
        void Collect(JsonNode? n)
        {
            if (n is JsonObject obj)
            {
                foreach (var (k, v) in obj)
                {
                    if (k == "id" && v is JsonValue idValue && idValue.TryGetValue<string>(out var id) && IsShortId(id) && !map.ContainsKey(id))
                        map[id] = newId()[..8];
                    Collect(v);
                }
            }
            else if (n is JsonArray arr)
                foreach (var child in arr) Collect(child);
        }
        void Replace(JsonNode? n)
        {
            if (n is JsonObject obj)
            {
                // The keys are copied first because assigning to obj[key] while enumerating the
                // object would invalidate the enumerator.
                foreach (var key in obj.Select(kv => kv.Key).ToList())
                {
                    if (obj[key] is JsonValue value && value.TryGetValue<string>(out var old) && map.TryGetValue(old, out var replacement))
                        obj[key] = replacement;
                    else Replace(obj[key]);
                }
            }
            else if (n is JsonArray arr)
                // Strings in arrays can be references too, so they are replaced the same way as property values.
                for (var i = 0; i < arr.Count; i++)
                {
                    if (arr[i] is JsonValue value && value.TryGetValue<string>(out var old) && map.TryGetValue(old, out var replacement))
                        arr[i] = replacement;
                    else Replace(arr[i]);
                }
        }
        // All ids are collected before any replacement, so a reference that appears before its
        // id's definition is still rewritten.
        Collect(root);
        Replace(root);
    }

    /// <summary>Writes one sample with derived identifiers and asset names, then pins its entry times.</summary>
    public static void WriteSample(SampleCourse sample, string path)
    {
        using var assets = new FileAssetStore();
        var built = sample.Create(assets);

        // Embedded files keep the names they were stored under when the sample was built. Each is renamed to its
        // derived identifier plus its extension, so the written member name is the same on every run.
        var originalNames = built.Assets.Select(a => a.FileName).ToList();
        var project = StableSample(sample, built);
        for (var i = 0; i < project.Assets.Count; i++)
        {
            var asset = project.Assets[i];
            var derived = asset.Id + Path.GetExtension(asset.FileName).ToLowerInvariant();
            if (derived == asset.FileName) continue;
            // Renaming on disk before saving keeps the stored file matched to the FileName the
            // project records.
            File.Move(Path.Combine(assets.RootDirectory, originalNames[i]), Path.Combine(assets.RootDirectory, derived));
            asset.FileName = derived;
        }
        ProjectFile.Save(project, assets, path);

        // Entry times are set after saving because the save stamps the current time on each entry.
        FixEntryTimes(path);
    }

    /// <summary>Writes every built-in template and sample under the given folder and returns their paths. Bytes already
    /// on disk are not rewritten, so a finished run leaves unchanged files' timestamps and contents untouched.</summary>
    public static IReadOnlyList<string> Generate(string root)
    {
        var written = new List<string>();
        var templatesDir = Path.Combine(root, ContentFolders.TemplatesFolderName);
        var samplesDir = Path.Combine(root, ContentFolders.SamplesFolderName);
        Directory.CreateDirectory(templatesDir);
        Directory.CreateDirectory(samplesDir);

        foreach (var info in BuiltInTemplates.Infos)
        {
            var path = Path.Combine(templatesDir, TemplateFileName(info));
            WriteIfChanged(path, TemplateBytes(info.Id));
            written.Add(path);
        }

        foreach (var sample in SampleCourses.All)
        {
            var path = Path.Combine(samplesDir, SampleFileName(sample));
            // Each sample is written to a temporary file first, so the real path is only touched
            // when its bytes differ.
            var temp = Path.Combine(Path.GetTempPath(), "cf-contentgen-" + Guid.NewGuid().ToString("N") + ".cfproj");
            try
            {
                WriteSample(sample, temp);
                WriteIfChanged(path, File.ReadAllBytes(temp));
            }
            finally { try { File.Delete(temp); } catch (IOException) { } }
            written.Add(path);
        }

        return written;
    }

    private static void WriteIfChanged(string path, byte[] bytes)
    {
        // Writing is skipped when the bytes match, which keeps the file's timestamp unchanged.
        if (File.Exists(path) && File.ReadAllBytes(path).AsSpan().SequenceEqual(bytes)) return;
        File.WriteAllBytes(path, bytes);
    }

    /// <summary>Sets every entry's time to <see cref="EntryTime"/>, so the archive does not depend on when it was written.</summary>
    private static void FixEntryTimes(string path)
    {
        using var zip = ZipFile.Open(path, ZipArchiveMode.Update);
        foreach (var entry in zip.Entries) entry.LastWriteTime = EntryTime;
    }
}
