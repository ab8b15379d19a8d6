using NortaRo.Core.Model;
using NortaRo.Publish;
using NortaRo.Publish.Preview;
using Serilog;

namespace NortaRo.App.Services;

/// <summary>
/// Builds interactive previews through the shared publisher pipeline: the same slide/asset
/// transformations the exporters use, isolated in a temporary folder, so what you preview is what you
/// publish. Every call is non-destructive — no project, page or settings state is modified.
/// </summary>
public sealed class PreviewService
{
    public static readonly TimeSpan MaxAge = TimeSpan.FromHours(2);

    private readonly IPublisher _publisher;
    private readonly Func<PublishImageOptions> _imageOptions;

    public PreviewService(IPublisher publisher, Func<PublishImageOptions> imageOptions, string? root = null)
    {
        _publisher = publisher;
        _imageOptions = imageOptions;
        Root = root ?? Path.Combine(Path.GetTempPath(), "NortaRo", "preview");
    }

    public string Root { get; }

    /// <summary>Maps the preview button's scope name to the publisher scope plus the matching scope id.</summary>
    public static (PublishScope Scope, string? ScopeId) ResolveScope(string? scope, Project project, Slide slide)
    {
        // Any unknown or null scope name falls back to the current slide; "FromSlide" publishes
        // the whole project and relies on ResolveStart for where playback begins.
        var publishScope = scope switch
        {
            "Scene" => PublishScope.CurrentScene,
            "Project" or "FromSlide" => PublishScope.EntireProject,
            _ => PublishScope.CurrentSlide,
        };
        var scopeId = publishScope switch
        {
            PublishScope.CurrentScene => project.FindSceneOf(slide)?.Id,
            PublishScope.CurrentSlide => slide.Id,
            _ => null,
        };
        return (publishScope, scopeId);
    }

    /// <summary>A "from here" scope previews the frozen project but starts playback on the clicked slide.</summary>
    public static string? ResolveStart(string? scope, Slide slide) =>
        scope == "FromSlide" ? slide.Id : null;

    /// <summary>
    /// Runs one preview build on a snapshot of the project, publishing into a fresh temp folder. The optional
    /// prepare step runs on the snapshot only, never on the live project; when playback starts on a given
    /// slide, the snapshot's player cover is adjusted accordingly.
    /// </summary>
    public async Task<PublishResult> BuildAsync(
        Project project,
        NortaRo.Core.IO.IAssetStore assets,
        PublishScope scope,
        string? scopeId,
        IProgress<PublishProgress>? progress = null,
        CancellationToken cancellationToken = default,
        string? startSlideId = null,
        Action<Project>? prepare = null,
        PreviewAssetReuse? reuse = null)
    {
        var snapshot = await NortaRo.Core.IO.ModelCloner.SnapshotAsync(project, cancellationToken);
        // An unknown start slide is ignored: the snapshot keeps its own start slide and cover
        // settings.
        if (startSlideId is not null && snapshot.AllSlides().Any(x => x.Id == startSlideId))
        {
            snapshot.StartSlideId = startSlideId;
            var player = snapshot.Player;
            // Starting mid-course turns a cover's placement into Sidebar, so playback from this
            // slide still shows it.
            if (player.CoverAssetId is not null)
            {
                player.CoverPlacement = PlayerCoverPlacement.Sidebar;
            }
        }

        // Runs after the start-slide adjustment and before publishing, on the snapshot only.
        prepare?.Invoke(snapshot);
        // The millisecond timestamp gives each build its own folder, so a preview that is still
        // open is never overwritten; two builds in the same millisecond would share one.
        var folder = Path.Combine(Root, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff"));
        var options = new PublishOptions
        {
            OutputDirectory = folder,
            IsPreview = true,
            Scope = scope,
            ScopeId = scopeId,
            Target = PublishTarget.Html5Static,
            Images = _imageOptions(),
            AssetReuse = reuse,
        };
        var result = await Task.Run(
            () => _publisher.PublishAsync(snapshot, assets, options, progress, cancellationToken),
            cancellationToken);
        // Set only after a real build, so WarmUpAsync becomes a no-op once any preview has
        // published.
        IsWarm = true;
        // Cleanup runs fire-and-forget and always spares the folder just built; older folders stay
        // until they pass MaxAge.
        _ = Task.Run(() => CleanupOld(folder));
        return result;
    }

    /// <summary>
    /// Builds a SCORM package in a throwaway folder and writes a test harness for its entry file
    /// (see <see cref="ScormTestHarness"/>). Returns the publish result and the harness URL.
    /// Non-destructive: the project is snapshotted first.
    /// </summary>
    public async Task<(PublishResult Result, string HarnessUrl)> BuildScormTestAsync(
        Project project,
        NortaRo.Core.IO.IAssetStore assets,
        PublishTarget target,
        IProgress<PublishProgress>? progress = null,
        CancellationToken cancellationToken = default)
    {
        // Checked before the snapshot is taken, so an unsupported target does no work.
        if (target is not (PublishTarget.Scorm12 or PublishTarget.Scorm2004))
        {
            throw new ArgumentException("The SCORM test harness runs SCORM 1.2 and SCORM 2004 packages.", nameof(target));
        }

        var snapshot = await NortaRo.Core.IO.ModelCloner.SnapshotAsync(project, cancellationToken);
        // The "-scorm" suffix keeps a package folder apart from a preview built in the same
        // millisecond; CleanupOld still treats both alike.
        var folder = Path.Combine(Root, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + "-scorm");
        var options = new PublishOptions
        {
            OutputDirectory = folder,
            Scope = PublishScope.EntireProject,
            Target = target,
            CreateZip = false,
            Images = _imageOptions(),
        };
        var result = await Task.Run(
            () => _publisher.PublishAsync(snapshot, assets, options, progress, cancellationToken),
            cancellationToken);
        // The harness is written for the publisher's entry file inside the unzipped output folder,
        // which is why CreateZip is off.
        var harnessUrl = ScormTestHarness.Write(result.EntryFile);
        _ = Task.Run(() => CleanupOld(folder));
        return (result, harnessUrl);
    }

    public bool IsWarm { get; private set; }

    /// <summary>Starts (once) a tiny throwaway build so the publisher is ready.</summary>
    public Task WarmUpAsync() =>
        IsWarm ? Task.CompletedTask : Task.Run(async () =>
        {
            // A GUID folder so concurrent warm-ups never collide; it is deleted in finally whether
            // or not the build succeeded.
            var folder = Path.Combine(Root, "warm-up-" + Guid.NewGuid().ToString("N"));
            try
            {
                using var assets = new NortaRo.Core.IO.FileAssetStore(null);
                var project = NortaRo.Core.Model.Project.CreateNew("Warm-up");
                var slide = project.Scenes[0].Slides[0];
                await _publisher.PublishAsync(project, assets, new PublishOptions
                {
                    OutputDirectory = folder,
                    IsPreview = true,
                    Scope = PublishScope.CurrentSlide,
                    ScopeId = slide.Id,
                    Target = PublishTarget.Html5Static,
                });
                // Only a successful build marks the publisher warm; a skipped warm-up leaves
                // IsWarm false so a later call tries again.
                IsWarm = true;
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or InvalidOperationException or ArgumentException or NotImplementedException)
            {
                Log.Debug(ex, "Preview publisher warm-up skipped");
            }
            finally
            {
                try { if (Directory.Exists(folder)) Directory.Delete(folder, recursive: true); }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            }
        });

    /// <summary>Removes preview folders older than <see cref="MaxAge"/> that are not the given live one.</summary>
    public static void CleanupOld(string keep)
    {
        try
        {
            // Scans the parent of the kept folder, so every sibling under Root, warm-up and SCORM
            // folders included, is a candidate.
            var dirs = Directory.GetDirectories(Path.GetDirectoryName(keep)!);
            foreach (var dir in dirs.Where(d => !string.Equals(d, keep, StringComparison.OrdinalIgnoreCase)
                                                && Directory.GetCreationTimeUtc(d) < DateTime.UtcNow - MaxAge))
            {
                // An IO or access error on one folder ends the whole sweep silently; the remaining
                // folders wait for the next build.
                Directory.Delete(dir, recursive: true);
            }
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
    }
}
