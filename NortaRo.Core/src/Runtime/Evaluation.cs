using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// A learner's answer to one quiz question: the selected ids in order, free text,
/// or a key/value map.
/// </summary>
public sealed record QuestionAnswer(
    IReadOnlyList<string> Selected,
    string? Text = null,
    IReadOnlyDictionary<string, string>? Map = null)
{
    /// <summary>
    /// An answer with no selection, text or map.
    /// </summary>
    public static QuestionAnswer Empty { get; } = new(Array.Empty<string>());

    public static QuestionAnswer Of(params string[] ids) => new(ids);

    public static QuestionAnswer FromText(string text) => new(Array.Empty<string>(), Text: text);

    /// <summary>
    /// ToDictionary throws on a repeated key, so each key may appear once only.
    /// </summary>
    public static QuestionAnswer FromMap(params (string Key, string Value)[] pairs) =>
        new(Array.Empty<string>(), Map: pairs.ToDictionary(p => p.Key, p => p.Value));
}

/// <summary>
/// What the learner did on one question: whether they answered, whether they
/// were right, and the fraction of the question that was right.
/// </summary>
public record struct Evaluation(bool Answered, bool Correct, double Fraction);
