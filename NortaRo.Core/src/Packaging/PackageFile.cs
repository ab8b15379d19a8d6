namespace NortaRo.Core.Packaging;

/// <summary>One file in a package, as the manifest reports it — each entry knows
/// its size and its hash.</summary>
public sealed record PackageFile(string Path, long Size, string Sha256, string Role);

/// <summary>One outside link and where its file landed in the package.</summary>
public sealed record LinkedFileMap(string Original, string Packaged);
