/*
 * A named icon collection with categories, lookup by id, and search by query with an optional
 * category.
 */
namespace NortaRo.Core.Shapes.Icons;

public interface IIconSource
{
    string Name { get; }
    IReadOnlyList<IconDefinition> Icons { get; }
    IReadOnlyList<string> Categories { get; }

    IconDefinition Find(string id);

    IEnumerable<IconDefinition> Search(string query, string? category = null);
}
