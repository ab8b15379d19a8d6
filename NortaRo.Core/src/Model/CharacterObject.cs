namespace NortaRo.Core.Model;

/// <summary>A character figure placed on a slide.</summary>
public sealed class CharacterObject : SlideObject
{
    protected override string KindCore => "character";

    /// <summary>
    /// A state lookup falls back to this look when the state carries no character override.
    /// </summary>
    private CharacterLook _look = new();
    public CharacterLook Look
    {
        get => _look;
        // Assigning null restores the default look instead of storing null, so Look is never null.
        set => SetProperty(ref _look, value ?? new CharacterLook());
    }

    private string? _preset;
    /// <summary>The gallery preset this character was placed from, when there was one.</summary>
    public string? Preset
    {
        get => _preset;
        set => SetProperty(ref _preset, value);
    }

    /// <summary>The look a member state displays — its override when it carries one, otherwise this.</summary>
    public CharacterLook LookFor(string? stateName)
        => (stateName is not null ? FindState(stateName)?.Character : null) ?? Look;
}
