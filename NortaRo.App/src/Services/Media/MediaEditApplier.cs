using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using NortaRo.Core;
using NortaRo.Core.Media;
using NortaRo.Core.Media.Ffmpeg;
using NortaRo.Core.Model;

namespace NortaRo.App.Services.Media;

/// <summary>
/// Runs a video edit through the shared jobs pipeline and records it once: one undo step per
/// edit, applied to the whole project only when the user asks for that.
/// </summary>
public sealed class MediaEditApplier
{
    private readonly MediaServices _services;

    public MediaEditApplier(MediaServices services)
    {
        _services = services;
    }

    /// <summary>
    /// When set, every edit replaces all uses of the file in the project instead of
    /// only the edited object.
    /// </summary>
    public bool EveryUse { get; set; }

    /// <summary>
    /// Renders one replacement and swaps the file of <paramref name="media"/> (or of every use
    /// of it, see <see cref="EveryUse"/>) in one undo step.
    /// </summary>
    public async Task<Asset> ReplaceAsync(
        ProjectDocument doc, MediaObject media, string title, string outputExtension,
        Func<string, IReadOnlyList<string>> buildArguments, double expectedSeconds, MediaFileChange change)
    {
        // The render completes before the undo step is recorded, so a canceled or failed job
        // leaves the project unchanged.
        Asset asset = (await RenderAsync(doc, media, title, outputExtension, buildArguments, expectedSeconds))
            .Asset;

        // EveryUse is read at apply time, not at render time, so both branches share the same
        // rendered asset.
        doc.Undo.Execute(EveryUse
            ? MediaFileCommands.ReplaceFileEverywhere(doc.Project, media, asset, change, title)
            : MediaFileCommands.ReplaceFile(doc.Project, media, asset, change, title));
        return asset;
    }

    /// <summary>
    /// Extracts a companion audio file, links it below the video and records it as one undo step.
    /// </summary>
    public async Task<AudioObject> AddAudioAsync(
        ProjectDocument doc, MediaObject video, string title, string outputExtension,
        Func<string, IReadOnlyList<string>> buildArguments, double expectedSeconds)
    {
        var asset = (await RenderAsync(doc, video, title, outputExtension, buildArguments, expectedSeconds))
            .Asset;

        // A null command means the audio could not be linked; nothing is recorded and null is
        // returned, though the rendered asset is already imported.
        if (MediaFileCommands.AddExtractedAudio(doc.Project, video, asset, out AudioObject audio) is { } command)
        {
            doc.Undo.Execute(command);
            return audio;
        }

        return null;
    }

    /// <summary>
    /// Renders into a uniquely named scratch folder and imports the result into the catalog.
    /// </summary>
    private async Task<(Asset Asset, MediaInfo Info)> RenderAsync(
        ProjectDocument doc, MediaObject media, string title, string outputExtension,
        Func<string, IReadOnlyList<string>> buildArguments, double expectedSeconds)
    {
        // A fresh GUID folder per render keeps concurrent edits of the same file from writing one
        // output path.
        string folder = Path.Combine(Path.GetTempPath(), "NortaRo", "edit-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);

        try
        {
            // The catalog's original name is preferred over the object name, e.g. "intro.mov"
            // gives "intro-edited.mp4" for a ".mp4" output.
            string stem = Path.GetFileNameWithoutExtension(
                (media.AssetId is { } id ? doc.Project.FindAsset(id)?.OriginalName : null)
                ?? media.Name);
            string output = Path.Combine(folder, stem + "-edited" + outputExtension);

            // The graphs are fixed by the editor; the output path is filled in per run.
            IReadOnlyList<string> arguments = buildArguments(output);

            await _services.Jobs.RunAsync(title + " " + stem, async ctx =>
                await _services.Transcoder.RunGraphAsync(
                    arguments, output, expectedSeconds, new Progress<double>(ctx.Report), ctx.Token));

            MediaInfo info = await _services.Probe.ProbeAsync(output);

            // Import copies the output into the catalog, which is why the scratch folder is
            // deleted afterwards.
            Asset asset = await Task.Run(() => doc.Assets.Import(output));
            if (info is not null)
            {
                // Height is taken together with width and is not checked on its own here.
                if (info.DisplayWidth > 0)
                {
                    asset.PixelWidth = info.DisplayWidth;
                    asset.PixelHeight = info.DisplayHeight;
                }

                if (info.Duration is { } duration)
                {
                    // Rounded to milliseconds, e.g. 12.34567 seconds is stored as 12.346.
                    asset.DurationSeconds = Math.Round(duration.TotalSeconds, 3);
                }
            }

            return (asset, info);
        }
        finally
        {
            // Imported copies live in the catalog, so the scratch folder can always go.
            try { Directory.Delete(folder, recursive: true); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
        }
    }
}
