/*
 * Builds the editor form for a labeled-graphic question from its spec: a picture canvas with
 * numbered badges at each marker's fractional X/Y, one lettered row per marker to edit label,
 * information and position in percent or to delete it, and ways to add a marker by clicking the
 * picture or with a button. Every edit is passed to the context as a command object rather than
 * written to the marker directly. The class holds no per-question state, so the single Instance
 * serves every question.
 */
using System.Globalization;
using System.Windows; using System.Windows.Controls; using System.Windows.Input; using System.Windows.Media;
using NortaRo.Core.Commands; using NortaRo.Core.Model; using NortaRo.App.Views;
namespace NortaRo.App.Questions.Bodies;

/// <summary>Labeled graphic: picture, # number markers (click to add), label/information rows (X/Y in
/// percent). Learners open every marker to read its information; the question is correct when all
/// were opened.</summary>
public sealed class LabeledGraphicBody : IQuestionFormBody
{
    private const double MarkerDiameter = 22, LabelWidth = 140, InfoWidth = 240, PercentWidth = 52, Center = 0.5;
    public static LabeledGraphicBody Instance { get; } = new();
    public string Heading(QuizQuestionObject question) => "Add the markers";
    public QuestionFormCapabilities Capabilities(QuizQuestionObject question) => QuestionFormCapabilities.Basic;

    public FrameworkElement Build(QuestionFormContext ctx)
    {
        // Without a spec there is nothing to edit, so a note replaces the whole form.
        if (ctx.Question.Spec is not { } s) return MissingSpec.Note();
        var canvas = PictureParts.Surface(ctx, s, "Labeled graphic picture. Click to place a new marker.");
        for (var m = 0; m < s.Markers.Count; m++)
        {
            var marker = s.Markers[m];
            // Badges ignore hit testing so a click on a badge still reaches the canvas handler and
            // places a marker.
            var badge = new Border { Width = MarkerDiameter, Height = MarkerDiameter, CornerRadius = new CornerRadius(MarkerDiameter / 2),
                Background = Brushes.DarkOrange, Child = new TextBlock { Text = (m + 1).ToString(CultureInfo.InvariantCulture), Foreground = Brushes.White,
                    FontWeight = FontWeights.Bold, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center },
                ToolTip = marker.Label, IsHitTestVisible = false };
            // Stored X/Y are fractions of the picture; the badge is offset by its radius to centre
            // it. Example: X=0.5 on a 400-wide canvas gives left 200-11=189.
            Canvas.SetLeft(badge, marker.X * canvas.Width - MarkerDiameter / 2);
            Canvas.SetTop(badge, marker.Y * canvas.Height - MarkerDiameter / 2);
            canvas.Children.Add(badge);
        }
        // Click on the picture to add a marker at that position.
        canvas.MouseLeftButtonUp += (_, e) =>
        {
            // The click point is converted back to fractions and clamped to 0..1; a marker is
            // added with a default label counting on from the list, e.g. "Label 4" when three
            // exist.
            var p = e.GetPosition(canvas);
            ctx.Run(new InsertItemCommand<GraphicMarker>(s.Markers, new GraphicMarker
            {
                Label = "Label " + (s.Markers.Count + 1), Info = "Information",
                X = Math.Clamp(p.X / canvas.Width, 0, 1), Y = Math.Clamp(p.Y / canvas.Height, 0, 1)
            }, -1, "Add marker"));
        };
        var list = new StackPanel();
        for (var i = 0; i < s.Markers.Count; i++)
        {
            var marker = s.Markers[i];
            // Badge numbers and row letters both come from the list index, so marker m shows
            // number m+1 on the picture and letter For(m) in its row.
            var letter = ChoiceLetters.For(i);
            var label = FormControls.Text(marker.Label, v => ctx.Execute(SetPropertyCommand.Create(marker, nameof(GraphicMarker.Label), v, "Edit marker")), minWidth: LabelWidth, automationName: "Marker label " + letter);
            var info = FormControls.Text(marker.Info, v => ctx.Execute(SetPropertyCommand.Create(marker, nameof(GraphicMarker.Info), v, "Edit marker")), minWidth: InfoWidth, automationName: "Marker information " + letter);
            SpellCheck.SetIsEnabled(label, ctx.SpellCheck); SpellCheck.SetIsEnabled(info, ctx.SpellCheck);
            list.Children.Add(FormControls.Wrap(new TextBlock { Text = letter, FontWeight = FontWeights.SemiBold, Width = 24, VerticalAlignment = VerticalAlignment.Center },
                label, new Border { Width = 6 }, info, new Border { Width = 6 },
                Percent("X", marker.X, v => ctx.Run(SetPropertyCommand.Create(marker, nameof(GraphicMarker.X), Math.Clamp(v / 100, 0, 1), "Move marker"))),
                Percent("Y", marker.Y, v => ctx.Run(SetPropertyCommand.Create(marker, nameof(GraphicMarker.Y), Math.Clamp(v / 100, 0, 1), "Move marker"))),
                FormControls.SmallButton("✕", () => ctx.Run(new RemoveItemCommand<GraphicMarker>(s.Markers, marker, "Delete marker")), "Delete marker " + letter)));
        }
        // The form is assembled top to bottom: picture chooser, caption, canvas, marker rows, then
        // the centre-add button using X=Y=0.5.
        return BodyParts.Stack(
            PictureParts.Chooser(ctx, s, "Labeled graphic picture"),
            FormControls.Caption(
                "Click the picture to place a marker. Learners open every marker to read its information; the question is correct when all were opened.", true),
            canvas,
            BodyParts.SubHeading("Markers"), list,
            FormControls.Row(FormControls.SmallButton("Add marker", () => ctx.Run(new InsertItemCommand<GraphicMarker>(s.Markers,
                new GraphicMarker { Label = "Label " + (s.Markers.Count + 1), Info = "Information", X = Center, Y = Center }, -1, "Add marker")), "Add a marker in the middle of the picture")));

        // Shows a fraction as a percent rounded to one decimal, e.g. 0.3333 as 33.3; commits
        // divide by 100 and clamp to 0..1, matching the 0..100 input range.
        UIElement Percent(string name, double v, Action<double> commit) => FormControls.Row(
            new TextBlock { Text = name + " %", Margin = new Thickness(0, 0, 2, 0), VerticalAlignment = VerticalAlignment.Center },
            FormControls.Number(Math.Round(v * 100, 1), commit, 0, 100, width: PercentWidth, name: name + " percent"));
    }
}
