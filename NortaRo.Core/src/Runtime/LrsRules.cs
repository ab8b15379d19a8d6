using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>The learning record store's settings rules - written once for both runtimes and the editor.</summary>
public static partial class LrsRules
{
    /// <summary>An error for an enabled LRS with nothing to aim at, or null. Disabled settings are always fine.</summary>
    public static string? Problem(LmsSettings lms)
    {
        // Disabled settings are never checked, so half-filled fields are allowed to stay.
        if (!lms.LrsEnabled)
        {
            return null;
        }
        if (string.IsNullOrWhiteSpace(lms.LrsEndpoint))
        {
            return "Enter the LRS endpoint.";
        }
        // Only absolute http and https addresses pass, so relative paths and other schemes are
        // rejected.
        if (!Uri.TryCreate(lms.LrsEndpoint, UriKind.Absolute, out var uri)
            || (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp))
        {
            return "The endpoint must be an http:// or https:// address.";
        }
        // A key without a secret, or a secret without a key, is rejected; both empty is allowed.
        if (string.IsNullOrEmpty(lms.LrsKey) != string.IsNullOrEmpty(lms.LrsSecret))
        {
            return "Enter both the key and the secret, or neither.";
        }
        return null;
    }

    /// <summary>Whether the store is switched on and its settings are sound.</summary>
    public static bool IsUsable(LmsSettings lms) => lms.LrsEnabled && Problem(lms) is null;

    /// <summary>The endpoint in the one form a player and a test both build from.</summary>
    public static string Endpoint(LmsSettings lms) => (lms.LrsEndpoint ?? string.Empty).Trim().TrimEnd('/');

    /// <summary>The HTTP Basic header for a key/secret pair, or empty when there is none.</summary>
    public static string BasicAuth(string? key, string? secret)
    {
        var user = key ?? string.Empty;
        var pass = secret ?? string.Empty;
        // Returning an empty string lets callers leave the header out entirely.
        if (user.Length == 0 && pass.Length == 0)
        {
            return string.Empty;
        }
        var raw = user + ":" + pass;
        // The credentials are encoded as UTF-8 before Base64, so non-ASCII keys survive.
        return "Basic " + Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(raw));
    }

    /// <summary>
    /// Each run of characters outside letters, digits, underscore and hyphen becomes a single
    /// underscore.
    /// </summary>
    [GeneratedRegex(@"[^A-Za-z0-9_-]+")]
    private static partial Regex NotIdChars();

    /// <summary>The trimmed reporting id, or null when there is nothing usable to report under.</summary>
    public static string? CleanReportingId(string? id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return null;
        }
        // Edge underscores are trimmed, so " a b! " becomes "a_b".
        var clean = NotIdChars().Replace(id.Trim(), "_").Trim('_');
        if (clean.Length > 200)
        {
            // Capped at 200 characters after cleaning.
            clean = clean[..200];
        }
        // Input made only of invalid characters cleans to nothing and is treated as absent.
        return clean.Length == 0 ? null : clean;
    }

    /// <summary>
    /// Why a question's reporting id will not be used, or null. Two questions reporting as the same id
    /// would make a store read them as one activity and average their results together,
    /// silently - so the author is told while there is still a field to fix.
    /// </summary>
    public static string? ReportingIdProblem(Project project, QuizQuestionObject question, string? value)
    {
        // A blank id is never a problem, since it is not reported under.
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        var id = CleanReportingId(value);
        if (id is null)
        {
            return "Use letters, digits, - or _.";
        }
        // Both checks are needed: the same object or the same id counts as the question itself, so
        // a copy of it is not flagged.
        var taken = AllQuestions(project).FirstOrDefault(q =>
            !ReferenceEquals(q, question) && q.Id != question.Id
            && CleanReportingId(q.ReportingId) == id);
        return taken is null ? null : $"Another question already reports as {id}.";
    }

    /// <summary>
    /// Bank questions are included, so slide and bank questions share one id space.
    /// </summary>
    private static IEnumerable<QuizQuestionObject> AllQuestions(Project project) =>
        project.AllSlides().SelectMany(slide => slide.AllObjects()).OfType<QuizQuestionObject>()
            .Concat(project.Banks.SelectMany(bank => bank.AllQuestions()));

    /// <summary>The questions whose reporting ids would record two activities as one.</summary>
    public static IReadOnlyList<QuizQuestionObject> DuplicateReportingIds(Project project) =>
        AllQuestions(project).Select(q => (Question: q, Id: CleanReportingId(q.ReportingId)))
            .Where(x => x.Id is not null)
            .GroupBy(x => x.Id, StringComparer.Ordinal)
            .Where(g => g.Count() > 1)
            .SelectMany(g => g.Select(x => x.Question))
            .ToList();
}
