using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels;

/// <summary>
/// One shared definition and how its instances are spread across the project
/// — a row of the Article 128 Linked Objects panel.
/// </summary>
public sealed record LinkedObjectRow(SymbolDefinition Definition, int Uses, int Slides)
{
    public string Name => Definition.Name;

    /// <summary>"Image", "Rectangle", "Group", ... — the contained type.</summary>
    public string KindText => Definition.Content switch
    {
        { } co when co is ContainerObject c && c.IsGroup => "Group",
        null => "Empty",
        { } co when co is ContainerObject => "Container",
        var co => Regex.Replace(co.GetType().Name.Replace("Object", ""), "(?<=[a-z0-9])(?=[A-Z])", " "),
    };

    /// <summary>"Used 3 times".</summary>
    public string UsesText => Uses switch
    {
        0 => "Not used",
        1 => "Used once",
        var _ when Slides != Uses => $"Used {Uses} times on {Slides} slide{(Slides == 1 ? "" : "s")}",
        _ => $"Used on {Slides} slides",
    };

    public string TriggersText => Definition.Triggers.Count switch
    {
        0 => string.Empty,
        1 => "1 shared trigger",
        var n => $"{n} shared triggers",
    };
}
