#region using

using NortaRo.Core.Templates;

#endregion

namespace NortaRo.App.ViewModels.Recording;

/// <summary>
/// Steps, Modes and Options are kept as given; nothing here checks that they line up.
/// </summary>
public sealed record SimulationRequest(
	IReadOnlyList<(string CaptionPath, double ClickX, double ClickY, string Caption)> Steps,
	IReadOnlyList<SimulationMode> Modes, SimulationOptions Options)
{
	#region Properties

	/// <summary>
	///     One entry per step; an empty string where no text is typed into the step.
	/// </summary>
	public IReadOnlyList<string>? TypedTexts { get; init; }

	#endregion
}
