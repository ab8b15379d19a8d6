namespace NortaRo.Core.Tools;

/// <summary>One media file the project references, with where the reference lives.</summary>
public sealed record AssetPlace(string Location, object? Target)
{
	/// <summary>True when there is a <see cref="Target"/> to go to.</summary>
	public bool CanGoTo => Target != null;
}
