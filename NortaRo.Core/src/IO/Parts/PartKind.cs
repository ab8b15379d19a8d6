namespace NortaRo.Core.IO.Parts;

/// <summary>What a package part holds; decides its folder (<see cref="PackageFormat.Folder"/>).</summary>
public enum PartKind
{
    Slide,
    Master,
    Bank,
}
