namespace NortaRo.App.ViewModels.Triggers;

/// <summary>What a group in the triggers panel holds the triggers of.</summary>
public enum TriggerGroupKind
{
    Slide,
    Layer,
    Object,
    Master,
    Player,
    Shared,
    Folder,
}
