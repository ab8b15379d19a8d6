/*
 * Loads the bundled icon catalogue once, from an embedded JSON resource, the first time the
 * default source is read, and wraps it in an in-memory source. That source keeps icons in input
 * order, indexes them by id ignoring case, and lists categories in order of first appearance.
 * Search chains lazy filters, first by category and then by query words.
 */
using System.Text.Json;
using System.Linq;

namespace NortaRo.Core.Shapes.Icons;

/// <summary>Resolves and searches icons.</summary>
public interface IIconSource
{
    string Name { get; }
    IReadOnlyList<IconDefinition> Icons { get; }
    IReadOnlyList<string> Categories { get; }
    IconDefinition? Find(string id);

    /// <summary>Keeps icons matching every query word. Empty query returns everything in <paramref name="category"/>.</summary>
    IEnumerable<IconDefinition> Search(string query, string? category = null);
}

/// <summary>An icon set held in memory, looked up by id without regard to case.</summary>
public class IconSource : IIconSource
{
    private readonly Dictionary<string, IconDefinition> _byId;

    public IconSource(string name, IEnumerable<IconDefinition> icons)
    {
        Name = name;
        Icons = icons.ToList();
        // Ids that differ only by case keep the first icon in input order, e.g. "Star" then "star"
        // makes Find("STAR") return "Star", while Icons still holds both.
        _byId = Icons.GroupBy(i => i.Id, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
        // Distinct uses ordinal, case-sensitive equality, so "Shapes" and "shapes" are listed as
        // two categories.
        Categories = Icons.Select(i => i.Category).Distinct().ToList();
    }

    public string Name { get; }
    public IReadOnlyList<IconDefinition> Icons { get; }
    public IReadOnlyList<string> Categories { get; }

    public IconDefinition? Find(string id) => _byId.GetValueOrDefault(id);

    public IEnumerable<IconDefinition> Search(string query, string? category = null)
    {
        IEnumerable<IconDefinition> result = Icons;
        // Nothing runs until the result is enumerated; a blank or whitespace-only category or
        // query skips that filter.
        if (!string.IsNullOrWhiteSpace(category))
            result = result.Where(i => string.Equals(i.Category, category, StringComparison.OrdinalIgnoreCase));
        if (!string.IsNullOrWhiteSpace(query))
            result = result.Where(i => i.Matches(query));
        return result;
    }
}

/// <summary>The bundled catalogue every insert menu offers.</summary>
public static class IconLibrary
{
    private static readonly JsonSerializerOptions Options = new() { PropertyNameCaseInsensitive = true };
    private const string ResourceName = "NortaRo.Icons.lucide-icons.json";
    /// <summary>
    /// Lazy's default mode runs Load at most once across threads, and an exception it throws is
    /// cached and rethrown on every later read.
    /// </summary>
    private static readonly Lazy<IIconSource> Instance = new(Load);

    public static IIconSource Default => Instance.Value;

    private sealed record Row(string Id, string N, string C, string[] T, string D);

    private static IIconSource Load()
    {
        using var stream = typeof(IconLibrary).Assembly.GetManifestResourceStream(ResourceName)
            ?? throw new InvalidOperationException($"Embedded resource {ResourceName} is missing.");
        // A JSON null document gives an empty list, and a row without tags gets an empty tag list.
        var rows = JsonSerializer.Deserialize<List<Row>>(stream, Options) ?? [];
        return new IconSource("Lucide", rows.Select(r => new IconDefinition(r.Id, r.N, r.C, r.T ?? [], r.D)));
    }
    public const string FallbackId = "star";
}
