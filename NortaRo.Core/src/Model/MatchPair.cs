namespace NortaRo.Core.Model
{
    /// <summary>
    /// A prompt paired with its correct answer in a fixed-pair matching Interaction.
    /// </summary>
    public sealed class MatchPair : ModelObject
    {
        /// <summary>
        /// A parameterless constructor; Prompt and Answer start as empty strings rather than null.
        /// </summary>
        public MatchPair()
        {
        }

        /// <summary>
        /// Text on both sides starts empty, never null.
        /// </summary>
        private string _prompt = string.Empty;
        /// <summary>
        /// The prompt shown for the pair.
        /// </summary>
        public string Prompt { get { return _prompt; } set { SetProperty(ref _prompt, value, nameof(Prompt)); } }

        private string _answer = string.Empty;
        /// <summary>
        /// The correct answer paired with this prompt.
        /// </summary>
        public string Answer { get { return _answer; } set { SetProperty(ref _answer, value, nameof(Answer)); } }
    }
}
