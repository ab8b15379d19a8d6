using NortaRo.Core.Model;

namespace NortaRo.Core.Templates;

/// <summary>One recorded action, with the screenshot taken right after it.</summary>
/// <param name="TypedText">When not null or empty the step is a text-entry recording.</param>
public sealed record SimulationStep(Asset Screenshot, double ClickX, double ClickY, string Caption, string? TypedText = null)
{
    /// <summary>Whether the step waits for typed text instead of a mouse click.</summary>
    public bool IsTextEntry => !string.IsNullOrEmpty(TypedText);
}

/// <summary>
/// How a recorded simulation plays.
/// </summary>
public sealed record SimulationOptions(double ClickBoxSize = 56, double ShowMeSeconds = 4,
    string TryAgainText = "Not quite. Try again:", bool AnimatedPointer = true, bool ClickSound = false,
    int Attempts = 0, bool Graded = false, double Points = 10, bool GradeTryMe = false)
{
    /// <summary>What the simulation is worth when graded, 0..100.</summary>
    public double StepPoints => Math.Clamp(double.IsFinite(Points) ? Points : 10, 0, 100);

    /// <summary>Common attempt limit, 0..9.</summary>
    public int AttemptLimit => Math.Clamp(Attempts, 0, 9);

    /// <summary>
    /// Click box edge, clamped to 16..400; NaN or infinity falls back to 56.
    /// </summary>
    public double BoxSize => Math.Clamp(double.IsFinite(ClickBoxSize) ? ClickBoxSize : 56, 16, 400);

    /// <summary>How long a step is shown, 1..30 seconds.</summary>
    public double StepSeconds => Math.Clamp(double.IsFinite(ShowMeSeconds) ? ShowMeSeconds : 4, 1, 30);
}
