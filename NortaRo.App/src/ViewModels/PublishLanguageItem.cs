using CommunityToolkit.Mvvm.ComponentModel;

namespace NortaRo.App.ViewModels;

/// <summary>
/// One language in the publish dialog's list, ticked when it is published. A tick is passed on
/// through <see cref="Changed"/>.
/// </summary>
public sealed partial class PublishLanguageItem : ObservableObject
{
    public PublishLanguageItem(string code, bool initiallyPublished)
    {
        Code = code;
        _isSelected = initiallyPublished;
    }

    /// <summary>The language code, e.g. "en" or "fr-CA".</summary>
    public string Code { get; }

    [ObservableProperty]
    private bool _isSelected;

    /// <summary>Called with the item and its new tick when the user ticks or unticks it.</summary>
    public Action<PublishLanguageItem, bool>? Changed { get; init; }

    partial void OnIsSelectedChanged(bool value) => Changed?.Invoke(this, value);
}
