/*
 * Parses legacy decimal text strictly, and defines the import receipt whose every property must be
 * present when it is deserialized as JSON, plus an entry that pairs a receipt with its directory.
 */
using System.Globalization;
using System.Text.Json.Serialization;

namespace TALRIVO.Persistence;

internal static class LegacyDecimal
{
    public static bool TryParse(string text, out decimal value)
    {
        if (!decimal.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value)) return false;
        int exponent = text.IndexOfAny(['e', 'E']);
        string significand = exponent < 0 ? text : text[..exponent];
        // Parsing that yields zero while the significand holds a nonzero digit means the value was
        // lost below decimal precision, so the text is rejected.
        return value != 0m || !significand.Any(c => c is >= '1' and <= '9');
    }
}
public sealed record LegacyExchangeReceipt(
    [property: JsonRequired] int SchemaVersion,
    [property: JsonRequired] Guid Id,
    [property: JsonRequired] LegacyExchangeFamily Family,
    [property: JsonRequired] string OriginalName,
    [property: JsonRequired] string Sha256,
    [property: JsonRequired] long Bytes,
    [property: JsonRequired] int Rows,
    [property: JsonRequired] DateTimeOffset ImportedUtc);

public sealed record LegacyExchangeEntry(string Directory, LegacyExchangeReceipt Receipt);
