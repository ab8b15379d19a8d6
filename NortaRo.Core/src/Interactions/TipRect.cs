namespace NortaRo.Core.Interactions;

/// <summary>A rectangle in slide coordinates.</summary>
public readonly record struct TipRect(double X, double Y, double Width, double Height)
{
	/// <summary>
	/// Edges derived from the position and size; a negative size puts Right left of X.
	/// </summary>
	public double Right => X + Width;
	public double Bottom => Y + Height;
}
