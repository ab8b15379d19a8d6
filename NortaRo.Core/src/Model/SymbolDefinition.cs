/*
 * Holds a named, observable pairing of one optional slide object with its own triggers; Name and
 * Content changes go through SetProperty.
 */
using System.Collections.ObjectModel;

namespace NortaRo.Core.Model;

public sealed class SymbolDefinition : ModelObject
{
    private string _name = "Linked Object";
    private SlideObject? _content;

    public ObservableCollection<Trigger> Triggers { get; set; } = [];

    public string Name { get => _name; set => SetProperty(ref _name, value); }

    public SlideObject? Content { get => _content; set => SetProperty(ref _content, value); }

    public override string ToString() => $"Linked object '{Name}' ({Id})";
}
