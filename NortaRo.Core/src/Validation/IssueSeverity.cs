/*
 * Three severity levels, numbered Info 0, Warning 1, Error 2.
 */
using NortaRo.Core.Import.Vilt;
using NortaRo.Core.Media;

namespace NortaRo.Core.Validation
{
    public enum IssueSeverity { Info, Warning, Error }
}
