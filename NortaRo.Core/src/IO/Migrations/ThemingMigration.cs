using System;
using System.Text.Json.Nodes;
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.IO.Migrations;

/// <summary>
/// v3 -> v4: multi-theme projects.
/// Each project's flat <c>theme</c> object (and its legacy global Brand) is split at its
/// recorded brand-origin flags into the built slice, one <c>themeLibrary</c> entry per styling
/// set, and the canonical masters stamped from their managed provenance onto the default
/// library theme. Behaviour-preserving: default project -> default theme -> canon templates.
/// </summary>
public sealed class ThemingMigration : IProjectMigration
{
    /// <inheritdoc />
    public int FromVersion => 3;

    /// <inheritdoc />
    public void Migrate(JsonObject project)
    {
        // A project that already has a themeLibrary is treated as migrated, which keeps this step
        // idempotent.
        if (project["themeLibrary"] != null)
        {
            return;
        }

        Theme theme;
        try
        {
            // Round-trips the flat theme through the typed model so that EnsureSetup can build the
            // library from it.
            theme = project["theme"] is JsonObject themeObject
                ? ProjectSerializer.DeserializeFragment<Theme>(themeObject.ToJsonString())
                : new Theme();
        }
        catch (Exception e) when (e is System.Text.Json.JsonException or NotSupportedException or ProjectFormatException)
        {
            // An unreadable theme falls back to defaults rather than failing the whole load.
            theme = new Theme();
        }

        // A throwaway Project is used only to run the setup; its results are then written back as
        // JSON.
        var probe = new Project { Theme = theme };
        ProjectThemes.EnsureSetup(probe);

        project["themeLibrary"] = JsonNode.Parse(ProjectSerializer.SerializeFragment(probe.ThemeLibrary));
        var masters = new JsonArray();
        foreach (SlideMaster master in probe.Masters)
        {
            masters.Add(JsonNode.Parse(ProjectSerializer.SerializeFragment(master)));
        }
        // Replaces any existing masters array entirely with the stamped canonical masters.
        project["masters"] = masters;
        // defaultLayoutId is written only when setup produced one, so an existing value is never
        // overwritten with null.
        if (probe.DefaultLayoutId != null)
        {
            project["defaultLayoutId"] = probe.DefaultLayoutId;
        }
    }
}
