using System;

using NortaRo.Publish;

namespace NortaRo.App.Services.Busy;

/// <summary>
/// One snapshot of a long task, handed to an <see cref="IProgress{T}" /> beside work.
/// </summary>
/// <param name="Fraction">The share done in 0..1, or null while the task is indeterminate.</param>
/// <param name="Message">The stage caption, or null to keep the last one.</param>
public readonly record struct BusyProgress(double? Fraction, string? Message = null)
{
    /// <summary>
    /// Adopts a publish stage's progress.
    /// </summary>
    public static BusyProgress From(PublishProgress p) => new(p.Fraction, p.Message);
}
