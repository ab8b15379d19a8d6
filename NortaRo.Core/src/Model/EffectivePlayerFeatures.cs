/*
 * Holds nine player feature flags as one immutable value with value equality.
 */
namespace NortaRo.Core.Model;

public readonly record struct EffectivePlayerFeatures(
    bool Prev, bool Next, bool Submit, bool Swipe, bool Menu, bool Seekbar, bool Title, bool Resources, bool AllowSeeking);
