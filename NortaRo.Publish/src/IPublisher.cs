using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Publish;

/// <summary>Publishes a project into a package folder (<see cref="HtmlPublisher"/>).</summary>
public interface IPublisher
{
    Task<PublishResult> PublishAsync(Project project, IAssetStore assets, PublishOptions options,
        IProgress<PublishProgress>? progress = null, CancellationToken cancellationToken = default);
}
