using NortaRo.Core;
using NortaRo.Core.Characters;
using NortaRo.Core.Commands;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 19: an illustrated character inserted from a preset, given expression states and saved.</summary>
public sealed class CharacterJobTests : CoreTestFiles
{
    [Fact]
    public async Task CharacterFromPresetWithExpressionsSaves()
    {
        using var doc = ProjectDocument.CreateNew();
        var peeps = OpenPeeps.Default;
        var preset = peeps.Presets.First(p => p.Figure == CharacterFigure.Standing);
        var guide = CharacterCommands.Create(peeps, preset.Id, "Guide");
        Assert.Equal(preset.Look, guide.Look);
        // The width follows from the height times the aspect ratio.
        Assert.Equal(guide.Height * guide.AspectRatio, guide.Width, 1);
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer, guide));

        var faces = peeps.Expressions.Take(2).ToList();
        doc.Execute(CharacterCommands.AddExpressionStates(guide, faces)!);
        Assert.All(faces, f => Assert.True(guide.HasState(f.StateName)));
        // Adding the same faces again changes nothing.
        Assert.Null(CharacterCommands.AddExpressionStates(guide, faces));

        var path = PathOf("character.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0].AllObjects().OfType<CharacterObject>().Single();
        Assert.Equal((guide.Preset, guide.Look), (saved.Preset, saved.Look));
        // The saved character may hold other states, so only the added faces are compared, in
        // their order.
        Assert.Equal(faces.Select(f => f.StateName), saved.States.Select(s => s.Name).Where(n => faces.Any(f => f.StateName == n)));

        Assert.True(doc.Undo.Undo());
        // Undoing removes the added expression states again.
        Assert.DoesNotContain(guide.States, s => s.Name == faces[0].StateName);
    }
}
