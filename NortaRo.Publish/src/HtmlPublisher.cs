using System.Buffers;
using System.IO.Compression;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Zip;
using NortaRo.Core.Linking;
using NortaRo.Core.Media;
using NortaRo.Core.Model;
using NortaRo.Core.Validation;
using NortaRo.Player;

namespace NortaRo.Publish;

/// <summary>
/// Publishes a course as a folder of plain HTML, CSS, JavaScript and JSON.
/// </summary>
public sealed class HtmlPublisher : IPublisher
{
    /// <summary>The fixed output files a publish owns and replaces in its folder.</summary>
    public static readonly IReadOnlyList<string> OwnedFiles =
    [
        "index.html", "player.js", "player.css", "course.css", "story.json", "story.js", "cf-integrity.json",
        .. Targets.PackageTargets.ManifestFileNames,
    ];

    public Task<PublishResult> PublishAsync(Project project, IAssetStore assets, PublishOptions options,
        IProgress<PublishProgress>? progress = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(assets);
        ArgumentNullException.ThrowIfNull(options);
        if (string.IsNullOrWhiteSpace(options.OutputDirectory))
        {
            throw new ArgumentException("OutputDirectory is required.", nameof(options));
        }

        return Task.Run(() => PublishCore(project, assets, options, progress, cancellationToken),
            cancellationToken);
    }

    private static PublishResult PublishCore(Project project, IAssetStore store, PublishOptions options,
        IProgress<PublishProgress>? progress, CancellationToken ct)
    {
        // Every file this publish wrote, relative to the output folder.
        // It feeds the web deployment and the package manifest.
        List<string> files = [];
        var warnings = new List<string>();

        void Report(double fraction, string message)
        {
            progress?.Report(new PublishProgress(fraction, message));
            ct.ThrowIfCancellationRequested();
        }

        var expected = new Dictionary<string, string>(StringComparer.Ordinal);
        string? outDirForHashes = null;
        void WriteFile(string dir, string name, string content)
        {
            var bytes = new UTF8Encoding(encoderShouldEmitUTF8Identifier: false).GetBytes(content);
            var target = Path.Combine(dir, name.Replace('/', Path.DirectorySeparatorChar));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.WriteAllBytes(target, bytes);
            expected[Path.GetRelativePath(outDirForHashes!, target).Replace('\\', '/')] =
                PackageIntegrity.Hash(bytes);
        }

        // Every surface must publish the same course. One normalized project feeds the structural build
        // and the asset list, so the copied images and CSS match the players' slides and story.
        project = HiddenObjects.Prune(project);

        // Variant slides embed their source as a function, which the strict JSON the player reads cannot carry.
        project = SymbolSync.Expanded(project);

        // A project with several languages publishes one version per language.
        var plan = LanguageOutputs.Prepare(project, options, warnings);
        project = plan.Primary;
        options = options with { PackageLanguages = plan.PackageLanguages };
        Report(0.02, "Validating project");
        foreach (var issue in ProjectValidator.Validate(project))
        {
            if (issue.Severity != Core.Validation.IssueSeverity.Info)
            {
                warnings.Add($"{issue.Severity}: {issue.Message}");
            }
        }

        Report(0.1, "Building story");
        var build = StoryBuilder.Build(project, options);
        warnings.AddRange(build.Warnings);
        var variants = plan.Variants
            .Select(v => (v.Code, StoryBuilder.Build(v.Project, options))).ToList();

        var title = options.Title ?? project.Title;
        var outDir = Path.GetFullPath(options.OutputDirectory);
        outDirForHashes = outDir;
        var single = options.SingleFile && !options.IsPreview;
        var minify = options.Minify && !options.IsPreview;

        Report(0.2, "Preparing output folder");
        PrepareOutput(outDir);

        var used = build.UsedAssets
            .Concat(variants.SelectMany(v => v.Item2.UsedAssets))
            .Concat(project.Assets.Where(a => a.Kind == AssetKind.Font ||
                project.ThemeLibrary.Themes.Any(t => t.Fonts.Major.EmbedAssetId == a.Id ||
                    t.Fonts.Minor.EmbedAssetId == a.Id)))
            .DistinctBy(a => a.Id).ToList();
        var assetOutputs = new List<Asset>();
        IReadOnlyDictionary<string, string> compressed = new Dictionary<string, string>();

        // Compression is the slow part, so it gets its own slice of the bar.
        double copyStart = 0.25;
        double copySpan = 0.45;
        void ReportMedia(double f) =>
            progress?.Report(new PublishProgress(0.22 + 0.4 * f, "Compressing media"));

        // The compressed copy wins over an optimised picture, which wins over the stored original.
        Stream OpenSource(Asset asset, OptimizedImage? optimizedImage)
        {
            if (compressed.TryGetValue(asset.Id, out var compressedPath))
            {
                return File.OpenRead(compressedPath);
            }

            var optimizedPath = optimizedImage?.Path;
            return optimizedPath == null ? store.OpenReadOnce(asset) : File.OpenRead(optimizedPath);
        }

        var media = options.Media;
        if (media is { IsActive: true } && !options.IsPreview)
        {
            Report(0.22, "Compressing media");
            var result = MediaCompression.CompressAsync(used, store, media, new Progress<double>(ReportMedia), ct)
                .GetAwaiter()
                .GetResult();
            compressed = result.Files;
            warnings.AddRange(result.Messages);
            copyStart = 0.62;
            copySpan = 0.08;
        }

        // Images the same way: re-encoding pictures is what shrinks a course.
        // The AVIF and mobile copies go into the same assets folder under the picture's own name,
        // so a picture stays one logical asset and two of them can never share a file name.
        IReadOnlyDictionary<string, OptimizedImage> optimized = new Dictionary<string, OptimizedImage>();
        ImageOptimizationSummary? imageSummary = null;
        // The browser's verdict on the freshly written .avif, when the optimiser produced one.
        string? avifProbe = null;
        var images = options.Images;
        if (images is { IsActive: true } && !options.IsPreview)
        {
            // AVIF is the slowest thing here, so it gets the rest of the bar.
            double imageStart = copyStart - 0.03;
            double imageSpan = (0.7 - imageStart) * 0.8;
            Report(imageStart, "Optimising pictures");
            ImageOptimizationResult result = ImageOptimization.OptimizeAsync(project, used, store, images,
                    new Progress<double>(f => progress?.Report(new PublishProgress(imageStart + imageSpan * f,
                        "Optimising pictures"))), ct)
                .GetAwaiter()
                .GetResult();
            optimized = result.Files;
            imageSummary = result.Summary.Considered > 0 ? result.Summary : null;
            avifProbe = result.AvifProbe;
            warnings.AddRange(result.Messages);
            copyStart = imageStart + imageSpan;
            copySpan = 0.7 - copyStart;
        }

        PreviewAssetReuse? previewReuse = options.IsPreview ? options.AssetReuse : null;
        previewReuse?.Begin();

        var imageVariants = new JsonArray();

        JsonObject ImageVariantsNode() => new JsonObject
        {
            ["probe"] = avifProbe != null ? new JsonObject { ["avif"] = avifProbe } : new JsonObject(),
            ["images"] = imageVariants.DeepClone(),
        };

        var byHash = new Dictionary<string, string>(StringComparer.Ordinal);
        var renamed = new Dictionary<string, string>(StringComparer.Ordinal);
        for (var index = 0; index < used.Count; index++)
        {
            var asset = used[index];
            Report(copyStart + copySpan * (index + 1) / Math.Max(1, used.Count), "Copying " + asset.OriginalName);
            if (!store.Exists(asset))
            {
                warnings.Add($"Asset file for '{asset.OriginalName}' ({asset.Id}) is missing and was skipped.");
                continue;
            }

            var fileName = SafeFileName(asset.FileName);
            var destination = Path.Combine(outDir, "assets", fileName);
            Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
            string? reusedHash = null;
            string? previewKey = null;

            // An SVG is vector markup, not a raster, so it is never re-encoded; instead its active
            // content (scripts, event handlers, foreign documents) is removed. Anything else
            // is copied from its best available source.
            if (Path.GetExtension(fileName).Equals(".svg", StringComparison.OrdinalIgnoreCase))
            {
                string text;
                using (var source = store.OpenRead(asset))
                {
                    using var reader = new StreamReader(source, Encoding.UTF8, detectEncodingFromByteOrderMarks: true);
                    text = reader.ReadToEnd();
                }

                try
                {
                    var safe = SvgSanitizer.Sanitize(text);
                    File.WriteAllText(destination, safe.Svg, new UTF8Encoding(false));
                    if (safe.Removed.Count > 0)
                    {
                        warnings.Add($"SVG '{asset.OriginalName}': removed unsafe content ({string.Join(", ", safe.Removed.Take(3))}).");
                    }
                }
                catch (InvalidDataException ex)
                {
                    warnings.Add($"SVG '{asset.OriginalName}' is not a safe SVG and was skipped: {ex.Message}");
                    continue;
                }
            }
            else
            {
                optimized.TryGetValue(asset.Id, out var optimizedImage);

                // A smaller encoding changes the extension, so the file and every place that refers to it
                // must change together. The original keeps its type and its name.
                if (optimizedImage?.Path != null &&
                    !string.Equals(Path.GetExtension(fileName), optimizedImage.Extension, StringComparison.OrdinalIgnoreCase))
                {
                    var updated = Path.ChangeExtension(fileName, optimizedImage.Extension);
                    renamed[fileName] = updated;
                    fileName = updated;
                    destination = Path.Combine(outDir, "assets", fileName);
                }

                // An optimised copy is never cached: it depends on the options, and producing it again is fast next to the hash.
                previewKey = previewReuse != null && optimizedImage == null && !compressed.ContainsKey(asset.Id)
                    ? PreviewAssetReuse.Key(store, asset)
                    : null;
                reusedHash = previewReuse?.TryReuse(previewKey, destination);
                if (reusedHash == null)
                {
                    try
                    {
                        reusedHash = CopyHashing(OpenSource(asset, optimizedImage), destination, ct);
                    }
                    catch (Core.IO.AssetDamagedException)
                    {
                        // A damaged asset the store no longer reports is skipped; otherwise the copy is tried once more.
                        if (!store.Exists(asset))
                        {
                            TryDeleteFile(destination);
                            warnings.Add($"Asset file for '{asset.OriginalName}' ({asset.Id}) is damaged in the project file and was skipped.");
                            continue;
                        }

                        reusedHash = CopyHashing(OpenSource(asset, optimizedImage), destination, ct);
                    }

                    previewReuse?.Remember(previewKey, destination, reusedHash);
                }
            }

            string copiedHash;
            if (reusedHash != null)
            {
                copiedHash = reusedHash;
            }
            else
            {
                using var stream = File.OpenRead(destination);
                copiedHash = Convert.ToHexString(SHA256.HashData(stream));
            }

            // Identical content already present under another name: reference that copy instead.
            if (byHash.TryGetValue(copiedHash, out var existing) &&
                string.Equals(Path.GetExtension(existing), Path.GetExtension(fileName), StringComparison.OrdinalIgnoreCase))
            {
                File.Delete(destination);
                previewReuse?.Repoint(previewKey, Path.Combine(outDir, "assets", existing));
                renamed[fileName] = existing;
                continue;
            }

            byHash[copiedHash] = fileName;
            files.Add("assets/" + fileName);
            if (reusedHash != null)
            {
                // The hash from the copy is uppercase hex; the integrity manifest keeps it lowercase.
                expected[Path.GetRelativePath(outDir, destination).Replace('\\', '/')] = reusedHash.ToLowerInvariant();
            }

            // With a true single file the AVIF and mobile copies stay out: they cannot be reached.
            if (!single && optimized.TryGetValue(asset.Id, out var extras) && extras != null &&
                (extras.AvifPath != null || extras.MobilePath != null))
            {
                var variant = new JsonObject { ["src"] = "assets/" + Uri.EscapeDataString(fileName) };
                if (extras.AvifPath != null)
                {
                    var avifName = Path.GetFileNameWithoutExtension(fileName) + ".avif";
                    File.Copy(extras.AvifPath, Path.Combine(outDir, "assets", avifName), overwrite: true);
                    files.Add("assets/" + avifName);
                    variant["avif"] = "assets/" + Uri.EscapeDataString(avifName);
                }

                if (extras.MobilePath != null)
                {
                    var mobileName = Path.GetFileNameWithoutExtension(fileName) + ".mobile" +
                        Path.GetExtension(extras.MobilePath);
                    File.Copy(extras.MobilePath, Path.Combine(outDir, "assets", mobileName), overwrite: true);
                    files.Add("assets/" + mobileName);
                    variant["mobile"] = "assets/" + Uri.EscapeDataString(mobileName);
                }

                imageVariants.Add(variant);
            }

            assetOutputs.Add(asset);
        }

        foreach (var package in (build.WebPackages ?? Array.Empty<Asset>())
            .Concat(variants.SelectMany(v => v.Item2.WebPackages ?? Array.Empty<Asset>()))
            .DistinctBy(a => a.Id))
        {
            if (!store.Exists(package))
            {
                warnings.Add($"The web package '{package.OriginalName}' is missing and was skipped.");
                continue;
            }

            Report(0.72, $"Copying web package {package.OriginalName}");
            using var stream = store.OpenRead(package);
            var extracted = WebPackage.Extract(stream, Path.Combine(outDir, "web", package.Id));
            files.AddRange(extracted.Files.Select(f => $"web/{package.Id}/{f}"));
            warnings.AddRange(extracted.Skipped.Select(s => $"Web package '{package.OriginalName}': skipped {s}."));
        }

        Report(0.74, "Preparing 3D models");
        var allStories = new List<JsonObject> { build.Story }
            .Concat(variants.Select(v => v.Item2.Story)).ToList();
        Model3DPublishing.Complete(allStories, project, store, outDir, files, warnings);
        LottiePublishing.Complete([build.Story, .. variants.Select(v => v.Item2.Story)], project, store, outDir, files, warnings);

        // The optimised assets are already on disk, so their properties can be baked next.
        PictureEffectResult? pictureEffects = null;
        var processor = options.Images?.Processor;
        if (processor != null)
        {
            Report(0.73, "Applying picture effects");
            var usedIds = used.Select(a => a.Id).ToHashSet(StringComparer.Ordinal);
            var effected = project.AllSlidesAndBankSlides().SelectMany(s => s.AllObjects()).OfType<ImageObject>()
                .Where(i => (i.AssetId != null && usedIds.Contains(i.AssetId)) ||
                    i.States.Any(st => st.ImageAssetId != null && usedIds.Contains(st.ImageAssetId)));
            var imageOptions = options.Images!;
            bool writable = !options.IsPreview && imageOptions.IsActive &&
                (imageOptions.Quality != default || imageOptions.ResizeToDisplaySize || imageOptions.Format != ImageOutputFormat.Original);
            var scratch = Path.Combine(imageOptions.CacheDirectory ?? Path.Combine(Path.GetTempPath(), "NortaRo", "publish-images"), "effects");
            pictureEffects = PictureEffectBaking.BakeAsync(project, effected, store, processor, scratch, writable, imageOptions.ParallelJobs, ct)
                .GetAwaiter().GetResult();
            warnings.AddRange(pictureEffects.Messages);
            foreach (var baked in pictureEffects.Files)
            {
                Directory.CreateDirectory(Path.Combine(outDir, "assets"));
                File.Copy(baked.Path, Path.Combine(outDir, "assets", baked.FileName), overwrite: true);
                files.Add("assets/" + baked.FileName);
            }

            PictureEffectBaking.PatchStory(build.Story, pictureEffects);
            foreach (var variant in variants)
            {
                PictureEffectBaking.PatchStory(variant.Item2.Story, pictureEffects);
            }
        }

        Report(0.75, "Writing player files");

        if (imageVariants.Count > 0)
        {
            build.Story["imageVariants"] = ImageVariantsNode();
            foreach (var variant in variants)
            {
                variant.Item2.Story["imageVariants"] = ImageVariantsNode();
            }
        }

        // Only the features the course uses are packaged. Preview always ships the complete player.
        var packaging = options.IsPreview || !options.SplitPlayer
            ? PlayerPackagingMode.Monolithic
            : single ? PlayerPackagingMode.SingleFile : PlayerPackagingMode.SplitFiles;
        var featureScan = new SortedSet<string>(StringComparer.Ordinal);
        if (packaging != PlayerPackagingMode.Monolithic)
        {
            featureScan.UnionWith(PlayerFeatureScan.Stamp(build.Story));
            foreach (var variant in variants)
            {
                featureScan.UnionWith(PlayerFeatureScan.Stamp(variant.Item2.Story));
            }

            if (options.Review)
            {
                featureScan.Add("review");
            }
        }

        var rootJson = build.Story.ToJsonString(JsonFormats.CompactRelaxed);
        foreach (var (oldName, newName) in renamed)
        {
            rootJson = rootJson.Replace("assets/" + Uri.EscapeDataString(oldName),
                "assets/" + Uri.EscapeDataString(newName), StringComparison.Ordinal);
        }

        var storyJsons = new List<(string?, string)>();
        foreach (var (code, result) in variants)
        {
            var json = result.Story.ToJsonString(JsonFormats.CompactRelaxed);
            foreach (var (oldName, newName) in renamed)
            {
                json = json.Replace("assets/" + Uri.EscapeDataString(oldName),
                    "assets/" + Uri.EscapeDataString(newName), StringComparison.Ordinal);
            }

            storyJsons.Add((code, json));
            warnings.AddRange(result.Warnings.Where(w => !warnings.Contains(w)));
        }

        if (minify)
        {
            Report(0.77, "Minifying player files");
        }

        var bundle = PlayerPackaging.Build(featureScan, packaging, minify);
        warnings.AddRange(bundle.Warnings.Where(w => !warnings.Contains(w)));
        var playerJs = bundle.CoreScript;
        var playerCss = PlayerResources.ReadText("player.css");
        var courseCss = BuildCourseCss(project, assetOutputs, options);
        // Sizes captured before any minifier mangles the text. The report and the single-file build need the
        // textual originals, which only exist for source the packager derived, never for a file copied verbatim.
        var originalSizes = new Dictionary<string, long>(StringComparer.Ordinal);

        // Runs a minifier; its warning is kept, otherwise the size of the input is recorded.
        string MeasureAndWarn(string name, string text, Func<string, string, (string Text, string? Warning)> minifier)
        {
            var (minified, warning) = minifier(text, name);
            if (warning != null)
            {
                warnings.Add(warning);
            }
            else
            {
                originalSizes[name] = Encoding.UTF8.GetByteCount(text);
            }

            return minified;
        }

        if (bundle.CoreOriginalBytes is { } coreOriginal)
        {
            originalSizes["player.js"] = coreOriginal;
        }

        foreach (var module in bundle.Modules)
        {
            if (module.OriginalBytes is { } moduleOriginal)
            {
                originalSizes[module.Path] = moduleOriginal;
            }
        }

        if (minify)
        {
            playerCss = MeasureAndWarn("player.css", playerCss, PublishMinifier.Css);
            courseCss = MeasureAndWarn("course.css", courseCss, PublishMinifier.Css);
            // The bundle was written minified already, so it is not run through the minifier a second time.
        }

        var language = build.Story["dir"]?.GetValue<string>();

        var web = options.IsPreview ? null : options.Web;
        var headMeta = WebDeployment.HeadMeta(web,
            WebDeployment.NeedsEval(rootJson) || storyJsons.Any(v => WebDeployment.NeedsEval(v.Item2)), single,
            !options.IsPreview);
        // The story's load-error text goes on the page too: when the story itself does not load, the page is all there is.
        if (build.Story["labels"]?["loadError"]?.GetValue<string>() is { } loadError)
            headMeta += "<meta name=\"cf-load-error\" content=\"" + WebUtility.HtmlEncode(loadError) + "\">\n";

        var sizeEntries = new List<PublishSizeEntry>();
        if (single)
        {
            Report(0.8, "Building a single file");
            var texts = new SingleFileBuild.Texts { Story = rootJson, Variants = storyJsons, CourseCss = courseCss };
            var (entries, claimed) = SingleFileBuild.EmbedAssets(outDir, texts, warnings);
            files.RemoveAll(claimed.Contains);
            sizeEntries.AddRange(entries);

            // Each script is measured before the publisher lets go of it, so the report can name it and say which
            // minifier changed it, instead of quietly reporting a file as re-compressed.
            foreach (var (packageFile, text) in new[] { ("player.js", playerJs), ("player.css", playerCss), ("course.css", texts.CourseCss) })
            {
                sizeEntries.Add(new PublishSizeEntry(
                    packageFile,
                    PublishSizeReport.KindOf(packageFile),
                    Encoding.UTF8.GetByteCount(text),
                    originalSizes.TryGetValue(packageFile, out var original) ? original : null,
                    true));
            }

            // The scripts and styles are inside the document and already have their entries above.
            originalSizes.Clear();
            WriteFile(outDir, "index.html", BuildIndexHtml(title, project.Language, texts.Story, language,
                texts.Variants, new InlineParts(playerJs, playerCss, texts.CourseCss), headMeta));
            files.Add("index.html");
        }
        else
        {
            Report(0.8, "Writing course data");
            string? storyScriptSrc = null;
            var storyScriptSrcs = new List<string>();
            // The root story and one story per translation: each keeps its own screen and accessibility text.
            foreach (var (code, script) in new (string? Code, string Json)[] { (null, rootJson) }.Concat(storyJsons))
            {
                foreach (var part in StoryParts.Split(script, code))
                {
                    WriteFile(outDir, part.Path, part.Script);
                    files.Add(part.Path);
                    if (code == null && part.Path == StoryParts.RootPath(null))
                    {
                        storyScriptSrc = part.Script;
                    }
                    else if (code == null)
                    {
                        storyScriptSrcs.Add($"{part.Path}?v={StoryParts.ShortHash(part.Script)}");
                    }
                }
            }

            if (options.WriteStoryJson)
            {
                WriteFile(outDir, "story.json", rootJson);
                files.Add("story.json");
                foreach (var (code, json) in storyJsons)
                {
                    var jsonName = StoryFileName(code!);
                    WriteFile(outDir, jsonName, json);
                    files.Add(jsonName);
                }
            }

            WriteFile(outDir, "player.js", playerJs);
            foreach (var module in bundle.Modules)
            {
                WriteFile(outDir, module.Path, module.Script);
                files.Add(module.Path);
            }

            WriteFile(outDir, "player.css", playerCss);
            WriteFile(outDir, "course.css", courseCss);
            WriteFile(outDir, "index.html", BuildIndexHtml(title, project.Language, null, language,
                null, null, headMeta, $"{StoryParts.RootPath(null)}?v={StoryParts.ShortHash(storyScriptSrc)}",
                storyScriptSrcs.Count <= 40 ? storyScriptSrcs : null));
            files.AddRange(["index.html", "player.js", "player.css", "course.css"]);
        }

        // After every file exists, so the rewrite sees the whole folder.
        if (web != null && (web.HashFileNames || !string.IsNullOrWhiteSpace(web.AssetBaseUrl)))
        {
            if (single)
            {
                warnings.Add("The asset base URL and hashed file names do not apply to a single-file build and were ignored.");
            }
            else
            {
                Report(0.83, "Preparing files for the web server");
                WebDeployment.Apply(outDir, web, files);

                // Hashing renames the files, so the hashes gathered so far no longer describe the output.
                expected.Clear();
            }
        }

        var verify = options.VerifyPackage && !options.IsPreview;
        if (verify)
        {
            // The integrity file is written later, but belongs in the package's file list.
            files.Add("cf-integrity.json");
        }

        // Target-specific extra files (SCORM manifest, xAPI config) are listed and hashed along with the rest.
        var manifest = Targets.PackageTargets.For(options.Target).Manifest;
        if (manifest is { } && !options.IsPreview)
        {
            Report(0.85, $"Writing {manifest.FileName}");
            bool quizQuestions = project.AllSlidesAndBankSlides().SelectMany(s => s.AllObjects())
                .OfType<NortaRo.Core.Model.QuizQuestionObject>().Any();
            var manifestContext = new Targets.PackageContext(
                project, options, title, files, quizQuestions);
            if (manifest is Targets.IMultiFileManifest bundleManifest)
            {
                foreach (var file in bundleManifest.WriteAll(manifestContext))
                {
                    WriteFile(outDir, file.Name, file.Content);
                }
            }
            else
            {
                WriteFile(outDir, manifest.FileName, manifest.Write(manifestContext));
            }
        }

        if (verify)
        {
            Report(0.87, "Checking the published files");
            PackageIntegrity.Write(outDir, expected, ct);
            var bad = PackageIntegrity.VerifyFolder(outDir, false, ct);
            if (bad.Count > 0)
            {
                throw new PublishVerificationException("Publishing failed: the published files did not pass the integrity check. " +
                    string.Join(" ", bad.Take(5)));
            }
        }

        // Read last, when every file is final. The size report itself is written beside the folder.
        PublishSizeReport? sizes = null;
        string? sizeReportPath = null;
        if (!options.IsPreview)
        {
            sizes = PublishSizeReport.Scan(outDir, originalSizes, sizeEntries);
            if (options.WriteSizeReport)
            {
                sizeReportPath = outDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) +
                    ".size-report.html";
                File.WriteAllText(sizeReportPath, sizes.ToHtml(title), new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
            }
        }

        string? zip = null;
        if (options.CreateZip && !options.IsPreview)
        {
            Report(0.92, "Creating zip");
            zip = outDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + ".zip";
            if (File.Exists(zip))
            {
                File.Delete(zip);
            }

            ZipFolder.Create(outDir, zip, CompressionLevel.Optimal, ct);

            if (verify)
            {
                Report(0.97, "Checking the zip");
                var bad = PackageIntegrity.VerifyZip(zip, ct);
                if (bad.Count > 0)
                {
                    try { File.Delete(zip); } catch (IOException) { } catch (UnauthorizedAccessException) { }
                    throw new PublishVerificationException(
                        "Publishing failed: the zip did not pass the integrity check and was deleted. " +
                        string.Join(" ", bad.Take(5)));
                }
            }
        }

        Report(1, "Done");
        return new PublishResult(outDir, zip, Path.Combine(outDir, "index.html"), warnings, imageSummary)
            { Sizes = sizes, SizeReportPath = sizeReportPath };
    }

    internal sealed record InlineParts(string PlayerJs, string PlayerCss, string CourseCss);

    /// <summary>Copies a source to <paramref name="target"/> and returns the SHA-256 hash of what was copied.</summary>
    private static string CopyHashing(Stream source, string target, CancellationToken ct)
    {
        using (source)
        using (var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256))
        {
            var buffer = ArrayPool<byte>.Shared.Rent(128 * 1024);
            try
            {
                using var output = new FileStream(target, FileMode.Create, FileAccess.Write, FileShare.None, 64 * 1024);
                int read;
                while ((read = source.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ct.ThrowIfCancellationRequested();
                    hash.AppendData(buffer, 0, read);
                    output.Write(buffer, 0, read);
                }
            }
            finally
            {
                ArrayPool<byte>.Shared.Return(buffer);
            }

            return Convert.ToHexString(hash.GetHashAndReset());
        }
    }

    /// <summary>Deletes <paramref name="path"/>, ignoring a file that is locked or cannot be removed.</summary>
    private static void TryDeleteFile(string path)
    {
        try
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    internal static string BuildCourseCss(Project project, IEnumerable<Asset> copiedAssets, PublishOptions? options = null)
    {
        var copiedList = copiedAssets.ToList();
        var sb = new StringBuilder();
        sb.Append("/* NortaRo course styles: generated, do not edit. */\n");

        // With display options shown, the high-contrast rules must be present for a viewer who turns them on.
        var theme = options?.ThemeCss;
        if (project.Player.ShowDisplayOptions && theme is { IncludeHighContrast: false })
        {
            theme = new Layout.ThemeCssOptions
            {
                Mode = theme.Mode,
                IncludeHighContrast = true,
                IncludeForcedColors = theme.IncludeForcedColors,
                EmitTextStyles = theme.EmitTextStyles,
            };
        }

        sb.Append(Layout.CssGenerator.GenerateCss(project, new Layout.CssOptions { Theme = theme }));
        sb.Append(Layout.ThemeCssGenerator.FontFaces(project, id =>
            copiedList.FirstOrDefault(a => a.Id == id) is { } font
                ? "assets/" + Uri.EscapeDataString(SafeFileName(font.FileName))
                : null));
        foreach (var font in copiedList.Where(a => a.Kind == AssetKind.Font))
        {
            var family = Path.GetFileNameWithoutExtension(font.OriginalName).Replace("\\", "").Replace("\"", "");
            sb.Append("@font-face { font-family: \"").Append(family).Append("\"; src: url(\"assets/")
                .Append(Uri.EscapeDataString(SafeFileName(font.FileName))).Append("\"); font-display: swap; }\n");
        }

        return sb.ToString();
    }

    internal static string BuildIndexHtml(string title, string language, string? storyJson,
        string? direction = null, IReadOnlyList<(string Code, string Json)>? variants = null,
        InlineParts? inline = null, string? headMeta = null,
        string? storyScript = null, IReadOnlyList<string>? partScripts = null)
    {
        var lang = WebUtility.HtmlEncode(string.IsNullOrWhiteSpace(language) ? "en" : language);
        var sb = new StringBuilder();
        sb.Append("<!DOCTYPE html>\n<html lang=\"").Append(lang)
            .Append(direction == "rtl" ? "\" dir=\"rtl\"" : "\" dir=\"ltr\"")
            .Append(inline == null ? ">\n<head>\n" : " data-cf-single=\"1\">\n<head>\n");
        sb.Append("<meta charset=\"utf-8\">\n");
        sb.Append("<meta name=\"viewport\" content=\"width=device-width, initial-scale=1, viewport-fit=cover\">\n");
        sb.Append("<meta name=\"generator\" content=\"NortaRo\">\n");
        sb.Append(headMeta);
        sb.Append("<title>").Append(WebUtility.HtmlEncode(title)).Append("</title>\n");
        if (inline == null)
        {
            sb.Append("<link rel=\"stylesheet\" href=\"player.css\">\n");
            sb.Append("<link rel=\"stylesheet\" href=\"course.css\">\n");
        }
        else
        {
            // Inline, so a single file build keeps no external dependency.
            sb.Append("<style id=\"cf-player-css\">").Append(SingleFileBuild.InlineStyle(inline.PlayerCss)).Append("</style>\n");
            sb.Append("<style id=\"cf-course-css\">").Append(SingleFileBuild.InlineStyle(inline.CourseCss)).Append("</style>\n");
        }
        sb.Append("</head>\n<body>\n");
        sb.Append("<div id=\"cf-player\" class=\"cf-player\"></div>\n");
        sb.Append("<noscript>This course requires JavaScript.</noscript>\n");
        sb.Append("<pre id=\"cf-errors\" class=\"cf-errors\" hidden></pre>\n");
        if (storyJson != null)
        {
            sb.Append("<script type=\"application/json\" id=\"cf-story\">").Append(EscapeInline(storyJson)).Append("</script>\n");
        }

        foreach (var (code, json) in variants ?? Array.Empty<(string, string)>())
        {
            sb.Append("<script type=\"application/json\" id=\"cf-story-").Append(WebUtility.HtmlEncode(code))
                .Append("\">").Append(EscapeInline(json)).Append("</script>\n");
        }

        if (storyScript != null)
        {
            // The data files each register a piece of course; they must all be in
            // place before the player boots.
            sb.Append("<script src=\"").Append(WebUtility.HtmlEncode(storyScript)).Append("\"></script>\n");
            foreach (var part in partScripts ?? Array.Empty<string>())
            {
                sb.Append("<script src=\"").Append(WebUtility.HtmlEncode(part)).Append("\" data-cf-data=\"")
                    .Append(WebUtility.HtmlEncode(part.Split('?')[0])).Append("\"></script>\n");
            }

            sb.Append("<script src=\"player.js\" data-cf-boot=\"1\"></script>\n");
        }
        else
        {
            if (inline == null)
            {
                sb.Append("<script src=\"player.js\"></script>\n");
            }
            else
            {
                sb.Append("<script>").Append(SingleFileBuild.InlineScript(inline.PlayerJs)).Append("</script>\n");
            }

            sb.Append("<script>NortaRoPlayer.boot();</script>\n");
        }

        sb.Append("</body>\n</html>\n");
        return sb.ToString();
    }

    public static string StoryFileName(string languageCode) =>
        "story." + new string(languageCode.Where(c => char.IsAsciiLetterOrDigit(c) || c == '-').ToArray()) + ".json";

    private static string EscapeInline(string json)
    {
        // Keeps the embedded story safe inside a script element.
        return json.Replace("<", "\\u003c").Replace("\u2028", "\\u2028").Replace("\u2029", "\\u2029");
    }

    /// <summary>Removes the files a previous publish wrote, so reusing the folder never leaves stale output
    /// behind even if the source files have since been deleted.</summary>
    private static void PrepareOutput(string outDir)
    {
        Directory.CreateDirectory(outDir);

        // A previous build writes one story file per language, named for its language, so any of
        // them left behind must go before re-publish.
        foreach (var left in Directory.EnumerateFiles(outDir, "story.*.json"))
        {
            File.Delete(left);
        }

        foreach (var left in Directory.EnumerateFiles(outDir, "story.*.js"))
        {
            File.Delete(left);
        }

        var slidesDir = Path.Combine(outDir, "slides");
        if (Directory.Exists(slidesDir))
        {
            Directory.Delete(slidesDir, recursive: true);
        }

        var modulesDir = Path.Combine(outDir, "modules");
        if (Directory.Exists(modulesDir))
        {
            Directory.Delete(modulesDir, recursive: true);
        }

        // Only the fixed set of output files and the assets folder are owned; anything else the
        // folder contains is left alone.
        foreach (var name in OwnedFiles)
        {
            var path = Path.Combine(outDir, name);
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        var assetsDir = Path.Combine(outDir, "assets");
        if (Directory.Exists(assetsDir))
        {
            Directory.Delete(assetsDir, recursive: true);
        }

        // Stale web packages would otherwise merge into a new build's folders.
        var webDir = Path.Combine(outDir, "web");
        if (Directory.Exists(webDir))
        {
            Directory.Delete(webDir, recursive: true);
        }
    }

    private static string SafeFileName(string name)
    {
        var file = Path.GetFileName(name);
        if (string.IsNullOrEmpty(file) || file.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new InvalidDataException("Invalid asset file name '" + name + "'.");
        }

        return file;
    }
}
