using NortaRo.App.ViewModels;
using NortaRo.App.ViewModels.Properties;
using NortaRo.Core.Model;
using NortaRo.Wpf.Controls;

namespace NortaRo.App.Views;

/// <summary>
/// The pencil button on an embedded object.
/// </summary>
/// <remarks>
/// Each kind of object registers its pencil against its type, and the canvas hosts it. The
/// window-class binding of the edit command is made only once.
/// </remarks>
public static class CanvasEditActions
{
    /// <summary>The window-class binding is per process, however many main windows there are.</summary>
    private static bool s_bound;

    /// <summary>Registers every pencil this build carries, and claims the edit command.</summary>
    public static void Register()
    {
        // Calling Register again adds every pencil again. Only the command binding below is
        // guarded against repetition.
        Add<DiagramObject>(
            name: "Edit Diagram",
            toolTip: "Edit Diagram: change its text, type and style",
            icon: "Icon.Edit",
            automationId: "EditDiagramOnCanvas",
            run: (m, d) => m.ShowContentWindowCommand.Execute("Diagram"));

        Add<ChartObject>(
            name: "Edit Data",
            toolTip: "Edit Data: change the categories, series and values of this chart",
            icon: "Icon.ChartData",
            automationId: "EditChartDataOnCanvas",
            run: (m, _) => m.EditChartDataCommand.Execute(null));

        Add<CharacterObject>(
            name: "Character Editor",
            toolTip: "Character Editor: pick every part and colour with a live preview",
            icon: "Icon.CharacterEditor",
            automationId: "EditCharacterOnCanvas",
            run: (m, c) =>
            {
                if (m.Document is { } doc)
                    PropertiesViewModel.OpenCharacterEditor?.Invoke(doc, c);
            });

        Add<DropdownObject>(
            name: "Edit Items",
            toolTip: "Edit Items: add, rename, delete and reorder the items of this drop-down",
            icon: "Icon.ListItems",
            automationId: "EditListItemsOnCanvas",
            onDoubleClick: true,
            run: (m, d) =>
            {
                if (m.Document is { } doc)
                    PropertiesViewModel.OpenListItems?.Invoke(doc, d);
            });

        Add<EquationObject>(
            name: "Equation Editor",
            toolTip: "Equation Editor: change the equation, its size and style",
            icon: "Icon.EquationEditor",
            automationId: "EditEquationOnCanvas",
            onDoubleClick: true,
            run: (m, e) => m.EditEquationCommand.Execute(e));

        Add<WebObject>(
            name: "Edit HTML",
            toolTip: "Edit HTML: change the code of this embedded page",
            icon: "Icon.HtmlCode",
            automationId: "EditHtmlCodeOnCanvas",
            onDoubleClick: true,
            run: (m, w) => m.EditHtmlCodeCommand.Execute(w),
            // A page that is a file or an address has no code to edit.
            appliesTo: w => w.Source == WebSourceKind.Html);

        // A class binding is attached to every Window, so registering it twice would run each edit
        // twice.
        if (s_bound)
            return;

        s_bound = true;
        // A SlideCanvas in any window can raise EditObjectCommand, and the window's MainViewModel
        // decides what runs.
        System.Windows.Input.CommandManager.RegisterClassCommandBinding(typeof(System.Windows.Window), new System.Windows.Input.CommandBinding(
            SlideCanvas.EditObjectCommand,
            (s, e) =>
            {
                if (e.Parameter is SlideObject obj && s is System.Windows.Window w
                    && w.DataContext is MainViewModel main)
                {
                    Run(main, obj);
                }
                // The command is marked handled even when the parameter or the window does not
                // fit, so it never routes any further.
                e.Handled = true;
            },
            (s, e) => e.CanExecute = e.Parameter is SlideObject o && CanvasEditButtons.For(o) is not null
                                  && s is System.Windows.Window w
                                  && w.DataContext is MainViewModel { Document: not null }));
    }

    /// <summary>Runs <paramref name="obj"/>'s pencil, for tests and for the hosting view.</summary>
    /// <returns>Whether <paramref name="obj"/> has one.</returns>
    public static bool Run(MainViewModel main, SlideObject obj)
    {
        // An object with no registered pencil is reported as false rather than treated as an
        // error.
        if (CanvasEditButtons.For(obj) is not { } button)
            return false;

        button.Run(main, obj);
        return true;
    }

    private static void Add<T>(string name, string toolTip, string icon, string automationId,
                               Action<MainViewModel, T> run, bool onDoubleClick = false,
                               Func<T, bool>? appliesTo = null)
        where T : SlideObject =>
        CanvasEditButtons.Register(typeof(T), new CanvasEditButton(
            name, toolTip, icon, automationId,
            (context, obj) =>
            {
                // The type check means an object of another type reaching this pencil is ignored
                // instead of being cast.
                if (context is MainViewModel main && obj is T typed)
                    run(main, typed);
            })
        {
            OnDoubleClick = onDoubleClick,
            AppliesTo = appliesTo is null ? null : o => o is T typed && appliesTo(typed),
        });
}
