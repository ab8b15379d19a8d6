using CsvHelper;
using CsvHelper.Configuration;
using CsvHelper.TypeConversion;
using NortaRo.Core.Charts;
using NortaRo.Core.Commands;
using NortaRo.Core.Model;

namespace NortaRo.Core.Localization;

/// <summary>
/// A CSV field is quoted only when it contains a comma, a semicolon, a tab,
/// a double quote or a line break, or when it starts or ends with a space.
/// </summary>
internal static class CsvQuoting
{
    public static bool Needed(ShouldQuoteArgs args)
    {
        string? field = args.Field;
        // Null and empty fields are never quoted; the length check also guards the first and last
        // character reads.
        return field is { Length: > 0 }
            && (field.IndexOfAny([',', ';', '\t', '"', '\r', '\n']) >= 0
                || field[0] == ' '
                || field[^1] == ' ');
    }
}
