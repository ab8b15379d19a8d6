using System.Text.Json.Serialization;

namespace NortaRo.Core.Model;

/// <summary>Marks the course complete with the given terminal status.</summary>
public sealed record CompleteCourseAction : TriggerAction
{
    public CourseCompletionStatus Status { get; set; }
}

/// <summary>Send an email.</summary>
public sealed record SendEmailAction : TriggerAction
{
    public string To { get; set; } = string.Empty;
    public string Subject { get; set; } = string.Empty;
    public string Body { get; set; } = string.Empty;
}

/// <summary>Show a floating message that points at the object named by ObjectId.</summary>
public sealed record ShowTooltipAction : TriggerAction
{
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>
    /// In milliseconds: 4000 keeps the tooltip for 4 seconds.
    /// </summary>
    public int DurationMs { get; set; } = 4000;
}

/// <summary>Draw a temporary highlight box around the object named by ObjectId.</summary>
public sealed record HighlightObjectAction : TriggerAction
{
    public string ObjectId { get; set; } = string.Empty;
    /// <summary>Highlight color; defaults to the "@accent1" theme token.</summary>
    public string Color { get; set; } = "@accent1";
    /// <summary>
    /// 1500 ms, so the highlight lasts one and a half seconds.
    /// </summary>
    public int DurationMs { get; set; } = 1500;
}

/// <summary>An operand for SetVariable/SumVariable/ChangeCondition actions.
/// Either a fixed literal value, a variable name to read, or a random number range.</summary>
public sealed record ValueOperand
{
    /// <summary>
    /// Only shown when IsRandom is false and Expression is null; a non-null name then takes
    /// precedence over LiteralValue.
    /// </summary>
    public string? VariableName { get; set; }
    public VarValue LiteralValue { get; set; }
    /// <summary>
    /// Checked first when the operand is displayed, so a random operand shows as random(min..max)
    /// even if Expression, VariableName or LiteralValue are also set.
    /// </summary>
    public bool IsRandom { get; set; }
    /// <summary>
    /// Display rounds to at most two decimals: a minimum of 10.456 shows as "10.46", and 10.0 shows
    /// as "10".
    /// </summary>
    public double RandomMin { get; set; }
    public double RandomMax { get; set; }

    /// <summary>
    /// Leaves VariableName and Expression null and IsRandom false, so the literal is what gets
    /// displayed.
    /// </summary>
    public static ValueOperand Literal(VarValue v) => new() { LiteralValue = v };
    public static ValueOperand Var(string name) => new() { VariableName = name };
    /// <summary>
    /// Bounds are stored as given, with no check that min is at most max.
    /// </summary>
    public static ValueOperand Random(double min, double max) => new() { IsRandom = true, RandomMin = min, RandomMax = max };

    /// <summary>A live arithmetic/string formula, e.g. "= total / count", evaluated when the
    /// operand is resolved. The literal is unused.</summary>
    public static ValueOperand Formula(string expression) => new() { Expression = expression, LiteralValue = VarValue.Empty };

    /// <summary>A formula to evaluate, or null.</summary>
    public string? Expression { get; set; }

    /// <summary>Compact text for the action card and the action editor, e.g. "9" or "random(10..90)" or "«A»".</summary>
    public override string ToString() => IsRandom
        ? $"random({RandomMin:0.##}..{RandomMax:0.##})"
        : Expression is not null ? "= " + Expression
        : VariableName is not null ? VariableName
        : LiteralValue.Type != VariableType.Text ? LiteralValue.ToString()
        : $"\"{LiteralValue}\"";
}

/// <summary>Produces the text for a Print Results action, optionally with a heading, the questions,
/// and the correct answers.</summary>
public sealed record PrintResultsAction : TriggerAction
{
    public string Title { get; set; } = string.Empty;
    public bool IncludeQuestions { get; set; } = true;
    /// <summary>Show each question's correct answer(s).</summary>
    public bool ShowCorrectAnswers { get; set; }
}

/// <summary>Controls the player's background music.</summary>
public sealed record BackgroundAudioAction : TriggerAction
{
    /// <summary>
    /// A newly created action pauses the track, not Start, so Track and Volume are ignored until
    /// the operation is changed.
    /// </summary>
    public BackgroundAudioOperation Operation { get; set; } = BackgroundAudioOperation.Pause;

    /// <summary>The track to start. Only meaningful with Start.</summary>
    public int Track { get; set; } = 1;

    /// <summary>Target loudness for Start and SetVolume, 0–100.</summary>
    public double Volume { get; set; } = 35;
}

/// <summary>Enables or disables one player control.</summary>
public sealed record PlayerButtonAction : TriggerAction
{
    public PlayerControl Control { get; set; } = PlayerControl.Glossary;
    /// <summary>
    /// Defaults to false, so a new action disables its control until this is set.
    /// </summary>
    public bool Enabled { get; set; }
}

/// <summary>Opens, closes, or flips a player panel.</summary>
public enum PanelOperation
{
    Open,
    Close,
    Toggle,
}

/// <summary>Opens or closes one of the player's side panels.</summary>
public sealed record PlayerPanelAction : TriggerAction
{
    public PlayerPanel Panel { get; set; } = PlayerPanel.Notes;
    /// <summary>
    /// Defaults to Open, the first member.
    /// </summary>
    public PanelOperation Operation { get; set; }
}
