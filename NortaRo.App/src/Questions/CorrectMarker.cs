namespace NortaRo.App.Questions;

/// <summary>How an entry grid marks the correct rows: not at all, with radio buttons (one correct)
/// or with check boxes (any number correct).</summary>
public enum CorrectMarker
{
    None,
    Radio,
    Check,
}
