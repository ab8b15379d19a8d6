using System.Text.Json.Nodes;
using NortaRo.Core.Model;

namespace NortaRo.Publish.Targets;

/// <summary>
/// The SCORM 2004 edition a package declares. <see cref="Third"/> and <see cref="Fourth"/> are other names for
/// <see cref="ThirdEdition"/> and <see cref="FourthEdition"/>. <see cref="FourthEditionDualScorm"/> writes a 4th
/// edition manifest and tells the player to fall back to the SCORM 1.2 runtime where the LMS offers only that.
/// </summary>
public enum Scorm2004Edition
{
    SecondEdition,
    ThirdEdition,
    FourthEdition,
    FourthEditionDualScorm,
    /// <summary>The same as <see cref="ThirdEdition"/>.</summary>
    Third = ThirdEdition,
    /// <summary>The same as <see cref="FourthEdition"/>.</summary>
    Fourth = FourthEdition,
}

/// <summary>What one publish target adds to the web folder: its LMS vocabulary for the player and its manifest.</summary>
public interface IPackageTarget
{
    PublishTarget Target { get; }

    /// <summary>The <c>lms.type</c> the player reads ("none" for no LMS).</summary>
    string LmsType { get; }

    /// <summary>The descriptor file the standard asks for; null when the package has none.</summary>
    IManifestWriter? Manifest { get; }

    /// <summary>Adds the target's own fields to the story's <c>lms</c> object.</summary>
    void DescribeLms(JsonObject lms, Project project, PublishOptions options);
}

/// <summary>Writes a target's descriptor file from the finished package.</summary>
public interface IManifestWriter
{
    string FileName { get; }

    string Write(PackageContext c);
}

/// <summary>A descriptor made of several files (the AICC course structure files).</summary>
public interface IMultiFileManifest : IManifestWriter
{
    /// <summary>Every file name <see cref="WriteAll"/> writes.</summary>
    IReadOnlyList<string> FileNames { get; }

    IReadOnlyList<ManifestFile> WriteAll(PackageContext c);
}

/// <summary>One descriptor file: its package-relative name and its text.</summary>
public sealed record ManifestFile(string Name, string Content);

/// <summary>What a manifest is written from: the published project, the options, the resolved title, every file the
/// package holds (relative, with forward slashes) and whether the course has quiz questions.</summary>
public sealed record PackageContext(
    Project Project,
    PublishOptions Options,
    string Title,
    IReadOnlyList<string> Files,
    bool HasQuiz);

/// <summary>The target for each <see cref="PublishTarget"/>.</summary>
public static class PackageTargets
{
    private static readonly IPackageTarget[] s_all =
    [
        new WebTarget(), new Scorm12Target(), new Scorm2004Target(), new XapiTarget(), new Cmi5Target(), new AiccTarget(),
    ];

    /// <summary>Every target.</summary>
    public static IReadOnlyList<IPackageTarget> All => s_all;

    /// <summary>The target that publishes <paramref name="target"/>.</summary>
    public static IPackageTarget For(PublishTarget target) =>
        s_all.FirstOrDefault(t => t.Target == target)
        ?? throw new ArgumentOutOfRangeException(nameof(target), target, "Unknown publish target.");

    /// <summary>Every descriptor file name any target writes; a publish owns these in its folder.</summary>
    public static IReadOnlyList<string> ManifestFileNames { get; } = s_all
        .Select(t => t.Manifest)
        .OfType<IManifestWriter>()
        .SelectMany(m => m is IMultiFileManifest multi ? multi.FileNames : [m.FileName])
        .Distinct(StringComparer.Ordinal)
        .ToList();
}
