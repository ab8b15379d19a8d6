using System.Windows;
using NortaRo.Core.Model;

namespace NortaRo.App.Questions;

/// <summary>
/// What a question type's form body supports.
/// </summary>
public sealed record QuestionFormCapabilities
{
    /// <summary>Whether the answers can be shuffled.</summary>
    public bool SupportsShuffle { get; init; }

    /// <summary>Whether choices carry their own feedback.</summary>
    public bool SupportsFeedbackByChoice { get; init; }

    /// <summary>Whether choices can carry different points.</summary>
    public bool SupportsScoreByChoice { get; init; }

    /// <summary>Whether the answer grid has a correct-answer column.</summary>
    public bool HasCorrectColumn { get; init; }

    /// <summary>Whether the question can be converted to another type. On by default.</summary>
    public bool CanChangeType { get; init; } = true;

    /// <summary>The defaults: only changing the type is allowed.</summary>
    public static QuestionFormCapabilities Basic { get; } = new();
}

/// <summary>
/// Registry of form bodies, keyed by the question type each one serves.
/// A type that registers nothing gets <see cref="Bodies.FallbackBody"/>.
/// </summary>
public static class QuestionFormBodies
{
    private static readonly Dictionary<QuestionType, IQuestionFormBody> s_bodies = new();
    private static readonly object s_gate = new();
    private static bool s_builtInsLoaded;

    /// <summary>
    /// Registers a body for a type, replacing whatever was there, including
    /// a built-in body.
    /// </summary>
    public static void Register(QuestionType type, IQuestionFormBody body)
    {
        ArgumentNullException.ThrowIfNull(body);
        lock (s_gate)
        {
            // Built-ins are loaded before the write, so a later load cannot overwrite a body
            // registered here.
            EnsureBuiltIns();
            s_bodies[type] = body;
        }
    }

    /// <summary>
    /// Returns the body for a type, or <see cref="Bodies.FallbackBody"/> for
    /// one that nothing has claimed. It never returns null.
    /// </summary>
    public static IQuestionFormBody For(QuestionType type)
    {
        lock (s_gate)
        {
            EnsureBuiltIns();
            // Missing types fall back to a shared instance and never get a stored entry, so
            // HasBody stays false for them.
            return s_bodies.TryGetValue(type, out IQuestionFormBody? body)
                ? body
                : Bodies.FallbackBody.Instance;
        }
    }

    /// <summary>
    /// Capabilities come from the body and the question together, so two questions of one type can
    /// differ.
    /// </summary>
    public static QuestionFormCapabilities CapabilitiesOf(QuizQuestionObject q) => For(q.QuestionType).Capabilities(q);

    /// <summary>True once something is registered for the type, as opposed to falling back.</summary>
    public static bool HasBody(QuestionType type)
    {
        lock (s_gate) { EnsureBuiltIns(); return s_bodies.ContainsKey(type); }
    }

    /// <summary>
    /// Loads <see cref="Bodies.BuiltInBodies"/> once, without replacing any
    /// body that is already registered.
    /// </summary>
    private static void EnsureBuiltIns()
    {
        // Always called under s_gate; the flag is set before the loop so the loading happens only
        // once.
        if (s_builtInsLoaded) return;
        s_builtInsLoaded = true;
        foreach ((QuestionType type, IQuestionFormBody body) in Bodies.BuiltInBodies.All())
            s_bodies.TryAdd(type, body);
    }
}
