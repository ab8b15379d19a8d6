namespace NortaRo.App.ViewModels;

/// <summary>One of the project kinds offered on the start page.</summary>
public sealed class StartCardViewModel
{
    public StartCardViewModel(StartCardKind kind, string name, string description, bool recommended = false)
    {
        Kind = kind;
        Name = name;
        Description = description;
        IsRecommended = recommended;
    }

    public StartCardKind Kind { get; }

    public string Name { get; }

    public string Description { get; }

    public bool IsRecommended { get; }

    /// <summary>What a screen reader should say for the card.</summary>
    public string Automation => Name + ", " + Description + (IsRecommended ? ", recommended" : "");
}
