using System.Linq;
using System.Text.Json.Nodes;
using NortaRo.Core.Interactions;
using NortaRo.Core.Model;

namespace NortaRo.Core.IO;

/// <summary>
/// Converts the questions an author has already built to answer objects.
/// </summary>
/// <remarks>
/// <para>It takes the <see cref="Project"/> directly rather than the stored JSON, and returns
/// how many questions it converted.</para>
/// </remarks>
public sealed class AnswerObjectsMigration : IProjectMigration
{
    /// <summary>v13 → v14.</summary>
    public int FromVersion => 13;

    /// <summary>Leaves the stored project as it is; the conversion runs through <see cref="Upgrade"/>.</summary>
    public void Migrate(JsonObject project)
    {
    }

    /// <summary>
    /// Converts every legacy question that can become native, in every fixed-layout slide of the project.
    /// </summary>
    /// <remarks>
    /// <para>A question that cannot be made native is skipped and left as it is.</para>
    /// </remarks>
    /// <returns>How many questions were converted.</returns>
    public static int Upgrade(Project project)
    {
        int converted = 0;
        // Only fixed-layout slides are considered; every other mode is left untouched.
        foreach (Slide slide in project.AllSlides().Where(s => s.Mode == SlideLayoutMode.Fixed))
        {
            // Copied to a list because converting a question can change the slide's objects while
            // they are being enumerated.
            foreach (QuizQuestionObject legacy in slide.AllObjects().OfType<QuizQuestionObject>().ToList())
            {
                // The short-circuit order skips questions already using answer objects, then those
                // that cannot use them, and only then tries the conversion; a false return from
                // MakeNative leaves that question uncounted.
                if (!legacy.AnswerObjects && AnswerObjects.CanUse(slide, legacy)
                    && AnswerObjects.MakeNative(slide, legacy, project))
                {
                    converted++;
                }
            }
        }

        return converted;
    }
}
