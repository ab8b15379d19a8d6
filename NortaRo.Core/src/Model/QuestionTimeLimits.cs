using System.Globalization;

namespace NortaRo.Core.Model
{
    /// <summary>
    /// The fixed set of time limits Studio offers for a question.
    /// </summary>
    public static class QuestionTimeLimits
    {
        /// <summary>The longest limit a question may carry.</summary>
        public const double MaxSeconds = 3600;

        /// <summary>The limits a question may be offered, ascending and including none.</summary>
        public static IReadOnlyList<double> Presets { get; } = new[]
        {
            0d, 10, 15, 20, 30, 45, 60, 90, 120, 180, 300, 600,
        };

        /// <summary>
        /// Snaps a requested limit onto what can be stored: a whole second within an hour, or none.
        /// </summary>
        public static double Clamp(double seconds)
        {
            // NaN, infinity, zero and negative values all mean no limit.
            if (!double.IsFinite(seconds) || seconds <= 0)
            {
                return 0;
            }
            // Worked example: 0.4 rounds to 0 and is raised to 1, so any positive request lasts at
            // least one second; 5000 becomes 3600.
            return Math.Min(MaxSeconds, Math.Max(1, Math.Round(seconds)));
        }

        /// <summary>How a limit reads: "None", "15 sec", "1 min", "20 min", "1 min 30 sec".</summary>
        public static string Label(double seconds)
        {
            // Clamping first means the label always describes a value that can actually be stored,
            // e.g. 90.4 reads "1 min 30 sec".
            int total = (int)Clamp(seconds);
            if (total == 0)
            {
                return "None";
            }
            int minutes = total / 60;
            int remainder = total % 60;
            if (minutes == 0)
            {
                // Invariant culture keeps the label the same whatever the machine's regional
                // settings.
                return remainder.ToString(CultureInfo.InvariantCulture) + " sec";
            }
            string minutePart = minutes.ToString(CultureInfo.InvariantCulture) + " min";
            return remainder == 0
                ? minutePart
                : minutePart + " " + remainder.ToString(CultureInfo.InvariantCulture) + " sec";
        }

        /// <summary>
        /// The limits to offer in a combo box, with <paramref name="current"/> included when it is not
        /// one of the presets so the box can always show what the course holds.
        /// </summary>
        public static IReadOnlyList<double> OptionsWith(double current)
        {
            double value = Clamp(current);
            // The comparison is exact, so an already-clamped preset such as 30 is found and no
            // duplicate is added.
            if (Presets.Contains(value))
            {
                return Presets;
            }
            // A value that is not a preset is sorted into place so the list stays in ascending
            // order, e.g. 25 lands between 20 and 30.
            return Presets.Append(value).Order().ToList();
        }
    }

    /// <summary>A question type as Studio offers it: how it appears and which type tag it carries.</summary>
    public sealed record QuestionTypeInfo(
        QuestionType Type,
        string Name,
        string Description,
        string Category,
        string Icon,
        string Preset = null)
    {
        /// <summary>
        /// The button's own identity: its preset when it has one, otherwise its type.
        /// </summary>
        public string Key => Preset ?? Type.ToString();

        /// <summary>
        /// This compares against the exact, case-sensitive category text "Survey".
        /// </summary>
        public bool IsSurvey => Category == "Survey";
    }
}
