/*
 * Exception that carries a message and an integer Position given at construction.
 */
namespace NortaRo.Core.Runtime;
public sealed class ExpressionException : Exception
{
    public ExpressionException(string message, int position) : base(message) => Position = position;
    public int Position { get; }
}
