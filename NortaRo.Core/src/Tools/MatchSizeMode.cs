/*
 * Three size-matching modes; Width is the default zero value.
 */
using NortaRo.Core.Diagnostics;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools
{
    public enum MatchSizeMode { Width, Height, Both }
}
