using System.Buffers;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization.Metadata;
using NortaRo.Core.Localization;
using NortaRo.Core.Model;
using NortaRo.Core.Model.Interactions;
using NortaRo.Core.IO.Migrations;

namespace NortaRo.Core.IO;

/// <summary>
/// Serialises a <see cref="Project"/> to and from <c>project.json</c>, applying
/// versioned migrations on load.
/// </summary>
/// <remarks>
/// <code>
/// var json = ProjectSerializer.Default.Serialize(project);
/// var copy = ProjectSerializer.Default.Deserialize(json);
/// </code>
/// </remarks>
public sealed class ProjectSerializer
{
    private readonly IReadOnlyList<IProjectMigration> _migrations;

    /// <summary>
    /// Initialises a new instance.
    /// </summary>
    /// <param name="migrations">Migration steps to run on load; defaults to
    /// <see cref="DefaultMigrations"/> when null.</param>
    /// <param name="currentVersion">The schema version this build
    /// understands.</param>
    public ProjectSerializer(IEnumerable<IProjectMigration>? migrations = null,
        int currentVersion = 15)
    {
        _migrations = (migrations ?? DefaultMigrations).ToList();
        CurrentVersion = currentVersion;
    }

    /// <summary>
    /// Gets the schema version this build understands.
    /// </summary>
    public int CurrentVersion { get; }

    private static JsonSerializerOptions CreateOptions()
    {
        var options = new JsonSerializerOptions(ProjectJsonContext.Default.Options)
        {
            AllowOutOfOrderMetadataProperties = true,
            TypeInfoResolver = ProjectJsonContext.Default
        };
        // Promote to a read-only instance up front rather than lazily on first use.
        options.MakeReadOnly(populateMissingResolver: false);
        return options;
    }

    /// <summary>
    /// Gets the JSON options built on <see cref="ProjectJsonContext"/>, the source-generated
    /// serialisation metadata the project model ships with.
    /// </summary>
    public static JsonSerializerOptions Options { get; } = CreateOptions();

    /// <summary>
    /// Options that produce the compact on-disk layout of the save writer: the default
    /// <see cref="Options"/> with un-indented output. Compact mode does not change any value:
    /// deserialisation is layout-agnostic and reads both shapes.
    /// </summary>
    public static JsonSerializerOptions CompactOptions { get; } = CreateCompactOptions();

    private static JsonSerializerOptions CreateCompactOptions()
    {
        var options = new JsonSerializerOptions(Options) { WriteIndented = false };
        options.MakeReadOnly(populateMissingResolver: false);
        return options;
    }

    /// <summary>
    /// The JSON type info for <typeparamref name="T"/> under <see cref="Options"/>.
    /// </summary>
    private static JsonTypeInfo<T> Info<T>() => (JsonTypeInfo<T>)Options.GetTypeInfo(typeof(T));

    /// <summary>
    /// The JSON type info for <typeparamref name="T"/> under <see cref="CompactOptions"/>.
    /// </summary>
    private static JsonTypeInfo<T> CompactInfo<T>() => (JsonTypeInfo<T>)CompactOptions.GetTypeInfo(typeof(T));

    /// <summary>
    /// The compact JSON type info for <see cref="Slide"/>.
    /// </summary>
    internal static JsonTypeInfo<Slide> CompactSlideInfo { get; } = CompactInfo<Slide>();

    // Caching variant of the compact options, used only by the save writer (SerializeUtf8 with a
    // SlideJsonCache).
    private static readonly JsonSerializerOptions s_cachingOptions = CreateCachingOptions();

    private static JsonSerializerOptions CreateCachingOptions()
    {
        var options = new JsonSerializerOptions(CompactOptions)
        {
            Converters = { new CachedSlideConverter() }
        };
        options.MakeReadOnly(populateMissingResolver: false);
        return options;
    }

    /// <summary>
    /// Serialises <paramref name="project"/> to compact UTF-8 JSON (stamped with the current
    /// schema version).
    /// </summary>
    /// <param name="project">The project to save.</param>
    /// <returns>The UTF-8 JSON.</returns>
    public byte[] SerializeUtf8(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        project.SchemaVersion = CurrentVersion;
        return JsonSerializer.SerializeToUtf8Bytes(project, CompactInfo<Project>());
    }

    /// <summary>
    /// Serialises via the per-slide JSON cache <see cref="SlideJsonCache"/>: changed
    /// slides are re-serialised, unchanged ones are copied from last save. Write-path only — the
    /// cache has no effect on <see cref="Serialize(Project)"/> or deserialisation.
    /// </summary>
    /// <param name="project">The project to save.</param>
    /// <param name="cache">The save-lived cache; when null the uncached writer is used.</param>
    /// <returns>The UTF-8 JSON.</returns>
    public byte[] SerializeUtf8(Project project, SlideJsonCache? cache)
    {
        if (cache is null) return SerializeUtf8(project);
        ArgumentNullException.ThrowIfNull(project);
        project.SchemaVersion = CurrentVersion;
        var previous = CachedSlideConverter.Current;
        CachedSlideConverter.Current = cache;
        cache.Begin();
        bool completed = false;
        try
        {
            byte[] bytes = JsonSerializer.SerializeToUtf8Bytes(project,
                (JsonTypeInfo<Project>)s_cachingOptions.GetTypeInfo(typeof(Project)));
            completed = true;
            return bytes;
        }
        finally
        {
            cache.End(completed);
            CachedSlideConverter.Current = previous;
        }
    }

    /// <summary>
    /// Serialises <paramref name="project"/> to a JSON string (stamped with the current schema
    /// version).
    /// </summary>
    /// <param name="project">The project to save; its schema version is stamped.</param>
    /// <returns>The project serialised as JSON text.</returns>
    public string Serialize(Project project)
    {
        ArgumentNullException.ThrowIfNull(project);
        project.SchemaVersion = CurrentVersion;
        return JsonSerializer.Serialize(project, Info<Project>());
    }

    /// <summary>
    /// Serialises a project as UTF-8 JSON without materialising a document string.
    /// </summary>
    public void Serialize(Project project, Stream utf8)
    {
        project.SchemaVersion = CurrentVersion;
        JsonSerializer.Serialize(utf8, project, Info<Project>());
    }

    /// <summary>
    /// Deserialises a project from JSON text, running any needed migrations.
    /// </summary>
    /// <param name="json">The project.json text.</param>
    /// <returns>The loaded project.</returns>
    /// <exception cref="ProjectFormatException">Thrown when the JSON is malformed, the version is
    /// unsupported, or a migration is missing.</exception>
    public Project Deserialize(string json) =>
        TryDeserializeCurrent(Encoding.UTF8.GetBytes(json)) ?? DeserializeTree(json);

    /// <summary>
    /// Direct model deserialisation for a document that is already in the current schema and
    /// holds no JSON nulls. Returns <c>null</c> when the document does not qualify or the model
    /// cannot be read from it, so the caller falls back to the migrating tree path.
    /// </summary>
    private Project? TryDeserializeCurrent(ReadOnlySpan<byte> utf8)
    {
        if (!IsCurrentWithoutNulls(utf8)) return null;
        try
        {
            var fresh = JsonSerializer.Deserialize(utf8, Info<Project>());
            if (fresh is null) return null;
            fresh.SchemaVersion = CurrentVersion;
            AnswerPartTranslations.CarryOnOpen(fresh);
            return fresh;
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or InvalidOperationException or ArgumentException)
        {
            // Declined; the tree path reads the document and reports any failure itself.
            return null;
        }
    }

    /// <summary>
    /// One forward pass over the UTF-8 document: returns <see langword="false"/> when any JSON
    /// null appears, when the root <c>"schemaVersion"</c> is not an Int32 number, when the
    /// document cannot be read, or when the root schema version is absent or differs from
    /// <see cref="CurrentVersion"/>.
    /// </summary>
    internal bool IsCurrentWithoutNulls(ReadOnlySpan<byte> utf8)
    {
        var reader = new Utf8JsonReader(utf8, new JsonReaderOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip });
        int? schemaVersion = null;
        try
        {
            while (reader.Read())
            {
                switch (reader.TokenType)
                {
                    case JsonTokenType.Null:
                        return false;

                    case JsonTokenType.PropertyName when reader.CurrentDepth == 1
                        && reader.ValueTextEquals("schemaVersion"u8):
                        if (!reader.Read() || reader.TokenType != JsonTokenType.Number) return false;
                        // Declined if it does not fit an Int32.
                        if (!reader.TryGetInt32(out int value)) return false;
                        schemaVersion = value;
                        break;
                }
            }
        }
        catch (JsonException)
        {
            // Unreadable input is the tree path's problem; it reports any syntax failure itself.
            return false;
        }
        return schemaVersion == CurrentVersion;
    }

    // The tree path: parse into a node tree, run the migration chain up to the current schema,
    // remove nulls, then bind the model.
    private Project DeserializeTree(string json)
    {
        JsonObject? root;
        try
        {
            root = JsonNode.Parse(json, documentOptions: new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }) as JsonObject;
        }
        catch (JsonException ex)
        {
            throw new ProjectFormatException("project.json is not valid JSON.", ex);
        }

        if (root is null) throw new ProjectFormatException("project.json must contain a JSON object.");

        int version = root["schemaVersion"]?.GetValue<int>() ?? 0;
        int original = version;
        if (version > CurrentVersion)
        {
            throw new ProjectFormatException(
                $"This project was saved by a newer version of NortaRo (schema {version}; supported {CurrentVersion}). " + "Please update NortaRo to open it.")
            { IsNewerVersion = true };
        }

        while (version < CurrentVersion)
        {
            var migration = _migrations.FirstOrDefault(x => x.FromVersion == version)
                ?? throw new ProjectFormatException($"No migration from schema version {version}.");
            migration.Migrate(root);
            root["schemaVersion"] = ++version;
        }

        // An explicit null is treated like an absent member: every null in the tree is removed
        // before the model binds, so defaults apply.
        StripNulls(root);

        try
        {
            Project formatted = JsonSerializer.Deserialize(root, Info<Project>()) ?? throw new ProjectFormatException("project.json is empty.");
            // Projects from before v13 get the model-level choice object upgrade.
            if (original < 13 && CurrentVersion >= 13) ChoiceObjectsMigration.Upgrade(formatted);

            // Projects from before v14 get the model-level answer object upgrade.
            if (original < 14 && CurrentVersion >= 14) AnswerObjectsMigration.Upgrade(formatted);

            if (CurrentVersion >= 14) AnswerPartTranslations.CarryOnOpen(formatted);

            // Parity with the direct path: the loaded project carries the current schema version.
            formatted.SchemaVersion = CurrentVersion;
            return formatted;
        }
        catch (JsonException ex)
        {
            throw new ProjectFormatException("project.json could not be read: " + ex.Message, ex);
        }
        catch (NotSupportedException ex)
        {
            throw new ProjectFormatException("project.json could not be read: " + ex.Message, ex);
        }
        catch (InvalidOperationException ex)
        {
            throw new ProjectFormatException("project.json could not be read: " + ex.Message, ex);
        }
        catch (ArgumentException ex)
        {
            throw new ProjectFormatException("project.json could not be read: " + ex.Message, ex);
        }
    }

    /// <summary>
    /// The null-removal pass: walks the entire tree, dropping every JSON <c>null</c> object
    /// member and every JSON <c>null</c> array element.
    /// </summary>
    private static void StripNulls(JsonNode node)
    {
        switch (node)
        {
            case JsonObject obj:
                // ToList materialises BEFORE Remove mutates the live collection.
                var nulled = obj.Where(kv => kv.Value is null)
                    .Select(kv => kv.Key)
                    .ToList();
                foreach (string key in nulled) obj.Remove(key);
                foreach (var kv in obj.ToList())
                    StripNulls(kv.Value!);
                break;
            case JsonArray arr:
                // Reverse order so removal cannot invalidate the remaining indices.
                for (int i = arr.Count - 1; i >= 0; i--)
                {
                    if (arr[i] is null) arr.RemoveAt(i);
                    else StripNulls(arr[i]!);
                }
                break;
        }
        // Non-container kinds carry no children.
    }

    /// <summary>
    /// Deserialises a project from a UTF-8 JSON stream, running any needed migrations.
    /// </summary>
    /// <param name="utf8">An open stream over project.json bytes.</param>
    /// <returns>The loaded project.</returns>
    public Project Deserialize(Stream utf8)
    {
        if (utf8 is MemoryStream ms && ms.TryGetBuffer(out ArraySegment<byte> buffer))
            return DeserializeUtf8(buffer.AsSpan((int)ms.Position));

        // A stream gives no span to hand over; buffer it once and run the span entry, so the
        // two readers cannot drift apart.
        using var copy = new MemoryStream();
        utf8.CopyTo(copy);
        return DeserializeUtf8(copy.GetBuffer().AsSpan(0, (int)copy.Length));
    }

    /// <summary>
    /// Deserialises a project from raw UTF-8 JSON bytes. A UTF-16 byte order mark sends the
    /// document through a text reader first.
    /// </summary>
    /// <param name="bytes">The project.json bytes (an optional UTF-8 BOM is skipped).</param>
    /// <returns>The loaded project.</returns>
    public Project DeserializeUtf8(ReadOnlySpan<byte> bytes)
    {
        bool utf16 = bytes.Length >= 2
            && ((bytes[0] is 0xFE && bytes[1] is 0xFF) || (bytes[0] is 0xFF && bytes[1] is 0xFE));
        if (utf16)
        {
            using var tee = new StreamReader(new MemoryStream(bytes.ToArray()), Encoding.UTF8);
            return DeserializeTree(tee.ReadToEnd());
        }

        if (bytes.StartsWith("﻿"u8)) bytes = bytes.Slice(3, bytes.Length - 3);   // a saved UTF-8 BOM

        return TryDeserializeCurrent(bytes) ?? DeserializeTree(Encoding.UTF8.GetString(bytes));
    }

    // Per-thread buffer and writer reused by WriteFragment; the span it returns is only valid
    // until the next fragment write on the same thread.
    [ThreadStatic] private static ArrayBufferWriter<byte>? t_fragmentBuffer;
    [ThreadStatic] private static Utf8JsonWriter? t_fragmentWriter;

    /// <summary>
    /// Serialises a fragment under <see cref="Options"/>.
    /// </summary>
    /// <typeparam name="T">The root fragment type; it must have metadata in
    /// <see cref="ProjectJsonContext"/>.</typeparam>
    /// <param name="value">The fragment.</param>
    /// <returns>The fragment's JSON.</returns>
    public static string SerializeFragment<T>(T value) =>
        JsonSerializer.Serialize(value, Info<T>());

    /// <summary>
    /// Serialises a fragment exactly as <see cref="SerializeFragmentUtf8{T}"/> produces the bytes —
    /// no indentation — but returns the JSON text.
    /// </summary>
    /// <param name="value">The fragment.</param>
    /// <returns>The fragment's compact JSON.</returns>
    /// <typeparam name="T">See <see cref="SerializeFragment{T}"/> for the type constraints.</typeparam>
    public static string SerializeFragmentCompact<T>(T value) =>
        JsonSerializer.Serialize(value, CompactInfo<T>());

    /// <summary>
    /// Serialises a fragment into compact UTF-8 JSON under <see cref="CompactOptions"/> — the same
    /// encoding <see cref="FragmentHash{T}"/> hashes.
    /// </summary>
    /// <param name="value">The fragment.</param>
    /// <returns>Compact JSON bytes.</returns>
    /// <typeparam name="T">See <see cref="SerializeFragment{T}"/> for the type constraints.</typeparam>
    public static byte[] SerializeFragmentUtf8<T>(T value) =>
        JsonSerializer.SerializeToUtf8Bytes(value, CompactInfo<T>());

    /// <summary>
    /// A hash of the fragment's compact JSON bytes, computed with <see cref="HashCode"/>. It is
    /// only stable within one process run.
    /// </summary>
    /// <param name="value">The fragment to hash.</param>
    /// <returns>The hash of <paramref name="value"/>'s compact JSON.</returns>
    /// <typeparam name="T">See <see cref="SerializeFragment{T}"/> for the type constraints.</typeparam>
    public static int FragmentHash<T>(T value)
    {
        var h = new HashCode();
        h.AddBytes(WriteFragment(value));
        return h.ToHashCode();
    }

    /// <summary>
    /// Whether two fragments have the same compact encoding, compared as bytes without
    /// materialising either side as a string. Two nulls are equal; a null and a value are not.
    /// </summary>
    /// <param name="a">The first fragment.</param>
    /// <param name="b">The second fragment.</param>
    /// <typeparam name="T">See <see cref="SerializeFragment{T}"/> for the type constraints.</typeparam>
    public static bool FragmentEquals<T>(T a, T b) where T : class
    {
        if (a is null || b is null) return a is null && b is null;
        if (ReferenceEquals(a, b)) return true;
        byte[] first = SerializeFragmentUtf8(a);
        return WriteFragment(b).SequenceEqual(first);
    }

    /// <summary>The compact encoding of <paramref name="value"/> in the calling thread's pooled
    /// buffer, valid until the next fragment write on this thread.</summary>
    private static ReadOnlySpan<byte> WriteFragment<T>(T value)
    {
        var buffer = t_fragmentBuffer ??= new ArrayBufferWriter<byte>(16 * 1024);
        buffer.ResetWrittenCount();
        var writer = t_fragmentWriter ??= new Utf8JsonWriter(buffer, new JsonWriterOptions
        {
            Encoder = CompactOptions.Encoder,
            Indented = false,
            SkipValidation = true    // the serialiser writes only valid JSON by construction
        });
        writer.Reset(buffer);
        JsonSerializer.Serialize(writer, value, CompactInfo<T>());
        writer.Flush();
        return buffer.WrittenSpan;
    }

    /// <summary>
    /// Deserialises a fragment through the type's source-generated metadata.
    /// </summary>
    /// <param name="json">The fragment JSON.</param>
    /// <typeparam name="T">See <see cref="SerializeFragment{T}"/> for the type constraints.</typeparam>
    /// <exception cref="ProjectFormatException">Thrown when the JSON holds no value.</exception>
    public static T DeserializeFragment<T>(string json)
    {
        return JsonSerializer.Deserialize(json, Info<T>())
            ?? throw new ProjectFormatException("Empty " + typeof(T).Name + " JSON.");
    }

    /// <summary>As <see cref="DeserializeFragment{T}(string)"/>, reading the UTF-8 bytes directly.</summary>
    /// <param name="utf8">The fragment's UTF-8 JSON bytes.</param>
    public static T DeserializeFragment<T>(ReadOnlySpan<byte> utf8)
    {
        return JsonSerializer.Deserialize(utf8, Info<T>())
            ?? throw new ProjectFormatException("Empty " + typeof(T).Name + " JSON.");
    }

    /// <summary>Gets the built-in migration chain, ordered from v1 upward.</summary>
    public static IReadOnlyList<IProjectMigration> DefaultMigrations { get; } =
    [
        new TimelineSpansMigration(),   // v1 -> v2
        new ResponsiveUpgradeMigration(),   // v2 -> v3
        new ThemingMigration(),         // v3 -> v4
        new LayoutTypeKeyMigration(),   // v4 -> v5
        new MediaAndLocalizationMigration(),                // v5 -> v6
        new Model3DMigration(),             // v6 -> v7
        new IconStrokeMigration(),          // v7 -> v8
        new TextAutoFitMigration(),         // v8 -> v9
        new MasterTriggersMigration(),      // v9 -> v10
        new ResultScopeMigration(),         // v10 -> v11
        new PackagePartsMigration(),        // v11 -> v12
        new ChoiceObjectsMigration(),       // v12 -> v13
        new AnswerObjectsMigration(),       // v13 -> v14
        new RemovedEffectsMigration(),      // v14 -> v15
    ];

    /// <summary>Gets the shared serialiser for the default migrations and schema version.</summary>
    public static ProjectSerializer Default { get; } = new();
}
