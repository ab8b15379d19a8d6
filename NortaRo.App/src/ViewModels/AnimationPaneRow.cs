/*
 * Immutable row for one animation on an object, with start time and readable summary text built
 * from its fields.
 */
namespace NortaRo.App.ViewModels
{
    public sealed record AnimationPaneRow(string ObjectId, string ObjectName, string Kind, string AnimationId, string Effect, double Start, string Icon)
    {
        public string StartText
        {
            get
            {
                // The 0.## format keeps at most two decimals in the current culture, so 1.5 gives
                // "1.5s" and 2.0 gives "2s".
                return $"{Start:0.##}s";
            }
        }
        public string Description
        {
            get
            {
                return $"{Kind}: {Effect} on {ObjectName} at {StartText}";
            }
        }
    }
}
