namespace NortaRo.Core.IO;

/// <summary>What kind of file a launch request references.</summary>
public enum LaunchFileKind
{
    /// <summary>Nothing to open.</summary>
    None,

    /// <summary>A .cfproj project archive.</summary>
    Project,

    /// <summary>A .cftemplate template archive.</summary>
    Template,

    /// <summary>A .cftheme theme file.</summary>
    Theme,
}

/// <summary>The file a process was asked to open at launch (argv / file association).</summary>
public sealed record LaunchRequest(LaunchFileKind Kind, string? Path)
{
    /// <summary>No launch file — start with the normal startup flow.</summary>
    public static LaunchRequest None { get; } = new(LaunchFileKind.None, null);
}
