using NortaRo.Core.Model;
using System.Collections.Generic;

namespace NortaRo.Core.Localization;

/// <summary>Project-level slots — the course title and description. One shard of the built-in providers,
/// composed by <see cref="TextSlots.BuiltIn"/>, so no two modules contend for one file.</summary>
internal sealed class ProjectInfoSlots : ITextSlotProvider
{
    /// <summary>
    /// Two fixed keys, one pair per project. They never depend on the title's content, so retitling
    /// keeps the keys.
    /// </summary>
    public IEnumerable<TextSlot> GetSlots(Project p)
    {
        yield return TextSlot.Plain("project:title", TextSlotKind.ProjectInfo, "Course title",
            () => p.Title, v => p.Title = v);
        yield return TextSlot.Plain("project:description", TextSlotKind.ProjectInfo, "Course description",
            () => p.Description, v => p.Description = v);
    }
}
