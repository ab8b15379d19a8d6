using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using WeCantSpell.Hunspell;

namespace NortaRo.Core.Text;

/// <summary>One flagged span: where it is, and the word as typed.</summary>
public readonly record struct SpellIssue(int Start, int Length, string Word);

/// <summary>
/// Spell checking over the pure-.NET Hunspell port, with the shipped en-US dictionary embedded and a
/// user dictionary in the app's data folder.
/// </summary>
public sealed class SpellChecker
{
	/// <summary>
	/// A word starts with a letter or mark and may carry apostrophes and hyphens, so digits and
	/// underscores end it.
	/// </summary>
	private static readonly Regex WordRx = new(@"[\p{L}\p{M}][\p{L}\p{M}'’\-]*", RegexOptions.Compiled, TimeSpan.FromSeconds(2));

	// Whitespace-separated tokens: one with a scheme, an '@', or a leading "www." is an address and is
	// masked out before checking.
	private static readonly Regex TokenRx = new(@"\S+", RegexOptions.Compiled, TimeSpan.FromSeconds(2));

	/// <summary>
	/// Both sets ignore case, so adding "Moodle" also accepts "moodle".
	/// </summary>
	private readonly HashSet<string> _custom = new(StringComparer.OrdinalIgnoreCase);
	private readonly HashSet<string> _ignored = new(StringComparer.OrdinalIgnoreCase);
	private readonly object _gate = new();
	private readonly string? _customPath;
	private readonly WordList _list;

	private static readonly Lazy<WordList> Bundled = new(LoadBundled);

	/// <summary>The per-user custom dictionary location (roaming app data).</summary>
	public static string DefaultCustomPath => Path.Combine(
		Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "NortaRo", "custom-dictionary.txt");

	/// <summary>Creates a checker over the bundled dictionary, reading (not watching) the custom file.</summary>
	public SpellChecker(string? customPath = null) : this(Bundled.Value, customPath) { }

	/// <summary>Creates a checker over an explicit dictionary — for tests and alternative languages.</summary>
	public SpellChecker(WordList list, string? customPath)
	{
		_list = list;
		_customPath = customPath;
		if (customPath is not null && File.Exists(customPath))
		{
			try
			{
				// The cap of 100,000 lines and the 64-character limit below bound what a damaged
				// file can load, matching the limit Add enforces.
				foreach (var line in File.ReadLines(customPath).Take(100_000))
				{
					if (line.Trim() is { Length: > 0 and <= 64 } word)
					{
						_custom.Add(word);
					}
				}
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}
	}

	/// <summary>Creates a checker over another language's list that shares <paramref name="personal"/>'s
	/// custom words and file, so a word added through either checker is kept by both.</summary>
	public SpellChecker(WordList list, SpellChecker personal)
	{
		_list = list;
		_customPath = personal._customPath;
		_custom = personal._custom;
		_gate = personal._gate;
	}

	private static WordList LoadBundled()
	{
		var asm = typeof(SpellChecker).Assembly;
		using var dic = asm.GetManifestResourceStream("NortaRo.Dictionaries.en_US.dic")
			?? throw new InvalidOperationException("Dictionary resource missing.");
		using var aff = asm.GetManifestResourceStream("NortaRo.Dictionaries.en_US.aff")
			?? throw new InvalidOperationException("Affix resource missing.");
		return WordList.CreateFromStreams(dic, aff);
	}

	/// <summary>The custom dictionary's file (<c>null</c> when user dictionaries are off).</summary>
	public string? CustomPath => _customPath;

	/// <summary>The custom words, alphabetised.</summary>
	public IReadOnlyCollection<string> CustomWords
	{
		get
		{
			lock (_gate)
			{
				return _custom.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToList();
			}
		}
	}

	/// <summary>Whether a word (a single token, leading/trailing apostrophes and hyphens-free) is correct.</summary>
	public bool IsCorrect(string word)
	{
		// Apostrophes and hyphens at the edges come from the word pattern and quoting, not from
		// the word itself.
		word = word.Trim('\'', '’', '-');
		if (word.Length < 2)
		{
			return true;
		}
		// Any digit lets the token pass, so words such as "mp3" or "v2" are never flagged.
		if (word.Any(char.IsDigit))
		{
			return true;
		}
		lock (_gate)
		{
			if (_custom.Contains(word) || _ignored.Contains(word))
			{
				return true;
			}
		}
		// Curly apostrophes become straight ones only for the dictionary lookup; custom and
		// ignored words were matched as typed.
		word = word.Replace('’', '\'');
		if (_list.Check(word))
		{
			return true;
		}
		if (word.Contains('-')) // hyphenated compounds: every part must pass
		{
			// Each part goes back through IsCorrect, so a part of one letter or an all-caps part
			// passes by the same rules.
			return word.Split('-', StringSplitOptions.RemoveEmptyEntries).All(IsCorrect);
		}
		// Acronyms and file extensions (ALL CAPS, up to six letters) pass.
		return word.Length <= 6 && word.All(c => !char.IsLower(c));
	}

	/// <summary>The misspellings in <paramref name="text"/>, in reading order.</summary>
	public List<SpellIssue> Check(string text)
	{
		var issues = new List<SpellIssue>();
		// Texts over 500,000 characters return no issues rather than being scanned.
		if (string.IsNullOrEmpty(text) || text.Length > 500_000)
		{
			return issues;
		}
		// Mask out links first: a URL's host is lowercase and would read as a misspelling otherwise.
		var ranges = new List<(int A, int B)>();
		foreach (Match m in TokenRx.Matches(text))
		{
			if (m.Value.Contains("://") || m.Value.Contains('@') || m.Value.StartsWith("www.", StringComparison.OrdinalIgnoreCase))
			{
				ranges.Add((m.Index, m.Index + m.Length));
			}
		}
		foreach (Match m in WordRx.Matches(text))
		{
			// Only the word's first character is tested against the masked ranges, which is enough
			// because words never span whitespace.
			if (m.Length > 45 || ranges.Any(r => m.Index >= r.A && m.Index < r.B) || IsCorrect(m.Value))
			{
				continue;
			}
			// Part of a path, e.g. a "course/n/index.html" substring someone typed without the scheme.
			if (Adjacent(text, m, out var trim))
			{
				continue;
			}
			// Trailing apostrophes and hyphens are dropped from the flagged span, e.g. "teh'"
			// flags three characters.
			issues.Add(new SpellIssue(m.Index, TrimmedLength(m.Value), m.Value[..TrimmedLength(m.Value)]));
		}
		return issues;
	}

	private static int TrimmedLength(string w) => w.TrimEnd('\'', '’', '-').Length;

	// A token that is really a fragment of something else (after '/', '\', '@', '#', '_' or a dot; before
	// '/', '\', '@', '_', a dot inside a name, or a digit) is never a misspelling-shaped word: skip it
	// rather than guess.
	private static bool Adjacent(string text, Match m, out int a)
	{
		a = 0;
		// A separator just before the word counts only when the character before it is not
		// whitespace, so ".net" at the start of a sentence piece is still checked.
		if (m.Index > 0 && text[m.Index - 1] is '/' or '\\' or '@' or '#' or '_' or '.' && m.Index > 1 && !char.IsWhiteSpace(text[m.Index - 2]))
		{
			return true;
		}
		var end = m.Index + m.Length;
		// A dot after the word counts only when a letter or digit follows, so a sentence-ending
		// full stop does not hide a misspelling.
		if (end < text.Length && (text[end] is '/' or '\\' or '@' or '_' || (text[end] == '.' && end + 1 < text.Length && char.IsLetterOrDigit(text[end + 1]))))
		{
			return true;
		}
		return end < text.Length && char.IsDigit(text[end]);
	}

	/// <summary>Suggested replacements for a misspelling, best first (at most <paramref name="max"/>).</summary>
	public IReadOnlyList<string> Suggest(string word, int max = 8) => _list.Suggest(word.Replace('’', '\'')).Take(max).ToList();

	/// <summary>Temporarily ignore a word for this session.</summary>
	public void Ignore(string word)
	{
		lock (_gate)
		{
			_ignored.Add(word);
		}
	}

	/// <summary>Add a word to the custom dictionary and persist it.</summary>
	public void Add(string word)
	{
		word = word.Trim();
		if (word.Length is 0 or > 64 || word.Contains('\n'))
		{
			return;
		}
		lock (_gate)
		{
			// A duplicate, ignoring case, returns without rewriting the file.
			if (!_custom.Add(word))
			{
				return;
			}
		}
		// Save runs outside the lock; it takes the lock again only to snapshot the words.
		Save();
	}

	/// <summary>Remove a word from the custom dictionary and persist it.</summary>
	public void Remove(string word)
	{
		lock (_gate)
		{
			if (!_custom.Remove(word))
			{
				return;
			}
		}
		Save();
	}

	private void Save()
	{
		if (_customPath is null)
		{
			return;
		}
		try
		{
			Directory.CreateDirectory(Path.GetDirectoryName(_customPath)!);
			string[] words;
			lock (_gate)
			{
				words = _custom.OrderBy(x => x, StringComparer.OrdinalIgnoreCase).ToArray();
			}
			File.WriteAllLines(_customPath, words);
		}
		catch (IOException)
		{
			// In use by another process: the words just added still live in memory, and the next save
			// (any change to the dictionary) rewrites the whole file.
		}
		catch (UnauthorizedAccessException)
		{
			// Read-only folder: the words stay in memory for this session.
		}
	}
}
