using NortaRo.Core.Versioning;
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace NortaRo.Core.Packaging;

/// <summary>
/// A whole export package, described. The manifest is data, never policy: it
/// records what is in the folder and how it was made.
/// </summary>
public sealed class PackageManifest
{
    /// <summary>
    /// Format and version are written into every manifest, so a reader can reject a folder it does
    /// not understand.
    /// </summary>
    public const string FormatName = "nortaro-package";
    public const int CurrentVersion = 1;
    public const string EntryName = "manifest.json";

    public string Format { get; set; } = FormatName;
    public int Version { get; set; } = CurrentVersion;
    public DateTime CreatedUtc { get; set; }

    /// <summary>Display title.</summary>
    public string Title { get; set; } = "";
    /// <summary>The project inside, "course/project.cfproj" style.</summary>
    public string ProjectFile { get; set; } = "";
    /// <summary>
    /// Each entry records the size and hash of one file in the package, so its contents can be
    /// checked after copying.
    /// </summary>
    public List<PackageFile> Files { get; set; } = new();

    // Each outside link and the file it was packaged as.
    public List<LinkedFileMap> Linked { get; set; } = new();

    // What the packaging run found wanting, so the manifest explains its own folder.
    public List<string> MissingAssets { get; set; } = new();
    /// <summary>
    /// These lists only report what was missing at packaging time; an empty list means nothing was
    /// found wanting.
    /// </summary>
    public List<string> MissingExternal { get; set; } = new();

    // What the folder can and cannot do once opened.
    public bool HasPublishedOutput { get; set; }
    public int SlideCount { get; set; }
}
