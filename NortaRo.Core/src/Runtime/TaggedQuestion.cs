using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>A served question with the metadata it was drawn by.</summary>
public sealed record TaggedQuestion(QuizQuestionObject Question, string BankId, IReadOnlyList<string> Tags);
