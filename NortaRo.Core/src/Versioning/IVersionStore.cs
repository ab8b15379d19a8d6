/*
 * Declares a store of project versions that creates one from a snapshot plus assets, then lists,
 * loads, annotates and deletes them by id.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using NortaRo.Core.Diagnostics;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Versioning
{
    public interface IVersionStore
    {
        IReadOnlyList<VersionInfo> List();
        Task<VersionInfo> CreateAsync(VersionSnapshot snapshot, IAssetStore assets, string note, bool automatic, CancellationToken ct = default);
        Task<(Project project, FileAssetStore assets)> LoadAsync(string id, CancellationToken ct = default);
        void SetNote(string id, string note);
        void Delete(string id);
        /// <summary>
        /// Takes the current time as an explicit UTC argument instead of reading the clock.
        /// </summary>
        int ApplyRetention(VersionSettings settings, System.DateTime nowUtc);
    }
}
