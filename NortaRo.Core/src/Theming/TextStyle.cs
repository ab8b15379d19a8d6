using NortaRo.Core.Model;

namespace NortaRo.Core.Theming
{
    /// <summary>
    /// Well-known ids of the built-in <see cref="TextStyle"/> entries.
    /// </summary>
    public static class TextStyleIds
    {
        /// <summary>
        /// These ids are stored strings, so renaming one value breaks existing documents that refer
        /// to it.
        /// </summary>
        public const string Title = "title";
        public const string Subtitle = "subtitle";
        public const string Heading1 = "heading1";
        public const string Heading2 = "heading2";
        public const string Heading3 = "heading3";
        public const string Heading4 = "heading4";
        public const string Body = "body";
        public const string Caption = "caption";
        public const string Quote = "quote";
        public const string Label = "label";
        public const string Button = "button";
        public const string Code = "code";
        public const string QuizQuestion = "quizquestion";
        public const string QuizChoice = "quizchoice";
        public const string Feedback = "feedback";

        /// <summary>
        /// This list matches the constants in declaration order; a new id must be added here as
        /// well.
        /// </summary>
        public static IReadOnlyList<string> All { get; } = new[]
        {
            Title, Subtitle, Heading1, Heading2, Heading3, Heading4,
            Body, Caption, Quote, Label, Button, Code,
            QuizQuestion, QuizChoice, Feedback,
        };
    }

    /// <summary>A named text-formatting entry. Null fields inherit through <see cref="BasedOn"/>.</summary>
    public sealed class TextStyle
    {
        public string Id { get; set; } = "";
        public string Name { get; set; } = "";
        /// <summary>
        /// Names the id of the parent style whose values fill this style's null fields.
        /// </summary>
        public string? BasedOn { get; set; }

        public string? Font { get; set; }
        /// <summary>
        /// SizeStep and SizePx are separate nullable fields, so a style can set either one, both or
        /// neither.
        /// </summary>
        public int? SizeStep { get; set; }
        public double? SizePx { get; set; }
        public int? Weight { get; set; }
        public bool? Italic { get; set; }
        public string? Color { get; set; }
        public double? LineHeight { get; set; }
        public double? LetterSpacing { get; set; }
        public double? SpaceBefore { get; set; }
        public double? SpaceAfter { get; set; }
        public TextCase? Case { get; set; }

        /// <summary>
        /// Per-breakpoint font-size override (px), if present. Keys are breakpoint ids.
        /// </summary>
        public Dictionary<string, double>? SizeByBreakpoint { get; set; }

        /// <summary>
        /// The breakpoint dictionary is copied so edits to the clone never change the original;
        /// every other field is a value or an immutable string.
        /// </summary>
        public TextStyle Clone() => new()
        {
            Id = Id, Name = Name, BasedOn = BasedOn,
            Font = Font, SizeStep = SizeStep, SizePx = SizePx, Weight = Weight, Italic = Italic,
            Color = Color, LineHeight = LineHeight, LetterSpacing = LetterSpacing,
            SpaceBefore = SpaceBefore, SpaceAfter = SpaceAfter, Case = Case,
            SizeByBreakpoint = SizeByBreakpoint is null ? null : new Dictionary<string, double>(SizeByBreakpoint),
        };
    }

    /// <summary>
    /// One resolved text-formatting view. Every scalar is concrete here; colors stay
    /// unresolved `@token` strings.
    /// </summary>
    public sealed record ResolvedTextStyle(
        string Font,
        double SizePx,
        int Weight,
        bool Italic,
        string Color,
        double LineHeight,
        double LetterSpacing,
        double SpaceBefore,
        double SpaceAfter,
        TextCase Case)
    {
        /// <summary>The values used when a style chain resolves nothing. Font "+minor" names the
        /// theme's minor (body) font; Color "@text" is the scheme's text color.</summary>
        public static ResolvedTextStyle Default { get; } =
            new("+minor", 16, 400, false, "@text", 1.5, 0, 0, 8, TextCase.None);
    }

    /// <summary>
    /// An author's formatting edit over a named <see cref="TextStyle"/>: <b>null means inherit</b>.
    /// </summary>
    public sealed record TextDiff
    {
        /// <summary>
        /// Each non-null field replaces the resolved style's value; a null field leaves the
        /// inherited value in place.
        /// </summary>
        public string? Font { get; init; }
        public double? SizePx { get; init; }
        public int? Weight { get; init; }
        public bool? Italic { get; init; }
        public string? Color { get; init; }
        public double? LineHeight { get; init; }
        public double? LetterSpacing { get; init; }
        public double? SpaceBefore { get; init; }
        public double? SpaceAfter { get; init; }
        public TextCase? Case { get; init; }

        /// <summary>
        /// True when nothing is overridden — the "no diff" case.
        /// </summary>
        public bool IsEmpty =>
            Font is null && SizePx is null && Weight is null && Italic is null && Color is null
            && LineHeight is null && LetterSpacing is null && SpaceBefore is null
            && SpaceAfter is null && Case is null;

        /// <summary>Names of the properties the author overrode (non-null).</summary>
        public IReadOnlyList<string> Fields
        {
            get
            {
                // The names come from nameof, so they always match the property names and follow
                // any rename.
                var f = new List<string>();
                if (Font is not null) f.Add(nameof(Font));
                if (SizePx is not null) f.Add(nameof(SizePx));
                if (Weight is not null) f.Add(nameof(Weight));
                if (Italic is not null) f.Add(nameof(Italic));
                if (Color is not null) f.Add(nameof(Color));
                if (LineHeight is not null) f.Add(nameof(LineHeight));
                if (LetterSpacing is not null) f.Add(nameof(LetterSpacing));
                if (SpaceBefore is not null) f.Add(nameof(SpaceBefore));
                if (SpaceAfter is not null) f.Add(nameof(SpaceAfter));
                if (Case is not null) f.Add(nameof(Case));
                return f;
            }
        }
    }

}
