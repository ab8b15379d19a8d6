namespace NortaRo.Core.Model;

/// <summary>One vocabulary for every hexadecimal identifier in a project.</summary>
public static class Ids
{
    /// <summary>New 128-bit identifier as lower-case hex (32 characters, no separators).</summary>
    public static string New() => Guid.NewGuid().ToString("N");
}
