/*
 * Builds SHA-256 hex fingerprints and display rows for quote card sets. AdoptionFingerprint hashes
 * a JSON payload of the preset id, the normalized region, and the Fingerprint of the source set
 * and of the optional local set. Both set fingerprints are computed against the same snapshot of
 * current keys. Rows normalizes a set and matches each saved card to the desk's card view models
 * by key, ignoring case.
 */
using TALRIVO.Domain;
using System.Security.Cryptography;
using System.Text.Json;

namespace TALRIVO.Desktop.ViewModels;

public sealed record QuoteCardSetRow(
    string Instrument,
    string Key,
    string Position,
    string Visibility,
    string Scope);

public static class QuoteCardSetReadout
{
    public static string AdoptionFingerprint(
        string presetId,
        string region,
        QuoteCardSet source,
        QuoteCardSet? local,
        IEnumerable<string> currentKeys)
    {
        // Enumerated once so that both set fingerprints see the same key list.
        var current = currentKeys.ToArray();
        var payload = new
        {
            presetId,
            region = QuoteCardSetLayouts.Region(region),
            source = Fingerprint(source, current),
            local = local is null ? null : Fingerprint(local, current)
        };
        return Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(payload)));
    }

    public static string Fingerprint(QuoteCardSet set, IEnumerable<string> currentKeys)
    {
        set = QuoteCardSetLayouts.Normalize(set);
        // Cards are sorted case-insensitively and their keys upper-cased, so order or casing alone
        // does not change the hash. Current keys collapse after upper-casing, so "es" and "ES"
        // count once.
        var payload = new
        {
            set.SavedAtUtc,
            Cards = set.Cards.OrderBy(card => card.InstrumentKey, StringComparer.OrdinalIgnoreCase)
                .Select(card => card with { InstrumentKey = card.InstrumentKey.ToUpperInvariant() }).ToArray(),
            Current = currentKeys.Select(key => key.ToUpperInvariant()).Distinct().Order(StringComparer.Ordinal).ToArray()
        };
        return Convert.ToHexString(SHA256.HashData(JsonSerializer.SerializeToUtf8Bytes(payload)));
    }

    public static IReadOnlyList<QuoteCardSetRow> Rows(
        QuoteCardSet? set,
        IEnumerable<InstrumentCardViewModel> cards)
    {
        // ToDictionary throws if two desk cards have stable keys that differ only in case.
        var current = cards.ToDictionary(card => card.Instrument.StableKey, StringComparer.OrdinalIgnoreCase);
        if (set is not null)
        {
            return QuoteCardSetLayouts.Normalize(set).Cards.Select(item =>
            {
                // A saved card with no matching desk card keeps its key as the displayed
                // instrument and is still listed.
                var present = current.TryGetValue(item.InstrumentKey, out var card);
                return new QuoteCardSetRow(
                    present ? card!.Instrument.DisplaySymbol : item.InstrumentKey,
                    item.InstrumentKey,
                    $"{item.X.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}, {item.Y.ToString("0.##", System.Globalization.CultureInfo.InvariantCulture)}",
                    item.Visible ? "Shown" : "Hidden",
                    present ? "On this desk" : "Absent · kept for later");
            }).ToArray();
        }
        // A null set yields an empty list.
        return [];
    }
}
