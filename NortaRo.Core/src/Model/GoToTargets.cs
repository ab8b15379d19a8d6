namespace NortaRo.Core.Model
{
    /// <summary>
    /// Where an Interaction's outcome may branch to. The keywords resolve against the slide the
    /// quiz appears on when the quiz is played.
    /// </summary>
    public static class GoToTargets
    {
        public const string Next = "next";
        public const string Previous = "previous";
        public const string Stay = "stay";

        /// <summary>Whether a stored branch target is one of the relative keywords.</summary>
        public static bool IsKeyword(string value) => value == Next || value == Previous || value == Stay;

        /// <summary>
        /// Options for a branch target, ordered for use in a combo box: null (unassigned), the
        /// relative keywords, then every slide in the course.
        /// </summary>
        public static IReadOnlyList<(string Label, string Value)> Options(Project project)
        {
            // The null "Unassigned" entry comes first, so a target that has not been set still has
            // a matching item in the combo box.
            var options = new List<(string, string)>
            {
                ("Unassigned", null),
                ("Next slide", Next),
                ("Previous slide", Previous),
                ("Stay on this slide", Stay),
            };
            // Slides are labelled with one-based scene and slide numbers, e.g. the second slide of
            // the first scene reads "1.2 Name".
            for (int s = 0; s < project.Scenes.Count; s++)
            {
                for (int t = 0; t < project.Scenes[s].Slides.Count; t++)
                {
                    // The stored value is the slide id, so renaming a slide does not change where
                    // a branch points.
                    options.Add(($"{s + 1}.{t + 1} {project.Scenes[s].Slides[t].Name}", project.Scenes[s].Slides[t].Id));
                }
            }
            return options;
        }
    }
}
