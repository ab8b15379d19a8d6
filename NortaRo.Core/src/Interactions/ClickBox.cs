using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Interactions;

/// <summary>
/// A ClickBox interaction: its hotspot, the success and failure layers, the attempt
/// counter variable, its triggers and the command that adds it to the model.
/// </summary>
public sealed record ClickBox(
    HotspotObject Box,
    Layer SuccessLayer,
    Layer FailureLayer,
    Variable Tries,
    IReadOnlyList<Trigger> Triggers,
    IModelCommand Command);
