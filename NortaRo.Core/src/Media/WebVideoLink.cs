namespace NortaRo.Core.Media;

/// <summary>
/// A YouTube or Vimeo video, by id, with an optional start time.
/// </summary>
public sealed record WebVideoLink(WebVideoProvider Provider, string Id, double Start = 0)
{
    /// <summary>
    /// Any provider other than Vimeo is named YouTube, matching WatchUrl below.
    /// </summary>
    public string ProviderName => Provider == WebVideoProvider.Vimeo ? "Vimeo" : "YouTube";

    /// <summary>
    /// The start time is not part of the watch link.
    /// </summary>
    public string WatchUrl => Provider == WebVideoProvider.Vimeo
        ? "https://vimeo.com/" + Id
        : "https://www.youtube.com/watch?v=" + Id;
}
