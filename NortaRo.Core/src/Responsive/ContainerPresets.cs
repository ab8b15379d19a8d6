using NortaRo.Core.Model;

namespace NortaRo.Core.Responsive;

/// <summary>
/// Ready-made container skeletons offered by the insert menu and used by the responsive
/// starter layouts: a hero band, rows of equal columns, sidebar + content and a static box.
/// </summary>
public static class ContainerPresets
{
    /// <summary>Every preset as (id, name), in menu order.</summary>
    public static IReadOnlyList<(string, string)> All { get; } =
    [
        ("hero", "Hero"),
        ("2-columns", "Two columns"),
        ("3-columns", "Three columns"),
        ("sidebar-content", "Sidebar + content"),
        ("static-box", "Static box"),
    ];

    /// <summary>A new container tree for a preset id; throws for an unknown id.</summary>
    public static ContainerObject Create(string id)
    {
        var container = id switch
        {
            "hero" => new ContainerObject
            {
                Name = "Hero", Direction = LayoutDirection.Column, Justify = JustifyContent.Center, AlignItems = AlignItems.Center,
                WidthMode = SizeMode.Fill, HeightMode = SizeMode.Hug, Width = 100, Height = 240, Gap = 16,
                Padding = Insets.Uniform(48), Fill = "@primary",
            },
            "2-columns" => StructureBuilder.Build(StructurePresets.Find(StructurePresets.TwoEqual)!),
            "3-columns" => StructureBuilder.Build(StructurePresets.Find(StructurePresets.ThreeEqual)!),
            "sidebar-content" => StructureBuilder.Build(StructurePresets.Find(StructurePresets.SidebarContent)!),
            "static-box" => new ContainerObject
            {
                Name = "Static Box", Mode = ContainerMode.Static, WidthMode = SizeMode.Fill, Width = 100, Height = 360,
            },
            _ => throw new ArgumentException($"Unknown container preset '{id}'.", nameof(id)),
        };
        container.Preset = id;
        return container;
    }
}
