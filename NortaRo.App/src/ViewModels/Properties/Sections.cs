using System.Collections.Generic;

namespace NortaRo.App.ViewModels.Properties;

/// <summary>
/// A plain lead-in above its section in the outline, styled like the inspector's other
/// section heads, with an optional quiet explanation under that.
/// </summary>
public sealed class HeadingEditor : PropertyEditor
{
    public HeadingEditor(string label, string? description = null) : base(label) => Description = description;

    public string? Description { get; }
    protected override void RefreshValue() { }
}

/// <summary>
/// A section everything else sits under, with a minus on it to fold that group away and a plus
/// to bring it back — remembered across slides, projects, and launches, so switching to
/// another slide does not put everything away again.
/// </summary>
public sealed class FoldEditor : PropertyEditor
{
    private bool _isExpanded;
    private readonly List<PropertyEditor> _members = new();

    public FoldEditor(string label, string key, string? description = null) : base(label)
    {
        Key = key;
        Description = description;
        // A remembered choice wins; only a key never toggled falls back to the default, which is
        // folded when the key is listed in FoldedByDefault.
        _isExpanded = SectionMemory.TryGet(key) ?? !PropertySection.FoldedByDefault.Contains(key);
    }

    public string Key { get; }
    public string? Description { get; }
    public IReadOnlyList<PropertyEditor> Members => _members;

    public bool IsExpanded
    {
        get => _isExpanded;
        set
        {
            // Returns early when the value is unchanged, so memory is written and members are
            // touched only on a real toggle.
            if (!SetProperty(ref _isExpanded, value)) return;
            SectionMemory.Set(Key, value);
            // Every owned editor is folded exactly when this section is collapsed.
            foreach (var member in _members)
                member.IsFolded = !value;
        }
    }

    /// <summary>Register a control as lying inside this group, so that folding hides it.</summary>
    public FoldEditor Own(PropertyEditor editor)
    {
        // The new member takes the current fold state at once, so a control added to a collapsed
        // section starts hidden.
        _members.Add(editor);
        editor.IsFolded = !_isExpanded;
        // Returns this so several Own calls can be chained.
        return this;
    }

    protected override void RefreshValue() { }
}
