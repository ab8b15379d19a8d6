/*
 * Collects theme and layout problems for a project into one list. Check first runs CheckTheme on
 * every theme in the library. It then walks each master's layouts for a missing theme, duplicate
 * names, indices or ids, feedback layouts without a Message placeholder, and broken skeleton
 * links. Next it checks each slide's layout and placeholders and records the layout ids in use. It
 * ends by listing unused layouts and masters still in use. The local Add appends to the shared
 * list.
 */
using NortaRo.Core.Model;
using NortaRo.Core.Theming;

namespace NortaRo.Core.Validation;

public static class ThemeValidator
{
	public static IReadOnlyList<ValidationIssue> Check(Project p)
	{
		var issues = new List<ValidationIssue>();
		foreach (var t in p.ThemeLibrary.Themes)
			issues.AddRange(CheckTheme(t));
		foreach (var m in p.Masters)
		{
			if (m.ThemeId != null && p.ThemeLibrary.Find(m.ThemeId) == null)
				Add(IssueSeverity.Error, "Master '" + m.Name + "' uses a theme that is not in the project.", m.Id);
			// Names are collected per master and compared without case, so "Title" and "title"
			// clash. That only yields Info.
			var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			foreach (var l in m.Layouts)
			{
				if (!names.Add(l.Name))
					Add(IssueSeverity.Info, $"Duplicate layout name '{l.Name}' in master '{m.Name}'.", l.Id);
				// Indices are collected per layout, so the same index may appear in different
				// layouts.
				var idxs = new HashSet<int>();
				foreach (var ph in l.Placeholders)
					if (!idxs.Add(ph.Idx))
						Add(IssueSeverity.Error, $"Layout '{l.Name}' has two placeholders with index {ph.Idx}.", l.Id);
				// Feedback layouts render the item's explanatory text (form view's "Message" role).
				if (m.Kind == MasterKind.Feedback && l.Role >= LayoutRole.FeedbackCorrect && !l.Placeholders.Any(x => x.Kind == PlaceholderKind.Message))
					Add(IssueSeverity.Warning, "Feedback layout '" + l.Name + "' has no Message placeholder; form-view text has nowhere to go.", l.Id);
				if (l.Skeleton != null)
					foreach (var n in l.Skeleton.SelfAndDescendants().Where(x => x.PlaceholderIdx != null))
						if (l.FindPlaceholder(n.PlaceholderIdx!.Value) == null)
							Add(IssueSeverity.Warning, $"Layout '{l.Name}' skeleton node '{n.Name}' points at a missing placeholder.", l.Id);
				// Counts across all masters, so two layouts sharing an id each produce an error.
				if (p.Masters.SelectMany(x => x.Layouts).Count(x => x.Id == l.Id) > 1)
					Add(IssueSeverity.Error, "Duplicate layout id '" + l.Id + "'.", l.Id);
			}
		}
		var used = new HashSet<string>();
		foreach (var s in p.AllSlides())
		{
			if (s.LayoutId != null)
			{
				used.Add(s.LayoutId);
				var l = p.FindLayout(s.LayoutId);
				// A missing layout skips the orphan check, but its id already counts as used.
				if (l == null)
				{ Add(IssueSeverity.Warning, "Slide '" + s.Name + "' uses a layout that no longer exists.", s.Id); continue; }
				foreach (var o in s.AllObjects().Where(x => x.PlaceholderIdx != null))
					if (l.FindPlaceholder(o.PlaceholderIdx!.Value) == null)
						Add(IssueSeverity.Warning, $"'{o.Name}' on '{s.Name}' is an orphan placeholder (layout '{l.Name}' has no slot {o.PlaceholderIdx}).", o.Id);
			}
			else
			{
				// A layout-less slide with placeholder boxes renders no placeholder text.
				var ph = s.AllObjects().Where(x => x.PlaceholderIdx != null);
				foreach (var o in ph)
					Add(IssueSeverity.Warning, $"'{o.Name}' on '{s.Name}' is a placeholder but the slide has no layout.", o.Id);
			}
		}
		// The project's default layout is never reported as unused.
		foreach (var l in p.Masters.SelectMany(m => m.Layouts).Where(l => !used.Contains(l.Id) && l.Id != p.DefaultLayoutId))
			Add(IssueSeverity.Info, "Layout '" + l.Name + "' is not used by any slide (it is deletable).", l.Id);
		foreach (var m in p.Masters)
		{
			// Counts the slides whose layout belongs to this master; masters with zero slides get
			// no issue.
			int n = p.AllSlides().Count(s => s.LayoutId != null && m.Layouts.Any(l => l.Id == s.LayoutId));
			if (n > 0) Add(IssueSeverity.Info, $"Master '{m.Name}' is in use by {n} slide(s); it cannot be deleted until they are reassigned.", m.Id);
		}
		return issues;

		// A local function declared after the return is still callable above it, and it captures
		// issues.
		void Add(IssueSeverity sev, string m, string? id = null) => issues.Add(new ValidationIssue(sev, m, id));
	}

	public static IReadOnlyList<ValidationIssue> CheckTheme(CourseTheme t)
	{
		var issues = new List<ValidationIssue>();
		void Pair(ThemeResolver r, string fg, string bg, double min, string label)
		{
			// A role that the resolver cannot produce skips the pair silently instead of reporting
			// it.
			if (r.Role(fg) is not { } f || r.Role(bg) is not { } b)
				return;
			if (ThemeColorMath.Contrast(f, b) < min)
				issues.Add(new ValidationIssue(IssueSeverity.Warning, $"Theme '{t.Name}' ({label}): low contrast between {fg} and {bg} ({ThemeColorMath.Contrast(f, b):0.0}:1, needs {min:0.#}:1).", t.Id));
		}
		foreach (var scheme in new[] { ThemeScheme.Light, ThemeScheme.Dark, ThemeScheme.HighContrast })
		{
			var r = new ThemeResolver(t, scheme, null);
			// HighContrast needs 7:1 and the other schemes 4.5:1, so a 5.2:1 pair passes Light but
			// fails HighContrast.
			double min = scheme == ThemeScheme.HighContrast ? 7.0 : 4.5;
			string lab = scheme.ToString();
			Pair(r, "text", "background", min, lab);
			Pair(r, "hyperlink", "background", min, lab);
			// The second element of each OnPairs tuple is tested as the foreground against the
			// first.
			foreach (var (fg, bg) in ThemeRoles.OnPairs) Pair(r, bg, fg, min, lab);
		}
		foreach (var s in t.TextStyles.Styles)
		{
			// Every style on a cycle is reported, so a two-style loop gives two errors.
			if (t.TextStyles.HasCycle(s.Id))
				issues.Add(new ValidationIssue(IssueSeverity.Error, $"Theme '{t.Name}': text style '{s.Name}' is based on itself.", t.Id));
		}
		// Styles without BasedOn are skipped; only a name that does not resolve is flagged.
		foreach (var s in t.TextStyles.Styles)
			if (s.BasedOn != null && t.TextStyles.Find(s.BasedOn) == null)
				issues.Add(new ValidationIssue(IssueSeverity.Warning, $"Theme '{t.Name}': text style '{s.Name}' is based on a missing style.", t.Id));
		return issues;
	}
}
