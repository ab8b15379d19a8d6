using System.Text.Json.Nodes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>Version 12 -> 13: where the conditions allow, choices own their canvas objects.</summary>
/// <remarks>
/// The stored document needs no change. The conversion of existing questions is done on the loaded
/// project by <see cref="Upgrade"/>, because it must know whether a slide may receive new objects.
/// </remarks>
public sealed class ChoiceObjectsMigration : IProjectMigration {
    public int FromVersion => 12;

    /// <summary>The document shape is already present; nothing is rewritten here.</summary>
    public void Migrate(JsonObject project) { }

    /// <summary>Converts eligible legacy v12 questions; return value is the number converted.</summary>
    public static int Upgrade(Project project) {
        var converted = 0;
        // Only fixed-layout slides are converted; the other slide modes are left untouched.
        foreach (var slide in project.AllSlides().Where(s => s.Mode == SlideLayoutMode.Fixed)) {
            // ToList takes a snapshot, since MakeNative may add objects to the slide while it is
            // being walked.
            foreach (var question in slide.AllObjects().OfType<QuizQuestionObject>().ToList()) {
                if (question.ChoiceObjects || !ChoiceObjects.CanUse(slide, question) || question.Choices.Count == 0) continue;
                // A question that already links any choice to an object is skipped, so it is never
                // converted twice.
                if (question.Choices.Any(c => c.ObjectId is not null)) continue;
                if (ChoiceObjects.MakeNative(slide, question)) converted++;
            }
        }
        return converted;
    }
}
