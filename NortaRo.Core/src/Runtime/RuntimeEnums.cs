/*
 * Runtime outcomes: learner status, story edge kinds and trigger run results.
 */
namespace NortaRo.Core.Runtime;

public enum LmsStatus { Incomplete, Completed, Passed, Failed }

public enum StoryEdgeKind { Flow, Next, Previous, Jump }

public enum TriggerRunResult { Then, Else, ElseIf, Skipped, Off }
