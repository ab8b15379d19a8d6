using NortaRo.Core.Commands;
using NortaRo.Core.Validation;

namespace NortaRo.Core.Model;

/// <summary>
/// Builds a ready-to-use "quiz results" slide: a Passed layer and a Failed
/// layer, each with a message, a score label on the base layer and action
/// buttons. The buttons ship with Review / Retry / Print actions already
/// wired, and the pass/fail layers are driven by the score variables, so
/// the result is playable the instant it is created.
/// </summary>
public static class ResultSlideTemplate
{
  public const string PassedLayerName = "Passed";
  public const string FailedLayerName = "Failed";

  /// <summary>The default Print-results script.</summary>
  public const string PrintScript = "window.print();";

  /// <summary>
  /// Creates the slide. A survey kind gets the survey results slide instead
  /// of the pass/fail one.
  /// </summary>
  public static Slide Create(ResultSlideOptions? options = null)
  {
    options ??= new ResultSlideOptions();
    if (options.Kind == ResultSlideKind.Survey)
      return CreateSurvey(options);

    var slide = Slide.CreateFixed(options.Name);
    Layer design = slide.BaseLayer;

    design.Objects.Add(new TextBoxObject
    {
      Name = "Results Title",
      X = 80,
      Y = 60,
      Width = 1120,
      Height = 70,
      Text = RichText.FromPlain("Your results", 44, bold: true),
    });
    design.Objects.Add(new TextBoxObject
    {
      Name = "Score",
      X = 80,
      Y = 150,
      Width = 1120,
      Height = 50,
      Text = RichText.FromPlain("Your score: %Quiz.ScorePercent%% (%Quiz.ScorePoints% points)", 28),
    });
    design.Objects.Add(new TextBoxObject
    {
      Name = "Pass Mark",
      X = 80,
      Y = 205,
      Width = 1120,
      Height = 40,
      Text = RichText.FromPlain($"Passing score: {options.PassingPercent:0.##}%", 22),
    });

    // Passed layer
    Layer passed = slide.CreateLayer(PassedLayerName);
    passed.Objects.Add(new TextBoxObject
    {
      Name = "Passed Message",
      X = 80,
      Y = 270,
      Width = 1120,
      Height = 70,
      Fill = "#DCFCE7",
      CornerRadius = 8,
      Text = RichText.FromPlain(options.PassedText, 26, true, "#14532D"),
    });

    // Failed layer
    Layer failed = slide.CreateLayer(FailedLayerName);
    failed.Objects.Add(new TextBoxObject
    {
      Name = "Failed Message",
      X = 80,
      Y = 270,
      Width = 1120,
      Height = 70,
      Fill = "#FEE2E2",
      CornerRadius = 8,
      Text = RichText.FromPlain(options.FailedText, 26, true, "#7F1D1D"),
    });

    // The layers are added to the slide only after both exist, so the triggers below can point at
    // their ids in a fixed order: Passed first, then Failed.
    slide.Layers.Add(passed);
    slide.Layers.Add(failed);

    // Drive the layer state from the score when the timeline starts.
    design.Triggers.Add(
      Trigger.Create(new ShowLayerAction { LayerId = passed.Id }, new TimelineStartsEvent(), PassedIs(true)));
    // Both triggers fire on timeline start with opposite conditions on Quiz.Passed, so exactly one
    // of the two layers shows.
    design.Triggers.Add(
      Trigger.Create(new ShowLayerAction { LayerId = failed.Id }, new TimelineStartsEvent(), PassedIs(false)));

    // Review, Retry and Print sit side by side on the base layer; the
    // certificate button lives on the Passed layer only.
    double x = 80;
    if (options.ReviewButton)
    {
      ButtonObject review = Button("Review Button", "Review quiz", x);
      design.Objects.Add(review);
      design.Triggers.Add(Trigger.Create(new ReviewQuizAction(),
        new ClickEvent { ObjectId = review.Id }));
      // Each present button pushes the next one 240 px right (220 wide plus a 20 px gap), so the
      // row closes up when a button is turned off.
      x += 240;
    }
    if (options.RetryButton)
    {
      ButtonObject retry = Button("Retry Button", "Retry quiz", x);
      design.Objects.Add(retry);
      design.Triggers.Add(Trigger.Create(new RetryQuizAction(),
        new ClickEvent { ObjectId = retry.Id }));
      x += 240;
    }
    if (options.PrintButton)
    {
      ButtonObject print = Button("Print Button", "Print results", x);
      design.Objects.Add(print);
      design.Triggers.Add(Trigger.Create(new PrintResultsAction(),
        new ClickEvent { ObjectId = print.Id }));
    }
    if (options.CertificateButton)
    {
      // The certificate sits under the Passed message at x 80 on its own row, whatever the x
      // reached by the base-layer buttons.
      ButtonObject cert = Button("Certificate Button", "Print certificate", 80);
      cert.Y = 348;
      cert.Height = 44;
      passed.Objects.Add(cert);
      passed.Triggers.Add(Trigger.Create(new PrintCertificateAction { OnlyWhenPassed = true },
        new ClickEvent { ObjectId = cert.Id }));
    }

    // The Passed and Failed layers are handed to the columnize step through the predicate; the
    // base layer is not.
    if (options.Responsive)
      ResponsiveQuestionLayout.Columnize(
        slide, layer => layer.Name is PassedLayerName or FailedLayerName);

    return slide;
  }

  /// <summary>
  /// True when the slide's questions (or, for a drawing slide, its bank's
  /// questions) are all survey questions; false when there are none.
  /// </summary>
  public static bool IsSurveySlide(Project project, Slide s)
  {
    // A drawing slide whose bank id matches no bank yields an empty scope, so the result is false,
    // not an exception.
    List<QuizQuestionObject> scope = s.Draw is { } draw
      ? project.Banks.FirstOrDefault(b => b.Id == draw.BankId)?.AllQuestions().ToList()
          ?? new List<QuizQuestionObject>()
      : s.AllObjects().OfType<QuizQuestionObject>().ToList();
    // The count check is needed because All is true on an empty list.
    return scope.Count > 0 && scope.All(q => q.IsEffectiveSurvey);
  }

  /// <summary>What a fresh conditional result slide collects, per intent.</summary>
  public static ResultSlideScope? ScopeFor(
    Project project, Scene scene, Slide slide, ResultSlideKind kind, string key)
  {
    switch (kind)
    {
      case ResultSlideKind.Survey:
        // The survey slides before this one in its scene, or else every
        // survey slide in the project.
        var pre = scene.Slides.TakeWhile(x => !ReferenceEquals(x, slide))
          .Where(x => IsSurveySlide(project, x)).Select(x => x.Id).ToList();
        // The project-wide fallback still leaves out this slide itself, so a result slide never
        // counts its own questions.
        if (pre.Count == 0) pre = project.AllSlides()
          .Where(x => !ReferenceEquals(x, slide) && IsSurveySlide(project, x))
          .Select(x => x.Id).ToList();
        return new ResultSlideScope
        {
          Calculates = ResultCalculation.SelectedQuestions,
          QuestionSlideIds = pre,
          Key = key,
          // A survey defines no pass mark.
          PassingPercent = 0,
        };
      case ResultSlideKind.Blended:
        // Survey result slides are left out, so a blended result only rolls up scored results.
        var others = project.AllSlides()
          .Where(x => !ReferenceEquals(x, slide)
            && ResultScopeValidator.IsResultSlide(project, x) && !IsSurveyResults(x))
          .Select(x => x.Id).ToList();
        return new ResultSlideScope
        {
          Calculates = ResultCalculation.ResultSlides,
          ResultSlideIds = others,
          Key = key,
        };
    }
    // Any other kind gets no preset scope.
    return null;
  }

  /// <summary>
  /// True when a result slide's pass mark is the 0% survey one and it has
  /// no Passed layer.
  /// </summary>
  public static bool IsSurveyResults(Slide s) =>
    s.ResultScope is { PassingPercent: 0 } && s.Layers.All(l => l.Name != PassedLayerName);

  /// <summary>
  /// Creates a results slide, links it as the project's result slide, and
  /// returns it. The pass mark is stamped from the project's current quiz
  /// settings.
  /// </summary>
  public static Slide AddTo(Project project, Scene scene, ResultSlideOptions? options = null)
  {
    options ??= new ResultSlideOptions();
    // The project's passing percent always replaces whatever the caller put in the options, so the
    // slide text matches the quiz settings.
    options = options with { PassingPercent = project.Quiz.PassingPercent };
    Slide slide = Create(options);
    scene.Slides.Add(slide);
    // Linking replaces any earlier result slide id, but that slide stays in its scene.
    project.Quiz.ResultSlideId = slide.Id;
    return slide;
  }

  // ---- helpers ---------------------------------------------------------

  private static VariableCondition PassedIs(bool value) => new()
  {
    VariableName = "Quiz.Passed",
    Operator = CompareOperator.Equal,
    Value = ValueOperand.Literal(VarValue.FromBool(value)),
  };

  internal static ButtonObject Button(string name, string label, double x)
  {
    var button = ObjectKinds.Create<ButtonObject>(name);
    button.X = x;
    button.Y = 400;
    button.Width = 220;
    button.Text = RichText.FromPlain(label, 18, true, "#FFFFFF", TextAlign.Center,
      verticalAlign: VerticalTextAlign.Middle);
    button.States.Add(new ObjectState { Name = "Hover", Props = { Opacity = 0.9 } });
    button.States.Add(new ObjectState { Name = "Down", Props = { Fill = "#1E40AF" } });
    button.Accessibility.AltText = label;
    return button;
  }

  /// <summary>
  /// A results slide for surveys: a thank-you message and response counter
  /// with optional review/retry buttons. No pass/fail layers — a survey
  /// isn't scored.
  /// </summary>
  private static Slide CreateSurvey(ResultSlideOptions options)
  {
    // A name equal to the default counts as unset and gets "Survey Results"; a custom name is
    // kept.
    Slide slide = Slide.CreateFixed(
      options.Name == new ResultSlideOptions().Name ? "Survey Results" : options.Name);
    Layer design = slide.BaseLayer;

    design.Objects.Add(new TextBoxObject
    {
      Name = "Results Title",
      X = 80, Y = 60, Width = 1120, Height = 70,
      Text = RichText.FromPlain("Thank you", 44, bold: true),
    });
    design.Objects.Add(new TextBoxObject
    {
      Name = "Survey Message",
      X = 80, Y = 150, Width = 1120, Height = 50,
      Text = RichText.FromPlain(options.SurveyText, 28),
    });
    design.Objects.Add(new TextBoxObject
    {
      Name = "Answered",
      X = 80, Y = 205, Width = 1120, Height = 40,
      Text = RichText.FromPlain("Questions answered: %Quiz.QuestionsAnswered%", 22),
    });

    double x = 80;
    if (options.ReviewButton)
    {
      ButtonObject review = Button("Review Button", "Review answers", x);
      design.Objects.Add(review);
      design.Triggers.Add(Trigger.Create(new ReviewQuizAction(),
        new ClickEvent { ObjectId = review.Id }));
      x += 240;
    }
    // The last button in the row does not move x on, because nothing follows it.
    if (options.RetryButton)
    {
      ButtonObject change = Button("Retry Button", "Change answers", x);
      design.Objects.Add(change);
      design.Triggers.Add(Trigger.Create(new RetryQuizAction(),
        new ClickEvent { ObjectId = change.Id }));
    }

    if (options.Responsive)
      ResponsiveQuestionLayout.Columnize(slide, _ => false);

    return slide;
  }
}
