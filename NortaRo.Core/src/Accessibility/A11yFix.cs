using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Accessibility;

/// <summary>
/// A fix the author can say yes to: a one-line description and a factory for the command that applies it.
/// </summary>
/// <remarks>
/// <c>Create</c> is a delegate rather than a command, so the command is only built when the fix is taken.
/// It may return null.
/// </remarks>
public sealed record A11yFix(string Description, Func<IModelCommand?> Create);
