/*
 * Defines four link kinds; an unset LinkKind defaults to Web.
 */
namespace NortaRo.Core.Text
{
    public enum LinkKind { Web, Slide, Email, Resource }
}
