using NortaRo.Core.Integrity;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Validation;

/// <summary>Remembers the issues each slide produced, so the next pass re-checks only the slides
/// an edit touched and replaces those entries.</summary>
public sealed class ValidationCache
{
	readonly Dictionary<string, IReadOnlyList<ValidationIssue>> _slides = new(StringComparer.Ordinal);
	/// <summary>Slides carrying hidden objects, paired with their sanitized copy from the last
	/// shell build. The copy is shared until the source slide is mutated, so comparing references
	/// tells which copies the next build can reuse and which must be pruned again.</summary>
	readonly Dictionary<Slide, Slide> _prunedCopies = new(ReferenceEqualityComparer.Instance);
	/// <summary>
	/// Ids touched since the last shell build; their pruned copies must be rebuilt even while the
	/// source slide object is unchanged.
	/// </summary>
	readonly HashSet<string> _staleCopies = new(StringComparer.Ordinal);

	public int Count => _slides.Count;

	/// <summary>How many slides the most recent check re-ran (the rest were cached).</summary>
	public int LastChecked { get; internal set; }

	/// <summary>Validation slices rebuilt by the most recent integrity check.</summary>
	public int LastSliceChecked { get; internal set; }

	public void Clear()
	{
		_slides.Clear();
		// Dropping the shell makes the next Pruned call rebuild it from scratch.
		_shell = null;
	}

	/// <summary>Marks slides as changed; next pass re-checks only them. <paramref name="slideIds"/>
	/// null invalidates everything.</summary>
	public void Touched(IReadOnlySet<string>? slideIds)
	{
		if (slideIds == null)
		{
			// Null means the whole project may have changed, so every cached result and the shell
			// are thrown away.
			Clear();
			return;
		}
		foreach (var id in slideIds)
		{
			_slides.Remove(id);
			_staleCopies.Add(id);
		}
	}

	/// <summary>Gets the shell builds.</summary>
	public int ShellBuilds { get; private set; }

	/// <summary>Reviewer-visible slides, sharing the caller's objects where nothing is hidden. The
	/// shell is rebuilt only for the slides whose content changed since the last build and reused
	/// everywhere else.</summary>
	internal Project Pruned(Project project)
	{
		static bool HasHidden(Slide s) => s.AllObjects().Any(o => o.EditorHidden);
		bool SameScenes(Project a, Project n)
		{
			if (a.Scenes.Count != n.Scenes.Count)
				return false;
			for (var i = 0; i < a.Scenes.Count; i++)
				if (a.Scenes[i].Id != n.Scenes[i].Id)
					return false;
			return true;
		}

		// With nothing hidden the caller's project is returned as is and all pruning state is
		// reset, so a later hidden object starts a fresh build.
		if (!HiddenObjects.Any(project))
		{
			_shell = null; _prunedCopies.Clear(); _staleCopies.Clear();
			return project;
		}
		// A full rebuild happens when the project instance differs or the scene list changed,
		// since the shell is patched by scene index below.
		if (_shell == null || !ReferenceEquals(_source, project) || !SameScenes(_shell, project))
		{
			_prunedCopies.Clear();
			_shell = HiddenObjects.PrunedShell(project, _prunedCopies);
			_source = project;
			ShellBuilds++;
		}
		else
		{
			var rebuilt = new Dictionary<Slide, Slide>(ReferenceEqualityComparer.Instance);
			for (var i = 0; i < project.Scenes.Count; i++)
			{
				var list = new System.Collections.ObjectModel.ObservableCollection<Slide>();
				foreach (var s in project.Scenes[i].Slides)
				{
					// Slides without hidden objects go into the shell as the caller's own objects,
					// not copies.
					if (!HasHidden(s))
					{
						list.Add(s);
						continue;
					}
					if (!_staleCopies.Contains(s.Id) && _prunedCopies.TryGetValue(s, out var copy))
					{
						rebuilt[s] = copy;
					}
					else
					{
						// The copy keeps its source's ids, as in the full build, so issues and cache
						// entries name objects the caller's project holds.
						copy = ModelCloner.CloneSlide(s, newIds: false);
						HiddenObjects.PruneSlide(copy);
						rebuilt[s] = copy;
					}
					list.Add(copy);
				}
				_shell.Scenes[i].Slides = list;
			}
			// Rebuilding the map from this pass drops entries for slides that are gone.
			_prunedCopies.Clear();
			foreach (var (original, copy) in rebuilt)
				_prunedCopies[original] = copy;
		}
		// Every stale copy was rebuilt above or in the full build, so the marks can go.
		_staleCopies.Clear();
		return _shell;
	}

	internal bool TryGet(string slideId, out IReadOnlyList<ValidationIssue> issues) => _slides.TryGetValue(slideId, out issues!);

	internal void Set(string slideId, IReadOnlyList<ValidationIssue> issues) => _slides[slideId] = issues;

	/// <summary>Drops cache entries for slides that no longer exist.</summary>
	internal void Retain(HashSet<string> alive)
	{
		// Fast path: when every cached key is still alive, nothing is removed.
		if (_slides.Count <= alive.Count && _slides.Keys.All(alive.Contains))
			return;
		foreach (var k in _slides.Keys.Where(k => !alive.Contains(k)).ToList())
			_slides.Remove(k);
	}

	// Source project and its pruned shell.
	Project? _source;
	Project? _shell;
}
