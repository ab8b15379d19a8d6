/*
 * Exception for a package that fails verification; deriving from IOException lets handlers that
 * catch I/O errors catch it too.
 */
using NortaRo.Core.IO;

namespace NortaRo.Publish;

/// <summary>Raised when a published package fails its verification.</summary>
[System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1032:Implement standard exception constructors",
    Justification = "Thrown only by the export verifier with a specific message.")]
public sealed class PublishVerificationException : IOException
{
    public PublishVerificationException(string message) : base(message) { }
}
