namespace NortaRo.Publish;

/// <summary>
/// How an export is assembled for a web host rather than a learning management system.
/// </summary>
public sealed record PublishWebOptions
{
    /// <summary>
    /// Empty or whitespace counts as unset for IsActive.
    /// </summary>
    public string? AssetBaseUrl { get; init; }

    public bool HashFileNames { get; init; }

    public bool NoIndex { get; init; }

    public bool ContentSecurityPolicy { get; init; }

    /// <summary>Whether the package needs anything the base profile does not already say: any one of these being set.</summary>
    public bool IsActive => !string.IsNullOrWhiteSpace(AssetBaseUrl) || HashFileNames || NoIndex || ContentSecurityPolicy;
}
