using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>
/// Maps spreadsheet columns to question fields. Resolution happens here, once, before any row
/// is read; the row parser never sees a header string. Unknown columns are ignored.
/// </summary>
public sealed class ColumnMapping
{
    static readonly Dictionary<QuestionField, string[]> Aliases = new()
    {
        [QuestionField.Type] = new[] { "type", "question type", "kind", "format" },
        [QuestionField.Question] = new[] { "question", "prompt", "question text", "text", "stem", "title" },
        [QuestionField.Correct] = new[] { "correct", "correct answer", "correct answers", "right answer", "key", "solution", "answer key" },
        [QuestionField.CorrectFeedback] = new[] { "correct feedback", "feedback correct", "feedback (correct)", "feedback if correct", "right feedback" },
        [QuestionField.IncorrectFeedback] = new[] { "incorrect feedback", "feedback incorrect", "feedback (incorrect)", "feedback if incorrect", "wrong feedback" },
        [QuestionField.Points] = new[] { "points", "score", "marks", "weight" },
        [QuestionField.Attempts] = new[] { "attempts", "tries", "max attempts" },
        [QuestionField.Shuffle] = new[] { "shuffle", "randomize", "randomise", "random order" },
        [QuestionField.Tolerance] = new[] { "tolerance", "margin" },
        [QuestionField.Tags] = new[] { "tags", "tag", "keywords", "topics" },
        [QuestionField.Difficulty] = new[] { "difficulty", "level" },
    };

    // "answer", "answer 1", "choice2", "option_c", "pair a" — but not "answer key" or
    // "answers".
    static readonly Regex AnswerHeader = new(
        @"^(answer|choice|option|item|pair|response|distractor|blank)\s*[_\- ]?\s*([0-9]+|[a-h])?$",
        RegexOptions.IgnoreCase | RegexOptions.Compiled, TimeSpan.FromSeconds(1));

    /// <summary>
    /// Culture-invariant lowercasing keeps alias matching independent of the user's locale.
    /// </summary>
    static string Norm(string s) => Regex.Replace(s.Trim().ToLowerInvariant(), @"\s+", " ");

    public Dictionary<QuestionField, int> Fields { get; } = new();
    public List<int> Answers { get; } = new();

    /// <summary>
    /// Auto-detect: exact (normalized) alias match first; then any header matching the answer
    /// pattern. A mapped field claims its column even if the header also matches a pattern.
    /// </summary>
    public static ColumnMapping AutoDetect(IReadOnlyList<string> headers)
    {
        var m = new ColumnMapping();
        for (var i = 0; i < headers.Count; i++)
        {
            // Trimming, lowercasing and collapsing inner whitespace lets "  Question   Text" match
            // the "question text" alias.
            var h = Norm(headers[i]);
            // Blank headers are skipped, so an empty column never becomes an answer even though
            // the pattern's optional parts could allow it.
            if (h.Length == 0)
            {
                continue;
            }
            // The first alias list containing the normalized header wins; aliases are exact
            // matches, so "answer key" maps to Correct, never to an answer column.
            var hit = Aliases.FirstOrDefault(a => a.Value.Contains(h));
            // Only the first column for a field is kept. A later duplicate, such as a second
            // "points", falls through to the answer pattern and is otherwise ignored.
            if (hit.Value != null && !m.Fields.ContainsKey(hit.Key))
            {
                m.Fields[hit.Key] = i;
            }
            else if (AnswerHeader.IsMatch(h))
            {
                // Answer columns are kept in header order, which becomes the answer order.
                m.Answers.Add(i);
            }
        }
        return m;
    }
}
