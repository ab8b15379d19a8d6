using System.Globalization;

namespace NortaRo.Core.Media.Speech;

/// <summary>
/// How the engine is called, kept separate from the launching of it so it can
/// be tested without the engine or a network.
/// </summary>
public static class PiperCommandLine
{
    /// <summary>The rate mapped onto the engine's one pacing control, which runs
    /// the other way round: a larger <c>length_scale</c> is slower. Ten notches
    /// is double and half. Clamped here because the slider is not the only
    /// caller.</summary>
    public static double? LengthScale(int rate)
    {
        var clamped = Math.Clamp(rate, -10, 10);
        // Rate 10 gives 2^-1 = 0.5 and rate -10 gives 2^1 = 2; rate 5 gives 0.707. Zero returns
        // null so no scale is passed at all.
        return clamped == 0 ? null : Math.Round(Math.Pow(2, -clamped / 10.0), 3);
    }

    /// <summary>The engine's own arguments. <c>rate</c> 0 is the voice's default
    /// and is expressed by leaving <c>--length_scale</c> off entirely - passing
    /// <c>--length_scale 1</c> would override a voice that ships its own
    /// default.</summary>
    public static IReadOnlyList<string> Build(string modelPath, string outputPath, int rate)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(modelPath);
        ArgumentException.ThrowIfNullOrWhiteSpace(outputPath);

        var arguments = new List<string> { "--model", modelPath, "--output_file", outputPath };
        if (LengthScale(rate) is { } scale)
        {
            arguments.Add("--length_scale");
            // Invariant culture keeps the decimal point a dot whatever the user's locale, and
            // "0.###" drops trailing zeros, so 0.5 is written "0.5".
            arguments.Add(scale.ToString("0.###", CultureInfo.InvariantCulture));
        }
        return arguments;
    }

    /// <summary>What goes down the engine's standard input. Trimmed and with one
    /// newline convention, so a lesson ending in a blank line and one ending in
    /// two make the same recording.</summary>
    public static string StandardInput(string text)
    {
        ArgumentNullException.ThrowIfNull(text);
        // CRLF is replaced before lone CR, so "\r\n" becomes one newline rather than two.
        return text.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n').Trim();
    }
}
