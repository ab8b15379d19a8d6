using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// Which operations and comparison operators fit which variable type, their labels, and the type a defined
/// name is compared as: one rule set for the engine, the screens, the library features and the compiled
/// course, so a build can never disagree with what the author set.
/// </summary>
public static class VariableOperators
{
    /// <summary>Whether an operation applies to a variable of a type.</summary>
    public static bool Fits(VariableOperation op, VariableType type) => type switch
    {
        VariableType.TrueFalse => op is VariableOperation.Assign or VariableOperation.Toggle,
        VariableType.Number => op <= VariableOperation.Divide,
        VariableType.List => op is <= VariableOperation.Add or (>= VariableOperation.Remove and <= VariableOperation.Shuffle),
        _ => op <= VariableOperation.Add,
    };

    /// <summary>True for the operations that address an item by its one-based position.</summary>
    public static bool UsesIndex(VariableOperation op) => op is VariableOperation.RemoveAt or VariableOperation.SetAt;

    /// <summary>True for the operations that take a value from a setting (all but toggle, remove at, clear,
    /// shuffle).</summary>
    public static bool UsesValue(VariableOperation op) => op is not (VariableOperation.Toggle or VariableOperation.RemoveAt
        or VariableOperation.Clear or VariableOperation.Shuffle);

    /// <summary>Whether a comparison applies to a variable of a type. True/false is equal or not equal only; a
    /// number takes every comparison but contains and empty; text and a whole list take equal, not equal,
    /// contains and empty. A list's "Number of" part is reached through the part the setting chose rather than
    /// this type.</summary>
    public static bool Fits(CompareOperator op, VariableType type) => type switch
    {
        VariableType.TrueFalse => op <= CompareOperator.NotEqual,
        VariableType.Number => op is not (CompareOperator.Contains or CompareOperator.NotContains
            or CompareOperator.IsEmpty or CompareOperator.IsNotEmpty),
        VariableType.List => op <= CompareOperator.NotEqual || op is CompareOperator.Contains or CompareOperator.NotContains
            or CompareOperator.IsEmpty or CompareOperator.IsNotEmpty,
        _ => op <= CompareOperator.NotEqual || op is CompareOperator.Contains or CompareOperator.NotContains
            or CompareOperator.IsEmpty or CompareOperator.IsNotEmpty,
    };

    /// <summary>Whether a comparison applies to a variable of a type read through a part: a list's count
    /// compares the way a number does, its other parts the way text does; a part of anything but a list fits
    /// nothing.</summary>
    public static bool Fits(CompareOperator op, VariableType type, ListPart part) => part switch
    {
        ListPart.Whole => Fits(op, type),
        _ => type == VariableType.List && Fits(op, part == ListPart.Count ? VariableType.Number : VariableType.Text),
    };

    /// <summary>True for the operators that compare a right-hand value; empty and not empty stand alone.</summary>
    public static bool UsesValue(CompareOperator op) => op is not (CompareOperator.IsEmpty or CompareOperator.IsNotEmpty);

    /// <summary>The author-facing name of an operation, exactly the compiled course's; the type is the target's
    /// type, which the two assign labels distinguish.</summary>
    public static string Label(VariableOperation op, VariableType? type) => op switch
    {
        VariableOperation.Assign => type == VariableType.List ? "Set list to" : "Assign (=)",
        VariableOperation.Add => type == VariableType.Text ? "Append text (+)" : type == VariableType.List ? "Add item" : "Add (+)",
        VariableOperation.Subtract => "Subtract (-)",
        VariableOperation.Multiply => "Multiply (x)",
        VariableOperation.Divide => "Divide (/)",
        VariableOperation.Remove => "Remove item",
        VariableOperation.RemoveAt => "Remove item at position",
        VariableOperation.SetAt => "Set item at position",
        VariableOperation.Clear => "Clear list",
        VariableOperation.Shuffle => "Shuffle list",
        _ => "Toggle (true / false)",
    };

    /// <summary>The type a defined name is compared as: the project's own when it is one of the project's, the
    /// built-in's type otherwise, nothing when it is neither or there is no name.</summary>
    public static VariableType? TypeOf(Project project, string name) =>
        name == null ? null
        : project.FindVariable(name) is { } defined ? defined.Type : BuiltInVariables.TypeOf(name);
}
