namespace NortaRo.Core.Model
{
    /// <summary>
    /// The letter given to a numbered choice. Past "Z" the letters continue as "AA", "AB" and so on,
    /// the way spreadsheet columns are named.
    /// </summary>
    public static class ChoiceLetters
    {
        private const int AlphabetLength = 26;

        /// <summary>e.g. 0 = "A", 25 = "Z", 26 = "AA", 27 = "AB".</summary>
        public static string For(int index)
        {
            // A negative index has no letter and is refused rather than wrapped round.
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(index));
            }

            var letters = string.Empty;
            // One-based: position 26 is "Z" and position 27 is "AA", the way a spreadsheet column names.
            for (int n = index + 1; n > 0; n = (n - 1) / AlphabetLength)
            {
                // Worked example: index 27 gives n = 28, so the first letter is 'B' (27 % 26 = 1),
                // then n = 1 gives 'A', which makes "AB".
                char c = (char)('A' + (n - 1) % AlphabetLength);
                letters = c + letters;
            }
            return letters;
        }
    }
}
