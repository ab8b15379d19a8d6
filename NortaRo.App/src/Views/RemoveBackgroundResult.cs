namespace NortaRo.App.Views;

/// <summary>What the Remove Background dialog decided: the cut to apply (its stored form), or null
/// to discard the image's cut.</summary>
public sealed record RemoveBackgroundResult(string? Value);
