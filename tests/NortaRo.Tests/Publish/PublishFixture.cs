using System.Text.Json.Nodes;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using NortaRo.Publish;

namespace NortaRo.Tests.Publish;

/// <summary>A small course made through Core (a text slide and a question slide), published into a temp folder.</summary>
internal sealed class PublishFixture : IDisposable
{
    public PublishFixture()
    {
        Root = Path.Combine(Path.GetTempPath(), "nortaro-publish-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Root);
        Assets = new FileAssetStore(Path.Combine(Root, "media"));
        Project = Project.CreateNew("Fire safety");
        var scene = Project.Scenes[0];
        scene.Slides[0].BaseLayer.Objects.Add(new TextBoxObject
        {
            Name = "Welcome", X = 40, Y = 40, Width = 600, Height = 80,
            Text = RichText.FromPlain("Welcome to fire safety."),
        });
        var (_, question, insert) = QuestionSlideGenerator.CreateQuestionSlide(scene, QuestionType.MultipleChoice, project: Project);
        insert.Execute();
        Question = question;
    }

    public string Root { get; }

    public FileAssetStore Assets { get; }

    public Project Project { get; }

    public QuizQuestionObject Question { get; }

    /// <summary>Publishes the course as <paramref name="options"/> says, into a folder of its own.</summary>
    public Task<PublishResult> PublishAsync(PublishOptions options) =>
        new HtmlPublisher().PublishAsync(Project, Assets, options);

    public PublishOptions Options(PublishTarget target, string name = "out") =>
        new() { OutputDirectory = Path.Combine(Root, name), Target = target };

    /// <summary>The story the package carries, joined from its data scripts.</summary>
    public static JsonObject Story(PublishResult result) =>
        StoryParts.Join(result.OutputDirectory) ?? throw new InvalidDataException("No story.js in the package.");

    public static string Read(PublishResult result, string file) =>
        File.ReadAllText(Path.Combine(result.OutputDirectory, file));

    public void Dispose()
    {
        Assets.Dispose();
        try { Directory.Delete(Root, recursive: true); }
        catch (IOException) { }
    }
}
