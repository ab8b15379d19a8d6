using System;
using System.Collections.Generic;

namespace NortaRo.Core.Runtime
{
  /// <summary>One executed trigger with its conditions (authoring trigger debugging).</summary>
  public sealed record TriggerTraceEntry(
      string TriggerId, string EventType,
      TriggerRunResult Result, int Depth,
      IReadOnlyList<bool> Conditions, int Branch = -1);

  /// <summary>One executed trigger action (play tracing).</summary>
  public sealed record ExecutedAction(string Type, int Depth, bool Limited = false);
}
