namespace NortaRo.Publish;

/// <summary>
/// The package a publish produces. <see cref="Html5Static"/> and <see cref="LocalWebsite"/> are other names for
/// <see cref="Web"/>: a plain web folder with no LMS.
/// </summary>
public enum PublishTarget
{
    /// <summary>A plain web folder opened directly in a browser.</summary>
    Web,
    /// <summary>SCORM 1.2 package.</summary>
    Scorm12,
    /// <summary>SCORM 2004 package (edition from <see cref="PublishOptions.Scorm2004Edition"/>).</summary>
    Scorm2004,
    /// <summary>xAPI (Tin Can) package.</summary>
    Xapi,
    /// <summary>cmi5 package.</summary>
    Cmi5,
    /// <summary>AICC (HACP) package.</summary>
    Aicc,
    /// <summary>The same as <see cref="Web"/>.</summary>
    Html5Static = Web,
    /// <summary>The same as <see cref="Web"/>.</summary>
    LocalWebsite = Web,
}

/// <summary>
/// Which part of the project a publish or preview carries. <see cref="EntireProject"/>, <see cref="Project"/> and
/// <see cref="All"/> are other names for <see cref="WholeProject"/>; <see cref="CurrentScene"/> is <see cref="Scene"/>
/// and <see cref="CurrentSlide"/> is <see cref="Slide"/>.
/// </summary>
public enum PublishScope
{
    /// <summary>Every scene with slides.</summary>
    WholeProject,
    /// <summary>The scene named by <see cref="PublishOptions.ScopeId"/>.</summary>
    Scene,
    /// <summary>The slide named by <see cref="PublishOptions.ScopeId"/>.</summary>
    Slide,
    /// <summary>The same as <see cref="WholeProject"/>.</summary>
    EntireProject = WholeProject,
    /// <summary>The same as <see cref="WholeProject"/>.</summary>
    Project = WholeProject,
    /// <summary>The same as <see cref="WholeProject"/>.</summary>
    All = WholeProject,
    /// <summary>The same as <see cref="Scene"/>.</summary>
    CurrentScene = Scene,
    /// <summary>The same as <see cref="Slide"/>.</summary>
    CurrentSlide = Slide,
}

/// <summary>The status pair a package reports when the project's own LMS settings are not used.</summary>
public enum ScormCompletion
{
    PassedIncomplete,
    PassedFailed,
    CompletedIncomplete,
    CompletedFailed,
}
