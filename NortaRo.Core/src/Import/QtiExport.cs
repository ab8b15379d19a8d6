using System.Collections.Generic;

namespace NortaRo.Core.Import;

/// <summary>
/// The result of exporting a module to a QTI 1.2 package: the built
/// <c>.zip</c> bytes plus a count of and reasons for anything skipped.
/// </summary>
/// <param name="Zip">The zip archive — an <c>imsmanifest.xml</c> plus one
/// <c>assessment/assessment.xml</c> per quiz (QTI 1.2, the assessment flavour
/// Canvas and Blackboard import). Empty when nothing qualified.</param>
/// <param name="Written">Quiz assessments written.</param>
/// <param name="Skipped">Why content was skipped — each quiz carries at least
/// one multiple-choice question, and never an empty assessment.</param>
public sealed record QtiExport(
    byte[] Zip,
    int Written,
    IReadOnlyList<string> Skipped);
