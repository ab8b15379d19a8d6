using NortaRo.Core.Model;

namespace NortaRo.Core.Import;

/// <summary>
/// One parsed row from a variable / ActionScript-variables spreadsheet. All fields except Name are
/// optional — a blank or unrecognised cell arrives here as null and merges as "leave unchanged".
/// </summary>
public sealed record VariableRow(string Name)
{
    /// <summary>
    /// Null means the cell was blank or unrecognised, so a merge keeps the variable's current type
    /// rather than resetting it.
    /// </summary>
    public VariableType? Type { get; init; }
    public string? Default { get; init; }
    public VariableAccess? Access { get; init; }
    public bool? Persist { get; init; }
    public bool? RandomInit { get; init; }
    /// <summary>
    /// RandomMin and RandomMax arrive independently; nothing here requires both or checks that min
    /// does not exceed max.
    /// </summary>
    public double? RandomMin { get; init; }
    public double? RandomMax { get; init; }
    public bool? EmptyIfZero { get; init; }
    public string? Folder { get; init; }
    public string? Description { get; init; }
    public bool? Shared { get; init; }
}

/// <summary>
/// Result of parsing a variables file. <see cref="FatalError"/> is set (with <see cref="Rows"/>
/// empty) when the file can't be read at all; otherwise per-row problems accumulate in
/// <see cref="Errors"/> and the remaining, valid rows are returned.
/// </summary>
public sealed class VariableImportResult
{
    public List<VariableRow> Rows { get; } = new();
    public List<VariableRowError> Errors { get; } = new();
    /// <summary>
    /// Settable while Rows and Errors are get-only, since only the lists' contents change.
    /// </summary>
    public string? FatalError { get; set; }
}

/// <summary>One problem in the variables file. Row is the 1-based row of the file.</summary>
public sealed record VariableRowError(int Row, string Message);
