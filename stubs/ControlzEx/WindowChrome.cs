// Stand-in for ControlzEx: only what NortaRo.App uses (the title-bar hit-test switch).
namespace ControlzEx;

/// <summary>Stand-in: the window chrome whose attached <c>IsHitTestVisibleInChrome</c> lets an element in
/// the title bar take mouse input; it is WPF's own <see cref="System.Windows.Shell.WindowChrome"/>.</summary>
public class WindowChrome : System.Windows.Shell.WindowChrome
{
}
