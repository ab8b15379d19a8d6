using NortaRo.Core;
using NortaRo.Core.Commands;
using NortaRo.Core.Equations;
using NortaRo.Core.IO;
using NortaRo.Core.Model;
using Xunit;

namespace NortaRo.Tests.Core;

/// <summary>Job 18: an equation typed as LaTeX, written as MathML with a spoken alt text, and saved.</summary>
public sealed class EquationJobTests : CoreTestFiles
{
    [Fact]
    public async Task LatexEquationBecomesMathMlAndSpeech()
    {
        using var doc = ProjectDocument.CreateNew();
        var eq = ObjectKinds.Create<EquationObject>("Equation 1");
        doc.Execute(ModelCommands.AddObject(doc.Project.Scenes[0].Slides[0].BaseLayer, eq));
        // Edit Equation (MainViewModel.EditEquation): the LaTeX and its generated alt text.
        const string latex = @"x = \frac{-b \pm \sqrt{b^2 - 4ac}}{2a}";
        // The LaTeX and its alt text change in one composite, so one undo reverts both.
        doc.Execute(new CompositeCommand("Edit Equation",
        [
            SetPropertyCommand.Create(eq, nameof(EquationObject.Latex), latex, "Edit Equation"),
            SetPropertyCommand.Create(eq.Accessibility, nameof(AccessibilityInfo.AltText), MathSpeech.FromLatex(latex), "Edit Equation"),
        ]));

        var parsed = LatexParser.Parse(eq.Latex);
        Assert.True(parsed.IsValid);
        var mathMl = MathMlWriter.Write(parsed.Root, display: true);
        Assert.StartsWith("<math ", mathMl);
        Assert.Contains("display=\"block\"", mathMl);
        Assert.Contains("xmlns=\"http://www.w3.org/1998/Math/MathML\"", mathMl);
        Assert.Contains("<mfrac>", mathMl);
        Assert.Contains("<msqrt>", mathMl);
        Assert.Contains("<mo>±</mo>", mathMl);
        Assert.Contains("start fraction", eq.Accessibility.AltText);
        Assert.Contains("square root", eq.Accessibility.AltText);

        var path = PathOf("equation.cfproj");
        await doc.SaveAsync(path);
        var saved = ProjectFile.Load(path).Project.Scenes[0].Slides[0].AllObjects().OfType<EquationObject>().Single();
        Assert.Equal(latex, saved.Latex);
        Assert.Equal(eq.Accessibility.AltText, saved.Accessibility.AltText);
    }

    [Fact]
    public void ScriptsFontsAndAccentsAreWritten()
    {
        var limits = MathMlWriter.FromLatex(@"\sum_{i=1}^{n} i", display: true);
        Assert.Contains("<munderover>", limits);
        // In display mode the limits go under and over the sum; inline they become scripts.
        Assert.Contains("<msubsup>", MathMlWriter.FromLatex(@"\sum_{i=1}^{n} i", display: false));
        // Blackboard letters become their Unicode glyphs; upright single letters are marked normal.
        Assert.Contains("<mi>ℝ</mi>", MathMlWriter.FromLatex(@"\mathbb{R}", false));
        Assert.Contains("mathvariant=\"normal\"", MathMlWriter.FromLatex(@"\mathrm{d}", false));
        Assert.Contains("<mover accent=\"true\">", MathMlWriter.FromLatex(@"\vec{v}", false));
        Assert.Contains("<munder>", MathMlWriter.FromLatex(@"\underline{v}", false));
    }

    [Fact]
    public void EnvironmentsBecomeTablesWithTheirFences()
    {
        var cases = LatexParser.Parse(@"f(x) = \begin{cases} 1 & x > 0 \\ 0 & \text{otherwise} \end{cases}");
        Assert.True(cases.IsValid);
        var ml = MathMlWriter.Write(cases.Root, true);
        Assert.Contains("<mtable", ml);
        // Two case rows give two <mtr> elements. Splitting on the tag yields one more part than
        // there are tags.
        Assert.Equal(2, ml.Split("<mtr>").Length - 1);
        Assert.Contains("cases", MathSpeech.Speak(cases.Root));
        Assert.Contains("aligned", MathSpeech.FromLatex(@"\begin{aligned} a &= b \\ c &= d \end{aligned}"));
    }

    [Fact]
    public void ClosingBracketsOutsideARootIndexAreOrdinaryText()
    {
        var interval = LatexParser.Parse(@"x \in [0, 1]");
        Assert.True(interval.IsValid);
        // A "]" with no root index to close is written as a non-stretching operator.
        Assert.Contains("<mo stretchy=\"false\">]</mo>", MathMlWriter.Write(interval.Root, false));
        Assert.True(LatexParser.Parse(@"\frac{[a, b]}{2}").IsValid);
    }

    [Fact]
    public void BrokenLatexReportsWhereItFails()
    {
        var result = LatexParser.Parse(@"\frac{1}{2");
        Assert.False(result.IsValid);
        Assert.NotEmpty(result.Errors);
        // A \right with no matching \left is also invalid.
        Assert.False(LatexParser.Parse(@"a \right)").IsValid);
        var tooLong = LatexParser.Parse(new string('x', LatexParser.MaxLength + 5));
        // Input longer than MaxLength gives a single error at the MaxLength position.
        Assert.Equal(LatexParser.MaxLength, Assert.Single(tooLong.Errors).Position);
    }

    [Fact]
    public void SpeechReadsSimpleAndStructuredParts()
    {
        Assert.Equal("x squared", MathSpeech.FromLatex("x^2"));
        Assert.Contains("bold", MathSpeech.FromLatex(@"\mathbf{v}"));
        Assert.Contains("double-struck R", MathSpeech.FromLatex(@"\mathbb{R}"));
        Assert.Contains("vector v", MathSpeech.FromLatex(@"\vec{v}"));
    }
}
