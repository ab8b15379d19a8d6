/*
 * Lists five asset sort keys; Added is the default zero.
 */
using NortaRo.Core.Diagnostics;
using NortaRo.Core.IO;
using NortaRo.Core.Model;

namespace NortaRo.Core.Tools
{
    public enum AssetSort { Added, Name, Kind, Size, Uses }
}
