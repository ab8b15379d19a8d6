using NortaRo.Core.Model;

namespace NortaRo.Core.Runtime;

/// <summary>
/// All read access to runtime state that expressions, bindings and conditions may use.
/// </summary>
/// <remarks>
///   The interface deliberately focuses on reads; writes go through the concrete
///   <see cref="RuntimeState"/>.
/// </remarks>
public interface IRuntimeState
{
    /// <summary>Whether the slide has been visited. The default is false.</summary>
    bool IsSlideVisited(string slideId) => false;

    /// <summary>Whether the scene has been visited. The default is false.</summary>
    bool IsSceneVisited(string sceneId) => false;

    /// <summary>How many times an interactive question's answer was submitted.
    /// The default is 0.</summary>
    int GetAttempts(string questionId) => 0;

    /// <summary>The width class in effect. The default is Desktop.</summary>
    Breakpoint CurrentBreakpoint => Breakpoint.Desktop;

    /// <summary>Seconds spent on the current slide. The default is 0.</summary>
    double SecondsOnSlide => 0.0;

    /// <summary>Reads the current value of a variable, or null when it is unknown.</summary>
    VarValue? GetVariable(string name);

    /// <summary>Reads the current state of a drawn object.</summary>
    string GetObjectState(string objectId);
}

/// <summary>
/// Concrete runtime state of a session. Owns the variable store, object states
/// and visit history. Navigation and commands write to this class — all
/// read-only consumers (expressions, bindings, conditions) go through
/// <see cref="IRuntimeState"/>.
/// </summary>
public sealed class RuntimeState : IRuntimeState
{
    /// <summary>
    /// Keys compare ordinally, so variable names are case-sensitive.
    /// </summary>
    public Dictionary<string, VarValue> Variables { get; } =
        new(StringComparer.Ordinal);

    public Dictionary<string, string> ObjectStates { get; } =
        new(StringComparer.Ordinal);

    /// <summary>
    /// IDs of the visited slides.
    /// </summary>
    public HashSet<string> VisitedSlides { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// IDs of the visited scenes.
    /// </summary>
    public HashSet<string> VisitedScenes { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// Submitted answers per interactive question.
    /// </summary>
    public Dictionary<string, int> Attempts { get; } = new(StringComparer.Ordinal);

    /// <summary>
    /// The current width class.
    /// </summary>
    public Breakpoint Breakpoint { get; set; } = Breakpoint.Desktop;

    /// <summary>
    /// Seconds on the current slide.
    /// </summary>
    public double OnSlide { get; set; }

    /// <summary>
    /// Creates an initial state from a project. All variables receive their
    /// default value, object states have no entry yet (GetObjectState returns
    /// "Normal" for them).
    /// </summary>
    public static RuntimeState FromProject(Project project)
    {
        // The project's variable list is read only here; later changes to the project do not reach
        // this state.
        var state = new RuntimeState();
        foreach (var variable in project.Variables)
        {
            // A later variable with the same name overwrites an earlier one instead of throwing.
            state.Variables[variable.Name] = variable.DefaultValue;
        }
        return state;
    }

    public VarValue? GetVariable(string name) =>
        Variables.TryGetValue(name, out var value) ? value : null;

    /// <summary>
    /// An object with no recorded state reads as "Normal".
    /// </summary>
    public string GetObjectState(string objectId) =>
        ObjectStates.TryGetValue(objectId, out var state) ? state : "Normal";

    /// <summary>
    /// This replaces the interface default, so visits recorded in VisitedSlides are seen by
    /// conditions.
    /// </summary>
    public bool IsSlideVisited(string slideId) => VisitedSlides.Contains(slideId);

    public bool IsSceneVisited(string sceneId) => VisitedScenes.Contains(sceneId);

    public int GetAttempts(string questionId) =>
        Attempts.TryGetValue(questionId ?? string.Empty, out var count) ? count : 0;

    /// <summary>
    /// Exposes the settable Breakpoint through the read-only interface.
    /// </summary>
    public Breakpoint CurrentBreakpoint => Breakpoint;

    public double SecondsOnSlide => OnSlide;
}
