using System.Text.RegularExpressions;
using NortaRo.Core.Model;

namespace NortaRo.Core.Search;

/// <summary>
/// One search hit. <see cref="Key"/> is the row to select; <see cref="Where"/> and
/// <see cref="Context"/> are what the row shows.
/// </summary>
public sealed record SearchHit(
    string Key, SearchField Field, string SlideId,
    string ObjectId, string LayerId, string Where, string Context, string Match);
