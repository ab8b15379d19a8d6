/*
 * Record holding a feature, path, script and optional original byte count.
 */
namespace NortaRo.Publish;

public sealed record PlayerModuleFile(string Feature, string Path, string Script, long? OriginalBytes);
