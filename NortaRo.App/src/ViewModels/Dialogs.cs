using System.Windows.Input;
using NortaRo.Core.Model;
using NortaRo.Core.Templates;

namespace NortaRo.App.ViewModels;

/// <summary>A named command — a symbol button, menu item, or context-menu entry.</summary>
public sealed record SymbolItem(string Key, string Name, string Group, ICommand Command);

/// <summary>A named {field} choice.</summary>
public sealed record FieldChoice(string Key, string Name, string Text);

/// <summary>A header/footer choice: the settings, and whether they apply to all.</summary>
public sealed record HeaderFooterChoice(HeaderFooterSettings Settings, bool ToAll);

/// <summary>
/// One choice for the object-reference picker — a declared variable (name + type),
/// or a built-in the same pickers already accept by reference.
/// </summary>
public sealed record VariableReferenceChoice(
    string Name, VariableType Type, bool BuiltIn = false)
{
    /// <summary>The dropdown line: built-ins are marked so a short name
    /// can't be mistaken for a declaration.</summary>
    public string Display => BuiltIn ? $"{Name}  (built-in, {Type})" : $"{Name}  ({Type})";
}

/// <summary>
/// A picked import set: which source slides, and whether their own design should
/// carry over (<see cref="KeepSourceDesign"/>) or they should be restyled to fit
/// this course.
/// </summary>
public sealed record SlidePick(IReadOnlyList<string> SlideIds, bool KeepSourceDesign = false);
