/*
 * Immutable animation entry whose text form, via ToString, is just its Label.
 */
namespace NortaRo.App.ViewModels
{
    public sealed record AnimationItem(string Id, bool IsPath, string Label)
    {
        public override string ToString()
        {
            return Label;
        }
    }
}
