/*
 * Holds one glossary entry as change-notifying properties; Term and Definition turn a null into an
 * empty string, while ShortName and Link keep null as given to mean the entry has none.
 */
namespace NortaRo.Core.Model;

/// <summary>One glossary entry. <see cref="ShortName"/>/<see cref="Link"/> are optional.</summary>
public sealed class GlossaryTerm : ModelObject
{
    private string _term = string.Empty;
    public string Term { get => _term; set => SetProperty(ref _term, value ?? string.Empty); }

    private string _definition = string.Empty;
    public string Definition { get => _definition; set => SetProperty(ref _definition, value ?? string.Empty); }

    private string? _shortName;
    public string? ShortName { get => _shortName; set => SetProperty(ref _shortName, value); }

    private string? _link;
    public string? Link { get => _link; set => SetProperty(ref _link, value); }
}
