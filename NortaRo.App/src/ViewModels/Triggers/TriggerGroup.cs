using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using NortaRo.Core.Model;

namespace NortaRo.App.ViewModels.Triggers;

/// <summary>One collapsible object header in the Player Logic list: the object's own
/// triggers, a broadcast state's triggers, or the interaction stack triggers on top
/// of a base state. Owns its rows (<see cref="TriggerRow"/>) so the header can show a
/// count and the children can fold away.</summary>
public sealed partial class TriggerGroup(string header, SlideObject obj, TriggerGroupKind kind) : ObservableObject
{
    /// <summary>Spotlight on the header.</summary>
    [ObservableProperty]
    private bool _isHighlighted;

    /// <summary>Expanded state; groups start expanded.</summary>
    [ObservableProperty]
    private bool _isExpanded = true;

    /// <summary>The display header: slide-object name, "state", or "state (interactions)".</summary>
    public string Header { get; } = header;

    /// <summary>The object whose triggers these are; null for a state or interaction header.</summary>
    public SlideObject Object { get; } = obj;

    /// <summary>What the header represents.</summary>
    public TriggerGroupKind Kind { get; } = kind;

    /// <summary>The group's rows, in tree order.</summary>
    public ObservableCollection<TriggerRow> Rows { get; } = [];

    /// <summary>Header identity key (kind + object/header).</summary>
    public string Key => $"{Kind}|{Object?.Id ?? Header}";

    /// <summary>The linked object's shared definition, or null for a slide's own group.</summary>
    public SymbolDefinition? Definition { get; init; }

    /// <summary>True when this group's rows display – and act on – the linked object's shared
    /// definition triggers (every copy runs them).</summary>
    public bool IsShared => Kind == TriggerGroupKind.Shared;

    /// <summary>Tooltip for the Shared badge; null for a slide's own group.</summary>
    public string? SharedTip => Definition is { } d
        ? $"Shared by the linked object {d.Name}: every copy runs these triggers. Edits here change all copies; right-click > Make Local to give each copy its own."
        : null;
}
