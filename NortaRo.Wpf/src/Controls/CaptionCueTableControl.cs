using System;
using NortaRo.Core.Model;

namespace NortaRo.Wpf.Controls;

/// <summary>A cue timing edit: the cue with its new start and end.</summary>
public sealed class CueTimingEventArgs(CaptionCue cue, double start, double end) : EventArgs
{
	/// <summary>
	/// The cue being edited. Start and End hold the proposed new times, not values already applied
	/// to it.
	/// </summary>
	public CaptionCue Cue { get; } = cue;
	public double Start { get; } = start;
	public double End { get; } = end;
}

/// <summary>A per-cue text edit: the cue with its new text.</summary>
public sealed class CueTextEventArgs(CaptionCue cue, string text) : EventArgs
{
	/// <summary>
	/// Text holds the new text, given alongside the cue it replaces.
	/// </summary>
	public CaptionCue Cue { get; } = cue;
	public string Text { get; } = text;
}
