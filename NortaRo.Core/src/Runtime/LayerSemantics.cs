using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Shared rules of the layer model.
/// </summary>
public static class LayerSemantics
{
	/// <summary>Return-to-layer revisit: reset ⇒ always; persisting ⇒ never; otherwise only once completed.</summary>
	public static bool ShouldReset(LayerRevisit revisit, bool previousVisitCompleted) => revisit switch
	{
		LayerRevisit.ResetToInitialState => true,
		LayerRevisit.ResumeSavedState => false,
		_ => previousVisitCompleted
	};

	/// <summary>A layer suspends base playback when it says so or is a dialog.</summary>
	public static bool PausesBase(Layer layer) =>
		layer.PauseBaseTimeline || layer.Presentation == LayerPresentation.Dialog;
}
