using NortaRo.Core.Model;
using NortaRo.Core.Runtime;

namespace NortaRo.Core.Interactions;

/// <summary>
/// How a shortcut interaction is answered. The answer is one shortcut, written the way the course
/// author writes what to press, and checked against the author's accepted set.
///
/// <para>Exact match, so <c>Ctrl+B</c> fails <c>Ctrl+Shift+B</c> and <c>Ctrl+Alt+B</c>: a learner who
/// holds an extra key is not marked right.</para>
/// </summary>
public static class ShortcutKeys
{
	/// <summary>
	/// Looked up case-insensitively, so several spellings of one modifier land on a single
	/// canonical name.
	/// </summary>
	private static readonly Dictionary<string, string> s_modifiers = new(StringComparer.OrdinalIgnoreCase)
	{
		["ctrl"] = "Ctrl", ["control"] = "Ctrl",
		["alt"] = "Alt", ["option"] = "Alt", ["opt"] = "Alt",
		["shift"] = "Shift",
		["meta"] = "Meta", ["cmd"] = "Meta", ["command"] = "Meta",
		["win"] = "Meta", ["windows"] = "Meta", ["super"] = "Meta",
	};

	// One order for the modifiers wherever a shortcut is written, so equal shortcuts compare equal.
	private static readonly string[] s_modifierOrder = ["Ctrl", "Alt", "Shift", "Meta"];

	/// <summary>
	/// Spoken or shortened key names mapped to one canonical caption; a single space stands for the
	/// space bar.
	/// </summary>
	private static readonly Dictionary<string, string> s_keyNames = new(StringComparer.OrdinalIgnoreCase)
	{
		["esc"] = "Escape", ["escape"] = "Escape",
		["del"] = "Delete", ["delete"] = "Delete",
		["ins"] = "Insert", ["insert"] = "Insert",
		["return"] = "Enter", ["enter"] = "Enter",
		["space"] = "Space", ["spacebar"] = "Space",
		["tab"] = "Tab", ["backspace"] = "Backspace", ["bksp"] = "Backspace",
		["up"] = "ArrowUp", ["arrowup"] = "ArrowUp", ["down"] = "ArrowDown", ["arrowdown"] = "ArrowDown",
		["left"] = "ArrowLeft", ["arrowleft"] = "ArrowLeft", ["right"] = "ArrowRight", ["arrowright"] = "ArrowRight",
		["home"] = "Home", ["end"] = "End", ["pageup"] = "PageUp", ["pgup"] = "PageUp",
		["pagedown"] = "PageDown", ["pgdn"] = "PageDown",
		["plus"] = "+", ["minus"] = "-", ["comma"] = ",", ["period"] = ".", ["dot"] = ".",
		[" "] = "Space",
	};

	/// <summary>
	/// Normalises an authored shortcut: <c>ctrl+b</c>, <c>Control + b</c> and <c>Ctrl+B</c> are the
	/// same key. Modifiers are written in one canonical order. Empty when the text names no key, or
	/// holds something that is not a modifier before the key.
	/// </summary>
	public static string Normalize(string text)
	{
		var parts = (text ?? string.Empty).Trim();
		if (parts.Length == 0) { return string.Empty; }

		// A key named "+" makes the plain split ambiguous, so a bare "+" and a trailing "++" are read
		// as the plus key (with the modifiers before it).
		string key;
		IReadOnlyList<string> mods;
		if (parts == "+")
		{
			key = "+";
			mods = [];
		}
		else if (parts.EndsWith("++", StringComparison.Ordinal))
		{
			key = "+";
			// Everything before the "++" is modifiers, so "Ctrl++" yields Ctrl with the plus key.
			mods = parts[..^2].Split('+');
		}
		else
		{
			var tokens = parts.Split('+');
			key = tokens[^1].Trim();
			mods = tokens[..^1];
		}

		var chosen = new HashSet<string>();
		foreach (var mod in mods)
		{
			// Any unknown word before the key makes the whole shortcut invalid rather than
			// ignoring it.
			if (!s_modifiers.TryGetValue(mod.Trim(), out var canonical)) { return string.Empty; }
			// A set, so a repeated modifier such as "Ctrl+Control+B" counts once.
			chosen.Add(canonical);
		}

		// "Ctrl+" names no key, and a modifier on its own is not a shortcut.
		if (key.Length == 0 || s_modifiers.ContainsKey(key)) { return string.Empty; }

		return Join(chosen, CanonicalKey(key));
	}

	/// <summary>
	/// The shortcut a key event is, in the same canonical form the authored answers use, so it can be
	/// compared against them as a string. Empty for a modifier on its own. A letter or digit
	/// <paramref name="code"/> is read before the key's caption, so the physical key decides rather
	/// than what the keyboard layout prints for it.
	/// </summary>
	public static string FromEvent(string key, string code, bool ctrl, bool alt, bool shift, bool meta)
	{
		if (IsModifierKey(key)) { return string.Empty; }

		// "KeyA" gives A and "Digit5" gives 5; other codes fall back to the caption, so
		// punctuation still follows the layout.
		var named = code is { Length: 4 } && code.StartsWith("Key", StringComparison.Ordinal) ? code[3].ToString()
			: code is { Length: 6 } && code.StartsWith("Digit", StringComparison.Ordinal) ? code[5].ToString()
			: CanonicalKey(key);

		var chosen = new HashSet<string>();
		if (ctrl) { chosen.Add("Ctrl"); }
		if (alt) { chosen.Add("Alt"); }
		if (shift) { chosen.Add("Shift"); }
		if (meta) { chosen.Add("Meta"); }
		return Join(chosen, named);
	}

	/// <summary>True for the names of modifier and lock keys. A press of one of them on its own is not
	/// a shortcut.</summary>
	public static bool IsModifierKey(string key) => key is
		"Control" or "NumLock" or "Shift" or "Alt" or "Meta" or "AltGraph" or "CapsLock" or "OS";

	/// <summary>Whether an answer matches any accepted shortcut, both sides normalised. Blank values
	/// never match.</summary>
	public static bool Matches(IEnumerable<string> accepted, string answer)
	{
		var entered = Normalize(answer);
		// Authored entries that normalise to empty are skipped, so a malformed accepted value
		// never matches.
		return entered.Length > 0 && accepted.Select(Normalize).Any(a => a.Length > 0 && a == entered);
	}

	/// <summary>The evaluation of an answer: answered when it names a usable shortcut, correct and
	/// worth one point when it matches.</summary>
	public static Evaluation Evaluate(IEnumerable<string> accepted, string answer)
	{
		// A blank or malformed answer counts as unanswered, not as wrong.
		var typed = Normalize(answer).Length > 0;
		var correct = Matches(accepted, answer);
		return new Evaluation(
			Answered: typed,
			Correct: correct,
			Fraction: correct ? 1 : 0);
	}

	private static string Join(HashSet<string> mods, string key)
	{
		var parts = new List<string>();
		// Order comes from s_modifierOrder, not from the set, whose order is not defined.
		foreach (var mod in s_modifierOrder)
		{
			if (mods.Contains(mod)) { parts.Add(mod); }
		}
		parts.Add(key);
		return string.Join("+", parts);
	}

	private static string CanonicalKey(string raw)
	{
		if (s_keyNames.TryGetValue(raw, out var named)) { return named; }
		// Single characters are upper-cased, so "b" and "B" match.
		if (raw.Length == 1) { return raw.ToUpperInvariant(); }
		// F1-F24, however the author wrote the case.
		if (raw.Length is 2 or 3 && (raw[0] is 'F' or 'f')
			&& int.TryParse(raw.AsSpan(1), System.Globalization.NumberStyles.None,
				System.Globalization.CultureInfo.InvariantCulture, out var fn)
			&& fn is >= 1 and <= 24)
		{
			return "F" + fn.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}
		// Anything else keeps its spelling with only the first letter upper-cased. The string
		// cannot be empty here because every caller checks for that first.
		return char.ToUpperInvariant(raw[0]) + raw[1..];
	}
}
