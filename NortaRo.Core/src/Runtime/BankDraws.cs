using System.Globalization;
using System.Text.Json.Nodes;

namespace NortaRo.Core.Runtime;

/// <summary>
/// A bank's draws are slides projected from a question bank: a draw points at a bank
/// slide design, and each drawn instance is built from a copy of that design.
/// </summary>
public static class BankDraws
{
    /// <summary>
    /// One instance as a layer-shaped object: a copy of the bank slide with its first quiz
    /// id remapped to <c>quizId</c>, every layer's quiz carrying <c>bankId</c>, and
    /// id/name/<c>sceneId</c> taken from the draw (id and name suffixed with the 1-based
    /// position <c>n + 1</c>). Never mutates the inputs.
    /// </summary>
    public static JsonObject? DrawnSlide(JsonObject draw, JsonObject bankSlide, int n, string bankId, string quizId)
    {
        var layers = bankSlide["layers"] as JsonArray;
        var firstQuiz = layers?.OfType<JsonObject>()
            .Select(l => QuizOf(l["objects"] as JsonArray)).FirstOrDefault(q => q != null);
        var bankQuizId = firstQuiz?["id"]?.GetValue<string>();
        // Serializing and reparsing gives an independent copy, so the bank slide is never changed
        // by the edits below.
        var json = bankSlide.ToJsonString();
        if (bankQuizId != null && !string.IsNullOrEmpty(quizId) && quizId != bankQuizId)
        {
            // The bank quiz id is swapped wherever it appears as a whole JSON string, so
            // references to it elsewhere in the slide follow the new id too; a substring of a
            // longer string is left alone.
            json = json.Replace($"\"{bankQuizId}\"", $"\"{quizId}\"", StringComparison.Ordinal);
        }
        var slide = JsonNode.Parse(json)!.AsObject();
        // The instance is a plain slide, so the bank design's draw entry is dropped.
        slide.Remove("draw");
        // For n = 0 and a draw with id "d", the id becomes "d~1" and the name gets " (1)".
        var count = (n + 1).ToString(CultureInfo.InvariantCulture);
        slide["id"] = draw["id"]!.GetValue<string>() + "~" + count;
        slide["name"] = draw["name"]!.GetValue<string>() + " (" + count + ")";
        // DeepClone is needed because a node can belong to only one parent; a missing sceneId
        // becomes null.
        slide["sceneId"] = draw["sceneId"]?.DeepClone();
        foreach (var layer in (slide["layers"] as JsonArray)?.OfType<JsonObject>() ?? [])
        {
            var quiz = QuizOf(layer["objects"] as JsonArray);
            if (quiz is not null) quiz["bankId"] = bankId;
        }
        return slide;
    }

    // The first object of kind "quiz" in the list, searching children depth-first.
    private static JsonObject? QuizOf(JsonArray? list)
    {
        foreach (var o in list?.OfType<JsonObject>() ?? [])
        {
            // A quiz is returned before its own children are searched, so an outer quiz wins over
            // a nested one.
            if (o["kind"]?.GetValue<string>() == "quiz") return o;
            if (QuizOf(o["children"] as JsonArray) is { } q) return q;
        }
        return null;
    }
}
