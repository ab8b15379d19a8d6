/*
 * Turns each row of a parsed table into a quiz question and records errors, warnings and notes for
 * that row in an ImportReport. Import walks the rows and calls BuildRow for each one. BuildRow
 * reads the mapped cells and gathers the answer cells, where a leading * marks an answer correct.
 * It takes the type from the type column through the normalised name table or infers it, then
 * fills the type-specific parts through Choices, Numeric and the small parsers. Any error returns
 * before row.Question is assigned, while warnings still let the question through. TryBool,
 * TryNumber, SplitList and SplitPair read cell text the same way for inference and for building.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>
/// Turns spreadsheet rows into questions. A poor row becomes an error or a
/// warning on that row instead of a question.
/// </summary>
public static class QuestionImporter
{
    /// <summary>
    /// Text longer than this only raises a warning and is still imported.
    /// </summary>
    public const int SoftTextLimit = 1000;
    /// <summary>The most answers read from one row.</summary>
    public const int MaxAnswers = 30;

    /// <summary>
    /// A type parsed from the type column that is not in this list makes the row an error.
    /// </summary>
    public static readonly QuestionType[] SupportedTypes =
    {
        QuestionType.MultipleChoice, QuestionType.MultipleResponse,
        QuestionType.TrueFalse, QuestionType.FillIn, QuestionType.Numeric,
        QuestionType.MatchingDragDrop, QuestionType.MatchingDropDown,
        QuestionType.SequenceDragDrop, QuestionType.SequenceDropDown,
        QuestionType.WordBank,
        QuestionType.PickOneSurvey, QuestionType.PickManySurvey,
        QuestionType.ShortAnswer, QuestionType.Essay,
    };

    /// <summary>The names a spreadsheet may use for each question type.</summary>
    static readonly Dictionary<string, QuestionType> TypeNames = BuildTypeNames();

    static Dictionary<string, QuestionType> BuildTypeNames()
    {
        var d = new Dictionary<string, QuestionType>();
        // Each name is stored under its Key form, so a later registration of the same normalised
        // name would overwrite an earlier one.
        void A(QuestionType t, params string[] names) { foreach (var n in names) d[Key(n)] = t; }
        A(QuestionType.MultipleChoice, "multiple choice", "mc", "mcq", "single choice", "single", "choice", "pick one graded");
        A(QuestionType.MultipleResponse, "multiple response", "mr", "multi", "multiple answer", "multiple answers", "select all", "checkbox");
        A(QuestionType.TrueFalse, "true/false", "true false", "tf", "t/f", "boolean", "truefalse");
        A(QuestionType.FillIn, "fill in the blank", "fill in", "fillin", "fib", "fill", "blank", "text entry", "short text");
        A(QuestionType.Numeric, "numeric", "number", "numerical");
        A(QuestionType.MatchingDragDrop, "matching", "match", "matching (drag and drop)", "matching drag drop", "match drag");
        A(QuestionType.MatchingDropDown, "matching (drop-down)", "matching dropdown", "match dropdown");
        A(QuestionType.SequenceDragDrop, "sequence", "order", "ordering", "sequence (drag and drop)", "sequence drag drop");
        A(QuestionType.SequenceDropDown, "sequence (drop-down)", "sequence dropdown", "order dropdown");
        A(QuestionType.WordBank, "word bank", "wordbank", "cloze");
        A(QuestionType.PickOneSurvey, "pick one", "pick one (survey)", "survey", "survey single", "poll");
        A(QuestionType.PickManySurvey, "pick many", "pick many (survey)", "survey multiple");
        A(QuestionType.ShortAnswer, "short answer", "short");
        A(QuestionType.Essay, "essay", "long answer", "free text");
        return d;
    }

    /// <summary>
    /// Trims and lowercases the text, then turns each run of whitespace, underscores or hyphens
    /// into one space. For example, "Fill-In" and "fill_in" both become "fill in", and "Matching
    /// (drop-down)" becomes "matching (drop down)", the same as its table entry.
    /// </summary>
    static string Key(string s) =>
        Regex.Replace(s.Trim().ToLowerInvariant(), @"[\s_\-]+", " ");

    /// <summary>
    /// Returns null for text with no registered name, which BuildRow reports as an unknown type.
    /// </summary>
    public static QuestionType? ParseType(string text) =>
        TypeNames.TryGetValue(Key(text), out var t) ? t : null;

    public static ImportReport Import(Table table, ColumnMapping mapping)
    {
        var report = new ImportReport();
        report.FileWarnings.AddRange(table.Warnings);
        // Without a mapped question column, no row could ever pass, so the report holds only file
        // warnings and no rows.
        if (!mapping.Fields.ContainsKey(QuestionField.Question))
        {
            report.FileWarnings.Add("No column is mapped to the question text, so nothing can be imported.");
            return report;
        }

        for (int i = 0; i < table.Rows.Count; i++)
        {
            // RowNumbers gives the sheet's own row number for index i, so issues point at the row
            // the user sees.
            var row = new ImportedRow { Row = table.RowNumbers[i] };
            try
            {
                BuildRow(table.Rows[i], mapping, row);
            }
            catch (Exception ex) when (ex is not OutOfMemoryException)
            {
                // One malformed row must not sink the file, and nothing untrusted
                // gets to crash the tool.
                row.Question = null;
                row.Issues.Add(new ImportIssue(row.Row, IssueSeverity.Error,
                    "Unexpected problem: " + ex.Message));
            }
            // Failed rows are added too, so the report has exactly one entry per table row.
            report.Rows.Add(row);
        }
        return report;
    }

    /// <summary>
    /// An unmapped field, a negative index or a column past the end of this row all yield an empty
    /// string, so callers treat a missing column like a blank cell. The cell is not trimmed.
    /// </summary>
    static string Cell(string[] cells, ColumnMapping m, QuestionField f) =>
        m.Fields.TryGetValue(f, out int i) && i >= 0 && i < cells.Length ? cells[i] : string.Empty;

    static void BuildRow(string[] cells, ColumnMapping m, ImportedRow row)
    {
        string prompt = Cell(cells, m, QuestionField.Question);
        if (prompt.Length == 0) { Error("The question text is empty."); return; }
        if (prompt.Length > SoftTextLimit)
            Warn($"The question text is very long ({prompt.Length} characters).");

        // A leading * marks an answer correct without a separate column, the
        // convention people already use by hand.
        var answers = new List<string>();
        // Holds positions in the answers list, not column indices, so skipped blank cells do not
        // shift them.
        var starred = new HashSet<int>();
        foreach (int i in m.Answers)
        {
            if (i < 0 || i >= cells.Length) continue;
            string a = cells[i];
            if (a.Length == 0) continue;
            // The warning fires only when a 31st non-empty answer appears, so exactly 30 answers
            // pass silently.
            if (answers.Count >= MaxAnswers)
            {
                Warn($"Only the first {MaxAnswers} answers are used.");
                break;
            }
            // A lone "*" is kept as the literal answer text, not read as a mark. "*Paris" becomes
            // "Paris", with its index starred.
            if (a.StartsWith('*') && a.Length > 1)
            {
                a = a[1..].Trim();
                // The index is recorded before Add, so it equals the position the answer is about
                // to take.
                starred.Add(answers.Count);
            }
            if (a.Length > SoftTextLimit) Warn($"Answer {answers.Count + 1} is very long.");
            answers.Add(a);
        }

        string correct = Cell(cells, m, QuestionField.Correct);
        string typeText = Cell(cells, m, QuestionField.Type);
        QuestionType type;
        if (typeText.Length > 0)
        {
            var parsed = ParseType(typeText);
            if (parsed == null) { Error($"Unknown question type '{Shorten(typeText)}'."); return; }
            if (!SupportedTypes.Contains(parsed.Value))
            {
                Error($"The question type '{typeText}' cannot be imported from a spreadsheet.");
                return;
            }
            type = parsed.Value;
        }
        else
        {
            // Inference runs on the already stripped answers and on the starred set, and the
            // chosen type is reported as an Info note.
            type = Infer(prompt, answers, correct, starred);
            Info($"No type given; treated as {QuestionTypes.Info(type).Name}.");
        }

        // Lists the default question may come with are cleared, so only the row's data remain.
        // Spec may be null, hence the ?. calls.
        var q = QuestionTypes.CreateDefault(type);
        q.Prompt = prompt;
        q.Name = Shorten(prompt, 40);
        q.Choices.Clear();
        q.AcceptedAnswers.Clear();
        var spec = q.Spec;
        spec?.Pairs.Clear();
        spec?.Items.Clear();
        spec?.Distractors.Clear();

        bool ok = true;
        // Types with no case here, such as ShortAnswer and Essay, keep their defaults with the
        // lists cleared and stay valid.
        switch (type)
        {
            case QuestionType.MultipleChoice:
            case QuestionType.MultipleResponse:
                // Choices may switch the question to MultipleResponse when several answers are
                // correct.
                ok = Choices(q, answers, starred, correct, multiple: type == QuestionType.MultipleResponse, Error, Warn);
                break;

            case QuestionType.TrueFalse:
                // The correct column is read by TryBool, so "yes" or "x" makes True the correct
                // choice.
                if (!TryBool(correct, out bool tf))
                {
                    Error("A true/false question needs 'True' or 'False' in the correct-answer column.");
                    ok = false;
                }
                else
                {
                    q.Choices.Add(new QuizChoice { Text = "True", IsCorrect = tf });
                    q.Choices.Add(new QuizChoice { Text = "False", IsCorrect = !tf });
                }
                break;

            case QuestionType.FillIn:
                foreach (var a in answers) q.AcceptedAnswers.Add(a);
                // Answer cells come first, then the items of the correct column split on ; | or
                // newline, with values already present skipped.
                foreach (var a in SplitList(correct)) if (!q.AcceptedAnswers.Contains(a)) q.AcceptedAnswers.Add(a);
                if (q.AcceptedAnswers.Count == 0)
                {
                    Error("A fill-in question needs at least one accepted answer.");
                    ok = false;
                }
                break;

            case QuestionType.Numeric:
                // The correct column wins. Otherwise the first answer cell is used, and with
                // neither Numeric gets "" and fails.
                ok = Numeric(q, correct.Length > 0 ? correct : answers.FirstOrDefault() ?? "",
                    Cell(cells, m, QuestionField.Tolerance), Error, Warn);
                break;

            case QuestionType.MatchingDragDrop:
            case QuestionType.MatchingDropDown:
                foreach (string a in answers)
                {
                    var (left, right) = SplitPair(a);
                    // The first malformed pair ends the loop with an error, and later pairs are
                    // not checked.
                    if (left == null) { Error($"Matching pair '{Shorten(a)}' must be written 'prompt => answer'."); ok = false; break; }
                    spec!.Pairs.Add(new MatchPair { Prompt = left, Answer = right! });
                }
                // The ok test keeps a pair error from being followed by a second, misleading count
                // error.
                if (ok && spec!.Pairs.Count < 2) { Error("A matching question needs at least two pairs."); ok = false; }
                break;

            case QuestionType.SequenceDragDrop:
            case QuestionType.SequenceDropDown:
                // The order of the answer columns is taken as the correct order.
                foreach (string a in answers) spec!.Items.Add(new QuizChoice { Text = a });
                if (spec!.Items.Count < 2) { Error("A sequence question needs at least two items in the correct order."); ok = false; }
                break;

            case QuestionType.WordBank:
                // Only checks that both markers occur somewhere in the prompt.
                if (!prompt.Contains("[[", StringComparison.Ordinal) || !prompt.Contains("]]", StringComparison.Ordinal))
                {
                    Error("A word-bank question must mark blanks as [[answer]] in the question text.");
                    ok = false;
                }
                else
                {
                    spec!.Template = prompt;
                    // The template keeps the sentence with its blanks; the prompt
                    // only tells the learner what to do.
                    q.Prompt = "Drag the words into the blanks.";
                    // Answer cells become extra words beside those in the blanks.
                    foreach (string a in answers) spec.Distractors.Add(new QuizChoice { Text = a });
                }
                break;

            case QuestionType.PickOneSurvey:
            case QuestionType.PickManySurvey:
                foreach (string a in answers) q.Choices.Add(new QuizChoice { Text = a });
                if (q.Choices.Count < 2) { Error("A survey choice question needs at least two options."); ok = false; }
                break;
        }
        // Any error stops here, before the optional fields, and leaves row.Question unset.
        if (!ok) return;

        string fb = Cell(cells, m, QuestionField.CorrectFeedback);
        string fbi = Cell(cells, m, QuestionField.IncorrectFeedback);
        if (fb.Length > 0) q.CorrectFeedback = fb;
        if (fbi.Length > 0) q.IncorrectFeedback = fbi;

        string pointsText = Cell(cells, m, QuestionField.Points);
        if (pointsText.Length > 0)
        {
            // Points must lie from 0 to 10000. Survey types accept a valid value but ignore it.
            if (TryNumber(pointsText, out double p) && p >= 0 && p <= 10000)
            {
                if (!QuestionTypes.IsSurveyType(type)) q.Points = p;
            }
            else Warn($"Points '{Shorten(pointsText)}' is not a valid number; the default is used.");
        }

        string tags = Cell(cells, m, QuestionField.Tags);
        // Semicolons become commas, so "a;b" is stored as "a,b".
        if (tags.Length > 0) q.Tags = tags.Replace(';', ',');

        string diff = Cell(cells, m, QuestionField.Difficulty);
        if (diff.Length > 0)
        {
            // Enum.TryParse also accepts numeric strings such as "1", so the int check makes only
            // names count. IsDefined rejects any other value that parsed.
            if (Enum.TryParse(diff.Trim(), ignoreCase: true, out QuestionDifficulty d) && Enum.IsDefined(d)
                && !int.TryParse(diff.Trim(), out _))
                q.Difficulty = d;
            else
                Warn($"Difficulty '{Shorten(diff)}' is not Easy, Medium or Hard; ignored.");
        }

        string attempts = Cell(cells, m, QuestionField.Attempts);
        if (attempts.Length > 0)
        {
            // A whole number in invariant format from 0 to 100. Signs are allowed by
            // NumberStyles.Integer, but negatives fail the range.
            if (int.TryParse(attempts, NumberStyles.Integer, CultureInfo.InvariantCulture, out int a) && a >= 0 && a <= 100)
                q.Attempts = a;
            else
                Warn($"Attempts '{Shorten(attempts)}' is not a whole number between 0 and 100; the default is used.");
        }

        string shuffle = Cell(cells, m, QuestionField.Shuffle);
        if (shuffle.Length > 0)
        {
            // One shuffle value sets both the choice shuffling and, when a spec exists, the item
            // shuffling.
            if (TryBool(shuffle, out bool sh)) { q.ShuffleChoices = sh; if (spec != null) spec.ShuffleItems = sh; }
            else Warn($"Shuffle '{Shorten(shuffle)}' is not yes/no; ignored.");
        }

        row.Question = q;

        // These local functions capture row and are handed to Choices and Numeric as Action
        // delegates.
        void Error(string msg) => row.Issues.Add(new ImportIssue(row.Row, IssueSeverity.Error, msg));
        void Warn(string msg) => row.Issues.Add(new ImportIssue(row.Row, IssueSeverity.Warning, msg));
        void Info(string msg) => row.Issues.Add(new ImportIssue(row.Row, IssueSeverity.Info, msg));
    }

    /// <summary>
    /// No type column: infer the type from what is there.
    /// </summary>
    static QuestionType Infer(string prompt, List<string> answers, string correct,
        HashSet<int> starred)
    {
        // The order of the tests sets priority: blank markers win over everything else.
        if (prompt.Contains("[[", StringComparison.Ordinal) && prompt.Contains("]]", StringComparison.Ordinal))
            return QuestionType.WordBank;
        if (answers.Count == 0)
        {
            // "1" and "0" count as booleans here, so a correct value of "1" with no answers gives
            // TrueFalse, not Numeric. For example, "42" gives Numeric and "Paris" gives FillIn.
            if (TryBool(correct, out _) && correct.Length > 0) return QuestionType.TrueFalse;
            if (TryNumber(correct, out _)) return QuestionType.Numeric;
            if (correct.Length > 0) return QuestionType.FillIn;
        }
        // Every answer must split as a pair, for example "Cat => Animal".
        if (answers.Count > 0 && answers.All(a => SplitPair(a).Left != null))
            return QuestionType.MatchingDragDrop;
        // Answers with no correct column and no stars are read as accepted fill-in answers.
        if (answers.Count > 0 && correct.Length == 0 && starred.Count == 0)
            return QuestionType.FillIn;
        // For example, stars on answers 1 and 3 give 2, so the type is MultipleResponse. A correct
        // value of "A,C" is one SplitList item, so it gives MultipleChoice, which Choices then
        // upgrades with a warning. With no answers and no correct value, the count is 0, so the
        // type is MultipleChoice and Choices then fails on too few answers.
        int right = starred.Count > 0 ? starred.Count : SplitList(correct).Count;
        return right <= 1 ? QuestionType.MultipleChoice : QuestionType.MultipleResponse;
    }

    /// <summary>Set the answers and the Correct flags; false if the row is wrong.</summary>
    static bool Choices(QuizQuestionObject q, List<string> answers, HashSet<int> starred,
        string correctText, bool multiple, Action<string> err, Action<string> warn)
    {
        // Fewer than two non-empty answers is an error before any correct value is resolved.
        if (answers.Count < 2) { err("A choice question needs at least two answers."); return false; }
        // Stars and the correct column combine, and their union forms the correct set.
        var correct = new HashSet<int>(starred);
        if (correctText.Length > 0)
        {
            foreach (string tok in SplitCorrect(correctText, answers))
            {
                int i = ResolveToken(tok, answers);
                // One token that cannot be resolved fails the whole row.
                if (i < 0) { err($"The correct answer '{Shorten(tok)}' does not match any answer (use its number, letter or exact text)."); return false; }
                correct.Add(i);
            }
        }
        if (correct.Count == 0) { err("No correct answer is marked (use the correct column or start the answer with *)."); return false; }
        if (!multiple && correct.Count > 1)
        {
            warn("Several answers are marked correct; the question was imported as multiple response.");
            q.QuestionType = QuestionType.MultipleResponse;
        }
        else if (multiple && correct.Count == 1)
            warn("Only one answer is marked correct; it stays a multiple-response question.");
        // Choices keep the order of the answer columns.
        for (int i = 0; i < answers.Count; i++)
            q.Choices.Add(new QuizChoice { Text = answers[i], IsCorrect = correct.Contains(i) });
        return true;
    }

    static bool Numeric(QuizQuestionObject q, string text, string tolerance,
        Action<string> err, Action<string> warn)
    {
        var spec = q.EnsureSpec();
        // Accepts ranges such as "10..20", "10 to 20" or "10;20". The greedy groups backtrack
        // until the separator fits. The one-second timeout throws, and Import catches that as an
        // error on the row.
        var range = Regex.Match(text, @"^\s*(-?[0-9.,]+)\s*(?:\.\.|to|;)\s*(-?[0-9.,]+)\s*$", RegexOptions.IgnoreCase, TimeSpan.FromSeconds(1));
        if (range.Success && TryNumber(range.Groups[1].Value, out double lo) && TryNumber(range.Groups[2].Value, out double hi))
        {
            // Reversed bounds are swapped, so "20..10" stores 10 to 20. A range ignores the
            // tolerance column.
            if (lo > hi) (lo, hi) = (hi, lo);
            spec.Comparison = NumericComparison.Between;
            spec.NumberValue = lo;
            spec.NumberMax = hi;
            return true;
        }
        if (!TryNumber(text, out double v))
        {
            err("A numeric question needs a number (or a range like 10..20) in the correct-answer column.");
            return false;
        }
        spec.Comparison = NumericComparison.Equal;
        spec.NumberValue = v;
        if (tolerance.Length > 0)
        {
            // Tolerance applies only to an exact value, and a negative tolerance is ignored with a
            // warning.
            if (TryNumber(tolerance, out double t) && t >= 0) spec.NumberTolerance = t;
            else warn($"Tolerance '{Shorten(tolerance)}' is not a valid non-negative number; ignored.");
        }
        return true;
    }

    /// <summary>
    /// Splits on ; | or newline, trims the items and drops empty ones. Commas are not separators
    /// here.
    /// </summary>
    internal static List<string> SplitList(string s) =>
        s.Split(new[] { ';', '|', '\n' }, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList();

    /// <summary>
    /// A comma may be part of an answer's text, so text that equals an answer is
    /// taken whole. Otherwise a comma separates only short tokens such as letters
    /// and numbers, which is how several correct answers are entered.
    /// </summary>
    static List<string> SplitCorrect(string s, List<string> answers)
    {
        // For example, with an answer "Paris, France", the correct value "paris, france" stays one
        // token.
        if (answers.Any(a => string.Equals(a, s, StringComparison.OrdinalIgnoreCase))) return new() { s };
        var words = SplitList(s);
        // The comma split applies only when no ; | or newline split happened and every comma part
        // has at most 2 characters. "A, C" gives ["A","C"], while "Red, Blue" stays whole.
        return words.Count == 1 && s.Contains(',')
            && s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).All(p => p.Length <= 2)
            ? s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).ToList()
            : words;
    }

    /// <summary>Index of an answer given as its text, its 1-based number, or its letter.</summary>
    static int ResolveToken(string token, List<string> answers)
    {
        // Exact text is tried first, so an answer whose text is "2" wins over the number 2.
        int i = answers.FindIndex(a => string.Equals(a, token, StringComparison.OrdinalIgnoreCase));
        if (i >= 0) return i;
        // NumberStyles.None allows no sign or spaces. "3" maps to index 2.
        if (int.TryParse(token, NumberStyles.None, CultureInfo.InvariantCulture, out int n) && n >= 1 && n <= answers.Count) return n - 1;
        if (token.Length == 1 && char.IsLetter(token[0]))
        {
            // Letters map case-insensitively from A, so "c" gives 2.
            int k = char.ToUpperInvariant(token[0]) - 'A';
            if (k >= 0 && k < answers.Count) return k;
        }
        return -1;
    }

    static (string? Left, string? Right) SplitPair(string s)
    {
        // "=>" is tried before "=", so "a => b" is not cut at "=" into "a" and "> b".
        foreach (var sep in new[] { "=>", "->", "=" })
        {
            int i = s.IndexOf(sep, StringComparison.Ordinal);
            // i > 0 requires text before the separator, and the second test requires text after
            // it.
            if (i > 0 && i + sep.Length < s.Length)
            {
                string left = s[..i].Trim(), right = s[(i + sep.Length)..].Trim();
                if (left.Length > 0 && right.Length > 0) return (left, right);
            }
        }
        return (null, null);
    }

    static bool TryBool(string s, out bool value)
    {
        // Empty or unrecognised text returns false with value false.
        switch (s.Trim().ToLowerInvariant())
        {
            case "true": case "yes": case "correct": case "1": case "t": case "x": case "y":
                value = true; return true;
            case "false": case "no": case "incorrect": case "0": case "f": case "n":
                value = false; return true;
            default: value = false; return false;
        }
    }

    /// <summary>
    /// Accept both invariant notation and a decimal comma, so a spreadsheet
    /// exported on a European locale still works. Never grouping, which is the
    /// one rendering a spreadsheet shows that is ambiguous.
    /// </summary>
    static bool TryNumber(string s, out double v)
    {
        s = s.Trim();
        // NumberStyles.Float allows a sign, an exponent and surrounding spaces, but no grouping.
        // IsFinite rejects NaN and infinities.
        if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture, out v) && double.IsFinite(v)) return true;
        // With exactly one comma and no dot, the comma is read as the decimal point, so "2,5"
        // gives 2.5. "1.234,5" is rejected.
        if (s.Count(c => c == ',') == 1 && !s.Contains('.')
            && double.TryParse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out v)
            && double.IsFinite(v)) return true;
        v = 0;
        return false;
    }

    /// <summary>
    /// Longer text is cut to max characters plus "...". This gives 30 characters in messages and 40
    /// for question names.
    /// </summary>
    static string Shorten(string s, int max = 30) => s.Length <= max ? s : s[..max] + "...";
}
