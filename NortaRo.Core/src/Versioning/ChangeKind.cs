/*
 * Four change kinds; Added is the default zero value.
 */
namespace NortaRo.Core.Versioning
{
    public enum ChangeKind { Added, Removed, Changed, Moved }
}
