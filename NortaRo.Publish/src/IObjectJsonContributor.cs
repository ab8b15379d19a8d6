using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>Writes the story fields of the object kinds it owns (see <see cref="ContentJson"/> and
/// <see cref="InteractionJson"/>).</summary>
internal interface IObjectJsonContributor
{
    /// <summary>Whether the object's kind is written by this contributor alone.</summary>
    bool OwnsKind(SlideObject o);

    /// <summary>Adds the contributor's fields for <paramref name="o"/>; does nothing for a kind it does not handle.</summary>
    void Write(JsonObject j, SlideObject o);
}
