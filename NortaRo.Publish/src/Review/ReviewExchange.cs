using System.IO.Compression;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.IO.Zip;
using NortaRo.Core.Jobs;
using NortaRo.Core.Model;
using NortaRo.Core.Review;

namespace NortaRo.Publish.Review;

/// <summary>Exports review packages and reads the comment files reviewers send back.</summary>
public interface IReviewExchange
{
    /// <summary>Publishes <paramref name="project"/> as a web package that reviewers comment on.</summary>
    Task<ReviewExport> ExportAsync(Project project, IAssetStore assets, ReviewExportOptions options,
        IJobContext? job = null, CancellationToken cancellationToken = default);

    /// <summary>Reads a reviewer's comment file.</summary>
    /// <exception cref="ProjectFormatException">The text is not a review comment file.</exception>
    ReviewFile Parse(string json);

    /// <summary>What importing <paramref name="file"/> into <paramref name="project"/> adds, and the command that adds it.</summary>
    ReviewImport PlanImport(Project project, ReviewFile file);
}

/// <summary>
/// The review package: the published course plus <c>review.js</c>, which tells the player it is a review copy and
/// carries the comments made so far. Reviewers' comments come back as a JSON file of the same shape.
/// </summary>
public sealed class ReviewExchange(IPublisher publisher) : IReviewExchange
{
    /// <summary>The file that marks a package as a review copy.</summary>
    public const string ReviewScript = "review.js";

    public ReviewExchange() : this(new HtmlPublisher())
    {
    }

    public async Task<ReviewExport> ExportAsync(Project project, IAssetStore assets, ReviewExportOptions options,
        IJobContext? job = null, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(project);
        ArgumentNullException.ThrowIfNull(options);
        var progress = job is null ? null : new Progress<PublishProgress>(p =>
        {
            job.Report(p.Fraction * 0.9);
            job.SetMessage(p.Message);
        });
        var result = await publisher.PublishAsync(project, assets, new PublishOptions
        {
            OutputDirectory = options.OutputDirectory,
            Target = PublishTarget.Web,
            CreateZip = false,
            Review = true,
        }, progress, cancellationToken).ConfigureAwait(false);

        var outDir = result.OutputDirectory;
        var review = new JsonObject
        {
            ["projectId"] = project.Id,
            ["title"] = project.Title,
            ["comments"] = options.IncludeExistingComments ? ToJson(project.Comments) : new JsonArray(),
        };
        File.WriteAllText(Path.Combine(outDir, ReviewScript),
            "/* NortaRo review package: generated, do not edit. */\nwindow.CF_REVIEW=" +
            StoryParts.EscapeScript(review.ToJsonString()) + ";\n", new UTF8Encoding(false));

        // The review data must be in place before the player boots.
        var index = Path.Combine(outDir, "index.html");
        var html = File.ReadAllText(index);
        var at = html.IndexOf("<script src=\"player.js\"", StringComparison.Ordinal);
        if (at < 0) at = html.IndexOf("</body>", StringComparison.Ordinal);
        File.WriteAllText(index, html.Insert(at, "<script src=\"" + ReviewScript + "\"></script>\n"), new UTF8Encoding(false));

        // The package changed after publishing, so its integrity manifest is written again and checked.
        PackageIntegrity.Write(outDir, null, cancellationToken);
        var bad = PackageIntegrity.VerifyFolder(outDir, cancellationToken);
        if (bad.Count > 0)
        {
            throw new PublishVerificationException("The review package did not pass the integrity check. " + string.Join(" ", bad.Take(5)));
        }

        string? zip = null;
        if (options.CreateZip)
        {
            job?.SetMessage("Creating zip");
            zip = outDir.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + ".zip";
            if (File.Exists(zip)) File.Delete(zip);
            ZipFolder.Create(outDir, zip, CompressionLevel.Optimal, cancellationToken);
            bad = PackageIntegrity.VerifyZip(zip, cancellationToken);
            if (bad.Count > 0)
            {
                File.Delete(zip);
                throw new PublishVerificationException("The review zip did not pass the integrity check. " + string.Join(" ", bad.Take(5)));
            }
        }

        job?.Report(1);
        return new ReviewExport(outDir, zip, result.EntryFile);
    }

    public ReviewFile Parse(string json)
    {
        try
        {
            var root = JsonNode.Parse(json)?.AsObject()
                ?? throw new ProjectFormatException("The review file is empty.", null);
            var comments = (root["comments"] as JsonArray ?? throw new ProjectFormatException("The review file has no comments.", null))
                .OfType<JsonObject>()
                .Select(c => new ReviewComment
                {
                    SlideId = c["slideId"]?.GetValue<string>() ?? string.Empty,
                    ObjectId = c["objectId"]?.GetValue<string>(),
                    Author = c["author"]?.GetValue<string>() ?? string.Empty,
                    Text = (c["text"]?.GetValue<string>() ?? string.Empty).Trim(),
                    CreatedUtc = c["createdUtc"]?.GetValue<DateTime>() ?? DateTime.UtcNow,
                })
                .Where(c => c.SlideId.Length > 0 && c.Text.Length > 0)
                .ToList();
            return new ReviewFile(root["reviewer"]?.GetValue<string>() ?? "A reviewer",
                root["projectId"]?.GetValue<string>() ?? string.Empty, comments);
        }
        catch (Exception ex) when (ex is JsonException or InvalidOperationException or FormatException)
        {
            throw new ProjectFormatException("This is not a review comment file: " + ex.Message, ex);
        }
    }

    public ReviewImport PlanImport(Project project, ReviewFile file)
    {
        var slides = project.AllSlides().Select(s => s.Id).ToHashSet(StringComparer.Ordinal);
        var known = project.Comments.Select(Key).ToHashSet(StringComparer.Ordinal);
        var commands = new List<IModelCommand>();
        int duplicates = 0, unknown = 0;
        foreach (var comment in file.Comments)
        {
            // A comment already in the project (the same slide, author and text) is not added twice.
            if (!known.Add(Key(comment)))
            {
                duplicates++;
                continue;
            }

            if (!slides.Contains(comment.SlideId)) unknown++;
            commands.Add(CommentCommands.Add(project, comment));
        }

        return new ReviewImport(
            commands.Count == 0 ? null! : new CompositeCommand("Import Review Comments", commands),
            commands.Count, duplicates, unknown,
            file.ProjectId.Length > 0 && !string.Equals(file.ProjectId, project.Id, StringComparison.Ordinal));
    }

    private static string Key(ReviewComment c) => c.SlideId + "\n" + c.Author + "\n" + c.Text.Trim();

    private static JsonArray ToJson(IEnumerable<ReviewComment> comments) =>
        new(comments.Select(c => (JsonNode)new JsonObject
        {
            ["id"] = c.Id,
            ["slideId"] = c.SlideId,
            ["objectId"] = c.ObjectId,
            ["author"] = c.Author,
            ["text"] = c.Text,
            ["createdUtc"] = c.CreatedUtc,
            ["resolved"] = c.Resolved,
            ["replies"] = new JsonArray(c.Replies.Select(r => (JsonNode)new JsonObject
            {
                ["author"] = r.Author, ["text"] = r.Text, ["createdUtc"] = r.CreatedUtc,
            }).ToArray()),
        }).ToArray());
}
