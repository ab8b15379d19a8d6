using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using NortaRo.Core.ContentModel;

namespace NortaRo.Core.Packaging;

/// <summary>
/// Outcome of unpacking a .forge package: the extracted project path, its manifest,
/// the files that failed verification and the folder holding the published output.
/// </summary>
public sealed record UnpackResult(
    string ProjectPath,
    PackageManifest Manifest,
    IReadOnlyList<string> CorruptFiles,
    string PublishedFolder);
