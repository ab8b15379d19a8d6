using NortaRo.Core.Model;

namespace NortaRo.Core.Linking;

/// <summary>
/// A shared symbol together with a copy of it and the two triggers that react to the same
/// named change.
/// </summary>
public sealed record class SharedTriggerView(
    SymbolDefinition Definition,
    SlideObject Copy,
    Trigger Shared,
    Trigger AsCopy);
