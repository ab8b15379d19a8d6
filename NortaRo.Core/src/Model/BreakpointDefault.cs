namespace NortaRo.Core.Model;

/// <summary>The breakpoint a slide is drawn at when none is chosen.</summary>
public static class BreakpointDefault
{
    extension(Breakpoint)
    {
        /// <summary>The base breakpoint, <see cref="Breakpoint.Desktop"/>, whose values live on the object itself.</summary>
        public static Breakpoint Default => Breakpoint.Desktop;
    }
}
