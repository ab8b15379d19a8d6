namespace NortaRo.Layout;

/// <summary>Which colour scheme a published course's theme stylesheet is rendered for.</summary>
public enum ColorSchemeMode
{
    /// <summary>The light scheme only.</summary>
    LightOnly,

    /// <summary>Light, switching to dark when the learner's system prefers dark.</summary>
    FollowSystem,

    /// <summary>The dark scheme, with light offered when chosen explicitly.</summary>
    DarkOnly,
}
