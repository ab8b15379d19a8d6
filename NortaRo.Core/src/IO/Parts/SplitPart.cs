/*
 * Holds one part split out of a project: its name, its content bytes and the Sha256 text recorded
 * with them.
 */
using System.Security.Cryptography;
using System.Text.Json;
using NortaRo.Core.Model;
using NortaRo.Core.Model.Resources;
using NortaRo.Core.Resources;

namespace NortaRo.Core.IO.Parts;

internal sealed record SplitPart(string Name, ReadOnlyMemory<byte> Bytes, string Sha256);
