using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace NortaRo.Core.IO;

/// <summary>One version step the current build performed on load: <c>FromVersion</c> → <c>FromVersion + 1</c>.</summary>
/// <param name="Added">Members the file did not carry, so nothing was lost — a default applies.</param>
/// <param name="Removed">Members the format dropped.</param>
/// <param name="Changed">Values migration had to derive or rename.</param>
/// <param name="Examples">Up to a few human-readable instances, for the statement.</param>
public sealed record UpgradeStep(int FromVersion, string Description, int Added, int Removed, int Changed,
    IReadOnlyList<string> Examples)
{
    /// <summary>The version the step produced.</summary>
    public int ToVersion => FromVersion + 1;

    /// <summary>The number of members the step touched in any way.</summary>
    public int Total => Added + Removed + Changed;
}

/// <summary>
/// What loading a project did — every migration step that ran, with counts.
/// </summary>
public sealed class UpgradeReport
{
    /// <summary>The version the file carried, or -1 when it was not recorded.</summary>
    public int OriginalVersion { get; internal set; } = -1;

    /// <summary>The version the in-memory project carries after every step.</summary>
    public int FinalVersion { get; internal set; } = 15;

    /// <summary>Gets the steps that ran, in order; empty when the file was already current.</summary>
    public List<UpgradeStep> Steps { get; } = [];

    /// <summary>Whether any upgrade happened at all.</summary>
    public bool WasUpgraded => Steps.Count > 0;

    /// <summary>The plain-text statement the app shows and the tests pin.</summary>
    public string ToText()
    {
        var sb = new StringBuilder();
        // An empty Steps list is the only signal for "already current"; OriginalVersion is not
        // consulted here.
        if (!WasUpgraded)
        {
            sb.Append($"The project is already in the current format (schema {FinalVersion}); nothing was changed.");
            return sb.ToString();
        }

        // Version 0 means the file recorded no version; the step from 0 is counted apart from the
        // real upgrade steps, hence Steps.Count - 1. For example, a file with no version upgraded
        // to 15 through 15 steps reports 14.
        sb.AppendLine(OriginalVersion == 0
            ? $"The project records no format version; it was read as version 1 and upgraded to version {FinalVersion}"
                + $" in {Steps.Count - 1} step(s)."
            : $"The project was saved in format version {OriginalVersion} and was upgraded to version {FinalVersion}"
                + $" in {Steps.Count} step(s).");
        foreach (var s in Steps)
        {
            sb.Append($"• {s.FromVersion} → {s.ToVersion}: {s.Description}");
            // A step that ran but touched nothing still gets its own line, so the list always
            // matches the versions the chain passed through.
            sb.Append(s.Total == 0 ? " Nothing in this file needed changing." : " " + Counts(s) + ".");
            if (s.Examples.Count > 0) sb.Append(" For example: " + string.Join(", ", s.Examples) + ".");
            sb.AppendLine();
        }
        // Loading works on an in-memory copy, and this sentence is part of the pinned statement
        // text.
        sb.Append("The original file is not changed. Save the upgraded project under a new name to keep both.");
        return sb.ToString();
    }

    private static string Counts(UpgradeStep s)
    {
        var parts = new List<string>();
        // Zero counts are left out, so the order is fixed: changed, added, removed. Since this is
        // only called when Total is above zero, the result is never empty.
        if (s.Changed > 0) parts.Add($"{s.Changed} value(s) changed");
        if (s.Added > 0) parts.Add($"{s.Added} added");
        if (s.Removed > 0) parts.Add($"{s.Removed} removed");
        return string.Join(", ", parts);
    }
}
