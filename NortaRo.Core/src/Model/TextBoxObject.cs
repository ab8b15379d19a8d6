/*
 * A slide object of kind "text" that always supports text, and by default grows to fit its height
 * and wraps words.
 */
namespace NortaRo.Core.Model;

public sealed class TextBoxObject : SlideObject
{
    protected override string KindCore => "text";

    private bool _autoHeight = true;
    public bool AutoHeight { get => _autoHeight; set => SetProperty(ref _autoHeight, value); }

    private bool _wordWrap = true;
    public bool WordWrap { get => _wordWrap; set => SetProperty(ref _wordWrap, value); }

    protected override bool SupportsTextCore => true;
}
